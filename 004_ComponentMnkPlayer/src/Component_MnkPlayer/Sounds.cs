/*
 * Static entry points for UI sounds played through one scene AudioSource. Awake stores the
 * component in a static field, and the last one to wake replaces any earlier one; until then every
 * static call does nothing. Each Play method checks the global IsEnabled switch and that its clip
 * is assigned, then plays the clip one-shot at a fixed volume scale, so sounds may overlap.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Component_MnkPlayer
{
    public class Sounds : MonoBehaviour
    {
        /// <summary>
        /// Global mute for every sound here, checked at play time; clearing it doesn't stop sounds
        /// already playing.
        /// </summary>
        public static bool IsEnabled = true;
        private static Sounds instance;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip metronomeStrong;
        [SerializeField] private AudioClip metronomeWeak;
        [SerializeField] private AudioClip tap;
        [SerializeField] private AudioClip windowClose;
        [SerializeField] private AudioClip windowOpen;

        public static void Metronome(bool strong)
        {
            if (instance != null)
            {
                if (strong)
                {
                    instance.PlayMetronomeStrong();
                }
                else
                {
                    instance.PlayMetronomeWeak();
                }
            }
        }

        public static void Tap()
        {
            if (instance != null)
            {
                instance.PlayTap();
            }
        }

        public static void WindowClose()
        {
            if (instance != null)
            {
                instance.PlayWindowClose();
            }
        }

        public static void WindowOpen()
        {
            if (instance != null)
            {
                instance.PlayWindowOpen();
            }
        }

        [UsedImplicitly]
        private void Awake()
        {
            instance = this;
        }

        private void PlayMetronomeStrong()
        {
            if (IsEnabled && metronomeStrong != null)
            {
                // Strong beats play at 0.7 and weak ones at 0.5, so the accent is louder.
                audioSource.PlayOneShot(metronomeStrong, 0.7f);
            }
        }

        private void PlayMetronomeWeak()
        {
            if (IsEnabled && metronomeWeak != null)
            {
                audioSource.PlayOneShot(metronomeWeak, 0.5f);
            }
        }

        private void PlayTap()
        {
            if (IsEnabled && tap != null)
            {
                audioSource.PlayOneShot(tap, 0.5f);
            }
        }

        private void PlayWindowClose()
        {
            if (IsEnabled && windowClose != null)
            {
                // Window sounds are the quietest, at 0.15 on close and 0.2 on open.
                audioSource.PlayOneShot(windowClose, 0.15f);
            }
        }

        private void PlayWindowOpen()
        {
            if (IsEnabled && windowOpen != null)
            {
                audioSource.PlayOneShot(windowOpen, 0.2f);
            }
        }
    }
}
