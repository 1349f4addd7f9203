// Stand-in for UnityEngine.Microphone: one device that records silence, at the pace of the audio output
// (Runtime/AudioOutput), into the clip that Start gives.
using System;

namespace UnityEngine
{
  public static class Microphone
  {
    private static AudioClip clip;
    private static bool loop;
    private static double startSeconds;

    public static string[] devices => new[] { "Microphone" };

    /// <summary>Any rate: 0 and 0.</summary>
    public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
    {
      minFreq = 0;
      maxFreq = 0;
    }

    public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
    {
      if (lengthSec <= 0 || frequency <= 0) return null;
      clip = new AudioClip("Microphone", new float[lengthSec * frequency], 1, frequency);
      Microphone.loop = loop;
      startSeconds = Runtime.AudioOutput.Seconds;
      return clip;
    }

    public static void End(string deviceName)
    {
      clip = null;
    }

    /// <summary>A recording that does not loop ends when its clip is full.</summary>
    public static bool IsRecording(string deviceName) => clip != null && (loop || Recorded < clip.samples);

    /// <summary>The frame the recording writes next; 0 once a recording that does not loop is full.</summary>
    public static int GetPosition(string deviceName)
    {
      if (clip == null) return 0;
      var recorded = Recorded;
      if (loop) return (int)(recorded % clip.samples);
      return recorded < clip.samples ? (int)recorded : 0;
    }

    private static long Recorded => (long)((Runtime.AudioOutput.Seconds - startSeconds) * clip.frequency);
  }
}
