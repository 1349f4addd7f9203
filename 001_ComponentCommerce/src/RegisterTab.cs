/*
 * Drives the registration tab of the login flow. It wires the upload and remove buttons, reads
 * every input into a RegistrationData, and passes that to the login controller's
 * TryRegistrationEnd with two callbacks: one for local validation errors and one for server
 * results. Photo and document picks go through the file dialog, are read from disk and kept as
 * Base64 text. The photo goes in uploadPhoto and documents go in UploadedFiles, one entry per
 * slot. Server error codes become per-field messages, shown in descending form-number order. A
 * successful submit clears the form, and hiding the tab clears the email that was set from
 * outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using File = System.IO.File;
using System.IO;
using Component_FileDialog;

namespace Component_Commerce
{
    /// <summary>
    /// Tab keyed by LoginController.Tabs, and TabId reports Register. Initialize attaches every
    /// upload and remove listener and hooks the country callback, so those buttons and the phone
    /// prefix do nothing until it has run.
    /// </summary>
    public class RegisterTab : Tab<LoginController.Tabs>
    {
        /// <summary>
        /// Maps a field to the server message it should show. It is emptied at the start of every
        /// web result, so messages never carry over between submits. Each field is added at most
        /// once per result, which keeps Dictionary.Add from meeting a duplicate key.
        /// </summary>
        private Dictionary<InputFieldWithError, string> dictCallWebResultErrors = new Dictionary<InputFieldWithError, string>();
        /// <summary>
        /// Documents picked for the three file slots. Each entry's file_guid holds the slot's
        /// FormInputs name, for example UPLOAD_FILE2_FIELD, and that tag is how a slot's entry is
        /// found again to replace or remove it.
        /// </summary>
        private List<RegistrationData.JsonFiles> UploadedFiles = new List<RegistrationData.JsonFiles>();
        
        #region Inspector Variables
        [SerializeField] RawImage artworkImage;
        [SerializeField] GameObject emptyArtworkGameObject;
        [SerializeField] InputFieldWithError nameInputField;
        [SerializeField] InputFieldWithError lastNameInputField;
        [SerializeField] InputFieldWithError passwordInputField;
        [SerializeField] InputFieldWithError repeatPasswordInputField;
        [SerializeField] InputFieldWithError Address1InputField;
        [SerializeField] InputField Address2InputField;
        [SerializeField] InputFieldWithError cityInputField;
        [SerializeField] InputFieldWithError stateAddressInputField;
        [SerializeField] InputFieldWithError zipCodeInputField;
        [SerializeField] AddressRegistrationField addressRegistration;
        [SerializeField] InputField prefixPhoneNumberInputField;
        [SerializeField] InputFieldWithError phoneNumberInputField;
        [SerializeField] Button ButtonPhotoUpload;
        [SerializeField] InputField backgroundInputField;
        [SerializeField] InputField linkedinLinkInputField;
        [SerializeField] Toggle IsApplyingForTeacher;
        [SerializeField] Toggle IsApplyingForProducer;

        #region Upload Data

        /// <summary>
        /// Base64 JPEG of the chosen profile photo. It is null when no photo was chosen or after
        /// DeleteArtwork, and it is copied into RegistrationData.Photo at submit.
        /// </summary>
        string uploadPhoto;

        [SerializeField] InputField portfolioLink1InputField; 
        [SerializeField] InputField portfolioLink2InputField; 
        [SerializeField] InputField portfolioLink3InputField;
        [SerializeField] InputField file1InputField; 
        [SerializeField] InputField file2InputField; 
        [SerializeField] InputField file3InputField;

        [SerializeField] Button RemoveButtonFile1; 
        [SerializeField] Button RemoveButtonFile2; 
        [SerializeField] Button RemoveButtonFile3;

        [SerializeField] Button ButtonFile1; 
        [SerializeField] Button ButtonFile2; 
        [SerializeField] Button ButtonFile3;

        #endregion
        #endregion

        /// <summary>
        /// Set from outside before the tab is shown. Only this class reads it, when building
        /// RegistrationData, and OnDidHide sets it back to null.
        /// </summary>
        public string Email { private get; set; }

        public override void Initialize()
        {
            InitializeUploadButtons();
            InitializeAdress();
        }

        private void InitializeUploadButtons() {
            // The photo button offers images only, while the three file slots also accept pdf and
            // docx. Each lambda captures its own slot constant, so one handler serves all four
            // buttons.
            ButtonPhotoUpload.onClick.AddListener(() => { ButtonUploadFile(FormInputs.UPLOAD_PHOTO_FIELD); });
            ButtonFile1.onClick.AddListener(() => { ButtonUploadFile(FormInputs.UPLOAD_FILE1_FIELD, true, true); });
            ButtonFile2.onClick.AddListener(() => { ButtonUploadFile(FormInputs.UPLOAD_FILE2_FIELD, true, true); });
            ButtonFile3.onClick.AddListener(() => { ButtonUploadFile(FormInputs.UPLOAD_FILE3_FIELD, true, true); });

            RemoveButtonFile1.onClick.AddListener(() => { RemoveFile(FormInputs.UPLOAD_FILE1_FIELD); });
            RemoveButtonFile2.onClick.AddListener(() => { RemoveFile(FormInputs.UPLOAD_FILE2_FIELD); });
            RemoveButtonFile3.onClick.AddListener(() => { RemoveFile(FormInputs.UPLOAD_FILE3_FIELD); });

            // Remove buttons start hidden and are shown only once a file lands in their slot.
            RemoveButtonFile1.gameObject.SetActive(false);
            RemoveButtonFile2.gameObject.SetActive(false);
            RemoveButtonFile3.gameObject.SetActive(false);
        }

        private void InitializeAdress() {
            addressRegistration.Initialize();
            // Country changes come back through HandleCountryChanged, which fills the phone prefix
            // field.
            addressRegistration.onChangedCountry = HandleCountryChanged;
        }

        /// <summary>
        /// Resets the form after a successful registration: text fields, toggles, file names,
        /// uploaded entries, address selection and photo. prefixPhoneNumberInputField and Email are
        /// not touched here.
        /// </summary>
        private void ClearAllFields()
        {
            nameInputField.Text = string.Empty;
            lastNameInputField.Text = string.Empty;
            passwordInputField.Text = string.Empty;
            repeatPasswordInputField.Text = string.Empty;
            Address1InputField.Text = string.Empty;
            cityInputField.Text = string.Empty;
            stateAddressInputField.Text = string.Empty;
            zipCodeInputField.Text = string.Empty;
            phoneNumberInputField.Text = string.Empty;
            portfolioLink1InputField.text = string.Empty;
            portfolioLink2InputField.text = string.Empty;
            portfolioLink3InputField.text = string.Empty;
            RemoveButtonFile1.gameObject.SetActive(false);
            RemoveButtonFile2.gameObject.SetActive(false);
            RemoveButtonFile3.gameObject.SetActive(false);
            IsApplyingForTeacher.isOn = false;
            IsApplyingForProducer.isOn = false;
            Address2InputField.text = string.Empty;
            backgroundInputField.text = string.Empty;
            linkedinLinkInputField.text = string.Empty;
            file1InputField.text = string.Empty;
            file2InputField.text = string.Empty;
            file3InputField.text = string.Empty;
            UploadedFiles.Clear();
            addressRegistration.Reset();
            // DeleteArtwork also nulls uploadPhoto, so the next submit carries no photo.
            DeleteArtwork();
        }

        /// <summary>
        /// Reads the file as an image and re-encodes it as JPEG in Base64. The same path is used
        /// for pdf and docx picks; a file that does not decode as an image is sent as its raw
        /// bytes in Base64.
        /// </summary>
        private string GetFileContent(string p_path)
        {
            byte[] fileContent = File.ReadAllBytes(p_path);
            var texture2D = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            // A picked PNG decodes here and is re-encoded, so it reaches the server as JPEG bytes
            // while its JsonFiles entry keeps the .png extension taken from FileInfo.
            if (!texture2D.LoadImage(fileContent))
                return Convert.ToBase64String(fileContent);
            return Convert.ToBase64String(texture2D.EncodeToJPG());
        }

        /// <summary>
        /// Swaps the empty placeholder for the picked image and keeps a Base64 JPEG copy in
        /// uploadPhoto for submit. The photo slot's dialog offers only jpg, jpeg and png.
        /// </summary>
        private void LoadUploadedPhoto(string p_path) {
            byte[] fileContent = File.ReadAllBytes(p_path);
            var texture2D = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            texture2D.LoadImage(fileContent);
            artworkImage.texture = texture2D;
            artworkImage.gameObject.SetActive(true);
            emptyArtworkGameObject.SetActive(false);
            var bin = texture2D.EncodeToJPG();
            uploadPhoto = Convert.ToBase64String(bin);
        }

        /// <summary>
        /// Null means there are no local errors to show, so it returns at once; otherwise each
        /// listed error raises the warning on its field.
        /// </summary>
        private void ShowRegistrationErrors(LoginController.RegisterErrors[] result)
        {
            if (result == null)
            {
                return;
            }

            CheckRegistrationErrors(result);
        }
        
        /// <summary>
        /// Only turns warnings on; a field not named in result keeps whatever warning state it
        /// already had. For example, {EmptyCity, EmptyZipCode} flags exactly the city and zip
        /// fields.
        /// </summary>
        void CheckRegistrationErrors(LoginController.RegisterErrors[] result)
        {
            if (result.Contains(LoginController.RegisterErrors.EmptyFirstName))
            {
                nameInputField.ShowWarning = true;
            }

            if (result.Contains(LoginController.RegisterErrors.EmptyLastName))
            {
                lastNameInputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyPassword))
            {
                passwordInputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyConfirmPassword))
            {
                repeatPasswordInputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyAddress1))
            {
                Address1InputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyCity))
            {
                cityInputField.ShowWarning = true;
            }

            if (result.Contains(LoginController.RegisterErrors.EmptyState))
            {
                stateAddressInputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyZipCode))
            {
                zipCodeInputField.ShowWarning = true;
            }
            
            if (result.Contains(LoginController.RegisterErrors.EmptyPhoneNumber))
            {
                phoneNumberInputField.ShowWarning = true;
            }
        }

        private void ShowWebRequestResultErrors(WebResults.WebResponseType[] result)
        {
            if (result == null)
            {
                return;
            }

            CheckWebResultsRegistrationErrors(result);
        }

        /// <summary>
        /// Maps server response codes to field messages. Two codes have no field: an invalid
        /// country code is only logged, and a network problem opens the shared network popup
        /// instead of marking a field.
        /// </summary>
        void CheckWebResultsRegistrationErrors(WebResults.WebResponseType[] result)
        {
            dictCallWebResultErrors.Clear();

            if (result.Contains(WebResults.WebResponseType.FIRSTNAME_EMPTY))
            {
                dictCallWebResultErrors.Add(nameInputField, "first name is empty");
            }

            if (result.Contains(WebResults.WebResponseType.LASTNAME_EMPTY))
            {
                dictCallWebResultErrors.Add(lastNameInputField, "last name is empty");
            }
            
            if (result.Contains(WebResults.WebResponseType.INVALID_PASSWORD))
            {
                // One invalid-password code marks both password fields with the same message.
                dictCallWebResultErrors.Add(passwordInputField, "invalid password");
                dictCallWebResultErrors.Add(repeatPasswordInputField, "invalid password");
            }

            if (result.Contains(WebResults.WebResponseType.INVALID_COUNTRY_CODE))
            {
                Debug.Log("INVALID COUNTRY CODE");
            }

            if (result.Contains(WebResults.WebResponseType.INVALID_ADDRESS))
            {
                dictCallWebResultErrors.Add(Address1InputField,"invalid address");
            }
            
            if (result.Contains(WebResults.WebResponseType.INVALID_CITY))
            {
                dictCallWebResultErrors.Add(cityInputField, "invalid city");
            }

            if (result.Contains(WebResults.WebResponseType.INVALID_STATE))
            {
                dictCallWebResultErrors.Add(stateAddressInputField, "invalid state");
            }

            if (result.Contains(WebResults.WebResponseType.INVALID_ZIPCODE))
            {
                dictCallWebResultErrors.Add(zipCodeInputField, "invalid zipcode");
            }

            if (result.Contains(WebResults.WebResponseType.INVALID_PHONE_NUMBER))
            {
                dictCallWebResultErrors.Add(phoneNumberInputField, "invalid phone number");
            }

            if (result.Contains(WebResults.WebResponseType.NETWORK_PROBLEM))
            {
                Commerce.Instance.ShowPopupNetworkProblem(null);
            }

            // Messages are shown highest form number first, so the field on the lowest-numbered
            // screen is handled last. For example, a zip error on form 2 is shown before a
            // first-name error on form 0. myParentFormNumber is the index that
            // RegistrationFormScreen.Initialize assigned.
            foreach (var item in dictCallWebResultErrors.OrderByDescending(f => f.Key.myParentFormNumber))
            {
                item.Key.ShowWebError(item.Value);
            }
        }
        
        /// <summary>
        /// Snapshot of the form for the controller. Country and phone prefix come from the address
        /// component, not from prefixPhoneNumberInputField, and honorific and preferred language
        /// are always empty. UploadedFiles.ToArray gives the request its own array, so later slot
        /// edits do not change it.
        /// </summary>
        private RegistrationData GetRegistrationData()
        {
            return new RegistrationData
            {
                Honorific = string.Empty,
                PreferredLanguage = string.Empty,
                Email = Email,
                FirstName = nameInputField.Text,
                LastName = lastNameInputField.Text,
                Password = passwordInputField.Text,
                RepeatPassword = repeatPasswordInputField.Text,
                Country = addressRegistration.CountryIso2,
                Address1 = Address1InputField.Text,
                Address2 = Address2InputField.text,
                City = cityInputField.Text,
                State = stateAddressInputField.Text,
                ZipCode = zipCodeInputField.Text,
                PrefixPhoneNumber = addressRegistration.AreaCode,
                PhoneNumber = phoneNumberInputField.Text,
                Background = backgroundInputField.text,
                Work = linkedinLinkInputField.text,
                PortfolioLink1 = portfolioLink1InputField.text,
                PortfolioLink2 = portfolioLink2InputField.text,
                PortfolioLink3 = portfolioLink3InputField.text,
                IsTeacher = IsApplyingForTeacher.isOn,
                Photo = uploadPhoto,
                UploadedFiles = UploadedFiles.ToArray()
            };
        }

        /// <summary>
        /// Only a valid country updates the prefix field and clears the phone warning; an invalid
        /// one leaves both as they were.
        /// </summary>
        private void HandleCountryChanged(bool isValid, string p_areaCode) {
            if (isValid) {
                prefixPhoneNumberInputField.text = p_areaCode;
                phoneNumberInputField.ShowWarning = false;
            }
        }

        public override LoginController.Tabs TabId { get { return LoginController.Tabs.Register; } }

        #region UserActions

        /// <summary>
        /// Asks for confirmation before returning to login through the controller's GotoLogin; the
        /// form is not cleared on this path.
        /// </summary>
        [UsedImplicitly]
        public void ButtonCancel()
        {
            Commerce.Instance.MessageBox.Show("Confirm",
                "",
                "Are you sure you want to leave registration?",
                "", "Leave", "Cancel", true, false, () => Commerce.Instance.LoginController.GotoLogin());
        }

        /// <summary>The form's submit button, whose call carries no callback.</summary>
        [UsedImplicitly]
        public void ButtonSubmit()
        {
            ButtonSubmit(null);
        }

        /// <summary>
        /// Sets the global waiting flag and passes the form to TryRegistrationEnd, and both
        /// callbacks clear the flag. The first receives local validation errors. The second
        /// receives server codes, where null means success: the fields are cleared and the optional
        /// callback gets true. Any other result shows the codes, and the callback gets false.
        /// </summary>
        [UsedImplicitly]
        public void ButtonSubmit(Action<bool> callback)
        {
            ShowRegistrationErrors(null);
            Commerce.Instance.Waiting = true;

            Commerce.Instance.LoginController.TryRegistrationEnd(
                GetRegistrationData(),
                errors =>
                {
                    Commerce.Instance.Waiting = false;
                    ShowRegistrationErrors(errors);
                },
                webErrors =>
                {
                    if (webErrors == null)
                    {
                        ClearAllFields();
                    }

                    Commerce.Instance.Waiting = false;
                    ShowWebRequestResultErrors(webErrors);
                    callback?.Invoke(webErrors == null);
                }
            );
        }

        /// <summary>
        /// Confirmation wrapper around DeleteArtwork; the empty action is passed as the message
        /// box's second callback.
        /// </summary>
        public void ButtonDeleteArtwork()
        {
            Commerce.Instance.MessageBox.Show("Remove photo", default, "Are you sure you want to remove the current photo?", default, "Yes", "No", true, false, DeleteArtwork, () => { });
        }

        private void DeleteArtwork()
        {
            artworkImage.gameObject.SetActive(false);
            emptyArtworkGameObject.SetActive(true);
            uploadPhoto = null;
        }

        /// <summary>
        /// Hides the slot's remove button, blanks its name and drops its tagged entry. A slot with
        /// no entry is left as it was, since RemoveAll then matches nothing.
        /// </summary>
        void RemoveFile(FormInputs fieldType)
        {
            EnableRemoveButton(fieldType, false);
            SetFileText(fieldType, string.Empty);
            UploadedFiles.RemoveAll(file => file.file_guid == fieldType.ToString());
        }

        /// <summary>
        /// UPLOAD_PHOTO_FIELD has no remove button here; the photo is cleared through
        /// ButtonDeleteArtwork instead.
        /// </summary>
        private void EnableRemoveButton(FormInputs fieldType, bool enable) {
            switch (fieldType) {
                case FormInputs.UPLOAD_PHOTO_FIELD:
                    break;
                case FormInputs.UPLOAD_FILE1_FIELD:
                    RemoveButtonFile1.gameObject.SetActive(enable);
                    break;
                case FormInputs.UPLOAD_FILE2_FIELD:
                    RemoveButtonFile2.gameObject.SetActive(enable);
                    break;
                case FormInputs.UPLOAD_FILE3_FIELD:
                    RemoveButtonFile3.gameObject.SetActive(enable);
                    break;
            }
            return;
        }

        /// <summary>
        /// Shows a slot's file name and sets the LayoutElement flexibleWidth of its text to 10 when
        /// a name is present, or 0 when blank. The name therefore takes spare row width only while
        /// it has text. The photo slot shows no name.
        /// </summary>
        private void SetFileText(FormInputs fieldType, string text)
        {
            float fileNameFlexibleWidth = string.IsNullOrEmpty(text) ? 0 : 10;

            switch (fieldType) {
                case FormInputs.UPLOAD_PHOTO_FIELD:
                    break;
                case FormInputs.UPLOAD_FILE1_FIELD:
                    file1InputField.text = text;
                    file1InputField.textComponent.GetComponent<LayoutElement>().flexibleWidth = fileNameFlexibleWidth;
                    break;
                case FormInputs.UPLOAD_FILE2_FIELD:
                    file2InputField.text = text;
                    file2InputField.textComponent.GetComponent<LayoutElement>().flexibleWidth = fileNameFlexibleWidth;
                    break;
                case FormInputs.UPLOAD_FILE3_FIELD:
                    file3InputField.text = text;
                    file3InputField.textComponent.GetComponent<LayoutElement>().flexibleWidth = fileNameFlexibleWidth;
                    break;
            }
        }

        /// <summary>
        /// Opens the single-file dialog for one slot; extensions that are not accepted stay in the
        /// array as empty strings. Waiting stays on until the dialog reports back, and a null or
        /// empty path changes nothing.
        /// </summary>
        void ButtonUploadFile(FormInputs fieldType, bool acceptPdf = false, bool acceptDoc = false) {
            string[] extensions = new string[] { "jpg", "jpeg", "png", acceptPdf ? "pdf" : string.Empty, acceptDoc ? "docx" : string.Empty };

            Commerce.Instance.Waiting = true;
            FileDialog.OpenSingleFile("Upload ArtWork", default, extensions, "Upload", (string path) =>
            {
                Commerce.Instance.Waiting = false;
                if (!string.IsNullOrEmpty(path)) {
                    if (fieldType == FormInputs.UPLOAD_PHOTO_FIELD) {
                        LoadUploadedPhoto(path);
                    }
                    else {
                        FileInfo fileInfo = new FileInfo(path);
                        // The slot's FormInputs name becomes file_guid, and description is always
                        // a question mark.
                        RegistrationData.JsonFiles json = new RegistrationData.JsonFiles {
                            title = fileInfo.Name,
                            extension = fileInfo.Extension,
                            file_guid = fieldType.ToString(),
                            description = "?",
                            content = GetFileContent(path)
                        };
                        EnableRemoveButton(fieldType, true);
                        SetFileText(fieldType, fileInfo.Name);
                        // Picking again for a filled slot replaces the entry with the same tag.
                        UploadedFiles.RemoveAll(file => file.file_guid == fieldType.ToString());
                        UploadedFiles.Add(json);
                    }
                }
            });
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Drops the email so the next showing needs it set again.
        /// </summary>
        public override void OnDidHide()
        {
            Email = null;
        }

        /// <summary>
        /// Puts keyboard focus on the first-name input each time the tab opens.
        /// </summary>
        public override void OnWillShow()
        {
            ShowRegistrationErrors(null);
            Commerce.Instance.Focus(nameInputField.InputField);
        }
        #endregion
    }
}
