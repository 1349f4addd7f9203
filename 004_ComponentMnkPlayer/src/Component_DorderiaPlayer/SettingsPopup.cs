/*
 * Lets the user flip the interface auto-hide setting and choose the note-name style held on the
 * controller. Its toggle buttons are refreshed from the controller each time it opens or a setting
 * changes. Opening and closing use an Animator and an isHiding flag, so a close started by Hide
 * deactivates the object only in OnAnimationClosed. The SettingsPopup event is raised on show and
 * when that close finishes.
 */
using JetBrains.Annotations;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer {
    public class SettingsPopup : MonoBehaviour {
        public enum NotationStyle {
            Indian,
            Western,
            None,
        }

        [SerializeField]
        private ToggleButton autoHide;

        private PlaybackController controller;

        private bool isHiding;

        [SerializeField]
        private ToggleButton[] notationStyles;

        [UsedImplicitly]
        public void ButtonAutoHide() {
            // The value always flips, so the AutoHide event is raised on every press.
            controller.AutoHideInterface = !controller.AutoHideInterface;
            UpdateAutoHideToggle();

            Sounds.Tap();

            PlaybackEvents.Trigger(PlaybackEvents.Events.AutoHide, controller.AutoHideInterface);
        }

        [UsedImplicitly]
        public void ButtonNotationStyle(int value) {
            // The index serves both as NoteNameMode and as a NotationStyle (0 Indian, 1 Western, 2
            // None). The sound and event follow only when the index actually changes, but the
            // toggles refresh either way.
            var oldValue = controller.NoteNameMode;

            controller.NoteNameMode = value;
            UpdateNoteNameModeToggles();

            if (oldValue != value) {
                Sounds.Tap();

                PlaybackEvents.Trigger(PlaybackEvents.Events.NotationStyle, (NotationStyle)value);
            }
        }

        public bool Escape() {
            Hide();
            return true;
        }

        public void Hide() {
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

                PlaybackEvents.Trigger(PlaybackEvents.Events.SettingsPopup, false);
            }
        }

        public void OnAnimationOpened() {
        }

        public void Show() {
            UpdateAutoHideToggle();
            UpdateNoteNameModeToggles();
            Sounds.WindowOpen();
            gameObject.SetActive(true);
            isHiding = false;
            GetComponent<Animator>().Play("Open");

            PlaybackEvents.Trigger(PlaybackEvents.Events.SettingsPopup, true);
        }

        private void UpdateAutoHideToggle() {
            autoHide.SetToggle(controller.AutoHideInterface);
        }

        private void UpdateNoteNameModeToggles() {
            int mode = controller.NoteNameMode;

            // Expects at least three toggles. Exactly one is lit when NoteNameMode is 0..2, and
            // none otherwise.
            for (int i = 0; i < 3; i++) {
                notationStyles[i].SetToggle(mode == i);
            }
        }
    }
}
