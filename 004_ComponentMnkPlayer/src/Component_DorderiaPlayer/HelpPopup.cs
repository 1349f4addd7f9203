/*
 * Multi-page help popup. Show resets its state, shows page one and plays the open animation. Next
 * fades the pages group out, switches page and fades it back in; on the last page Next hides the
 * popup instead. Hide starts the close animation, and OnAnimationClosed then deactivates the
 * object. Show and the close step both report the popup's state through PlaybackEvents, choosing
 * the event by IsKaraokeHelp.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer {
    public class HelpPopup : MonoBehaviour {
        public bool IsKaraokeHelp;

        /// <summary>
        /// True while FadeOutIn runs; Next ignores taps until it clears.
        /// </summary>
        private bool animating;

        private int currentIndex;

        [SerializeField]
        private RectTransform header;

        private bool isHiding;

        [SerializeField]
        private Text pageCounterLabel;

        [SerializeField]
        private GameObject[] pages;

        [SerializeField]
        private CanvasGroup pagesGroup;

        [SerializeField]
        private GameObject tapToContinue;

        [SerializeField]
        private GameObject tapToExit;

        public float HeaderHeight {
            set { header.sizeDelta = new Vector2(header.sizeDelta.x, value); }
        }

        /// <summary>
        /// Always handles the key and reports true.
        /// </summary>
        public bool Escape() {
            Hide();
            return true;
        }

        /// <summary>
        /// No range check: an index outside the pages hides every page and still shows the count.
        /// For example, with 3 pages Goto(2) shows "(3 of 3)" and the exit hint.
        /// </summary>
        public void Goto(int index) {

            var count = pages.Length;
            currentIndex = index;

            for (var i = 0; i < count; i++) {
                pages[i].SetActive(i == currentIndex);
            }

            pageCounterLabel.text = "(" + (currentIndex + 1) + " of " + count + ")";

            var last = currentIndex == count - 1;
            tapToContinue.SetActive(!last);
            tapToExit.SetActive(last);
        }

        public void Hide() {
            // Blocks repeated Hide calls until the close step finishes or Show resets the flag.
            if (isHiding)
                return;

            isHiding = true;
            Sounds.WindowClose();

            GetComponent<Animator>().CrossFade("Close", 0.1f);
        }

        public void Next() {
            if (animating)
                return;

            if (currentIndex >= pages.Length - 1) {
                Hide();
            } else {
                Sounds.Tap();
                // currentIndex is read only when the fade reaches its midpoint; animating blocks
                // other Next calls until then, so it is still the same page.
                StartCoroutine(FadeOutIn(() => Goto(currentIndex + 1)));
            }
        }

        public void OnAnimationClosed() {
            // Acts only when Hide started the close, so a close animation that Hide did not start
            // leaves the popup active.
            if (isHiding) {
                gameObject.SetActive(false);
                isHiding = false;
                PlaybackEvents.Trigger(IsKaraokeHelp ? PlaybackEvents.Events.KaraokeHelpPopup : PlaybackEvents.Events.HelpPopup, false);
            }
        }

        public void OnAnimationOpened() {
        }

        public void Show() {
            // A coroutine stops when its GameObject is deactivated, which could leave animating
            // true and the alpha partial; Show resets both.
            isHiding = false;
            animating = false;
            pagesGroup.alpha = 1f;
            Goto(0);
            Sounds.WindowOpen();
            gameObject.SetActive(true);

            GetComponent<Animator>().Play("Open");
            PlaybackEvents.Trigger(IsKaraokeHelp ? PlaybackEvents.Events.KaraokeHelpPopup : PlaybackEvents.Events.HelpPopup, true);
        }

        /// <summary>
        /// Fades the pages out over 0.25 seconds, runs the action while they are invisible, then
        /// fades back in. Halfway through a fade, timer 0.125 gives x 0.5 and alpha 0.5.
        /// </summary>
        private IEnumerator FadeOutIn(Action action) {
            animating = true;
            var duration = 0.25f;

            var timer = 0f;
            while (timer < duration) {
                var x = timer / duration;
                pagesGroup.alpha = Mathf.SmoothStep(1f, 0f, x);
                timer += Time.deltaTime;
                yield return null;
            }

            // The loop can end just short of the target, so alpha is set exactly before the page
            // switch.
            pagesGroup.alpha = 0f;
            yield return null;
            action.Invoke();
            timer = 0f;

            while (timer < duration) {
                var x = timer / duration;
                pagesGroup.alpha = Mathf.SmoothStep(0f, 1f, x);
                timer += Time.deltaTime;
                yield return null;
            }

            pagesGroup.alpha = 1f;
            yield return null;
            animating = false;
        }
    }
}
