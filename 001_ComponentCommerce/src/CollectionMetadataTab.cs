/*
 * Edits an album's metadata in a form: text fields, genre and language dropdowns, and a cover
 * image. User edits raise OnFieldChanged, which the tab controller uses to copy the form into the
 * session's current collection and mark it unsaved. SetData fills the form from a collection while
 * suppressing those notifications. UpdateCollection and GetDataAsCollection read the form back. A
 * cover picked from disk is kept as a base64 JPEG string in currentCoverURI, and a cover whose URL
 * contains "http" is downloaded and displayed. Dropdown options are requested from the server each
 * time the panel is about to show.
 */
using UnityEngine;
using UnityEngine.UI;
using Component_FileDialog;
using System;
using BestHTTP;
using System.Collections.Generic;
using System.IO;

namespace Component_Commerce
{
    public class CollectionMetadataTab : HomeTabSubPanel<CollectionTabController.TabSubPanelCollectionState>
    {

        [SerializeField]
        private RawImage artworkImage;
        [SerializeField]
        private GameObject emptyArtwork;
        [SerializeField]
        private Button buttonUploadArtwork;
        [SerializeField]
        private Button removeArtwork;
        [SerializeField]
        private Dropdown genreDropdown;
        [SerializeField]
        private Dropdown languageDropdown;
        [SerializeField]
        private InputField albumNameInputField;
        [SerializeField]
        private InputField directorInputField;
        [SerializeField]
        private InputField producerInputField;
        [SerializeField]
        private InputField yearInputField;


        /// <summary>
        /// Cover sent with the album: empty when there is none, otherwise a base64 string of the
        /// picked image re-encoded as JPEG.
        /// </summary>
        private string currentCoverURI;

        public Action OnFieldChanged;

        /// <summary>
        /// SetData turns this off while it writes fields, so its dropdown changes, which fire
        /// onValueChanged, are not reported as user edits.
        /// </summary>
        private bool shouldUpdateFieldChanges = true;

        public override void Initialize()
        {
            base.Initialize();

            currentCoverURI = String.Empty;

            // Button listeners are cleared first so that repeated Initialize calls don't stack
            // button handlers.
            buttonUploadArtwork.onClick.RemoveAllListeners();
            removeArtwork.onClick.RemoveAllListeners();

            buttonUploadArtwork.onClick.AddListener(ButtonUploadArtwork);
            removeArtwork.onClick.AddListener(ButtonDeleteArtwork);

            // All four text fields and both dropdowns feed the same notification. The new value
            // itself is ignored, because readers pull the current text from the widgets.
            albumNameInputField.onEndEdit.AddListener(OnEndEdit);
            directorInputField.onEndEdit.AddListener(OnEndEdit);
            producerInputField.onEndEdit.AddListener(OnEndEdit);
            yearInputField.onEndEdit.AddListener(OnEndEdit);

            genreDropdown.onValueChanged.AddListener(OnDropdownChanged);
            languageDropdown.onValueChanged.AddListener(OnDropdownChanged);
        }

        private void OnEndEdit(string v)
        {
            if (shouldUpdateFieldChanges && OnFieldChanged != null)
                OnFieldChanged();
        }

        private void OnDropdownChanged(int opt)
        {
            if (shouldUpdateFieldChanges && OnFieldChanged != null)
                OnFieldChanged();
        }

        public override void OnWillShow()
        {
            base.OnWillShow();

            RequestDropdownData();
        }

        /// <summary>
        /// Both requests are asynchronous, and each callback replaces its dropdown's options when
        /// its data arrives.
        /// </summary>
        private void RequestDropdownData()
        {
            Commerce.Instance.OnRequestData(DataRequestType.LANGUAGES, (languages) =>
            {
                SetDropdownData(languageDropdown, languages);
                // Added after the server list, so once the callback has run the language dropdown
                // ends with "Other".
                languageDropdown.options.Add(new Dropdown.OptionData("Other"));
            });
            Commerce.Instance.OnRequestData(DataRequestType.GENRES, (genres) =>
            {
                SetDropdownData(genreDropdown, genres);
            });
        }

        public override void OnDidHide()
        {
            base.OnDidHide();
        }

        /// <summary>
        /// Resets the cover to empty and swaps the image for the placeholder. It raises no change
        /// notification.
        /// </summary>
        public void ButtonDeleteArtwork()
        {
            currentCoverURI = string.Empty;
            artworkImage.texture = null;
            artworkImage.gameObject.SetActive(false);
            emptyArtwork.SetActive(true);
        }

        /// <summary>
        /// Replaces all options with the given strings, in order. A default is selected only when
        /// one is passed.
        /// </summary>
        private void SetDropdownData(Dropdown dropdown, IEnumerable<string> data, string defaultElementSelected = null)
        {
            dropdown.options.Clear();

            foreach (var item in data)
            {
                dropdown.options.Add(new Dropdown.OptionData(item));
            }

            if (!String.IsNullOrEmpty(defaultElementSelected))
            {
                dropdown.value = languageDropdown.options.FindIndex(item => item.text.Equals(defaultElementSelected));
            }
        }

        /// <summary>
        /// Selects the option whose text matches exactly. If none matches, the text is added as a
        /// new last option so a stored value missing from the server list still shows. Example:
        /// with 3 options and no match, the text becomes index 3 and is selected.
        /// </summary>
        private void SelectOption(Dropdown dropdown, string text)
        {
            int index = dropdown.options.FindIndex(p => p.text == text);
            if (index < 0)
            {
                dropdown.options.Add(new Dropdown.OptionData(text));
                index = dropdown.options.Count - 1;
            }
            dropdown.value = index;
            // The options list may have been changed directly, so the caption is refreshed
            // explicitly.
            dropdown.RefreshShownValue();
        }

        private void ButtonUploadArtwork()
        {
            string[] extensions = { "jpg", "jpeg", "png" };
            // The wait indicator stays on while the file dialog is open and is cleared first in
            // the callback, including on cancel.
            Commerce.Instance.Waiting = true;
            FileDialog.OpenSingleFile(
                "Upload ArtWork",
                null,
                extensions,
                "Upload",
                (path) => {
                    Commerce.Instance.Waiting = false;
                    // A null or empty path means the dialog was cancelled, and the current cover
                    // is kept.
                    if (string.IsNullOrEmpty(path)) return;
                    byte[] imageByte = LoadImageData(path);
                    Texture2D tex = CreateArtworkFromBytes(imageByte);
                    // Whatever format the file had, the stored cover is the texture re-encoded as
                    // JPEG.
                    currentCoverURI = ImageToBase64String(tex);
                    artworkImage.texture = tex;
                    artworkImage.gameObject.SetActive(true);
                    emptyArtwork.SetActive(false);
                    // A new cover notifies without checking shouldUpdateFieldChanges.
                    if (OnFieldChanged != null)
                        OnFieldChanged();
                }
            );
        }

        private byte[] LoadImageData(string path)
        {
            return File.ReadAllBytes(path);
        }

        private Texture2D CreateArtworkFromBytes(byte[] imageData)
        {
            // The 0x0 size is only initial, because LoadImage resizes the texture to the decoded
            // image.
            Texture2D tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            tex.LoadImage(imageData);
            return tex;
        }

        private string ImageToBase64String(Texture2D  texture)
        {
            return Convert.ToBase64String(texture.EncodeToJPG());
        }

        private byte[] Base64StringToBytes(string b64_string)
        {
            return Convert.FromBase64String(b64_string);
        }

        /// <summary>
        /// Writes the form into an existing collection in place. Genre and language come from the
        /// visible caption text rather than the option index, and the cover is not touched.
        /// </summary>
        public void UpdateCollection(Collection collection)
        {
            collection.Name = albumNameInputField.text;
            collection.CollectionArtists = directorInputField.text;
            collection.Genre = genreDropdown.captionText.text; 
            collection.YearPublished = yearInputField.text;
            collection.Language = languageDropdown.captionText.text;
        }

        /// <summary>
        /// Builds a new collection from the form, including the cover string. Its Id keeps the
        /// default value, and callers set it when saving an existing album.
        /// </summary>
        public Collection GetDataAsCollection()
        {
            Collection collection = new Collection();

            collection.Name = albumNameInputField.text;
            collection.CollectionArtists = directorInputField.text;
            collection.Genre = genreDropdown.captionText.text;
            collection.YearPublished = yearInputField.text;
            collection.Language = languageDropdown.captionText.text;
            collection.AlbumArt = currentCoverURI;

            return collection;
        }

        /// <summary>
        /// Clears the text fields, selects the first option of each dropdown, then removes the
        /// cover.
        /// </summary>
        public void ClearFields()
        {
            albumNameInputField.text = "";
            directorInputField.text = "";
            genreDropdown.value = 0;
            languageDropdown .value = 0;
            yearInputField.text = "";

            ButtonDeleteArtwork();
        }

        /// <summary>
        /// Writes the text fields, then the dropdowns via SelectOption, with change notifications
        /// off for all of them.
        /// </summary>
        public void SetData(Collection collection) 
        {
            shouldUpdateFieldChanges = false;
            yearInputField.text = collection.YearPublished;
            albumNameInputField.text = collection.Name;
            directorInputField.text = collection.CollectionArtists;

            //search gere option in genrelist
            SelectOption(genreDropdown, collection.Genre);

            //search language option in languages list
            SelectOption(languageDropdown, collection.Language);

            shouldUpdateFieldChanges = true;

            //load albumArt
            if (!string.IsNullOrEmpty(collection.AlbumArt) && collection.AlbumArt.Contains("http"))
            {
                Commerce.Instance.Waiting = true;
                Commerce.Instance.Session.TryDownloadImage(collection.AlbumArt, (result, tex) =>
                {
                    Commerce.Instance.Waiting = false;
                    if (result)
                    {
                        artworkImage.texture = tex;
                        artworkImage.gameObject.SetActive(true);
                        emptyArtwork.SetActive(false);
                    }
                    else
                    {
                        artworkImage.gameObject.SetActive(false);
                        emptyArtwork.SetActive(true);
                    }
                });
            }            
        }
    }
}
