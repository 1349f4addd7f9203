/*
 * Provides a form for requesting a new song or lesson. Every change to an input or the toggle
 * re-checks the required fields and enables the submit button only when they are met. The lesson
 * toggle also switches the red required markers on the album and movie labels. Submitting sends a
 * request through SongApiHelper, then clears the form and returns to the selection panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class NewContentPanel : HomeTabSubPanel<ContentsTab.TabSubPanelState>
    {
        #region Parameters
        [UnityEngine.SerializeField] private Text contentMusicDirectorLabel;
        [UnityEngine.SerializeField] private Text contentAlbumNameLabel;
        [UnityEngine.SerializeField] private Text contentMovieLabel;  

        [UnityEngine.SerializeField]
        private InputField contentNameInputField;

        [UnityEngine.SerializeField]
        private InputField contentLyricistInputField;

        [UnityEngine.SerializeField]
        private InputField contentMusicDirectorInputField;

        [UnityEngine.SerializeField]
        private InputField contentSingerInputField;

        [UnityEngine.SerializeField]
        private InputField contentMovieNameInputField;

        [UnityEngine.SerializeField]
        private Text labelInfo;

        [UnityEngine.SerializeField]
        private InputField contentAlbumInputField;

        [UnityEngine.SerializeField]
        private Toggle lessonToggle;

        [UnityEngine.SerializeField]
        private Button submitButton;

        /// <summary>
        /// The rich-text markers appended to labels: one asterisk means required, and two mean at
        /// least one of the marked fields is required.
        /// </summary>
        readonly string requiredString = "{0} <color=\"red\">*</color>";
        readonly string requiredOnlyOneString = "{0} <color=\"red\">**</color>";

        private SongApiHelper songApiHelper;
        #endregion

        #region Concrete Methods

        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void CancelNewContent()
        {
            onRequestChangeToOtherPanel?.Invoke(ContentsTab.TabSubPanelState.SELECTION_PANEL);
        }

        [JetBrains.Annotations.UsedImplicitlyAttribute]
        public void TryToCreateNewContent()
        {
            // The similar-request search always returns an empty list, so the request is always
            // sent. Both callbacks clear Waiting, clear the fields and go back to the selection
            // panel, whether the request succeeded or not.
            SearchForSimilarRequests((similarRequests) =>
            {
                if (similarRequests.Count == 0)
                {
                    Commerce.Instance.Waiting = true;
                    songApiHelper.RequestNewSong(contentNameInputField.text, contentMusicDirectorInputField.text, lessonToggle.isOn, true, () =>
                    {
                        Commerce.Instance.Waiting = false;
                        ClearFields();
                        CancelNewContent();
                    }, (success, songID) =>
                    {
                        Commerce.Instance.Waiting = false;
                        ClearFields();
                        CancelNewContent();
                    }, contentAlbumInputField.text, contentMovieNameInputField.text, contentSingerInputField.text, contentLyricistInputField.text);
                }
            });
        }
        #endregion

        #region Override Home Tab Subpanel
        /// <summary>
        /// The helper is created only once. The fields are cleared before the listeners are
        /// registered, so this clearing does not trigger them. The submit button starts disabled.
        /// </summary>
        public override void Initialize()
        {
            if (songApiHelper == null)
            {
                songApiHelper = new SongApiHelper();
            }
            base.Initialize();
            submitButton.interactable = false;
            ClearFields();
            RegisterOnChange();
        }

        public override void OnWillShow()
        {
            base.OnWillShow();     
            // Only teachers see the lesson toggle.
            lessonToggle.gameObject.SetActive(Commerce.Instance.Session.User.IsTeacher);        
        }
        #endregion

        #region Private Methods

        private void SearchForSimilarRequests(System.Action<List<Content>> onFinishSearchCalback)
        {
            onFinishSearchCalback?.Invoke(new List<Content>());
        }

        /// <summary>
        /// Turning lesson mode on hides the info label and makes the album and movie labels
        /// optional.
        /// </summary>
        private void OnlessonToggleChanged(bool value)
        {
            labelInfo.gameObject.SetActive(!value);
            UpdateRequiredLabels(value);
            UpdateSubmitButton();
        }

        private void OnValueChange(string value)
        {
            UpdateSubmitButton();
        }

        /// <summary>
        /// Name and music director are always required. A non-lesson also needs an album or a
        /// movie. For example, name "A", director "B" and album "C" passes, while name "A" and
        /// director "B" alone fail unless it is a lesson.
        /// </summary>
        private bool CheckAllRequirementsForSubmit()
        {
            if (lessonToggle.isOn)
            {
                return contentNameInputField.text.Length > 0 &&
                       contentMusicDirectorInputField.text.Length > 0;
            }
            else
            {
                if (contentNameInputField.text.Length == 0 || contentMusicDirectorInputField.text.Length == 0)
                {
                    return false;
                }
                else
                {
                    if (contentAlbumInputField.text.Length == 0 && contentMovieNameInputField.text.Length == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private void UpdateRequiredLabels(bool isLesson)
        {
            if (isLesson)
            {
                SetLabelAsRequired(contentMusicDirectorLabel);
                SetLabelAsOptional(contentAlbumNameLabel);
                SetLabelAsOptional(contentMovieLabel);
            }
            else
            {
                SetLabelAsRequired(contentMusicDirectorLabel);
                SetLabelAsRequiredOnlyOne(contentAlbumNameLabel);
                SetLabelAsRequiredOnlyOne(contentMovieLabel);
            }
        }

        private void RegisterOnChange()
        {
            contentNameInputField.onValueChanged.AddListener(OnValueChange);
            contentLyricistInputField.onValueChanged.AddListener(OnValueChange);
            contentMusicDirectorInputField.onValueChanged.AddListener(OnValueChange);
            contentSingerInputField.onValueChanged.AddListener(OnValueChange);
            contentMovieNameInputField.onValueChanged.AddListener(OnValueChange);
            contentAlbumInputField.onValueChanged.AddListener(OnValueChange);
            lessonToggle.onValueChanged.AddListener(OnlessonToggleChanged);
        }

        private void ClearFields()
        {
            contentNameInputField.text = "";
            contentLyricistInputField.text = "";
            contentMusicDirectorInputField.text = "";
            contentSingerInputField.text = "";
            contentMovieNameInputField.text = "";
            contentAlbumInputField.text = "";
            lessonToggle.isOn = false;
        }

        /// <summary>
        /// Removes everything from the first "&lt;" onward, which is where an appended marker
        /// starts, and trims trailing spaces. A "&lt;" at index 0, or no "&lt;" at all, leaves the
        /// text as it is.
        /// </summary>
        private void SetLabelAsOptional(Text label)
        {
            var optionalIndex = label.text.IndexOf("<");
            if (optionalIndex > 0)
            {
                label.text = label.text.Remove(optionalIndex);
                label.text = label.text.TrimEnd();
            }
        }

        private void UpdateSubmitButton()
        {
            submitButton.interactable = CheckAllRequirementsForSubmit();
        }

        /// <summary>
        /// The old marker is stripped before the new one is added, so repeated calls never stack
        /// asterisks.
        /// </summary>
        private void SetLabelAsRequired(Text label)
        {
            SetLabelAsOptional(label);
            label.text = string.Format(requiredString, label.text);
        }

        private void SetLabelAsRequiredOnlyOne(Text label)
        {
            SetLabelAsOptional(label);
            label.text = string.Format(requiredOnlyOneString, label.text);
        }



        #endregion
    }
}
