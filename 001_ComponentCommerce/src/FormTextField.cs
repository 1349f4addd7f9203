using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// A text field of a registration form page. valueField follows what is typed and each change
    /// is told through onTextChanged; onFieldError shows a message under the field (an empty
    /// message hides it).
    /// </summary>
    public class FormTextField : FormField
    {
        public FormInputs formFieldType;
        public bool isRequiredField;

        [NonSerialized] public string valueField = string.Empty;
        [NonSerialized] public bool isShowingError;

        public Action<string> onFieldError;
        public Action<FormTextField, string> onTextChanged;

        [SerializeField] private InputField inputField;
        [SerializeField] private Text errorLabel;

        public override FormInputs FieldType => formFieldType;

        private void Awake()
        {
            onFieldError = ShowError;
            valueField = inputField.text;
            inputField.onValueChanged.AddListener(TextChanged);
        }

        private void TextChanged(string value)
        {
            valueField = value;
            onTextChanged?.Invoke(this, value);
        }

        private void ShowError(string error)
        {
            errorLabel.text = error;
            errorLabel.gameObject.SetActive(!string.IsNullOrEmpty(error));
        }
    }
}
