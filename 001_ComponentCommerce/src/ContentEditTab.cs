/*
 * Provides the edit sub-page for one content item, using the shared editor owned by Commerce. On
 * show, it re-fetches the content from WebApi and moves it from ToApprove to Working if needed. It
 * then obtains the package file, either downloaded from FileURL or created from the content's
 * table data, and loads it into the editor while the waiting indicator stays up until the editor
 * prefab is active. Editor changes call SetDirt, which enables the save button. Saving writes the
 * editor to the local file, reads the bytes back and uploads them; submitting chains save,
 * validate and backend submit, then returns to the Contents tab.
 */
using System;
using System.Collections;
using System.IO;
using BestHTTP;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class ContentEditTab : EditTabSubPage
    {
        /// <summary>
        /// Label chosen in InitializeCurrentContent: Approved content shows
        /// ActiveContentButtonText, and every other state shows this one.
        /// </summary>
        private const string InactiveContentButtonText = "SAVE";
        private const string ActiveContentButtonText = "UPDATE";

        [SerializeField] private GameObject noContentSelected;
        [SerializeField] private GameObject editingContent;
        [SerializeField] private Transform parentEditorForContentPrefab;
        [SerializeField] private Text currentContentName;
        [SerializeField] private Text uploadText;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button saveButton;

        /// <summary>
        /// Local package path for the current content, assigned only in InitializeCurrentContent.
        /// SaveContent and the download both write to it, so it must be set before either runs.
        /// </summary>
        private string currentFile;

        /// <summary>
        /// Reads the session on every access, so after SetCurrentContent replaces the object this
        /// property returns the new one.
        /// </summary>
        private Content currentContent
        {
            get { return Commerce.Instance.Session.CurrentContent; }
        }

        private SongApiHelper songApiHelper;

        /// <summary>
        /// Backing flag read directly by HasEditionToSave; writes should go through IsDirt so the
        /// save button stays in step.
        /// </summary>
        private bool isDirt;
        private bool IsDirt
        {
            get { return isDirt; }
            set
            {
                // The save button is enabled exactly while there are unsaved edits.
                saveButton.interactable = value;
                isDirt = value;
            }
        }
        // ----==== Buttons Panel ====----- //
        [UsedImplicitly]
        public void ButtonGotoRequests()
        {
            // Tab ids are plain strings that must match the target tab's id exactly.
            Commerce.Instance.HomeController.ChangeTabCheckingSave("Requests");
        }
        [UsedImplicitly]
        public void ButtonGotoContents()
        {
            Commerce.Instance.HomeController.ChangeTabCheckingSave("Contents");
        }

        // ----==== Specific Methods ===----- //

        public override void Initialize()
        {
            base.Initialize();

            // The guard keeps one helper across repeated Initialize calls.
            if (songApiHelper == null)
            {
                songApiHelper = new SongApiHelper();
            }
        }

        public override void OnWillShow()
        {
            base.OnWillShow();

            // Shows the "no content selected" panel instead of the editor when the session has no
            // content.
            SetNoContentScreenActive(currentContent == null);

            // Each show starts clean, with the save button disabled, until the editor reports a
            // change.
            IsDirt = false;

            // Assignment, not +=, replaces any earlier handler, so only this tab receives editor
            // change notices.
            Commerce.Instance.OnEditorHasChanges = SetDirt;

            // The editor is created lazily by the host's callback, parented under
            // parentEditorForContentPrefab. If no callback is registered, Editor stays null and
            // the loading branch below is skipped.
            if (Commerce.Instance.Editor == null)
            {
                if (Commerce.Instance.OnRequestInitializeEditor != null)
                    Commerce.Instance.OnRequestInitializeEditor(parentEditorForContentPrefab);
            }
            // Waiting set here is cleared later by WaitForEditorToLoad or
            // DropContentAfterNetworkProblem, or stays on if neither runs.
            if(currentContent != null && Commerce.Instance.Editor != null)
            {
                Commerce.Instance.Waiting = true;
                WebApi.ContentGet(currentContent.Id.ToString(), (success, content) => {
                    // The session's content is replaced with the server's copy before success is
                    // checked; on failure it is reset to null right after.
                    Commerce.Instance.Session.SetCurrentContent(content);

                    if (success)
                    {
                        // Content waiting for approval is moved back to Working on open, and
                        // initialization waits for the status change to return.
                        if (currentContent.State == ContentState.ToApprove)
                        {
                            Commerce.Instance.Session.ChangeContentStatus(currentContent, ContentState.Working,
                                s => { InitializeCurrentContent(); });
                        }
                        else
                        {
                            InitializeCurrentContent();
                        }
                        // Starts immediately, in parallel with the status change and the file
                        // download, so waiting ends as soon as the editor object is active.
                        StartCoroutine(WaitForEditorToLoad());
                    }
                    else
                    {
                        DropContentAfterNetworkProblem();
                    }
                });
                
                
                
            }
        }

        private IEnumerator WaitForEditorToLoad()
        {
            // Waits until the editor prefab exists as the first child and is active; if it never
            // appears, the waiting indicator stays on.
            yield return new WaitUntil
            (() => parentEditorForContentPrefab.childCount > 0 && 
                   parentEditorForContentPrefab.GetChild(0).gameObject.activeSelf);
            Commerce.Instance.Waiting = false;
        }

        /// <summary>
        /// Resets to the empty screen and clears the session content, so HasEditionToSave reports
        /// false afterwards.
        /// </summary>
        private void DropContentAfterNetworkProblem()
        {
            SetNoContentScreenActive(true);
            Commerce.Instance.Session.SetCurrentContent(null);
            Commerce.Instance.Waiting = false;
            Commerce.Instance.ShowPopupNetworkProblem(null);
        }

        private void SetNoContentScreenActive(bool value)
        {
            editingContent.gameObject.SetActive(!value);
            noContentSelected.SetActive(value);
        }

        private void InitializeCurrentContent()
        {
            // Approved content shows "UPDATE" with submit hidden; any other state shows "SAVE"
            // with submit visible.
            uploadText.text = currentContent.State == ContentState.Approved ? ActiveContentButtonText : InactiveContentButtonText;
            submitButton.gameObject.SetActive(currentContent.State != ContentState.Approved);
            
            currentContentName.text = currentContent.Name;

            // Makes sure the Contents folder under persistentDataPath exists before a package path
            // is used.
            if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Contents")))
            {
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Contents"));
            }

            currentFile = songApiHelper.GetSongPackagePath(currentContent);

            // Three outcomes: a downloaded file is loaded. With no FileURL, a new package is built
            // from ContentTableData and saved locally. A failed download drops the content.
            CheckMnkFileForCurrentContent(hasFile =>
            {
                if (hasFile)
                {
                    Commerce.Instance.Editor.Load(currentFile);
                }
                else if (string.IsNullOrEmpty(currentContent.FileURL))
                {
                    Commerce.Instance.Editor.Create(currentContent.ContentTableData);
                    Commerce.Instance.Editor.Save(currentFile);
                }
                else
                {
                    // The server package could not be fetched, so nothing is created or saved over it.
                    DropContentAfterNetworkProblem();
                }
            });
        }

        /// <summary>
        /// Reports true only after a package was downloaded and written to currentFile. Having no
        /// URL and a failed download both report false, and InitializeCurrentContent tells those
        /// two cases apart by FileURL.
        /// </summary>
        private void CheckMnkFileForCurrentContent(Action<bool> callback)
        {
            if (!string.IsNullOrEmpty(currentContent.FileURL))
            {
                // The first two characters of FileURL are cut off before the request, so FileURL
                // must be at least two characters long.
                WebApi.GetDorderiaFile(currentContent.FileURL.Substring(2), (sucess, mnkFile) =>
                {
                    if (sucess)
                    {
                        // Server bytes overwrite any local file at this path before the editor
                        // loads it.
                        File.WriteAllBytes(currentFile, mnkFile);
                        if (callback != null)
                            callback(true);
                    }
                    else
                    {
                        if (callback != null)
                            callback(false);
                    }
                });
            }
            else
            {
                if (callback != null)
                    callback(false);
            }
        }

        /// <summary>
        /// If has something to save, requests saving the content
        /// </summary>
        public override void SaveCurrentEdition(Action onUserResponse = null)
        {
            // Without an editor there is nothing to save, so the continuation runs at once and no
            // prompt is shown.
            if (Commerce.Instance.Editor == null)
            {
                if (onUserResponse != null)
                    onUserResponse();
                return;
            }

            Commerce.Instance.MessageBox.Show
            ("Save " + ((string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)).FirstCharToUpper(),
                "", "Save current progress?",
                "", "Yes", "No",
                true, false, () => { SaveContent(true, onUserResponse); },
                () => { if (onUserResponse != null) onUserResponse(); }, false, false);
        }

        private void SaveContent(bool displayMessage, Action onUserResponse = null)
        {
            // The editor saves to disk first, and the uploaded bytes are read back from that same
            // file, so the upload matches what was just saved.
            Commerce.Instance.Editor.Save(currentFile);

            // The local is named File, so the type has to be written in full as System.IO.File.
            var File = System.IO.File.ReadAllBytes(currentFile);
            // On success without a message, waiting is left on for the caller to clear, which is
            // how SubmitEditingContent keeps one continuous wait.
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryUploadContent(currentContent, File, (success) =>
            {
                if (success)
                {
                    // Dirty is cleared only after the server accepts the upload.
                    IsDirt = false;
                    if (displayMessage)
                    {
                        Commerce.Instance.Waiting = false;
                        Commerce.Instance.MessageBox.Show("Save success", "", "", "", "Ok", "", 
                        true, false, () =>
                        {
                            if (onUserResponse != null) onUserResponse();
                        },null, false, false);
                    }
                    else
                        if (onUserResponse != null) onUserResponse();
                }
                else
                {
                    // On failure onUserResponse is never called, so the caller's next step, such
                    // as a tab change or submit, does not run.
                    Commerce.Instance.Waiting = false;
                    Commerce.Instance.ShowPopupNetworkProblem(null);
                }
            });
        }

        [UsedImplicitly]
        public void SubmitEditingContent()
        {
            // Submitting is ignored until an editor exists.
            if (Commerce.Instance.Editor == null) return;

            // Singular content name from the variable table, capitalised for the dialog titles.
            var contentName = ((string) CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)).FirstCharToUpper();

            Commerce.Instance.MessageBox.Show
            ("Submit " + contentName,
                ""
                , "Are you sure that your " + contentName + " is finished?", ""
                , "Submit", "No",
                true, false, () =>
                {
                    // Waiting is set before saving; SaveContent(false) leaves it on after a
                    // successful upload, so it spans save, validation and submit.
                    Commerce.Instance.Waiting = true;
                    SaveContent(false, () =>
                    {
                        // Validation runs after the upload, so an incomplete item is still stored
                        // on the server but is not submitted.
                        if (!Commerce.Instance.Editor.Validate())
                        {
                            Commerce.Instance.Waiting = false;
                            ShowPopupNotValidatedContent();
                        }
                        else
                        {
                            Commerce.Instance.Waiting = true;
                            songApiHelper.SubmitSongPackageToBackend(currentContent, resultContent =>
                            {
                                Commerce.Instance.Waiting = false;

                                // Used for both buttons of the result dialog. It ends editing,
                                // empties the editor with Load(null), hides the editor root and
                                // goes to Contents.
                                Action showTabMessage = () =>
                                {
                                    Commerce.Instance.Session.StopEditingContent();
                                    Commerce.Instance.Editor.Load(null);
                                    Commerce.Instance.EditorRootGameObject.SetActive(false);
                                    Commerce.Instance.HomeController.ChangeTabCheckingSave("Contents");
                                };

                                // Message chosen in order: a lesson first, then a trusted user,
                                // and otherwise the "will be reviewed" text.
                                if (Commerce.Instance.Session.CurrentContent.IsLesson)
                                {
                                    Commerce.Instance.MessageBox.Show(
                                        "Lesson submitted", "",
                                        "Thanks! Your Lesson is now available in Manoké Stage.", "",
                                        "Ok", "",
                                        true, false, showTabMessage, showTabMessage, false, false);
                                }
                                else if (Commerce.Instance.Session.User.IsTrustedUser())
                                {
                                    Commerce.Instance.MessageBox.Show(
                                        contentName + " submitted", "",
                                        "Thanks! Your Song is now available in Manoké Stage.", "",
                                        "Ok", "",
                                        true, false, showTabMessage, showTabMessage, false, false);
                                }
                                else
                                {
                                    Commerce.Instance.MessageBox.Show(
                                        contentName + " submitted", "",
                                        "Thanks! Your submission will be reviewed shortly!", "",
                                        "Ok", "",
                                        true, false, showTabMessage, showTabMessage, false, false);
                                }
                            }, 
                            () => 
                            {
                                // On a submit failure the user stays on this tab with the content
                                // still loaded.
                                Commerce.Instance.Waiting = false;
                                Commerce.Instance.MessageBox.Show(
                                        contentName + " not submitted", "",
                                        "Some error happened...", "",
                                        "Ok", "",
                                        true, false, null, null, false, false);
                            });
                        }
                    });
                },
                () => { Commerce.Instance.Waiting = false; }, false, false);
        }

        private void ShowPopupNotValidatedContent()
        {
            // The raw name is used in the body and a capitalised copy in the title.
            string contentName = (string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME);
            Commerce.Instance.MessageBox.Show
            (contentName.FirstCharToUpper() + " not submited", ""
                , "Your " + contentName + " is not completed yet!", ""
                , "Ok", "",
                true, false, null, null, false, false);
        }

        public override bool HasEditionToSave()
        {
            // True only with content selected, an editor present and unsaved changes; it reads the
            // backing field directly.
            return currentContent != null && Commerce.Instance.Editor != null && isDirt;
        }
	    
        /// <summary>
        /// Installed as Commerce.Instance.OnEditorHasChanges in OnWillShow, so editor edits enable
        /// the save button.
        /// </summary>
        public void SetDirt()
        {
            IsDirt = true;
        }
    }
}
