/*
 * One track row: volume and pan knobs, a level meter, a waveform with a playback marker, and a
 * shadow shown while recording. Set binds the row to a mixer layer and loads its knobs and
 * waveform. Knob callbacks turn percent values into factors and raise events for the owning view,
 * which applies them to the mixer; the row never writes to the mixer itself.
 */
using System;
using Component_Calrero;
using JetBrains.Annotations;
using UnityEngine;

namespace Component_MnkPlayer
{
    public class KaraokeTracksViewItem : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Null while Set was given an index outside the mixer's layers; knob events are then
        /// dropped, but waveform seeks still pass on.
        /// </summary>
        private AudioMixer.Layer layer;
        [SerializeField] private LevelsIndicator levelsIndicator;
        [SerializeField] private Knob panKnob;
        [SerializeField] private Knob volumeKnob;
        [SerializeField] private Waveform waveform;
        [SerializeField] private RectTransform waveformBounds;
        [SerializeField] private GameObject waveformContainer;
        [SerializeField] private RectTransform waveformMarker;
        [SerializeField] private GameObject waveformMarkerShadow;

        [UsedImplicitly]
        public void OnPanKnobChanged(float value)
        {
            if (layer == null)
            {
                return;
            }

            // Knob values are percentages: 50 on the knob is passed on as 0.5.
            RequestedPanChange?.Invoke(value / 100f);
        }

        [UsedImplicitly]
        public void OnPanKnobEditEnd(float value)
        {
            if (layer == null)
            {
                return;
            }

            RequestedPanEditEnd?.Invoke(value / 100f);
        }

        [UsedImplicitly]
        public void OnVolumeKnobChanged(float value)
        {
            if (layer == null)
            {
                return;
            }

            RequestedVolumeChange?.Invoke(value / 100f);
        }

        [UsedImplicitly]
        public void OnVolumeKnobEditEnd(float value)
        {
            if (layer == null)
            {
                return;
            }

            RequestedVolumeEditEnd?.Invoke(value / 100f);
        }

        [UsedImplicitly]
        public void OnWaveformSeek(float t)
        {
            RequestedSeek?.Invoke(t);
        }

        public event Action<float> RequestedPanChange;
        public event Action<float> RequestedPanEditEnd;
        public event Action<float> RequestedSeek;
        public event Action<float> RequestedVolumeChange;
        public event Action<float> RequestedVolumeEditEnd;

        public void AddValue(float value)
        {
            waveform.AddCustomData(value);
        }

        public int GetMaxCount()
        {
            return waveform.GetMaxCount();
        }

        public void Set(AudioMixer mixer, int layerIndex, float startOffsetInSeconds, float fillAmount)
        {
            // Indices out of range, including negative ones, unbind the row.
            layer = layerIndex >= 0 && layerIndex < mixer.Layers.Count ? mixer.Layers[layerIndex] : null;

            if (layer != null)
            {
                // fillAmount shows only part of the waveform: with 400 bins and 0.25, 100 values
                // are computed starting at startOffsetInSeconds. A count of 0 clears the waveform.
                int count = Mathf.FloorToInt(waveform.GetMaxCount() * fillAmount);

                if (count > 0)
                {
                    float[] data = new float[count];
                    layer.AudioData.CalculateWaveform(data, startOffsetInSeconds);
                    waveform.SetCustomData(data);
                }
                else
                {
                    waveform.ClearCustomData();
                }

                // Knobs show the layer's settings in percent, so a volume of 0.8 displays as 80.
                volumeKnob.Value = layer.Volume * 100f;
                panKnob.Value = layer.Pan * 100f;
            }
            else
            {
                waveform.ClearCustomData();
                // Unbound rows show the default volume 100 and pan 0.
                volumeKnob.Value = 100f;
                panKnob.Value = 0f;
            }

            // The meter and the marker restart at zero after each Set.
            SetLevelsIndicator(0f);
            SetMarkerPosition(0f);
        }

        public void SetLevelsIndicator(float value)
        {
            levelsIndicator.Value = value;
        }

        public void SetMarkerPosition(float t)
        {
            // The marker's width grows with t: t 0.5 on bounds 600 wide gives 300.
            waveformMarker.sizeDelta =
                new Vector2(t * waveformBounds.rect.width, waveformMarker.sizeDelta.y);
        }

        public void SetVisible(bool value)
        {
            // Hiding through the CanvasGroup keeps the object active and its layout space, while
            // making it invisible and ignoring input.
            if (value)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }
        }

        public void SetWaveformMarkerShadowVisible(bool value)
        {
            waveformMarkerShadow.SetActive(value);
        }

        public void SetWaveformVisible(bool value)
        {
            waveformContainer.SetActive(value);
        }
    }
}
