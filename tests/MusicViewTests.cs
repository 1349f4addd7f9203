using System.Collections.Generic;
using System.Linq;
using Component_Gakufu;
using Component_MusicView.Notation;
using Component_MusicView.Songs;
using Component_SongPlayer;
using Xunit;
using Midi = NAudio.Midi;

namespace Tests
{
  /// <summary>
  /// Part 009: MIDI bytes (made here) -> Song -> MidiSong -> MusicNotationSong.
  /// </summary>
  public class MusicNotationTests
  {
    private static MusicNotationSong Notation(params (int, Midi.MidiEvent)[] events)
    {
      return new MusicNotationSong(Song.FromData(MidiBytes.Make(480, events), null));
    }

    private static (int, Midi.MidiEvent) Lyric(int tick, string text, int track = 1)
    {
      return (track, new Midi.TextEvent(text, Midi.MetaEventType.Lyric, tick));
    }

    // bar 1 in D major: dotted quarter D, eighth F#, eighths F natural and G, then a half A that
    // rings into bar 2, where a triplet of eighths follows; channel 1
    private static MusicNotationSong Tune()
    {
      return Notation(
        (0, new Midi.KeySignatureEvent(2, 0, 0)),
        MidiBytes.Note(0, 1, 62, 720), MidiBytes.Note(720, 1, 66, 240), MidiBytes.Note(960, 1, 65, 240),
        MidiBytes.Note(1200, 1, 67, 240), MidiBytes.Note(1440, 1, 69, 960),
        MidiBytes.Note(2400, 1, 64, 160), MidiBytes.Note(2560, 1, 66, 160), MidiBytes.Note(2720, 1, 67, 160),
        MidiBytes.Note(2880, 1, 60, 960));
    }

    [Fact]
    public void FromSong_GivesMeasuresTempoSignaturesAndLyrics()
    {
      var song = MidiSong.FromSong(Song.FromData(MidiBytes.Make(480,
        (0, new Midi.TempoEvent(600000, 0)),
        (0, new Midi.TimeSignatureEvent(0, 3, 2, 24, 8)),
        (0, new Midi.KeySignatureEvent(-3, 1, 0)),
        (0, new Midi.TimeSignatureEvent(2880, 6, 3, 24, 8)),
        (0, new Midi.TempoEvent(500000, 2880)),
        MidiBytes.Note(0, 1, 60, 480), Lyric(0, "Hel"), Lyric(960, "lo "),
        MidiBytes.Note(2880, 2, 64, 480), MidiBytes.Note(4320, 2, 64, 480)), null));

      Assert.Equal(new long[] { 0, 1440, 2880, 4320 }, song.Measures.Select(m => m.StartTick));
      Assert.Equal(new long[] { 1439, 2879, 4319, 5759 }, song.Measures.Select(m => m.EndTick));
      Assert.Equal(new[] { true, false, true, false }, song.Measures.Select(m => m.IsTimeSignatureChange));
      Assert.Equal("3/4", song.GetTimeSignatureAt(2879).ToString());
      Assert.Equal("6/8", song.Measures[2].TimeSignature.ToString());
      Assert.Equal(100f, song.GetTempoAt(2879));
      Assert.Equal(120f, song.GetTempoAt(2880));
      Assert.Equal("C minor", song.GetKeySignatureAt(3000).ToString());
      Assert.Equal(new[] { "Hel", "lo" }, song.Measures[0].Lyrics.Select(l => l.Text));
      Assert.Equal(new[] { 64 }, song.Measures[2].GetNotes(2).Select(n => n.Note));
      Assert.Equal(2, song.GetMeasureNumber(1500));
    }

    [Fact]
    public void FromSong_TimeSignatureOfNoLengthGivesFourFourBars()
    {
      var song = MidiSong.FromSong(Song.FromData(MidiBytes.Make(480,
        (0, new Midi.TimeSignatureEvent(0, 0, 2, 24, 8)),
        MidiBytes.Note(2000, 1, 60, 480)), null));

      Assert.Equal(new long[] { 0, 1920 }, song.Measures.Select(m => m.StartTick));
      Assert.Equal(TimeSignature.Default, song.Measures[1].TimeSignature);
    }

    [Fact]
    public void GetNotation_WritesDotsBeamsAccidentalsTheTieAndTheTriplet()
    {
      var notation = Tune();
      var bar1 = notation.GetNotation(1, 0, 0, false);
      var bar2 = notation.GetNotation(1, 0, 1, false);

      Assert.Equal("D major", bar1.KeySignature.ToString());
      var first = bar1.Chords[0];
      Assert.True(first.Duration.IsDot);
      Assert.Equal(1f, first.Duration.BaseDuration);
      // F# is in the key; the F after it takes a natural.
      Assert.Equal(new[] { false, false, true, false, false }, bar1.Chords.Select(c => c.HasAccidentals));
      Assert.Equal(0, bar1.Chords[2].AccidentalGroup.Accidentals.Single().Accidental);
      // The two eighths of beat 3 share a beam; the F# on the "and" of beat 2 has a flag.
      Assert.Same(bar1.Chords[3], bar1.Chords[2].BeamNext);
      Assert.True(bar1.Chords[1].HasFlag);
      Assert.Equal(-0.5f, first.Notes[0].Line);

      // The half note of bar 1 ends at the bar line: its second half opens bar 2 as a tied quarter.
      Assert.True(bar2.Chords[0].TieWithPreviousMeasure);
      Assert.Equal(1f, bar2.Chords[0].Duration.FullDuration);
      var triplet = bar2.TripletGroups.Single();
      Assert.Equal(new[] { 64, 66, 67 }, triplet.Chords.Select(c => c.Notes[0].Note));
      Assert.All(triplet.Chords, c => Assert.True(c.IsTriplet));
      Assert.False(triplet.IsBracketed);
      Assert.Equal(2f, bar2.Chords.Last().Duration.BaseDuration);
    }

    [Fact]
    public void GetNotation_SplitsAtTheBeatAndSpellsFlatKeys()
    {
      // 2/4 in E flat: an eighth on the "and" that lasts a beat, then a G flat and G together.
      var bar = Notation(
        (0, new Midi.TimeSignatureEvent(0, 2, 2, 24, 8)),
        (0, new Midi.KeySignatureEvent(-3, 0, 0)),
        MidiBytes.Note(240, 1, 63, 480), MidiBytes.Note(720, 1, 66, 240), MidiBytes.Note(720, 1, 67, 240))
        .GetNotation(1, 0, 0, false);

      Assert.True(bar.Chords[0].Duration.IsRest);
      Assert.Same(bar.Chords[2], bar.Chords[1].TieNext);
      Assert.Equal(new[] { 0.5f, 0.5f }, bar.Chords.Skip(1).Take(2).Select(c => c.Duration.FullDuration));
      var chord = bar.Chords[3];
      Assert.Equal(new[] { 0.5f, 1f }, chord.Notes.Select(n => n.Line));
      Assert.Equal(new[] { 1, 0 }, chord.Notes.Select(n => n.Accidental));
    }

    [Fact]
    public void GetNotation_PlacesNotesOnGuitarAndBassStringsWithTheTabTranspose()
    {
      var notation = Notation(MidiBytes.Note(0, 1, 45, 480), MidiBytes.Note(0, 1, 57, 480), MidiBytes.Note(0, 1, 64, 480));
      notation.SetTabTranspose(1, -2);

      var chord = notation.GetNotation(1, notation.GetTabTranspose(1), 0, false).Chords[0];

      Assert.Equal(new[] { 43, 55, 62 }, chord.Notes.Select(n => n.Note));
      Assert.Equal(new[] { (0, 3), (3, 0), (4, 3) }, chord.Notes.Select(n => (n.GuitarNote.GuitarString, n.GuitarNote.GuitarFret)));
      // On bass all three want the G string: the top one keeps it, the others move down a string each.
      Assert.Equal(new[] { (1, 10), (2, 17), (3, 19) }, chord.Notes.Select(n => (n.BassNote.GuitarString, n.BassNote.GuitarFret)));
    }

    [Fact]
    public void GetNotation_NamesChordsAndNotes()
    {
      var notation = Tune();
      notation.SetChords(new List<List<string>> { new List<string> { "D", "-", "G", "-" }, new List<string> { "-", "A7" } });

      // Up a tone, in E major; bar 2 starts with the chord still sounding from bar 1.
      var up = notation.GetNotation(1, 2, 1, false);
      Assert.Equal(new[] { "A", "B7" }, up.Harmonies.Select(h => h.Chord));
      Assert.Equal(new[] { "F♯", "G♯", "A", "D" }, up.WesternNoteNames.Select(n => n.Text));
      Assert.Equal(new[] { "R", "G", "m", "n" }, up.IndianNoteNames.Select(n => n.Text));

      var bar1 = notation.GetNotation(1, 0, 0, false);
      Assert.Equal(new[] { "D", "G" }, bar1.Harmonies.Select(h => h.Chord));
      Assert.Equal(new[] { 0f, 0.5f }, bar1.Harmonies.Select(h => h.Displacement));
      Assert.Equal(new[] { "D", "F♯", "F", "G", "A" }, bar1.WesternNoteNames.Select(n => n.Text));
      Assert.Equal(new[] { "S", "G", "g", "m", "P" }, bar1.IndianNoteNames.Select(n => n.Text));
      Assert.Equal(new[] { "G", "A7" }, notation.GetNotation(1, 0, 1, false).Harmonies.Select(h => h.Chord));
    }

    [Fact]
    public void GetLyrics_TakesCsvThenScoreThenMidi()
    {
      var notation = Notation(MidiBytes.Note(0, 1, 60, 480), Lyric(0, "one"), Lyric(960, "two"), MidiBytes.Note(1920, 1, 60, 480));

      Assert.Equal(new[] { ("one", 0f), ("two", 960f / 1919) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));

      notation.AddScores(1, new ScoreData(@"<score-partwise><part-list><score-part id=""P1""/></part-list><part id=""P1"">
        <measure number=""1""><attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time></attributes>
          <note><pitch><step>C</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type><lyric><text>la</text></lyric></note>
          <note><pitch><step>C</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type><lyric><text>di</text></lyric></note></measure>
        </part></score-partwise>"));
      Assert.Equal(new[] { ("la", 0f), ("di", 0.5f) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));
      Assert.Equal(new[] { "one", "two" }, notation.GetMidiLyrics(-1, 0).Select(l => l.Text));

      notation.SetCsvLyrics(new List<List<string>> { new List<string> { "do", "-", "re", "" }, new List<string>() });
      Assert.Equal(new[] { ("do", 0f), ("re", 0.5f) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));
      Assert.Empty(notation.GetLyrics(-1, 1, 1));
    }
  }
}
