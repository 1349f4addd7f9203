/*
 * A reusable modal dialog. Show fills in the title, subtitle, content, footer and button labels,
 * hides each label or button whose text is null or empty, clears the optional input field, stores
 * the yes and no callbacks and activates the object. Both buttons deactivate the box before
 * running their callback, so a callback can call Show again to open a new message. InputFieldText
 * returns the last value passed to InputFieldValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
    public class MessageBox : MonoBehaviour
    {
        [SerializeField]
        private Text contentLabel;
        [SerializeField]
        private Text footerLabel;
        [SerializeField]
        private InputField inputField;
        /// <summary>
        /// Changes only through InputFieldValueChanged, so it follows the field only when that
        /// method is hooked to the field's change event.
        /// </summary>
        private String inputFieldText;
        [SerializeField]
        private GameObject noButton;
        private Action noCallback;
        [SerializeField]
        private Text noLabel;
        [SerializeField]
        private Text subtitleLabel;
        [SerializeField]
        private Text titleLabel;
        [SerializeField]
        private GameObject yesButton;
        private Action yesCallback;
        [SerializeField]
        private Text yesLabel;

        public string InputFieldText
        {
            get
            {
                return inputFieldText;
            }
        }

        public void ButtonNo()
        {
            this.ShowOrHide(false);

            if (this.noCallback != null)
                this.noCallback();
        }

        public void ButtonYes()
        {
            this.ShowOrHide(false);

            if (this.yesCallback != null)
                this.yesCallback();
        }

        public void Hide()
        {
            this.ShowOrHide(false);
        }

        public void InputFieldValueChanged(string value)
        {
            inputFieldText = value;
        }

        public void Show(String title, String subtitle, String content, String footer, String yesText, String noText, Boolean center, Boolean showInputField, Action yes, Action no)
        {
            this.titleLabel.text = title;
            this.titleLabel.gameObject.SetActive(!String.IsNullOrEmpty(title));

            this.subtitleLabel.text = subtitle;
            this.subtitleLabel.gameObject.SetActive(!String.IsNullOrEmpty(subtitle));

            this.contentLabel.text = content;
            this.contentLabel.alignment = center ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
            this.contentLabel.gameObject.SetActive(!String.IsNullOrEmpty(content));

            this.footerLabel.text = footer;
            this.footerLabel.gameObject.SetActive(!String.IsNullOrEmpty(footer));

            this.yesLabel.text = yesText;
            this.yesButton.gameObject.SetActive(!String.IsNullOrEmpty(yesText));

            this.noLabel.text = noText;
            this.noButton.gameObject.SetActive(!String.IsNullOrEmpty(noText));

            this.inputField.gameObject.SetActive(showInputField);
            this.inputField.text = String.Empty;

            // Either callback may be null; the button handlers check before invoking.
            this.yesCallback = yes;
            this.noCallback = no;

            this.ShowOrHide(true);
        }

        private void ShowOrHide(Boolean value)
        {
            this.gameObject.SetActive(value);
        }
    }
}
