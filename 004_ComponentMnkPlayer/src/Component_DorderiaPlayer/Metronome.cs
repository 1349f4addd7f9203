/*
 * Swings a needle graphic back and forth in time with the music view's metronome. It refreshes on
 * every second LateUpdate, and only while the controller is initialized and the player's metronome
 * is on.
 */
using UnityEngine;

namespace Component_DorderiaPlayer
{
    public class Metronome : MonoBehaviour
    {
        private const float MaxAngle = 30;
        private PlaybackController controller;

        [SerializeField]
        private AnimationCurve curve;

        private bool frameHalver;

        [SerializeField]
        private RectTransform rectTransform;

        public void Initialize(PlaybackController controller)
        {
            this.controller = controller;
        }

        [SerializeField]
        public void LateUpdate()
        {
            if(controller == null || !controller.Initialized)
            {
                return;
            }

            if(!controller.DalnodexPlayer.Metronome)
            {
                return;
            }

            // Flips on each frame, so the rotation is updated on alternate frames only.
            frameHalver = !frameHalver;

            if(!frameHalver)
            {
                return;
            }

            Component_MusicView.Viewer.MusicView musicView = controller.MusicView;

            float progress = musicView.GetMetronomeProgress();
            int direction = musicView.GetMetronomeDirection();

            Set(progress, direction);
        }

        private void Set(float t, int direction)
        {
            // Eases from 30·direction to -30·direction degrees through curve. With direction 1 and
            // a curve value of 0.5, the angle is 0.
            SetRotationZ(Mathf.Lerp(MaxAngle * direction, -30 * direction, curve.Evaluate(t)));
        }

        private void SetRotationZ(float value)
        {
            rectTransform.localRotation = Quaternion.Euler(0, 0, value);
        }
    }
}
