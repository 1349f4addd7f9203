/*
 * Single-button message dialog. Show fills or hides the title and body, sets the button text ("OK"
 * when none is given), stores the callback, plays a sound and plays the Open animation. Pressing
 * the button or Escape calls Hide, which starts the Close animation once. OnAnimationClosed then
 * deactivates the dialog and invokes the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class InfoDialog : MonoBehaviour
    {
        [SerializeField] private Text bodyLabel;
        [SerializeField] private Text buttonLabel;
        [SerializeField] private Text titleLabel;
        private Action callback;
        /// <summary>
        /// True from Hide until OnAnimationClosed; it blocks a second close and makes
        /// OnAnimationClosed do nothing when no close was started.
        /// </summary>
        private bool isHiding;

        public void ButtonPressed()
        {
            Hide();
        }

        public bool Escape()
        {
            ButtonPressed();
            // Returning true reports the escape as handled; the dialog closes as if its button was
            // pressed.
            return true;
        }

        public void Hide()
        {
            if (!isHiding)
            {
                isHiding = true;
                Sounds.WindowClose();
                GetComponent<Animator>().CrossFade("Close", 0.1f);
            }
        }

        public void OnAnimationClosed()
        {
            if (isHiding)
            {
                gameObject.SetActive(false);
                isHiding = false;
                // The callback is cleared before it runs, so it fires once, and a callback set by
                // a Show from within it is kept.
                var pending = callback;
                callback = null;
                pending?.Invoke();
            }
        }

        public void OnAnimationOpened()
        {
        }

        public void Show(string title = null, string body = null, Action callback = null)
        {
            Show(title, body, null, callback);
        }

        public void Show(string title = null, string body = null, string button = null, Action callback = null)
        {
            if (!string.IsNullOrEmpty(title))
            {
                titleLabel.text = title;
                titleLabel.gameObject.SetActive(true);
            }
            else
            {
                titleLabel.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(body))
            {
                bodyLabel.text = body;
                bodyLabel.gameObject.SetActive(true);
            }
            else
            {
                bodyLabel.gameObject.SetActive(false);
            }

            buttonLabel.text = button ?? "OK";
            this.callback = callback;
            isHiding = false;
            Sounds.WindowOpen();
            gameObject.SetActive(true);
            GetComponent<Animator>().Play("Open");
        }
    }
}
