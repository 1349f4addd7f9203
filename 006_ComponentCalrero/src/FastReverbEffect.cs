/*
 * Wraps a native reverb as a mixer effect asset, with its settings serialized in ReverbParameters.
 * On the first Process call, and after MakeDirty, native state for the slot is set up from those
 * settings. Each call then fills output from interleaved stereo input. Assets loaded from disk
 * share slot 0, while clones draw increasing slots from a shared counter.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Component_Calrero
{
    /// <summary>
    /// These values pass unchanged to the native reverb, in field order after the sample rate. The
    /// ranges limit only what the inspector lets a user set.
    /// </summary>
    [Serializable]
    public class ReverbParameters
    {
        [Range(1f, 20000f)]
        public float P_CUTHI = 10000;

        [Range(1f, 20000f)]
        public float P_CUTLO = 8000;

        [Range(0.01f, 100f)]
        public float P_DECAY = 50;

        [Range(0f, 100f)]
        public float P_DIFFUSION = 100;

        [Range(-50f, 50f)]
        public float P_GAIN;

        [Range(0f, 1f)]
        public float P_RESONANCE = 0;

        [Range(0f, 100f)]
        public float P_STEREO = 30;

        [Range(0.1f, 15f)]
        public float P_TIME = 2;

        [Range(0f, 100f)]
        public float P_WET = 30;

        public void CopyFrom(ReverbParameters other)
        {
            P_CUTHI = other.P_CUTHI;
            P_CUTLO = other.P_CUTLO;
            P_DECAY = other.P_DECAY;
            P_DIFFUSION = other.P_DIFFUSION;
            P_GAIN = other.P_GAIN;
            P_RESONANCE = other.P_RESONANCE;
            P_STEREO = other.P_STEREO;
            P_TIME = other.P_TIME;
            P_WET = other.P_WET;
        }
    }

    [CreateAssetMenu(menuName = "Calrero/Effects/FastReverb")]
    public class FastReverbEffect : AudioMixerEffect
    {
        public ReverbParameters parameters = new ReverbParameters();

        /// <summary>
        /// Not serialized, so an asset loaded from disk uses slot 0; only a clone is moved to a slot
        /// of its own.
        /// </summary>
        [NonSerialized]
        private int slot;

        /// <summary>
        /// Shared by all reverb effects and never reset, so the first clone gets slot 1, the next
        /// gets slot 2, and so on.
        /// </summary>
        private static int lastCloneSlot;

        public override IAudioMixerEffect Clone()
        {
            var clone = CreateInstance<FastReverbEffect>();
            clone.parameters.CopyFrom(parameters);
            clone.samplerate = samplerate;
            clone.dirty = true;
            // Each clone takes the next slot, so no two live clones drive the same native reverb
            // state.
            clone.slot = Interlocked.Increment(ref lastCloneSlot);
            return clone;
        }

        public override void Process(float[] input, float[] output)
        {
            // If the native side is not ready even after initialization, output is not written.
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
                // Runs once per dirty period, so parameter edits reach the native reverb only
                // after MakeDirty.
                NativeAudioMixerEffects.RunReverbInitialize(
                    slot,
                    samplerate,
                    parameters.P_CUTHI,
                    parameters.P_CUTLO,
                    parameters.P_DECAY,
                    parameters.P_DIFFUSION,
                    parameters.P_GAIN,
                    parameters.P_RESONANCE,
                    parameters.P_STEREO,
                    parameters.P_TIME,
                    parameters.P_WET);
                dirty = false;
            }

            // The channel count is fixed at 2, and the length covers the whole interleaved buffer.
            NativeAudioMixerEffects.RunReverbProcess(slot, input, output, input.Length, 2);
        }

        public override void Reset()
        {
            // Clears the reverb tail held for this slot.
            NativeAudioMixerEffects.RunReverbReset(slot);
        }
    }
}
