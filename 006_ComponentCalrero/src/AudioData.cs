/*
 * Holds audio as 16-bit PCM in a ByteShortArray, with its channel count, sample rate, frame count
 * and duration. Float input, from a clip or a list, goes through ConvertToPcm16, which writes the
 * shorts view. The byte view of the same buffer then goes to WaveHelper for WAV output.
 * CalculateWaveform reads only channel 0 through GetMaxAbs to build a peak bar per column.
 */
using System.Collections.Generic;
using System.IO;
using Component_SongPlayer;
using UnityEngine;

namespace Component_Calrero
{
    public class AudioData
    {
        public readonly int Channels;
        public readonly ByteShortArray Data;
        public readonly float Duration;
        public readonly int Length;
        public readonly int SampleRate;

        public AudioData(AudioClip audioClip)
        {
            SampleRate = audioClip.frequency;
            Channels = audioClip.channels;
            // A clip of 44100 frames in stereo needs 88200 floats here.
            var floats = new float[audioClip.samples*Channels];

            audioClip.LoadAudioData();
            audioClip.GetData(floats, 0);
            audioClip.UnloadAudioData();

            ConvertToPcm16(floats, out Data);

            MemoryDebug.PrintAudioBufferInfo("AudioData float to byte buffer conversion", Data.ShortsLength, Channels,
                SampleRate, 16);

            // Length is in frames, not shorts. For example, 88200 shorts in stereo give 44100
            // frames, which is 1 second at 44100 Hz.
            Length = Data.ShortsLength/Channels;
            Duration = Length/(float) SampleRate;
        }

        public AudioData(ByteShortArray data, int channels, int sampleRate)
        {
            SampleRate = sampleRate;
            Channels = channels;
            Data = data;
            Length = Data.ShortsLength/Channels;
            Duration = Length/(float) SampleRate;
        }

        public AudioData(IList<float> data, int channels, int sampleRate)
        {
            SampleRate = sampleRate;
            Channels = channels;

            ConvertToPcm16(data, out Data);

            MemoryDebug.PrintAudioBufferInfo("AudioData float to byte buffer conversion", Data.ShortsLength, Channels,
                SampleRate, 16);

            Length = Data.ShortsLength/Channels;
            Duration = Length/(float) SampleRate;
        }

        public void CalculateWaveform(float[] result, float startOffsetInSeconds = 0f)
        {
            var columns = result.Length;

            // The offset is clamped to the clip, so a negative or too-large start becomes 0 or
            // Length.
            var startOffsetSamples = (int) (Length*Mathf.Clamp01(startOffsetInSeconds/Duration));
            // Each column covers an equal run of frames, and any remainder at the end is dropped.
            // For example, 44100 frames over 100 columns gives 441 frames per column.
            var count = (Length - startOffsetSamples)/columns;

            for (var i = 0; i < columns; i++)
            {
                var offset = startOffsetSamples + i*count;
                // Only channel 0 is scanned, and the peak is scaled so full scale reads 1.
                result[i] = GetMaxAbs(Data.Shorts, offset, count, Channels, 0)/32767f;
            }
        }

        public void ToWave(Stream stream)
        {
            WaveHelper.Write(stream, Data.Bytes, Data.BytesLength, Channels, SampleRate);
        }

        public void ToWave(string path)
        {
            using (var fileStream = File.Create(path))
            {
                ToWave(fileStream);
            }
        }

        private static void ConvertToPcm16(IList<float> input, out ByteShortArray output)
        {
            var sampleCount = input.Count;
            // The byte buffer is twice the sample count, since each sample takes two bytes of the
            // shared array.
            var pcm16Length = sampleCount*2;

            output = new ByteShortArray(pcm16Length);
            var pcm16OutputArray = output.Shorts;

            const int intMaxValue = 32767;

            for (var i = 0; i < sampleCount; i++)
            {
                // Each sample is scaled and truncated toward zero, so 1.0 becomes 32767 and 0.5
                // becomes 16383.
                pcm16OutputArray[i] = (short) (input[i]*intMaxValue);
            }
        }

        /// <summary>
        /// Starts at 0, so count 0 returns silence. Negating -32768 stays -32768.
        /// </summary>
        private static short GetMaxAbs(short[] data, int offset, int count, int channels, int channelOffset)
        {
            short max = 0;
            // The offset and count are in frames, so they are multiplied by the channel count to
            // index the interleaved shorts.
            var fromIndex = offset*channels + channelOffset;
            var toIndex = fromIndex + count*channels;

            for (var i = fromIndex; i < toIndex; i += channels)
            {
                var value = data[i];
                var abs = value < 0 ? (short) (value*-1) : value;

                if (abs > max) max = abs;
            }

            return max;
        }
    }
}
