// Stand-in for UnityEngine.AudioSource: plays one-shot clips into the audio output (AudioOutput mixes it with the
// OnAudioFilterRead of its object's components).
using System.Collections.Generic;

namespace UnityEngine
{
  public class AudioSource : Behaviour
  {
    private readonly List<(AudioClip clip, float volume, double position)> playing = new List<(AudioClip, float, double)>();

    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
      if (clip != null) lock (playing) playing.Add((clip, volumeScale, 0));
    }

    /// <summary>Adds the next frames of the clips under way into data (interleaved), resampled to the output rate.</summary>
    internal void Render(float[] data, int channels, int sampleRate)
    {
      lock (playing)
      {
        for (var p = playing.Count - 1; p >= 0; p--)
        {
          var (clip, volume, position) = playing[p];
          var step = clip.frequency / (double)sampleRate;
          var frames = clip.samples;
          for (var i = 0; i + channels <= data.Length && position < frames - 1; i += channels, position += step)
          {
            var index = (int)position;
            var t = (float)(position - index);
            for (var c = 0; c < channels; c++)
            {
              var from = Mathf.Min(c, clip.channels - 1);
              var a = clip.data[index * clip.channels + from];
              var b = clip.data[(index + 1) * clip.channels + from];
              data[i + c] += (a + (b - a) * t) * volume;
            }
          }
          if (position >= frames - 1) playing.RemoveAt(p);
          else playing[p] = (clip, volume, position);
        }
      }
    }
  }
}
