/*
 * Edits the metadata of the editor's current SongPackage through a form of input fields,
 * dropdowns, a premium toggle, a tag toggle group and an artwork picker. Show copies the package's
 * values into the controls, and each UI callback writes one edited value back into
 * SongPackage.MetaData. The shared ignoreChanges flag is raised while the code fills controls
 * itself, because setting text, isOn or dropdown values raises the same change events; those
 * callbacks then return early. Genre and language options must be supplied through SetGenres and
 * SetLanguages, and tag options through SetTags, before Show, since matching and tag filtering
 * depend on them.
 */
using Component_FileDialog;
using Component_MnkEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Component_DorderiaEditor
{
    public class MetadataTab : TabPage
    {
        [SerializeField]
        private RawImage artworkImage;

        [SerializeField]
        private InputField directorInputField;

        [SerializeField]
        private GameObject emptyArtworkGameObject;

        [SerializeField]
        private Dropdown genreDropdown;

        /// <summary>
        /// True while the form is filled by code. Every change callback checks it so that filling
        /// controls does not write their values back into the package.
        /// </summary>
        private bool ignoreChanges;

        [SerializeField]
        private Dropdown languageDropdown;

        [SerializeField]
        private InputField lyricistInputField;

        [SerializeField]
        private InputField movieInputField;

        [SerializeField]
        private InputField nameInputField;

        [SerializeField]
        private InputField newGenreInputField;

        [SerializeField]
        private CanvasGroup newGenreLine;

        [SerializeField]
        private Toggle premiumToggle;

        [SerializeField]
        private InputField producerInputField;

        [SerializeField]
        private InputField singerInputField;

        [SerializeField]
        private TagToggleGroup tagsToggleGroup;

        [SerializeField]
        private InputField yearInputField;

        public void ButtonDeleteArtwork()
        {
            // The package's cover is cleared only in the confirm callback. The thumbnail is then
            // rebuilt, which shows the empty-artwork placeholder.
            SongPackageEditor.MessageBox.Show
            (
                "Delete Artwork",
                null,
                "Are you sure you want to delete the current artwork?",
                null,
                "YES",
                "NO",
                true,
                false,
                () =>
                {
                    SongPackage.CoverBytes = null;
                    UpdateArtworkThumbnail();
                },
                null
            );
        }

        public void ButtonUploadArtwork()
        {
            // The callback gets the chosen path. An empty path, such as from a cancelled dialog,
            // leaves the current artwork untouched.
            DorderiaEditorFileDialog.OpenSingleFile
            (
                "Import Artwork",
                null,
                new[]
                {
                    "jpg", "jpeg", "png"
                },
                "Import",
                path =>
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }

                    var bytes = System.IO.File.ReadAllBytes(path);
                    // The file is passed through TextureResizer.ResizeData with arguments 256, 256
                    // and 95, and its output replaces CoverBytes. The raw file bytes are not
                    // stored.
                    SongPackage.CoverBytes = TextureResizer.ResizeData(bytes, 256, 256, 95);
                    UpdateArtworkThumbnail();
                }
            );
        }

        public void DropdownGenreValueChanged(int value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            // UpdateNewGenreLine is called before the write. It always leaves the new-genre line
            // hidden, whichever option was picked.
            UpdateNewGenreLine();
            // The chosen option's text becomes the genre, including when the last option is
            // chosen.
            SongPackage.MetaData.Genre = genreDropdown.options[value].text;
        }

        public void DropdownLanguageValueChanged(int value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.Language = languageDropdown.options[value].text;
        }

        public override void Hide()
        {
            // Only deactivates the GameObject and does not call the base Hide.
            gameObject.SetActive(false);
        }

        public override void Initialize(SongPackageEditor editor)
        {
            base.Initialize(editor);
            // Tag toggles are routed into the package through InputFieldTagsValueChanged. The
            // event also fires when the Tags setter runs in UpdateFormData, so ignoreChanges is
            // what stops that call.
            tagsToggleGroup.Changed += InputFieldTagsValueChanged;
        }

        public void InputFieldDirectorValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.MusicDirector = value;
        }

        public void InputFieldLyricistValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.Lyricist = value;
        }

        public void InputFieldMovieValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.MovieName = value;
        }

        public void InputFieldNameValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.SongName = value;
        }

        public void InputFieldNewGenreValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            // Typed text in the new-genre field replaces the genre directly, overriding any
            // dropdown choice.
            SongPackage.MetaData.Genre = value;
        }

        public void InputFieldProducerValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.ProducerName = value;
        }

        public void InputFieldSingerValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.Artist = value;
        }

        public void InputFieldTagsValueChanged()
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            // The group's current tag list is passed as it is. The group only holds tags that are
            // among its options.
            SongPackage.MetaData.SetTags(tagsToggleGroup.Tags);
        }

        public void InputFieldYearValueChanged(string value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.Year = value;
        }

        public void SetGenres(System.Collections.Generic.IEnumerable<string> values)
        {
            // The list is rebuilt from scratch, and the last entry is treated as the fallback for
            // genres that are not listed.
            genreDropdown.options.Clear();

            foreach (var value in values)
            {
                genreDropdown.options.Add(new Dropdown.OptionData(value));
            }

            // The flag is raised so that the selection made below does not write a genre back
            // through DropdownGenreValueChanged.
            ignoreChanges = true;
            SelectOptionFromGenreDropdown();
            ignoreChanges = false;
        }

        public void SetLanguages(System.Collections.Generic.IEnumerable<string> values)
        {
            languageDropdown.options.Clear();

            foreach (var value in values)
            {
                languageDropdown.options.Add(new Dropdown.OptionData(value));
            }

            // Ensures at least one option exists, so the fallback index options.Count - 1 points
            // at a real entry.
            if (languageDropdown.options.Count == 0)
            {
                languageDropdown.options.Add(new Dropdown.OptionData("Other"));
            }

            ignoreChanges = true;
            SelectOptionFromLanguageDropdown();
            ignoreChanges = false;
        }

        public void SetTags(System.Collections.Generic.IEnumerable<string> values)
        {
            // Must run before Show, because the group drops any assigned tag that is not one of
            // these options.
            tagsToggleGroup.SetOptions(values);
        }

        public override void Show()
        {
            base.Show();
            // The form is filled before the artwork. Both read the current SongPackage, which the
            // base Show presumably sets up.
            UpdateFormData();
            UpdateArtworkThumbnail();
        }

        public void TogglePremiumValueChanged(bool value)
        {
            if (SongPackage == null || ignoreChanges)
            {
                return;
            }

            SongPackage.MetaData.IsPremium = value;
        }

        private void DestroyArtworkTexture()
        {
            // Textures built in UpdateArtworkThumbnail are Unity objects that must be destroyed
            // explicitly. The RawImage reference is cleared first so it never points at a
            // destroyed texture.
            if (artworkImage.texture != null)
            {
                var texture = artworkImage.texture;
                artworkImage.texture = null;
                Destroy(texture);
            }
        }

        private void SelectOptionFromGenreDropdown()
        {
            var options = genreDropdown.options;
            // The last option is the fallback. For example, with options [Pop, Rock, Other], an
            // unknown genre selects index 2.
            var otherOptionIndex = options.Count - 1;

            if (SongPackage == null)
            {
                genreDropdown.value = otherOptionIndex;
                return;
            }

            // The genre is matched by exact, case-sensitive text. For a genre of "Jazz" that is
            // not listed, the fallback is selected and "Jazz" is placed in the new-genre field.
            // For a listed genre, that field is emptied.
            var index = options.FindIndex(o => o.text == SongPackage.MetaData.Genre);
            genreDropdown.value = index != -1 ? index : otherOptionIndex;
            newGenreInputField.text = index == -1 ? SongPackage.MetaData.Genre : string.Empty;
            UpdateNewGenreLine();
        }

        private void SelectOptionFromLanguageDropdown()
        {
            var options = languageDropdown.options;
            var otherOptionIndex = options.Count - 1;

            if (SongPackage == null)
            {
                languageDropdown.value = otherOptionIndex;
                return;
            }

            var index = options.FindIndex(o => o.text == SongPackage.MetaData.Language);

            // An unlisted language is overwritten in the package with "Hindi", which the dropdown
            // then shows (the last option when "Hindi" is unlisted too). This write happens even
            // during ignoreChanges.
            if (index == -1)
            {
                SongPackage.MetaData.Language = "Hindi";
                index = options.FindIndex(o => o.text == SongPackage.MetaData.Language);
            }
            languageDropdown.value = index != -1 ? index : otherOptionIndex;
        }

        private void UpdateArtworkThumbnail()
        {
            // Any previous texture is destroyed first, so each refresh leaves at most one texture
            // held by the RawImage.
            DestroyArtworkTexture();

            if (SongPackage != null && SongPackage.CoverBytes != null)
            {
                // The 0x0 size is a placeholder. LoadImage resizes the texture to the decoded
                // image, and its true argument makes the pixel data non-readable after upload.
                var texture2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                texture2d.LoadImage(SongPackage.CoverBytes, true);
                artworkImage.texture = texture2d;
                // Exactly one of the artwork image and the placeholder is active at any time.
                artworkImage.gameObject.SetActive(true);
                emptyArtworkGameObject.SetActive(false);
            }
            else
            {
                artworkImage.gameObject.SetActive(false);
                emptyArtworkGameObject.SetActive(true);
            }
        }

        private void UpdateFormData()
        {
            // With no package loaded the controls keep whatever they showed before.
            if (SongPackage == null)
            {
                return;
            }

            ignoreChanges = true;
            nameInputField.text = SongPackage.MetaData.SongName;
            lyricistInputField.text = SongPackage.MetaData.Lyricist;
            singerInputField.text = SongPackage.MetaData.Artist;
            directorInputField.text = SongPackage.MetaData.MusicDirector;
            movieInputField.text = SongPackage.MetaData.MovieName;
            yearInputField.text = SongPackage.MetaData.Year;
            producerInputField.text = SongPackage.MetaData.ProducerName;
            // Assigning tags also raises the group's Changed event, which is ignored here. Tags
            // not among the group's options are dropped from the display only.
            tagsToggleGroup.Tags = SongPackage.MetaData.Tags;
            premiumToggle.isOn = SongPackage.MetaData.IsPremium;
            // Language is selected before genre. Language selection can rewrite the package's
            // language, as its own comment explains.
            SelectOptionFromLanguageDropdown();
            SelectOptionFromGenreDropdown();
            ignoreChanges = false;
        }

        private void UpdateNewGenreLine()
        {
            // Because interactable is fixed at false, the line is always transparent and ignores
            // clicks and raycasts.
            var interactable = false;
            newGenreLine.interactable = interactable;
            newGenreLine.blocksRaycasts = interactable;
            newGenreLine.alpha = interactable ? 1f : 0f;
        }
    }
}
