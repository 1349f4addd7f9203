/*
 * Wraps a native three-band equalizer as a mixer effect asset. Its parameters are serialized in
 * EqualizerParams, and the native state is keyed by an integer slot. On the first Process call,
 * and after MakeDirty, the slot is recorded in a shared set and the native filter is set up. Each
 * call then processes interleaved stereo in place of output. Clones take fresh slots from that
 * same set, under a lock, so that two effects never share native state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Calrero
{
    [Serializable]
    public class EqualizerParams
    {
        [Range(-50f, 50f)]
        public float masterGain;
        [Space]
        [Range(0.01f, 24000f)]
        public float lowCutoff = 800f;
        [Range(-100f, 100f)]
        public float lowGain;
        [Range(0.01f, 10f)]
        public float lowQ = 0.707f;
        [Space]
        [Range(0.01f, 24000f)]
        public float midCutoff = 4000f;
        [Range(-100f, 100f)]
        public float midGain;
        [Range(0.01f, 10f)]
        public float midQ = 0.707f;
        [Space]
        [Range(0.01f, 24000f)]
        public float highCutoff = 8000f;
        [Range(-100f, 100f)]
        public float highGain;
        [Range(0.01f, 10f)]
        public float highQ = 0.707f;

        /// <summary>
        /// Copies all ten fields, so a clone starts with identical settings.
        /// </summary>
        public void CopyFrom(EqualizerParams other)
        {
            masterGain = other.masterGain;
            lowCutoff = other.lowCutoff;
            lowGain = other.lowGain;
            lowQ = other.lowQ;
            midCutoff = other.midCutoff;
            midGain = other.midGain;
            midQ = other.midQ;
            highCutoff = other.highCutoff;
            highGain = other.highGain;
            highQ = other.highQ;
        }
    }

    [CreateAssetMenu(menuName = "Calrero/Effects/FastEqualizer")]
    public class FastEqualizerEffect : AudioMixerEffect
    {
        public EqualizerParams parameters = new EqualizerParams();

        /// <summary>
        /// Serialized, so assets can be given distinct native slots by hand. Two assets with the
        /// same value would drive one native filter.
        /// </summary>
        public int slot;

        /// <summary>
        /// The slots of the equalizers that have set up their native state or been cloned.
        /// </summary>
        private static readonly HashSet<int> SlotsInUse = new HashSet<int>();

        /// <summary>
        /// The clone gets a slot two above this one, or the next above that which no other
        /// equalizer uses, so it keeps native filter state separate from every other effect.
        /// </summary>
        public override IAudioMixerEffect Clone()
        {
            var clone = CreateInstance<FastEqualizerEffect>();
            clone.parameters.CopyFrom(parameters);
            clone.samplerate = samplerate;
            clone.dirty = true;
            lock (SlotsInUse)
            {
                // For example, cloning slot 3 while slots 5 and 6 are taken yields slot 7.
                clone.slot = slot + 2;
                while (!SlotsInUse.Add(clone.slot)) clone.slot++;
            }
            return clone;
        }

        public override void Process(float[] input, float[] output)
        {
            // The native side is marked ready on first use. If it is still not ready, output is
            // left untouched.
            if (!NativeAudioMixerEffects.IsInitialized)
            {
                NativeAudioMixerEffects.RunInitialize();
            }

            if (!NativeAudioMixerEffects.IsInitialized)
            {
                return;
            }

            // Initialize, set parameters.
            if (dirty)
            {
                // The slot is registered even when set by hand, so later clones skip it.
                lock (SlotsInUse) SlotsInUse.Add(slot);
                // Master gain comes before the sample rate here, unlike the reverb setup.
                NativeAudioMixerEffects.RunEqualizerInitialize(
                    slot,
                    parameters.masterGain,
                    samplerate,
                    parameters.lowCutoff,
                    parameters.lowGain,
                    parameters.lowQ,
                    parameters.midCutoff,
                    parameters.midGain,
                    parameters.midQ,
                    parameters.highCutoff,
                    parameters.highGain,
                    parameters.highQ);
                dirty = false;
            }

            // The length is the full interleaved buffer, and the channel count is fixed at 2, so
            // input is assumed to be stereo.
            NativeAudioMixerEffects.RunEqualizerProcess(slot, input, output, input.Length, 2);
        }

        public override void Reset()
        {
            // Clears the native filter history for this slot without changing its parameters.
            NativeAudioMixerEffects.RunEqualizerReset(slot);
        }
    }
}
