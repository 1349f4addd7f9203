/*
 * Yes/No question dialog built like InfoDialog. Show sets the labels ("Yes" and "Cancel" by
 * default) and the callback. A button press records the answer and starts the Close animation.
 * OnAnimationClosed then deactivates the dialog and hands the recorded answer to the callback.
 * Escape answers false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class QuestionDialog : MonoBehaviour
    {
        [SerializeField] private Text bodyLabel;
        [SerializeField] private Text noLabel;
        [SerializeField] private Text titleLabel;
        [SerializeField] private Text yesLabel;
        private Action<bool> callback;
        /// <summary>
        /// Answer passed to the callback; each press overwrites it, even while a close is already
        /// running, so the last press before OnAnimationClosed wins.
        /// </summary>
        private bool callbackYes;
        /// <summary>
        /// Keeps Hide from starting the close sound and animation twice, and lets OnAnimationClosed
        /// act only after a Hide.
        /// </summary>
        private bool isHiding;

        public void ButtonPressed(bool yes)
        {
            callbackYes = yes;
            Hide();
        }

        public bool Escape()
        {
            ButtonPressed(false);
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
                // Cleared before the call so the answer is delivered once; a callback that reopens
                // the dialog keeps its new callback.
                var pending = callback;
                callback = null;
                pending?.Invoke(callbackYes);
            }
        }

        public void OnAnimationOpened()
        {
        }

        public void Show(string title = null, string body = null, Action<bool> callback = null)
        {
            // This overload keeps the default button labels.
            Show(title, body, null, null, callback);
        }

        public void Show(string title = null, string body = null, string yes = null, string no = null,
            Action<bool> callback = null)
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

            yesLabel.text = yes ?? "Yes";
            noLabel.text = no ?? "Cancel";
            this.callback = callback;
            // Reset here, so a Show during a running close makes a late OnAnimationClosed do
            // nothing and keeps the dialog open.
            isHiding = false;
            Sounds.WindowOpen();
            gameObject.SetActive(true);
            GetComponent<Animator>().Play("Open");
        }
    }
}
