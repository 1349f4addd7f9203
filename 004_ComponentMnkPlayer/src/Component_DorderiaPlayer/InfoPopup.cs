/*
 * Shows and hides a popup that displays the controller's readme text, or a fixed message when that
 * text is null or empty. Show and Hide drive an Animator. The isHiding flag links Hide to
 * OnAnimationClosed, which deactivates the object and raises the InfoPopup false event only when a
 * close is pending. Initialize must supply the controller before Show reads ReadmeText.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer {
    public class InfoPopup : MonoBehaviour {
        private const string EmptyText = "No additional information available for this song.";

        [SerializeField]
        private Text bodyLabel;

        private PlaybackController controller;

        private bool isHiding;

        [SerializeField]
        private ScrollRect scrollRect;

        public bool Escape() {
            Hide();
            return true;
        }

        public void Hide() {
            // The flag turns repeated Hide or Escape calls during the close animation into no-ops.
            if (!isHiding) {
                isHiding = true;
                Sounds.WindowClose();
                GetComponent<Animator>().CrossFade("Close", 0.1f);
            }
        }

        public void Initialize(PlaybackController controller) {
            this.controller = controller;
        }

        public void OnAnimationClosed() {
            if (isHiding) {
                gameObject.SetActive(false);
                isHiding = false;

                PlaybackEvents.Trigger(PlaybackEvents.Events.InfoPopup, false);
            }
        }

        public void OnAnimationOpened() {
        }

        public void Show() {
            // Clearing isHiding cancels a pending close, so a Show during the close animation
            // keeps the popup open.
            isHiding = false;
            Sounds.WindowOpen();
            gameObject.SetActive(true);
            GetComponent<Animator>().Play("Open");
            bodyLabel.text = string.IsNullOrEmpty(controller.ReadmeText) ? EmptyText : controller.ReadmeText;
            // Started after SetActive(true), because Unity cannot start a coroutine on an inactive
            // object.
            StartCoroutine(ScrollToStart());

            PlaybackEvents.Trigger(PlaybackEvents.Events.InfoPopup, true);
        }

        private IEnumerator ScrollToStart() {
            // Delayed so the ScrollRect resets back to the top after the layout has been updated.
            yield return new WaitForSeconds(0.1f);
            yield return new WaitForEndOfFrame();
            scrollRect.verticalNormalizedPosition = 1;
        }
    }
}
