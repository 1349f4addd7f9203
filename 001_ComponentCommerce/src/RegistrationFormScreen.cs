/*
 * Manages one screen of the multi-screen registration form. Initialize gathers the text fields,
 * error-capable inputs, toggles and country autocomplete beneath it, stamps each input with the
 * screen's index, and routes field events out through three public Action hooks.
 * ValidateRequiredFields checks the field just edited against its own rules, then checks the whole
 * screen. The screen-wide checks require at least one account-type toggle on and every required
 * text field filled and free of errors. The password and country helpers look up sibling fields by
 * their FormInputs type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

namespace Component_Commerce
{
    public class RegistrationFormScreen : MonoBehaviour
    {

        List<InputFieldWithError> listInputFieldWithError = new List<InputFieldWithError>();
        List<FormTextField> listFormTextFields = new List<FormTextField>();
        List<FormToggleField> listToggleFields = new List<FormToggleField>();

        AutocompleteData countryField;

        /// <summary>
        /// Must run before ValidateRequiredFields, which reads the cached lists. Text fields and
        /// inputs are collected including inactive children, but toggles only from active ones,
        /// since GetComponentsInChildren excludes inactive objects by default.
        /// </summary>
        public void Initialize(int p_index) {
            listFormTextFields = GetComponentsInChildren<FormTextField>(true).ToList();
            listInputFieldWithError = GetComponentsInChildren<InputFieldWithError>(true).ToList();
            listToggleFields = GetComponentsInChildren<FormToggleField>().ToList();
            countryField = GetComponentInChildren<AutocompleteData>();

            ListenToFormFieldsEvents(p_index);
        }
                
        private void ShowError(FormTextField currentField, string error)
        {
            if (currentField.onFieldError != null)
            {
                currentField.onFieldError(error);
            }
        }

        /// <summary>
        /// Valid only when the autocomplete list holds the country field's current text; it sets or
        /// clears that field's error flag to match.
        /// </summary>
        private bool CheckCountry(FormTextField currentField) {
            var countryInputField = listFormTextFields.FirstOrDefault(f => f.formFieldType == FormInputs.COUNTRY_FIELD);
            if (!countryField.HasItem(countryInputField.valueField)) {
                countryInputField.isShowingError = true;
                ShowError(countryInputField, "Select a valid country.");
                return false;
            }
            countryInputField.isShowingError = false;
            return true;
        }

        /// <summary>
        /// Returns false if either toggle is missing from this screen; otherwise true when teacher
        /// or producer is on.
        /// </summary>
        private bool CheckUserTypeAccountIsValid(FormToggleField toggleField)
        {
            var isTeacherField = listToggleFields.FirstOrDefault(f => f.formFieldType == FormInputs.IS_TEACHER_FIELD);
            var isProducerField = listToggleFields.FirstOrDefault(f => f.formFieldType == FormInputs.IS_PRODUCER_FIELD);

            if (isTeacherField == null || isProducerField == null)
            {
                return false;
            }

            return isTeacherField.valueField || isProducerField.valueField;
        }

        /// <summary>
        /// Both passwords are required, and then the edited field is compared with the other one.
        /// For example, main "secret1" with repeat "secret2", while editing repeat, flags repeat
        /// with the mismatch message. A match clears the flags on both fields.
        /// </summary>
        private bool CheckPassword(FormTextField passwordField)
        {
            var repeatPasswordField = listFormTextFields.FirstOrDefault(f => f.formFieldType == FormInputs.REPEAT_PASSWORD_FIELD);
            var mainPasswordField = listFormTextFields.FirstOrDefault(f => f.formFieldType == FormInputs.MAIN_PASSWORD_FIELD);

            if (string.IsNullOrEmpty(mainPasswordField.valueField))
            {
                mainPasswordField.isShowingError = true;
                ShowError(mainPasswordField, "Required field");
                return false;
            }

            if (string.IsNullOrEmpty(repeatPasswordField.valueField))
            {
                repeatPasswordField.isShowingError = true;
                ShowError(repeatPasswordField, "Required field");
                return false;
            }
            
            var field = passwordField.formFieldType == FormInputs.MAIN_PASSWORD_FIELD ? repeatPasswordField.valueField : mainPasswordField.valueField;

            if (passwordField.valueField != field && field.Length > 0)
            {
                passwordField.isShowingError = true;
                ShowError(passwordField, "Passwords don't match");
                return false;
            }

            mainPasswordField.isShowingError = false;
            repeatPasswordField.isShowingError = false;
            return true;
        }

        /// <summary>
        /// Hooks set by the parent; each handler below forwards only when its hook is assigned.
        /// </summary>
        public Action<FormTextField, string> onTextChanged;
        public Action<FormToggleField, bool> onToggleChanged;
        public Action<int> onWebResultErrors;

        void ListenToFormFieldsEvents(int p_index)
        {
            for (int i = 0; i < listFormTextFields.Count; i++)
            {
                listFormTextFields[i].onTextChanged = HandleTextChanged;
            }

            for (int i = 0; i < listInputFieldWithError.Count; i++)
            {
                // Stores this screen's index so web errors can be ordered and reported by screen.
                listInputFieldWithError[i].myParentFormNumber = p_index;
                listInputFieldWithError[i].onWebErrorCallback = HandleWebResultErrors;
            }

            for (int i = 0; i < listToggleFields.Count; i++)
            {
                listToggleFields[i].onToggleChanged = HandleToggleChange;
            }
        }

        void HandleToggleChange(FormToggleField p_toggle, bool p_value)
        {
            if (onToggleChanged != null)
            {
                onToggleChanged(p_toggle, p_value);
            }
        }

        void HandleTextChanged(FormTextField p_field, string p_value)
        {
            if (onTextChanged != null)
            {
                onTextChanged(p_field, p_value);
            }
        }
        
        void HandleWebResultErrors(int p_parentFormIndex)
        {
            if (onWebResultErrors != null)
            {
                onWebResultErrors(p_parentFormIndex);
            }
        }

        /// <summary>
        /// A null formField skips the per-field checks and runs only the screen-wide ones. The type
        /// checks use exact GetType equality, so subclasses of the field types get no per-field
        /// check.
        /// </summary>
        public bool ValidateRequiredFields(FormField formField)
        {
            FormToggleField teacherField;
            FormTextField textField;

            if (formField != null)
            {
                if(formField.GetType() == typeof(FormToggleField))
                {
                    teacherField = formField as FormToggleField;
                    if (teacherField.FieldType == FormInputs.IS_PRODUCER_FIELD || teacherField.FieldType == FormInputs.IS_TEACHER_FIELD)
                    {
                        if (!CheckUserTypeAccountIsValid(teacherField))
                        {
                            return false;
                        }
                    }
                }

                if (formField.GetType() == typeof(FormTextField))
                {
                    textField = formField as FormTextField;
                    ShowError(textField, string.Empty);                

                    // An empty value returns false without setting isShowingError, and the
                    // screen-wide loop would fail it on emptiness alone.
                    if (string.IsNullOrEmpty(textField.valueField))
                    {
                        ShowError(textField, "");                
                        return false;
                    }
                    
                    textField.isShowingError = false;

                    if (textField.formFieldType == FormInputs.NAME_FIELD || textField.formFieldType == FormInputs.LAST_NAME_FIELD)
                    {
                        // Names need two or more characters: "Al" passes, "A" fails.
                        if (textField.valueField.Length < 2)
                        {
                            textField.isShowingError = true;
                            ShowError(textField, "The field should contain more than one letter");
                            return false;
                        }
                        textField.isShowingError = false;
                    }

                    if (textField.formFieldType == FormInputs.REPEAT_PASSWORD_FIELD || textField.formFieldType == FormInputs.MAIN_PASSWORD_FIELD)
                    {
                        // A password under 6 characters, such as "abc12", fails before the match
                        // check runs.
                        if (textField.valueField.Length < 6)
                        {
                            textField.isShowingError = true;
                            ShowError(textField, "The field should contain at least 6 digits");
                            return false;
                        }

                        textField.isShowingError = false;
                        if (!CheckPassword(textField))
                        {
                            return false;
                        }
                    }

                    if (textField.formFieldType == FormInputs.COUNTRY_FIELD) {
                        if (!CheckCountry(textField)) {
                            return false;
                        }
                    }
                    
                }              
            }

            // Screens without toggles skip this check; screens with toggles fail unless one
            // account type is chosen.
            if (listToggleFields.Count > 0)
            {
                if (!CheckUserTypeAccountIsValid(null))
                {
                    return false;
                }
            }

            // Each required field must be non-empty and not flagged, and the first failing one
            // ends the loop with false.
            var requiredFields = listFormTextFields.Where(f => f.isRequiredField).ToList();
            for (int i = 0; i < requiredFields.Count; i++)
            {
                FormTextField fieldText = requiredFields[i];
                if (string.IsNullOrEmpty(fieldText.valueField) || fieldText.isShowingError == true)
                {
                    return false;
                }
                fieldText.isShowingError = false;
            }

            return true;
        }

    }
}
