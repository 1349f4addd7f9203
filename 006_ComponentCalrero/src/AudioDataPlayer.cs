/*
 * Feeds an AudioMixer into a stereo AudioSource from Unity's audio thread. The mixer is built once
 * at the output sample rate, either by Start or by an earlier Initialize call. Until then, the
 * filter leaves audio untouched.
 */
using System;
using UnityEngine;

namespace Component_Calrero
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioDataPlayer : MonoBehaviour
    {
        private bool initialized;

        public event Action Processed;

        public AudioMixer Mixer { get; private set; }

        public void Initialize()
        {
            if (initialized) return;
            Mixer = new AudioMixer(AudioSettings.outputSampleRate);
            initialized = true;
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            if (Mixer == null) return;

            if (channels != 2)
            {
                Debug.Log("Mono output not supported");
                return;
            }

            // Processed fires on the audio thread, so its handlers must not touch main-thread-only
            // Unity APIs.
            Mixer.Process(data, true);
            Processed?.Invoke();
        }

        private void Start()
        {
            Initialize();
        }
    }
}
