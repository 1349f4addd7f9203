/*
 * Reads an AudioClip's interleaved float samples along with its channel count and sample rate. A
 * null clip yields one silent mono sample at 44100 Hz, so callers always get a usable buffer.
 */
using UnityEngine;

namespace Component_Calrero
{
    public static class AudioClipHelper
    {
        public static void GetDataAndInfo(this AudioClip audioclip, out float[] data, out int channels, out int sampleRate)
        {
            if (audioclip == null)
            {
                channels = 1;
                sampleRate = 44100;
                data = new float[1];
                return;
            }

            channels = audioclip.channels;
            var samples = audioclip.samples;
            sampleRate = audioclip.frequency;

            // AudioClip.samples counts frames per channel and GetData fills interleaved values, so
            // the buffer needs channels times samples floats.
            data = new float[channels * samples];

            audioclip.LoadAudioData();
            audioclip.GetData(data, 0);
            audioclip.UnloadAudioData();
        }
    }
}
