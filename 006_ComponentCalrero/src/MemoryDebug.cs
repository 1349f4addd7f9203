/*
 * Logs a buffer's sample count, bit depth, duration and size.
 */
using UnityEngine;

namespace Component_Calrero
{
    public static class MemoryDebug
    {
        public static void PrintAudioBufferInfo(string name, long bufferLength, int channels, int sampleRate, int bitRate)
        {
            // Seconds are samples divided by channels and rate, and MB is samples times bits
            // divided by 8 and by 1024 twice. For example, 88200 16-bit stereo samples at 44100 Hz
            // give 1 second and about 0.168 MB.
            Debug.Log(string.Format("=> {4}: {0} samples / {1}-bit / {2} seconds / {3} MB", bufferLength, bitRate, bufferLength/(float) channels/sampleRate, bufferLength*bitRate/8f/1024f/1024f, name));
        }
    }
}
