/*
 * Tests the MIDI song player offline. A sine instrument loader answers every program, MidiBytes
 * builds type 1 MIDI files with NAudio, and SongPlayer renders stereo blocks that the helpers
 * measure. Render plays a song block by block and keeps the left channel, Rms gives the loudness
 * of a time window and Frequency its pitch from upward zero crossings, so each test checks when
 * sound starts, stops, loops or ends. Other tests read a song's tempo map, measures, programs and
 * channels, an instrument's SFZ regions and bundle-name parsing without playing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Component_SongPlayer;
using Component_SongPlayer.NAudio;
using Xunit;
using Midi = NAudio.Midi;

namespace Tests
{
  /// <summary>
  /// Test instruments: every bank and program is a looped 440 Hz sine (key 69) read from SFZ text.
  /// </summary>
  public class SineLoader : InstrumentLoader
  {
    /// <summary>
    /// With a 100-frame period, 44000 frames a second give exactly 440 Hz, the pitch of key 69.
    /// </summary>
    public const int Rate = 44000;
    /// <summary>
    /// One region maps the sine to key 69 and loops all 1000 frames, ten whole periods, so the loop
    /// point falls on a period boundary; the release is 0.01 s.
    /// </summary>
    public const string Sfz = "<region> sample=sine.wav pitch_keycenter=69 loop_mode=loop_continuous loop_start=0 loop_end=999 ampeg_release=0.01\n";

    /// <summary>
    /// Returns true for the indexes whose load should fail; Load then answers null.
    /// </summary>
    public Func<BankProgramIndex, bool> Fails = i => false;

    public static float[] Sine()
    {
      // ten whole periods of 100 frames
      return Enumerable.Range(0, 1000).Select(i => (float)Math.Sin(2 * Math.PI * i / 100)).ToArray();
    }

    public bool CanLoad(BankProgramIndex index) { return true; }

    public void Load(BankProgramIndex index, Action<Instrument> callback)
    {
      // A failing index still calls back, with null, so the caller is never left waiting.
      if (Fails(index)) { callback(null); return; }
      var instrument = new Instrument();
      // The SFZ text is read from memory, and every sample request is answered with the mono sine
      // at Rate, synchronously inside Initialize.
      instrument.Initialize(read => read(new MemoryStream(Encoding.UTF8.GetBytes(Sfz))), (name, got) => got(Sine(), 1, Rate));
      callback(instrument);
    }

    public void Refresh() { }
  }

  public static class MidiBytes
  {
    // a type 1 file; each event goes to its track
    public static byte[] Make(int ticksPerBeat, params (int track, Midi.MidiEvent e)[] events)
    {
      // Type 1 with one track per index up to the highest one used; a call with no events throws
      // at Max.
      var collection = new Midi.MidiEventCollection(1, ticksPerBeat);
      int tracks = events.Max(x => x.track) + 1;
      for (int t = 0; t < tracks; t++) collection.AddTrack();
      foreach (var (track, e) in events)
      {
        collection.AddEvent(e, track);
        // A NoteOnEvent made with a length carries its note-off, which is added to the same track.
        if (e is Midi.NoteOnEvent on && on.OffEvent != null) collection.AddEvent(on.OffEvent, track);
      }
      for (int t = 0; t < tracks; t++)
      {
        // Each track ends at its last event's time, or at 0 when it is empty, as track 0 is when
        // nothing is put there.
        long end = collection[t].Select(e => e.AbsoluteTime).DefaultIfEmpty(0).Max();
        collection[t].Add(new Midi.MetaEvent(Midi.MetaEventType.EndTrack, 0, end));
      }
      collection.PrepareForExport();
      using (var stream = new MemoryStream())
      {
        Midi.MidiFile.Export(stream, collection);
        return stream.ToArray();
      }
    }

    public static (int, Midi.MidiEvent) Note(int tick, int channel, int note, int length, int track = 1)
    {
      // Full velocity 127, on track 1 by default, leaving track 0 to tempo and time signature
      // events.
      return (track, new Midi.NoteOnEvent(tick, channel, note, 127, length));
    }
  }

  public class SongPlayerTests
  {
    /// <summary>
    /// Frames per processing call; events are timed to the block they fall in, so timings are
    /// checked to within one block, 512/44000 ≈ 0.012 s.
    /// </summary>
    private const int Block = 512;

    /// <summary>
    /// A new loader for each test instance, so a Fails setting made in one test does not reach the
    /// others.
    /// </summary>
    private readonly SineLoader loader = new SineLoader();

    private SongPlayer Load(byte[] midi, bool metronome = false)
    {
      var player = new SongPlayer(SineLoader.Rate, 2, 64, new InstrumentLoader[] { loader });
      player.Synth.Metronome = metronome;
      bool? loaded = null;
      // With SineLoader the load completes inside LoadSong, so the callback has already run when
      // it is checked.
      player.LoadSong(Song.FromData(midi, null), ok => loaded = ok);
      Assert.True(loaded);
      return player;
    }

    // play block by block; gives the left channel and the start (in seconds) of each block that raised an event
    private static float[] Render(SongPlayer player, double seconds, List<double> ended = null, List<double> looped = null)
    {
      var left = new List<float>();
      double now = 0;
      // The handlers record now, which during Process still holds the start time of the block
      // being processed, because it is updated only after Process returns.
      if (ended != null) player.PlaybackEnded += () => ended.Add(now);
      if (looped != null) player.PlaybackLooped += () => looped.Add(now);
      player.Play();
      while (left.Count < seconds * SineLoader.Rate)
      {
        // Interleaved stereo: the even indexes are the left channel.
        var data = new float[Block * 2];
        player.Process(data);
        for (int i = 0; i < data.Length; i += 2) left.Add(data[i]);
        now = left.Count / (double)SineLoader.Rate;
      }
      return left.ToArray();
    }

    private static double Rms(float[] s, double from, double to)
    {
      var part = s.Skip((int)(from * SineLoader.Rate)).Take((int)((to - from) * SineLoader.Rate)).ToArray();
      return Math.Sqrt(part.Sum(x => (double)x * x) / part.Length);
    }

    private static double Frequency(float[] s, double from, double to)
    {
      int a = (int)(from * SineLoader.Rate), b = (int)(to * SineLoader.Rate), rises = 0;
      // Counts negative to non-negative crossings, one per period, so 440 Hz over 0.46 s gives
      // about 202.
      for (int i = a + 1; i < b; i++) if (s[i - 1] < 0 && s[i] >= 0) rises++;
      return rises / (to - from);
    }

    // one beat of A4 on channel 1 at 120 bpm: sounds 0-0.5 s, the 4/4 measure ends at 2 s
    private static byte[] OneNote(int tick = 0)
    {
      return MidiBytes.Make(480, (0, new Midi.TempoEvent(500000, 0)), MidiBytes.Note(tick, 1, 69, 480));
    }

    [Fact]
    public void FromDataReadsTempoMapMeasuresProgramsAndChannels()
    {
      // Time signature 3 over 2^2 is 3/4, so bars are 1440 ticks; the tempo halves to 60 bpm at
      // tick 1920. The last note ends at 2880 + 120 = 3000, and the song runs to the end of that
      // third bar, 4320.
      var song = Song.FromData(MidiBytes.Make(480,
        (0, new Midi.TempoEvent(500000, 0)),
        (0, new Midi.TimeSignatureEvent(0, 3, 2, 24, 8)),
        (0, new Midi.TempoEvent(1000000, 1920)),
        (1, new Midi.ControlChangeEvent(0, 1, Midi.MidiController.BankSelect, 8)),
        (1, new Midi.PatchChangeEvent(0, 1, 33)),
        MidiBytes.Note(0, 1, 40, 480),
        (2, new Midi.ControlChangeEvent(0, 3, Midi.MidiController.MainVolume, 0)),
        MidiBytes.Note(480, 3, 60, 480, 2),
        MidiBytes.Note(2880, 10, 36, 120, 2)), null);

      Assert.Equal(120, song.TempoAtStart);
      Assert.Equal(new[] { 120, 60 }, song.Timing.TempoChanges.Select(t => t.Tempo));
      Assert.Equal(new[] { 0, 1440, 2880 }, song.Timing.Measures.Select(m => m.Start));
      Assert.All(song.Timing.Measures, m => Assert.Equal(3, m.Beats));
      Assert.Equal(4320, song.TickCount);
      // Bank select 8 and patch 33 make channel 1's program; channel 3 has neither and gets bank 0
      // program 0, and channel 10 gets the drum flag.
      Assert.Equal(new[] { new BankProgramIndex(8, 33, false), new BankProgramIndex(0, 0, false), new BankProgramIndex(0, 0, true) }, song.Programs);
      Assert.Equal(new[] { 1, 3, 10 }, song.GetChannelsWithNotes());
      Assert.Equal(new BankProgramIndex(8, 33, false), song.GetFirstProgramInChannel(1));
      Assert.Equal("Bass", song.GetFirstProgramInChannel(1).GetCategoryName());
      // Channel 3's main volume of 0 reads back as 0; channel 1, with no volume event, reports 1.
      Assert.Equal(0, song.GetFirstVolumeInChannel(3));
      Assert.Equal(1, song.GetFirstVolumeInChannel(1));
      // All channel 3 and 10 events sit on track 2: the volume change plus two note-ons and their
      // note-offs.
      Assert.Equal(new[] { 2, 2, 2, 2, 2 }, song.MidiEvents.Where(e => e.Channel == 3 || e.Channel == 10).Select(e => e.track));
    }

    [Fact]
    public void TimingGivesDurationPositionAndBeats()
    {
      // 3/4 at 120 bpm until tick 1920 and 60 bpm after; the note at 2880 makes the song three
      // bars, 4320 ticks.
      var song = Song.FromData(MidiBytes.Make(480,
        (0, new Midi.TimeSignatureEvent(0, 3, 2, 24, 8)),
        (0, new Midi.TempoEvent(1000000, 1920)),
        MidiBytes.Note(2880, 1, 60, 10)), null);
      var timing = song.Timing;

      // 1920 ticks at 120 bpm (2 s), 2400 at 60 (5 s); twice as fast, half as long
      Assert.Equal(7.0, timing.CalculateDuration(1), 6);
      Assert.Equal(3.5, timing.CalculateDuration(2), 6);
      // Tick 2160 is 2 s up to tick 1920 plus 240 ticks, half a 1 s beat at 60 bpm, giving 2.5 s.
      Assert.Equal(2.5f, timing.GetPosition(2160), 4);
      Assert.Equal(3, timing.GetBeats(2160));
      // 1920 ticks take 2 of the 7 seconds; the reverse maps 4.5 s to 1920 + 2.5 beats × 480 =
      // 3120 ticks.
      Assert.Equal(2f / 7, timing.GetNormalizedPositionFromTick(1920), 4);
      Assert.InRange(timing.GetTickFromNormalizedPosition(4.5f / 7), 3118, 3122);
    }

    [Fact]
    public void FileWithoutTimeSignatureHasFourFourMeasures()
    {
      // The note ends at 2480, past the first 1920-tick bar, so a second bar begins at 1920.
      var timing = Song.FromData(OneNote(2000), null).Timing;

      Assert.Equal(new[] { 0, 1920 }, timing.Measures.Select(m => m.Start));
      Assert.Equal(4, timing.Measures[0].Beats);
      Assert.Equal(4f, timing.Measures[0].QuarterNotes);
    }

    [Fact]
    public void PlaysWhileTheNoteSoundsThenEnds()
    {
      var player = Load(OneNote());
      var ended = new List<double>();

      var left = Render(player, 2.5, ended);

      // The note sounds from 0 to 0.5 s at about 440 Hz; after the 0.01 s release the output is
      // silent.
      Assert.InRange(Rms(left, 0.02, 0.48), 0.3, 1);
      Assert.InRange(Frequency(left, 0.02, 0.48), 430, 450);
      Assert.True(Rms(left, 0.55, 2.5) < 1e-4);
      Assert.Single(ended);
      // Playback ends once, at the end of the 4/4 bar at 2 s, in the block that reaches it, and
      // stops at tick 1920.
      Assert.InRange(ended[0], 2.0 - (double)Block / SineLoader.Rate, 2.0);
      Assert.False(player.IsPlaying);
      Assert.Equal(1920, player.CurrentTick);
    }

    [Fact]
    public void SeekStartsFromTheGivenTick()
    {
      // The note starts at tick 960, so sound begins at once from the seek; 0.25 s at 120 bpm adds
      // 240 ticks, reaching about 1200.
      var player = Load(OneNote(960));
      player.Seek(960);

      var left = Render(player, 0.25);

      Assert.InRange(Rms(left, 0.01, 0.25), 0.3, 1);
      Assert.InRange(player.CurrentTick, 1190, 1220);
    }

    [Fact]
    public void LoopingGoesBackToTheLoopStart()
    {
      var player = Load(OneNote());
      var ended = new List<double>();
      var looped = new List<double>();
      // A one-second loop over ticks 0 to 960: in 3.2 s it wraps at 1, 2 and 3 s, never reaches
      // the end, and each pass sounds the note only in its first half.
      player.BeginLooping(0, 960);

      var left = Render(player, 3.2, ended, looped);

      Assert.Empty(ended);
      Assert.Equal(3, looped.Count);
      Assert.InRange(Rms(left, 2.05, 2.45), 0.3, 1);
      Assert.True(Rms(left, 2.55, 2.95) < 1e-4);
      Assert.True(player.IsLooping && player.CurrentTick < 960);
    }

    [Fact]
    public void SpeedTwoPlaysTwiceAsFast()
    {
      var player = Load(OneNote());
      var ended = new List<double>();
      player.SetSpeed(2);

      var left = Render(player, 1.5, ended);

      // Twice as fast, the note lasts 0.25 s and the bar ends at 1 s; the effective tempo is 120 ×
      // 2 = 240.
      Assert.InRange(Rms(left, 0.02, 0.23), 0.3, 1);
      Assert.True(Rms(left, 0.3, 1.5) < 1e-4);
      Assert.InRange(ended.Single(), 1.0 - (double)Block / SineLoader.Rate, 1.0);
      Assert.Equal(240f, player.Clock.Tempo * player.GetSpeed());
    }

    [Fact]
    public void TransposeRaisesMelodicNotesButNotDrums()
    {
      // With no tempo event the default 120 bpm puts the drum note's tick 960 at 1 s. The
      // 12-semitone transpose doubles the melodic note to 880 Hz, while the drum on channel 10
      // stays at 440 Hz.
      var player = Load(MidiBytes.Make(480, MidiBytes.Note(0, 1, 69, 480), MidiBytes.Note(960, 10, 69, 480)));
      player.Synth.SetGlobalTranspose(12);

      var left = Render(player, 1.5);

      Assert.InRange(Frequency(left, 0.05, 0.45), 870, 890);
      Assert.InRange(Frequency(left, 1.05, 1.45), 430, 450);
    }

    [Fact]
    public void MetronomeClicksOnEveryBeat()
    {
      // The short note at 1900 makes the song one 4/4 bar, 2 s; muting track 1, where that note
      // sits, leaves only the clicks.
      var player = Load(MidiBytes.Make(480, MidiBytes.Note(1900, 1, 69, 10)), metronome: true);
      player.Synth.SetTrackMute(1, true);

      var left = Render(player, 2);

      // a click sounds for half a beat (0.25 s) from each beat
      for (int beat = 0; beat < 4; beat++)
      {
        Assert.InRange(Rms(left, beat * 0.5 + 0.02, beat * 0.5 + 0.23), 0.1, 1);
        Assert.True(Rms(left, beat * 0.5 + 0.27, beat * 0.5 + 0.48) < 1e-4);
      }
    }

    [Fact]
    public void LoadFailsWhenALoaderFailsAnInstrument()
    {
      // Only drum indexes fail, yet the one-note song, which plays only channel 1, still fails to
      // load, and the player keeps no song.
      loader.Fails = i => i.IsDrum;
      var player = new SongPlayer(SineLoader.Rate, 2, 8, new InstrumentLoader[] { loader });
      bool? loaded = null;

      player.LoadSong(Song.FromData(OneNote(), null), ok => loaded = ok);

      Assert.False(loaded);
      Assert.Null(player.Song);
    }

    [Fact]
    public void InstrumentReadsRegionsFromSfz()
    {
      // The group's opcodes apply to every region, default_path prefixes each sample with its
      // backslash turned into a slash, the // comment is ignored and a sample name may contain a
      // space.
      const string sfz = "<control> default_path=samples\\\n" +
        "<group> ampeg_attack=0.5 ampeg_sustain=40 loop_mode=one_shot // shared\n" +
        "<region> sample=low piano.wav lokey=c3 hikey=b3 pitch_keycenter=c#3 hivel=63\n" +
        "<region> sample=high.wav key=72 lovel=64 loop_mode=loop_sustain\n" +
        "<region> sample=missing.wav key=80\n";
      var requests = new List<(string name, Action<float[], int, int> got)>();
      var instrument = new Instrument();

      instrument.Initialize(read => read(new MemoryStream(Encoding.UTF8.GetBytes(sfz))), (name, got) => requests.Add((name, got)));

      // Initialize requests every sample before any answer, and the instrument counts as
      // initialized only after all three are answered, even with null.
      Assert.Equal(new[] { "samples/low piano.wav", "samples/high.wav", "samples/missing.wav" }, requests.Select(r => r.name));
      requests[0].got(new float[] { 0, 0.5f, 0, -0.5f }, 2, 22050);
      requests[1].got(SineLoader.Sine(), 1, 44100);
      Assert.False(instrument.Initialized);
      requests[2].got(null, 0, 0);
      Assert.True(instrument.Initialized);

      // The region whose sample came back null is dropped, leaving two.
      Assert.Equal(2, instrument.Regions.Count);
      var low = instrument.Regions[0];
      var high = instrument.Regions[1];
      // Key names put c3 at 48, b3 at 59 and c#3 at 49; hivel=63 limits low to velocities up to
      // 63, and key=72 with lovel=64 limits high to key 72 from velocity 64.
      Assert.True(low.Matches(48, 63) && low.Matches(59, 1));
      Assert.False(low.Matches(60, 63) || low.Matches(48, 64));
      Assert.True(high.Matches(72, 127) && !high.Matches(72, 63) && !high.Matches(71, 100));
      Assert.Equal(49, low.NoteCenter);
      Assert.Equal(Instrument.LoopMode.OneShot, low.Loop);
      // high overrides the group's one_shot loop mode, while attack 0.5 comes from the group and
      // sustain 40 becomes 0.4.
      Assert.Equal(Instrument.LoopMode.Sustain, high.Loop);
      Assert.Equal(0.5f, high.Attack);
      Assert.Equal(0.4f, high.Sustain, 4);
      // The stereo sample splits into left 0, 0 and right 0.5, -0.5, scaled to about 0.5 × 32767 =
      // 16383; each channel gets its last frame repeated, giving three values while End stays 2,
      // and mono data shares one array for both sides.
      Assert.Equal(new short[] { 0, 0, 0 }, low.LeftData);
      Assert.Equal(new short[] { 16383, -16383, -16383 }, low.RightData);
      Assert.Equal(2, low.End);
      Assert.Same(high.LeftData, high.RightData);
    }

    [Fact]
    public void BankProgramIndexParsesBundleNames()
    {
      // A name starts with bank-program, and a leading d marks a drum kit; a name without that
      // pattern, or one with the .manifest extension, gives -1, -1.
      Assert.Equal(new BankProgramIndex(8, 4, false), BankProgramIndex.Parse("8-4 Detuned Piano"));
      Assert.Equal(new BankProgramIndex(0, 25, true), BankProgramIndex.Parse("d0-25 Electronic Kit"));
      Assert.Equal("Drums", BankProgramIndex.Parse("d0-25 Electronic Kit").GetCategoryName());
      Assert.Equal(new BankProgramIndex(-1, -1, false), BankProgramIndex.Parse("Windows"));
      Assert.Equal(new BankProgramIndex(-1, -1, false), BankProgramIndex.Parse("0-0 piano.manifest"));
    }
  }
}
