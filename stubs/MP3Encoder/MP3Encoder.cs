// Stand-in for the MP3 encoder plug-in Component_MP3.MP3Encoder: no encoder is at hand, so it reports it is not available (Karaoke then saves WAV).
using System;

namespace Component_MP3
{
  public static class MP3Encoder
  {
    /// <summary>False: there is no MP3 encoder here.</summary>
    public static bool Available => false;

    /// <summary>Encodes 16-bit little-endian PCM to an MP3 file; with no encoder nothing is written and the result is false.</summary>
    public static bool Encode(string path, byte[] pcm16le, int byteLength, int channels, int sampleRate, Action<float> progress)
    {
      return false;
    }
  }
}
