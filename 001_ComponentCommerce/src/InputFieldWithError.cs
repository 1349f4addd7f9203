using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    /// <summary>
    /// An input field of the registration form with its warning mark and the error text the server
    /// gave for it. myParentFormNumber is the form page the field is on.
    /// </summary>
    public class InputFieldWithError : MonoBehaviour
    {
        [SerializeField] private InputField inputField;
        [SerializeField] private GameObject warning;
        [SerializeField] private Text errorLabel;

        public int myParentFormNumber;

        /// <summary>Told the form page of a field that got a server error, so the form can go there.</summary>
        public Action<int> onWebErrorCallback;

        public InputField InputField => inputField;

        public string Text
        {
            get => inputField.text;
            set => inputField.text = value;
        }

        /// <summary>Shows or hides the warning mark; hiding it also hides the error text.</summary>
        public bool ShowWarning
        {
            set
            {
                warning.SetActive(value);
                if (!value)
                {
                    errorLabel.gameObject.SetActive(false);
                }
            }
        }

        public void ShowWebError(string message)
        {
            errorLabel.text = message;
            errorLabel.gameObject.SetActive(true);
            warning.SetActive(true);
            onWebErrorCallback?.Invoke(myParentFormNumber);
        }
    }
}
