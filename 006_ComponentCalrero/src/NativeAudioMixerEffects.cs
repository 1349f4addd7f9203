/*
 * Static entry points to the native AudioMixerEffects library's reverb and equalizer, each keyed
 * by an integer slot. The Run wrappers forward their arguments unchanged to Cdecl imports.
 * IsInitialized is a managed flag that effects check before processing. RunInitialize sets it
 * without calling native code, and RunRelease calls the native Release and then clears it.
 */
using System.Runtime.InteropServices;

namespace Component_Calrero
{
    public class NativeAudioMixerEffects
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only flips the flag; native state for each slot is created later by the effects' own
        /// initialize calls.
        /// </summary>
        public static void RunInitialize()
        {
            IsInitialized = true;
        }

        /// <summary>
        /// After this, the next effect Process call sets the flag again through RunInitialize.
        /// </summary>
        public static void RunRelease()
        {
            Release();
            IsInitialized = false;
        }

        #region Reverb
        /// <summary>
        /// The argument order must match the native signature exactly, since the values pass by
        /// position.
        /// </summary>
        public static void RunReverbInitialize(int slot, int samplerate, float cuthi, float cutlo, float decay, float diffusion, float gain, float resonance, float stereo, float time, float wet)
        {
            ReverbInitialize(slot, samplerate, cuthi, cutlo, decay, diffusion, gain, resonance, stereo, time, wet);
        }

        /// <summary>
        /// Length counts interleaved floats across all channels, not frames.
        /// </summary>
        public static void RunReverbProcess(int slot, float[] input, float[] output, int length, int channels)
        {
            ReverbProcess(slot, input, output, length, channels);
        }

        public static void RunReverbReset(int slot)
        {
            ReverbReset(slot);
        }

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReverbInitialize(int slot, int sr, float cuthi, float cutlo, float decay, float diffusion, float gain, float resonance, float stereo, float time, float wet);

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReverbProcess(int slot, float[] input, float[] output, int length, int channels);

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReverbReset(int slot);
        #endregion

        #region Equalizer
        /// <summary>
        /// The sample rate is a float here. Callers pass an int, which converts implicitly.
        /// </summary>
        public static void RunEqualizerInitialize(int slot, float masterGain, float sampleRate, float lowCutoff, float lowGain, float lowQ, float midCutoff, float midGain, float midQ, float highCutoff, float highGain, float highQ)
        {
            EqualizerInitialize(slot, masterGain, sampleRate, lowCutoff, lowGain, lowQ, midCutoff, midGain, midQ, highCutoff, highGain, highQ);
        }

        public static void RunEqualizerProcess(int slot, float[] input, float[] output, int length, int channels)
        {
            EqualizerProcess(slot, input, output, length, channels);
        }

        public static void RunEqualizerReset(int slot)
        {
            EqualizerReset(slot);
        }

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EqualizerInitialize(int slot, float masterGain, float sampleRate, float lowCutoff, float lowGain, float lowQ, float midCutoff, float midGain, float midQ, float highCutoff, float highGain, float highQ);

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EqualizerProcess(int slot, float[] input, float[] output, int length, int channels);

        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EqualizerReset(int slot);
        #endregion

        /// <summary>
        /// The single native teardown, reached only through RunRelease.
        /// </summary>
        [DllImport("AudioMixerEffects", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Release();
    }
}
