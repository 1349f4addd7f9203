// Stand-in for UnityEngine.AudioClip: keeps its samples (interleaved floats); made from WAV files (asset bundles, Resources)
// and by the microphone.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
  public sealed class AudioClip : Object
  {
    internal readonly float[] data;

    internal AudioClip(string name, float[] data, int channels, int frequency)
    {
      this.name = name;
      this.data = data;
      this.channels = channels;
      this.frequency = frequency;
    }

    public int channels { get; }

    public int frequency { get; }

    /// <summary>Frames (samples per channel).</summary>
    public int samples => data.Length / channels;

    public bool LoadAudioData() => true;

    public bool UnloadAudioData() => true;

    /// <summary>Copies interleaved samples from frame offsetSamples on, going round to the start when the array is longer.</summary>
    public bool GetData(float[] destination, int offsetSamples)
    {
      if (destination == null || data.Length == 0 || offsetSamples < 0) return false;
      var start = offsetSamples % samples * channels;
      for (var i = 0; i < destination.Length; i++) destination[i] = data[(start + i) % data.Length];
      return true;
    }

    /// <summary>Reads a WAV file: PCM of 8, 16, 24 or 32 bits, or 32-bit float; null when it is none.</summary>
    internal static AudioClip FromWav(string name, byte[] bytes)
    {
      try
      {
        using (var reader = new BinaryReader(new MemoryStream(bytes)))
        {
          if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") return null;
          reader.ReadInt32();
          if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") return null;

          int format = 0, channelCount = 0, rate = 0, bits = 0;
          while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
          {
            var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
            var size = reader.ReadInt32();
            var next = reader.BaseStream.Position + size + (size & 1);
            if (id == "fmt ")
            {
              format = reader.ReadInt16();
              channelCount = reader.ReadInt16();
              rate = reader.ReadInt32();
              reader.ReadInt32();
              reader.ReadInt16();
              bits = reader.ReadInt16();
              // WAVE_FORMAT_EXTENSIBLE: the format is the first two bytes of the sub-format
              if (format == -2 && size >= 26)
              {
                reader.ReadBytes(8);
                format = reader.ReadInt16();
              }
            }
            else if (id == "data" && channelCount > 0)
            {
              var count = Math.Min(size, (int)(reader.BaseStream.Length - reader.BaseStream.Position)) / (bits / 8);
              var samples = new float[count - count % channelCount];
              for (var i = 0; i < samples.Length; i++) samples[i] = ReadSample(reader, format, bits);
              return new AudioClip(name, samples, channelCount, rate);
            }
            reader.BaseStream.Position = next;
          }
        }
      }
      catch (EndOfStreamException)
      {
      }
      return null;
    }

    private static float ReadSample(BinaryReader reader, int format, int bits)
    {
      if (format == 3) return reader.ReadSingle();
      switch (bits)
      {
        case 8: return (reader.ReadByte() - 128) / 128f;
        case 16: return reader.ReadInt16() / 32768f;
        case 24:
          var b = reader.ReadBytes(3);
          return ((b[0] << 8 | b[1] << 16 | b[2] << 24) >> 8) / 8388608f;
        default: return reader.ReadInt32() / 2147483648f;
      }
    }
  }
}
