// Stand-in for UnityEngine.AudioSettings: the audio output's format. The sample rate is a setting (UNITY_AUDIO_SAMPLE_RATE,
// else 44100); the output is stereo in blocks of 1024 frames, four blocks queued.
using System;

namespace UnityEngine
{
  public enum AudioSpeakerMode
  {
    Mono = 1,
    Stereo = 2,
    Quad = 3,
    Surround = 4,
    Mode5point1 = 5,
    Mode7point1 = 6,
    Prologic = 7
  }

  public static class AudioSettings
  {
    internal const int BufferLength = 1024;
    internal const int BufferCount = 4;

    public static int outputSampleRate =>
      int.TryParse(Environment.GetEnvironmentVariable("UNITY_AUDIO_SAMPLE_RATE"), out var rate) && rate > 0 ? rate : 44100;

    public static AudioSpeakerMode speakerMode => AudioSpeakerMode.Stereo;

    public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
    {
      bufferLength = BufferLength;
      numBuffers = BufferCount;
    }
  }
}
