// Stand-in for the audio device: each frame of the engine's loop it makes the output of the time that passed, block by
// block at AudioSettings.outputSampleRate, by calling OnAudioFilterRead of the active components (after their object's
// AudioSource) and mixing the objects, as Unity's audio thread does. Where a setting names a file (UNITY_AUDIO_OUTPUT_FILE,
// or AudioOutput.FilePath), it writes the output there as a 16-bit WAV that is valid after every block.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine.Runtime
{
  public static class AudioOutput
  {
    private static readonly object sync = new object();
    private static double pendingFrames;
    private static long framesRendered;
    private static string filePath = Environment.GetEnvironmentVariable("UNITY_AUDIO_OUTPUT_FILE");
    private static FileStream file;
    private static long fileBytes;

    /// <summary>The WAV file the output goes to; null for none. Setting it closes the file written so far.</summary>
    public static string FilePath
    {
      get => filePath;
      set { lock (sync) { Close(); filePath = string.IsNullOrEmpty(value) ? null : value; } }
    }

    /// <summary>Seconds of audio made so far (the microphone records at this pace).</summary>
    internal static double Seconds => framesRendered / (double)AudioSettings.outputSampleRate;

#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Hook()
    {
      Engine.BeforeFrame += () => Advance(Time.unscaledDeltaTime);
      Engine.WorldReset += () => { lock (sync) { Close(); pendingFrames = 0; } };
      Engine.Quitting += () => { lock (sync) Close(); };
    }

    /// <summary>Makes the output of the given time, in whole blocks (the rest waits for the next call).</summary>
    public static void Advance(double seconds)
    {
      lock (sync)
      {
        pendingFrames += seconds * AudioSettings.outputSampleRate;
        while (pendingFrames >= AudioSettings.BufferLength)
        {
          pendingFrames -= AudioSettings.BufferLength;
          RenderBlock();
        }
      }
    }

    private static void RenderBlock()
    {
      var channels = AudioSettings.speakerMode == AudioSpeakerMode.Mono ? 1 : 2;
      var rate = AudioSettings.outputSampleRate;
      var mix = new float[AudioSettings.BufferLength * channels];
      var buffer = new float[mix.Length];

      foreach (var go in SoundingObjects())
      {
        Array.Clear(buffer, 0, buffer.Length);
        foreach (var source in go.GetComponents<AudioSource>())
          if (source.isActiveAndEnabled) source.Render(buffer, channels, rate);
        foreach (var behaviour in go.GetComponents<MonoBehaviour>())
          if (behaviour.isActiveAndEnabled && HasFilter(behaviour)) Engine.SendMessage(behaviour, "OnAudioFilterRead", buffer, channels);
        for (var i = 0; i < mix.Length; i++) mix[i] += buffer[i];
      }

      framesRendered += AudioSettings.BufferLength;
      Write(mix, channels, rate);
    }

    private static bool HasFilter(MonoBehaviour behaviour) =>
      Engine.FindMessage(behaviour.GetType(), "OnAudioFilterRead", typeof(float[]), typeof(int)) != null;

    /// <summary>Active objects with an audio source or an audio filter, each once.</summary>
    private static IEnumerable<GameObject> SoundingObjects()
    {
      return Object.FindObjectsOfType<Behaviour>()
        .Where(b => b.isActiveAndEnabled && (b is AudioSource || b is MonoBehaviour m && HasFilter(m)))
        .Select(b => b.gameObject)
        .Distinct();
    }

    private static void Write(float[] mix, int channels, int rate)
    {
      if (filePath == null) return;
      if (file == null)
      {
        file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
        fileBytes = 0;
        WriteHeader(channels, rate);
      }

      var bytes = new byte[mix.Length * 2];
      for (var i = 0; i < mix.Length; i++)
      {
        var s = (short)(Mathf.Clamp(mix[i], -1f, 1f) * 32767);
        bytes[2 * i] = (byte)s;
        bytes[2 * i + 1] = (byte)(s >> 8);
      }
      file.Seek(0, SeekOrigin.End);
      file.Write(bytes, 0, bytes.Length);
      fileBytes += bytes.Length;
      WriteHeader(channels, rate);
      file.Flush();
    }

    private static void WriteHeader(int channels, int rate)
    {
      file.Seek(0, SeekOrigin.Begin);
      using (var w = new BinaryWriter(file, Encoding.ASCII, true))
      {
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write((int)(36 + fileBytes));
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)channels);
        w.Write(rate);
        w.Write(rate * channels * 2);
        w.Write((short)(channels * 2));
        w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write((int)fileBytes);
      }
    }

    private static void Close()
    {
      file?.Dispose();
      file = null;
    }
  }
}
