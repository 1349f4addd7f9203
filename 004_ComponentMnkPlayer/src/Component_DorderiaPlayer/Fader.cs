/*
 * Fades an overlay in, and the header and footer out, once the pointer has been idle during
 * playback. It fades them back on a click or when playback stops. Each Update runs
 * HandleInputAndTimer to choose a target of 0 or 1, then UpdateCanvas eases the shared current
 * value toward that target. Nothing runs until Initialize supplies the controller.
 */
using Component_MusicView.Viewer;
using JetBrains.Annotations;
using UnityEngine;

namespace Component_DorderiaPlayer
{
    public class Fader : MonoBehaviour
    {
        /// <summary>
        /// Rate at which UpdateCanvas closes the remaining gap per second: at 60 fps each frame
        /// moves current about 10 × 0.0167 ≈ 17% of the way to target.
        /// </summary>
        private const float Speed = 10;
        private const float Timeout = 5;

        [SerializeField]
        private CanvasGroup canvasGroup;

        private PlaybackController controller;
        private float current;

        [SerializeField]
        private CanvasGroup footer;

        [SerializeField]
        private CanvasGroup header;

        private bool isVisible;
        private float target;
        private float timer;

        public void Initialize(PlaybackController controller)
        {
            this.controller = controller;
            Hide(true);
        }

        private void HandleInputAndTimer()
        {
            if(!controller.AutoHideInterface)
            {
                return;
            }

            if(controller.DalnodexPlayer.IsPlaying)
            {
                if(isVisible)
                {
                    if(Input.GetMouseButtonDown(0))
                    {
                        Hide(false);
                    }
                }
                else
                {
                    //! Prevent it from clearing when mouse button is held down
                    if(Input.GetMouseButtonUp(0))
                    {
                        // Releasing restarts the idle count, and holding the button pauses it
                        // below, so the 5 second Timeout is measured from the last release.
                        timer = 0;
                    }

                    if(!Input.GetMouseButton(0))
                    {
                        timer += Time.deltaTime;
                    }

                    if(timer >= Timeout)
                    {
                        Show(false);
                    }
                }
            }
            else
            {
                if(isVisible)
                {
                    Hide(false);
                }
            }
        }

        private void Hide(bool immediate)
        {
            timer = 0;
            isVisible = false;
            target = 0;

            if(immediate)
            {
                current = target;
            }
        }

        private void Show(bool immediate)
        {
            isVisible = true;
            target = 1;

            if(immediate)
            {
                current = target;
            }
        }

        [UsedImplicitly]
        private void Update()
        {
            if(controller == null)
            {
                return;
            }

            HandleInputAndTimer();
            UpdateCanvas();
        }

        private void UpdateCanvas()
        {
            current = Mathf.Lerp(current, target, Time.deltaTime * Speed);

            // Snaps once within 0.001, because the lerp only approaches target and would otherwise
            // never reach exactly 0 or 1.
            if(Mathf.Abs(current - target) < 0.001f)
            {
                current = target;
            }

            // Header and footer take the inverse of current, so they are fully shown while the
            // overlay is hidden. The overlay catches clicks whenever it is even slightly faded in.
            header.alpha = footer.alpha = 1 - current;
            canvasGroup.blocksRaycasts = current > 0.001f;
        }
    }
}
