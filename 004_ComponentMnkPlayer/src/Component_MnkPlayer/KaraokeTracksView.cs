/*
 * Shows a backing-track row and a voice-track row for a two-layer AudioMixer and links their
 * controls to it. Initialize must be called first: it clones the inactive prototype into the two
 * rows and wires each row's events to layer 0 or 1. Live knob changes set the layer's volume or
 * pan and raise AnyVolumeChanged. Finished edits go to PlaybackEvents as a (layer index, value)
 * pair, and waveform clicks seek the mixer. Each LateUpdate moves both markers and level meters
 * and, while recording, draws the microphone waveform into the voice row.
 */
using System;
using Component_Calrero;
using UnityEngine;
using Component_DorderiaPlayer;

namespace Component_MnkPlayer
{
    public class KaraokeTracksView : MonoBehaviour
    {
        private KaraokeTracksViewItem backingTrack;
        private Func<bool> checkIfIsRecording;
        private Func<float> getWarmupDuration;
        /// <summary>
        /// Set last in Initialize; until then LateUpdate returns at once, because the rows and the
        /// mixer are not yet set.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Largest microphone peak seen in the current waveform bin; it is reset each time the bin
        /// changes.
        /// </summary>
        private float max;
        private AudioMixer mixer;
        [SerializeField] private KaraokeTracksViewItem prototype;
        /// <summary>
        /// Waveform bin index from the last recording frame; -1 means no bin yet, so the next one
        /// always counts as new.
        /// </summary>
        private int previousIndex = -1;
        public event Action AnyVolumeChanged;
        public event Action<float> Seeked;
        private KaraokeTracksViewItem voiceTrack;

        public void ChangeSeek(float value)
        {
            // Seeks are dropped while recording, and Seeked is not raised either.
            if (checkIfIsRecording != null && checkIfIsRecording())
            {
                return;
            }

            if (mixer.Layers.Count > 0)
            {
                // value is a 0..1 fraction of layer 0's duration; with a 200 s backing track, 0.25
                // seeks to 50 s. Seeked fires even when no layer exists.
                float newPosition = value * mixer.Layers[0].AudioData.Duration;
                mixer.Seek(newPosition);
            }

            Seeked?.Invoke(value);
        }

        public void Initialize(AudioMixer mixer, Func<bool> checkIfIsRecording,
            Func<float> getWarmupDuration)
        {
            this.mixer = mixer;
            this.checkIfIsRecording = checkIfIsRecording;
            this.getWarmupDuration = getWarmupDuration;

            // The prototype stays hidden as a template; both rows are copies under the same
            // parent.
            prototype.gameObject.SetActive(false);
            backingTrack = Instantiate(prototype, prototype.transform.parent, false);
            voiceTrack = Instantiate(prototype, prototype.transform.parent, false);
            backingTrack.gameObject.SetActive(true);
            voiceTrack.gameObject.SetActive(true);

            backingTrack.name = "BackingTrackView";
            voiceTrack.name = "VoiceTrackView";

            backingTrack.RequestedVolumeChange += value => { ChangeVolume(0, value); };
            voiceTrack.RequestedVolumeChange += value => { ChangeVolume(1, value); };

            backingTrack.RequestedPanChange += value => { ChangePan(0, value); };

            voiceTrack.RequestedPanChange += value => { ChangePan(1, value); };

            backingTrack.RequestedVolumeEditEnd += value => PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeVolume,
                new PlaybackEvents.Pair<int, float>
                {
                    A = 0,
                    B = value
                });

            voiceTrack.RequestedVolumeEditEnd += value => PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeVolume,
                new PlaybackEvents.Pair<int, float>
                {
                    A = 1,
                    B = value
                });

            backingTrack.RequestedPanEditEnd += value => PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePan,
                new PlaybackEvents.Pair<int, float>
                {
                    A = 0,
                    B = value
                });

            voiceTrack.RequestedPanEditEnd += value => PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokePan,
                new PlaybackEvents.Pair<int, float>
                {
                    A = 1,
                    B = value
                });

            backingTrack.RequestedSeek += ChangeSeek;
            voiceTrack.RequestedSeek += ChangeSeek;
            // Only the voice row shows a waveform.
            backingTrack.SetWaveformVisible(false);
            voiceTrack.SetWaveformVisible(true);
            backingTrack.SetWaveformMarkerShadowVisible(false);
            voiceTrack.SetWaveformMarkerShadowVisible(false);
            initialized = true;
        }

        public void SetBackingTrack(int layerIndex, float startOffsetInSeconds = 0f, float fillAmount = 1f)
        {
            backingTrack.Set(mixer, layerIndex, startOffsetInSeconds, fillAmount);
        }

        public void SetVoiceTrack(int layerIndex, float startOffsetInSeconds = 0f, float fillAmount = 1f)
        {
            voiceTrack.Set(mixer, layerIndex, startOffsetInSeconds, fillAmount);
        }

        public void ShowOrHideBackingTrack(bool value)
        {
            backingTrack.SetVisible(value);
        }

        public void ShowRecordingShadow(bool value)
        {
            voiceTrack.SetWaveformMarkerShadowVisible(value);
            // Resets the bin tracking so the next recording starts adding bins afresh.
            previousIndex = -1;
        }

        private void ChangePan(int layerIndex, float value)
        {
            mixer.Layers[layerIndex].Pan = value;
            // Pan changes raise AnyVolumeChanged as well.
            AnyVolumeChanged?.Invoke();
        }

        private void ChangeVolume(int layerIndex, float value)
        {
            mixer.Layers[layerIndex].Volume = value;
            AnyVolumeChanged?.Invoke();
        }

        private void LateUpdate()
        {
            if (!initialized)
            {
                return;
            }

            int layersCount = mixer.Layers.Count;
            // The marker fraction is layer 0's position over its length, shared by both rows; with
            // no layers both markers sit at 0.
            float t = layersCount > 0 ? (float)(mixer.Layers[0].Position / mixer.Layers[0].AudioData.Length) : 0f;
            backingTrack.SetMarkerPosition(t);
            voiceTrack.SetMarkerPosition(t);
            backingTrack.SetLevelsIndicator(layersCount > 0 ? mixer.Layers[0].Peak : 0f);

            // This delegate is called each frame, so the one passed to Initialize must be
            // non-null; the recording branch also needs layer 0.
            if (checkIfIsRecording())
            {
                float peak = DalnodexMicrophone.GetCurrentAbs(out int samples);
                voiceTrack.SetLevelsIndicator(peak);
                // Seconds captured so far, less the warmup; samples taken before the warmup ends
                // draw nothing.
                float warmupSecond = (float)samples / DalnodexMicrophone.Frequency;
                warmupSecond -= getWarmupDuration();

                if (warmupSecond < 0f)
                {
                    return;
                }

                // Maps elapsed time to a waveform bin: with a 180 s track and 360 bins, each bin
                // is 0.5 s, so 10.2 s gives index 20.
                int index = Mathf.FloorToInt(warmupSecond / mixer.Layers[0].AudioData.Duration *
                                             voiceTrack.GetMaxCount());

                if (peak > max)
                {
                    max = peak;
                }

                // On entering a new bin, the gathered peak is appended as one waveform value,
                // except when the new bin is 0; the maximum then restarts.
                if (index != previousIndex)
                {
                    previousIndex = index;

                    if (index > 0)
                    {
                        voiceTrack.AddValue(max);
                    }

                    max = 0f;
                }
            }
            else
            {
                // Outside recording, the voice meter shows layer 1's playback peak.
                voiceTrack.SetLevelsIndicator(layersCount > 1 ? mixer.Layers[1].Peak : 0f);
            }
        }
    }
}
