/*
 * A reusable modal dialog box built on Popup: Show fills in the title, subtitle, content, footer
 * and two buttons, sizes the window from the content length, stores the yes and no callbacks, and
 * then shows the box. ButtonYes and ButtonNo close it and then run the matching stored callback.
 * Any text section whose string is null or empty is hidden. An optional input field can be read
 * through InputFieldText from inside a callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class MessageBox : Popup
    {
        /// <summary>
        /// Show empties the field each time it opens the box, so read this value in the yes or no
        /// callback, before the next Show.
        /// </summary>
        public string InputFieldText
        {
            get { return inputField.text; }
        }

        /// <summary>
        /// The box is hidden before the callback runs, so a callback that calls Show again opens
        /// the box fresh.
        /// </summary>
        public void ButtonNo()
        {
            ShowOrHide(false);

            noCallback?.Invoke();
        }

        public void ButtonYes()
        {
            ShowOrHide(false);

            yesCallback?.Invoke();
        }

        /// <summary>
        /// With the defaults only the No button shows, labelled "OK", because yesText is null and
        /// noText is "OK". Callbacks from an earlier call are replaced, even when null is passed.
        /// </summary>
        public void Show(string title, string subtitle, string content, string footer = null, string yesText = null, string noText = "OK", bool center = true, bool showInputField = false, Action yes = null, Action no = null, bool highlightYes = false, bool highlightNo = false)
        {
            titleLabel.text = title;
            titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(title));

            subtitleLabel.text = subtitle;
            subtitleLabel.gameObject.SetActive(!string.IsNullOrEmpty(subtitle));

            contentLabel.text = content;
            contentLabel.alignment = center ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
            contentLabel.gameObject.SetActive(!string.IsNullOrEmpty(content));

            // A 150-character content gives 420 wide. A 200-character content gives 480, since the
            // test is strictly below 200. Null content gives 420. Only the width changes; the
            // height is kept.
            var width = string.IsNullOrEmpty(content) || content.Length < CharactersLengthToConsiderLarge
                ? ThinBoxWidth
                : LargeBoxWidth;
            windowRect.sizeDelta = new Vector2(width, windowRect.sizeDelta.y);

            footerLabel.text = footer;
            footerLabel.gameObject.SetActive(!string.IsNullOrEmpty(footer));

            yesLabel.text = yesText;
            yesButton.gameObject.SetActive(!string.IsNullOrEmpty(yesText));

            noLabel.text = noText;
            noButton.gameObject.SetActive(!string.IsNullOrEmpty(noText));

            inputField.gameObject.SetActive(showInputField);
            // The field is cleared even when it is hidden, so InputFieldText reads empty for boxes
            // with no input field.
            inputField.text = string.Empty;

            yesCallback = yes;
            noCallback = no;


            // Both branches set the sprite and the label colour because the same box is reused.
            // Without the else, a highlight from an earlier call would stay.
            if (highlightNo)
            {
                noButton.GetComponent<Image>().sprite = highlightButtonSprite;
                noLabel.color = Color.white;
            }

            else
            {
                noButton.GetComponent<Image>().sprite = normalButtonSprite;
                noLabel.color = Color.black;
            }

            if (highlightYes)
            {
                yesButton.GetComponent<Image>().sprite = highlightButtonSprite;
                yesLabel.color = Color.white;
            }

            else
            {
                yesButton.GetComponent<Image>().sprite = normalButtonSprite;
                yesLabel.color = Color.black;
            }

          
            ShowOrHide(true);
        }

        #region Variables

        /// <summary>
        /// This value is the content length, in characters, at which the wider box width is used.
        /// </summary>
        private const int CharactersLengthToConsiderLarge = 200;
        private const float LargeBoxWidth = 480;
        private const float ThinBoxWidth = 420;

        [SerializeField] private RectTransform windowRect;
        [SerializeField] private Text contentLabel;
        [SerializeField] private Text footerLabel;
        [SerializeField] private InputField inputField;
        [SerializeField] private GameObject noButton;
        [SerializeField] private Text noLabel;
        [SerializeField] private Text titleLabel;
        [SerializeField] private Text subtitleLabel;
        [SerializeField] private GameObject yesButton;
        [SerializeField] private Sprite normalButtonSprite;
        [SerializeField] private Sprite highlightButtonSprite;
        [SerializeField] private Text yesLabel;
        private Action yesCallback;
        private Action noCallback;


        #endregion
    }
}
