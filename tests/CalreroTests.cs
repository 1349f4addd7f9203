/*
 * Tests for the audio engine and its helpers: loading instruments from bundle files, a player
 * playing a MIDI song into WAV files, offline rendering, layer mixing, equalizer and reverb
 * effects, and WAV writing. Each test gets its own temporary folder and a freshly reset engine,
 * and Dispose undoes both. The helpers parse the WAVs the engine writes and measure loudness as
 * RMS over a time window, so the assertions check sound or silence in given stretches rather than
 * exact samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Component_Calrero;
using Component_SongPlayer;
using UnityEngine;
using UnityEngine.Runtime;
using Xunit;
using Midi = NAudio.Midi;

namespace Tests
{
  /// <summary>
  /// Empty MonoBehaviour whose only use here is as the host component handed to
  /// LocalAssetBundleLoader.
  /// </summary>
  public class CalreroManager : MonoBehaviour { }

  // The engine, its audio output and the microphone are static.
  [Collection("Engine")]
  public class CalreroTests : IDisposable
  {
    /// <summary>
    /// xUnit makes a new instance per test, so each test writes into a folder of its own.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "calrero-" + Guid.NewGuid().ToString("N"));

    public CalreroTests()
    {
      // Reset before each test, so static state left by another test cannot leak in; the Engine
      // collection keeps these tests from running in parallel.
      Engine.Reset();
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      // Cleared before the folder is deleted, so the output is no longer pointed at a path inside
      // it.
      AudioOutput.FilePath = null;
      Engine.Reset();
      Directory.Delete(dir, true);
    }

    // the 16-bit samples of a WAV written here (44 byte header), with its channels and rate
    private static short[] ReadWav(byte[] bytes, out int channels, out int rate)
    {
      // Offset 34 holds the bits per sample, 22 the channel count, 24 the sample rate and 40 the
      // data size; the check at 682 also proves no chunk follows the data.
      Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
      Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(bytes, 8, 8));
      Assert.Equal(16, BitConverter.ToInt16(bytes, 34));
      channels = BitConverter.ToInt16(bytes, 22);
      rate = BitConverter.ToInt32(bytes, 24);
      var size = BitConverter.ToInt32(bytes, 40);
      Assert.Equal(bytes.Length - 44, size);
      // Two bytes per sample: one second of stereo at 44100 Hz is 176400 bytes, giving 88200
      // shorts.
      var samples = new short[size / 2];
      Buffer.BlockCopy(bytes, 44, samples, 0, size);
      return samples;
    }

    // ByteShortArray's short view is a byte[] underneath: read it by index only
    private static short[] Shorts(AudioData data)
    {
      var shorts = new short[data.Data.ShortsLength];
      for (var i = 0; i < shorts.Length; i++) shorts[i] = data.Data.Shorts[i];
      return shorts;
    }

    /// <summary>
    /// Expects two interleaved channels and takes frames from (int)(from*rate) up to, not
    /// including, (int)(to*rate); at 44100 Hz, 0.02 to 0.48 s covers frames 882 to 21167. Dividing
    /// by 32767 puts full scale at 1. An empty window gives 0/0, which is NaN.
    /// </summary>
    private static double Rms(short[] interleaved, int channel, int rate, double from, double to)
    {
      var values = new List<double>();
      for (var f = (int)(from * rate); f < (int)(to * rate); f++) values.Add(interleaved[f * 2 + channel] / 32767.0);
      return Math.Sqrt(values.Sum(v => v * v) / values.Count);
    }

    [Fact]
    public void LocalAssetBundleLoaderListsProgramsAndLoadsAnInstrument()
    {
      TestAssets.Bundle(Path.Combine(dir, "0-4 electric piano.bundle"));
      TestAssets.Bundle(Path.Combine(dir, "d0-0 standard kit.bundle"));
      // The .meta file sits beside the bundles, yet only the two bundles must appear among the
      // program names.
      File.WriteAllText(Path.Combine(dir, "0-4 electric piano.bundle.meta"), "");
      var manager = new GameObject("loader").AddComponent<CalreroManager>();
      var loader = new LocalAssetBundleLoader(manager, dir);
      Instrument loaded = null;

      // The instrument arrives through the callback, so the engine is run until it fires, with a
      // limit of 200.
      loader.Load(new BankProgramIndex(0, 4, false), i => loaded = i);
      Assert.True(Engine.RunUntil(() => loaded != null, 200));

      // Sorted because the loader's order is not relied on.
      Assert.Equal(new[] { "0-4 electric piano", "d0-0 standard kit" },
        loader.ProgramNames.Select(p => p.Key + " " + p.Value).OrderBy(n => n));
      Assert.True(loaded.Initialized);
      var region = loaded.Regions.Single();
      Assert.Equal(22000, region.SampleRate);
      Assert.Equal(1001, region.LeftData.Length);
      Assert.Equal(Instrument.LoopMode.Continuous, region.Loop);
      // No bundle for program 5 exists in the folder.
      Assert.False(loader.CanLoad(new BankProgramIndex(0, 5, false)));
    }

    [Fact]
    public void DalnodexPlayerPlaysThroughTheAudioOutputAndChannelsChangeIt()
    {
      // channel 1 sounds 0-0.5 s, channel 2 1-1.5 s; the song ends at 2 s
      var song = Song.FromData(MidiBytes.Make(480, MidiBytes.Note(0, 1, 69, 480), MidiBytes.Note(960, 2, 69, 480)), null);
      var player = new GameObject("player").AddComponent<DalnodexPlayer>();
      player.Initialize(new SineLoader());
      player.Metronome = false;
      bool? loaded = null;
      player.LoadSong(song, ok => loaded = ok);
      // Checked at once, so LoadSong must call back before it returns.
      Assert.True(loaded);
      var ended = 0;
      player.PlaybackEnded += () => ended++;
      var rate = AudioSettings.outputSampleRate;

      // Points the output at a new WAV, rewinds with Stop, plays until the player stops, then runs
      // one more frame before closing the file.
      short[] Play(string name)
      {
        var path = Path.Combine(dir, name + ".wav");
        AudioOutput.FilePath = path;
        player.Stop();
        player.Play();
        Engine.RunUntil(() => !player.IsPlaying, 300);
        Engine.Frame();
        AudioOutput.FilePath = null;
        return ReadWav(File.ReadAllBytes(path), out _, out _);
      }

      var all = Play("all");
      Assert.Equal(1, ended);
      // The windows stay 0.02 s inside each note's edges; the 1e-3 bound marks silence.
      Assert.InRange(Rms(all, 0, rate, 0.02, 0.48), 0.3, 1);
      Assert.InRange(Rms(all, 1, rate, 1.02, 1.48), 0.3, 1);
      Assert.True(Rms(all, 0, rate, 0.55, 0.95) < 1e-3 && Rms(all, 0, rate, 1.55, 1.95) < 1e-3);

      player.SetSolo(2, true);
      var solo = Play("solo");
      Assert.True(Rms(solo, 0, rate, 0.02, 0.48) < 1e-3);
      Assert.InRange(Rms(solo, 0, rate, 1.02, 1.48), 0.3, 1);

      player.SetSolo(2, false);
      player.SetMute(2, true);
      player.SetVolume(1, 0.5f);
      var mixed = Play("mixed");
      // A volume of 0.5 halves the first note's RMS, compared to two decimals; the muted channel 2
      // leaves its note silent.
      Assert.Equal(0.5, Rms(mixed, 0, rate, 0.02, 0.48) / Rms(all, 0, rate, 0.02, 0.48), 2);
      Assert.True(Rms(mixed, 0, rate, 1.02, 1.48) < 1e-3);
    }

    [Fact]
    public void RenderGivesAudioDataOfTheSongsLength()
    {
      var songPlayer = new SongPlayer(44000, 2, 16, new InstrumentLoader[] { new SineLoader() });
      songPlayer.Synth.Metronome = false;
      var song = Song.FromData(MidiBytes.Make(480, MidiBytes.Note(0, 1, 69, 480)), null);
      songPlayer.LoadSong(song, ok => { });
      AudioData rendered = null;
      var done = new ManualResetEventSlim();

      DalnodexRenderer.Render(44000, songPlayer.Synth, song, 2, data => { rendered = data; done.Set(); });

      Assert.True(done.Wait(60000));
      // two seconds at twice the speed; the note sounds the first quarter second
      Assert.Equal(2, rendered.Channels);
      // The song's two seconds played at twice the speed last one second: 44000 frames at 44000
      // Hz.
      Assert.Equal(44000, rendered.Length);
      Assert.InRange(Rms(rendered.Data.Shorts, 0, 44000, 0.01, 0.24), 0.3, 1);
      Assert.True(Rms(rendered.Data.Shorts, 0, 44000, 0.3, 1) < 1e-3);
    }

    [Fact]
    public void AudioMixerMixesLayersWithVolumePanOffsetAndRate()
    {
      var mixer = new AudioMixer(44100);
      // 2 s of mono 0.4 at the mixer's rate; half a second of stereo (0.2, 0.1) at half the rate
      mixer.Add(new AudioData(Enumerable.Repeat(0.4f, 88200).ToList(), 1, 44100));
      mixer.Add(new AudioData(Enumerable.Range(0, 22050).SelectMany(i => new[] { 0.2f, 0.1f }).ToList(), 2, 22050));
      // Layer 0 at half volume gives 0.4 × 0.5 = 0.2 on both sides.
      mixer.Layers[0].Volume = 0.5f;
      // Full left pan moves the right value into the left: 0.2 + 0.1 = 0.3 left, 0 right, so at
      // 0.7 s the sum is (0.5, 0.2). The checks at 1.45 and 1.55 s show this layer sounding from
      // 0.5 s to 1.5 s.
      mixer.Layers[1].Pan = -1;
      mixer.Layers[1].OffsetInSeconds = 0.5;
      var output = new List<float>();
      mixer.Play();

      while (mixer.IsPlaying)
      {
        // 2048 floats are 1024 stereo frames, about 0.023 s, so the last block can run past the
        // end; hence the 1.99 to 2.05 s range at 817.
        var block = new float[2048];
        mixer.Process(block, true);
        output.AddRange(block);
      }

      (float, float) At(double seconds) => (output[(int)(seconds * 44100) * 2], output[(int)(seconds * 44100) * 2 + 1]);
      Assert.Equal((0.2f, 0.2f), At(0.3), new Tolerance());
      Assert.Equal((0.5f, 0.2f), At(0.7), new Tolerance());
      Assert.Equal((0.5f, 0.2f), At(1.45), new Tolerance());
      Assert.Equal((0.2f, 0.2f), At(1.55), new Tolerance());
      Assert.InRange(output.Count / 2 / 44100.0, 1.99, 2.05);
    }

    /// <summary>
    /// Allows 2e-3 on each side; the constant hash leaves every decision to Equals.
    /// </summary>
    private class Tolerance : IEqualityComparer<(float, float)>
    {
      public bool Equals((float, float) a, (float, float) b) => Math.Abs(a.Item1 - b.Item1) < 2e-3 && Math.Abs(a.Item2 - b.Item2) < 2e-3;
      public int GetHashCode((float, float) v) => 0;
    }

    /// <summary>
    /// Interleaved stereo at 44100 Hz, amplitude 0.5, both sides equal; frames from stopAt on stay
    /// zero, so stopAt 0.3 leaves frame 13230 onward silent.
    /// </summary>
    private static float[] Tone(double frequency, double seconds, double stopAt = double.MaxValue)
    {
      var frames = (int)(seconds * 44100);
      var data = new float[frames * 2];
      for (var f = 0; f < frames && f < stopAt * 44100; f++)
        data[2 * f] = data[2 * f + 1] = (float)(0.5 * Math.Sin(2 * Math.PI * frequency * f / 44100));
      return data;
    }

    private static double Rms(float[] data, double from, double to)
    {
      // Skips from*44100 frames, two floats each, and averages over both channels.
      var part = data.Skip((int)(from * 44100) * 2).Take((int)((to - from) * 44100) * 2).ToArray();
      return Math.Sqrt(part.Sum(v => (double)v * v) / part.Length);
    }

    [Fact]
    public void EqualizerLowersAToneInACutBandOnly()
    {
      var eq = ScriptableObject.CreateInstance<FastEqualizerEffect>();
      eq.slot = 5;
      eq.parameters.midGain = -30;
      var high = Tone(4000, 0.5);
      var low = Tone(100, 0.5);
      var highOut = new float[high.Length];
      var lowOut = new float[low.Length];

      eq.Process(high, highOut);
      // Clears the filter state left by the high tone so it cannot colour the low one.
      eq.Reset();
      eq.Process(low, lowOut);

      // Windows start at 0.1 s to skip the filter settling in; the cut tone must fall below 5 % of
      // its input RMS while the other stays within 10 %.
      Assert.InRange(Rms(highOut, 0.1, 0.5) / Rms(high, 0.1, 0.5), 0, 0.05);
      Assert.InRange(Rms(lowOut, 0.1, 0.5) / Rms(low, 0.1, 0.5), 0.9, 1.1);
    }

    [Fact]
    public void ReverbLeavesATailAfterItsInputStops()
    {
      var reverb = ScriptableObject.CreateInstance<FastReverbEffect>();
      var input = Tone(440, 2, stopAt: 0.3);
      var output = new float[input.Length];

      reverb.Process(input, output);

      Assert.InRange(Rms(output, 0.4, 0.6), 1e-3, 1);
      // After the input stops at 0.3 s the output must still sound, then fall below a quarter of
      // that by 1.6 to 2 s.
      Assert.True(Rms(output, 1.6, 2) < Rms(output, 0.4, 0.6) / 4);
    }

    [Fact]
    public void ClonesOfAnEffectKeepTheirOwnNativeState()
    {
      var tone = Tone(4000, 0.5);
      var silence = new float[tone.Length];
      var output = new float[tone.Length];

      // A clone made after another keeps the first one's cut, though it sets up its slot with other values in between.
      var eq = ScriptableObject.CreateInstance<FastEqualizerEffect>();
      eq.slot = 7;
      eq.parameters.midGain = -30;
      var first = eq.Clone();
      var second = (FastEqualizerEffect)eq.Clone();
      second.parameters.midGain = 0;
      first.Process(tone, output);
      second.Process(tone, output);
      // Output is overwritten each call, so only this last pass by the first clone is measured.
      first.Process(tone, output);
      Assert.InRange(Rms(output, 0.1, 0.5) / Rms(tone, 0.1, 0.5), 0, 0.05);

      // Setting up a second reverb clone leaves the tail that the first one holds.
      var reverb = ScriptableObject.CreateInstance<FastReverbEffect>();
      var firstReverb = reverb.Clone();
      var secondReverb = reverb.Clone();
      firstReverb.Process(tone, output);
      secondReverb.Process(silence, output);
      firstReverb.Process(silence, output);
      // The first clone must still give out its tail of the tone though the second clone ran in
      // between.
      Assert.InRange(Rms(output, 0, 0.2), 1e-3, 1);
    }

    [Fact]
    public void ToWaveWritesSamplesThatReadBackTheSame()
    {
      // Three stereo frames; the ±1 values test the ends of the 16-bit range.
      var data = new AudioData(new[] { 0f, 0.5f, -0.5f, 1f, -1f, 0.25f }, 2, 22050);
      var path = Path.Combine(dir, "out.wav");

      data.ToWave(path);

      var samples = ReadWav(File.ReadAllBytes(path), out var channels, out var rate);
      Assert.Equal(2, channels);
      Assert.Equal(22050, rate);
      Assert.Equal(Shorts(data), samples);
    }
  }
}
