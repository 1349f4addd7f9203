/*
 * Builds MIDI data in memory at 480 ticks per quarter and turns it into a Song, then a MidiSong
 * and a MusicNotationSong. It checks measures, tempos, keys, note spelling, beams, ties, triplets,
 * tab placement, chord and note names, and lyric sources. MusicViewTests builds a MusicView by
 * hand: it adds child objects, sets its fields by name and fills placeholder sprites from one
 * font, then calls Initialize before SetNotation. It shows the notation in several modes and
 * checks measure layout, labels, mesh vertices, and the seek and loop events raised by taps and
 * drags. Both classes share the "Engine" collection, so they never run in parallel with other
 * tests in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Component_Gakufu;
using Component_MusicView.Notation;
using Component_MusicView.Songs;
using Component_MusicView.Viewer;
using Component_SongPlayer;
using GakufuAssets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Runtime;
using UnityEngine.UI;
using Xunit;
using Midi = NAudio.Midi;

namespace Tests
{
  /// <summary>
  /// Part 009: MIDI bytes (made here) -> Song -> MidiSong -> MusicNotationSong. In the engine's
  /// collection because building measures goes through static buffers of MusicNotationMeasure.
  /// </summary>
  [Collection("Engine")]
  public class MusicNotationTests
  {
    /// <summary>
    /// The int of each tuple is the track the event is written to by MidiBytes.Make; the resulting
    /// Song is wrapped directly, with no scores, chords or CSV lyrics attached.
    /// </summary>
    public static MusicNotationSong Notation(params (int, Midi.MidiEvent)[] events)
    {
      return new MusicNotationSong(Song.FromData(MidiBytes.Make(480, events), null));
    }

    public static (int, Midi.MidiEvent) Lyric(int tick, string text, int track = 1)
    {
      return (track, new Midi.TextEvent(text, Midi.MetaEventType.Lyric, tick));
    }

    // bar 1 in D major: dotted quarter D, eighth F#, eighths F natural and G, then a half A that
    // rings into bar 2, where a triplet of eighths follows; channel 1
    public static MusicNotationSong Tune()
    {
      // At 480 ticks a quarter, 720 is a dotted quarter, 240 an eighth and 160 a triplet eighth.
      // With no time signature the bars are 1920 long, so the A held from 1440 to 2400 crosses the
      // bar line, and the C from 2880 fills the last half of bar 2.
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
      // A tempo of 600000 µs per quarter is 100 bpm and 500000 is 120. The time signature
      // denominator is a power of two: 3,2 is 3/4 and 6,3 is 6/8. At 480 ticks a quarter, both are
      // 1440-tick bars, and the second one starts at 2880.
      var song = MidiSong.FromSong(Song.FromData(MidiBytes.Make(480,
        (0, new Midi.TempoEvent(600000, 0)),
        (0, new Midi.TimeSignatureEvent(0, 3, 2, 24, 8)),
        (0, new Midi.KeySignatureEvent(-3, 1, 0)),
        (0, new Midi.TimeSignatureEvent(2880, 6, 3, 24, 8)),
        (0, new Midi.TempoEvent(500000, 2880)),
        MidiBytes.Note(0, 1, 60, 480), Lyric(0, "Hel"), Lyric(960, "lo "),
        MidiBytes.Note(2880, 2, 64, 480), MidiBytes.Note(4320, 2, 64, 480)), null));

      // Each bar's EndTick is the tick before the next bar starts. The last bar ends at 5759,
      // covering the note that starts at 4320.
      Assert.Equal(new long[] { 0, 1440, 2880, 4320 }, song.Measures.Select(m => m.StartTick));
      Assert.Equal(new long[] { 1439, 2879, 4319, 5759 }, song.Measures.Select(m => m.EndTick));
      // Only the first bar and the bar where 6/8 begins count as signature changes; repeated bars
      // of the same signature do not.
      Assert.Equal(new[] { true, false, true, false }, song.Measures.Select(m => m.IsTimeSignatureChange));
      Assert.Equal("3/4", song.GetTimeSignatureAt(2879).ToString());
      Assert.Equal("6/8", song.Measures[2].TimeSignature.ToString());
      // The tempo change takes effect exactly at its tick: 2879 still reads 100 and 2880 reads
      // 120.
      Assert.Equal(100f, song.GetTempoAt(2879));
      Assert.Equal(120f, song.GetTempoAt(2880));
      // Minus three fifths with the minor flag spells C minor.
      Assert.Equal("C minor", song.GetKeySignatureAt(3000).ToString());
      // Both lyrics fall in the first 1440 ticks; the trailing space of "lo " is dropped from the
      // text.
      Assert.Equal(new[] { "Hel", "lo" }, song.Measures[0].Lyrics.Select(l => l.Text));
      Assert.Equal(new[] { 64 }, song.Measures[2].GetNotes(2).Select(n => n.Note));
      // Tick 1500 lies in the bar starting at 1440, the second bar, so measure numbers count from
      // 1.
      Assert.Equal(2, song.GetMeasureNumber(1500));
    }

    [Fact]
    public void FromSong_TimeSignatureOfNoLengthGivesFourFourBars()
    {
      // A numerator of 0 gives a signature with no length. The bars fall back to the default 4/4
      // of 1920 ticks, so the note at 2000 starts a second bar.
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
      // The arguments are read as track, transpose in semitones, and zero-based measure index, as
      // the later call with transpose 2 shows.
      var bar1 = notation.GetNotation(1, 0, 0, false);
      var bar2 = notation.GetNotation(1, 0, 1, false);

      Assert.Equal("D major", bar1.KeySignature.ToString());
      var first = bar1.Chords[0];
      // 720 ticks is a quarter (base 1) plus its dot.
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
      // Only the 480 ticks after the bar line at 1920 remain, so the continuation is a quarter.
      Assert.Equal(1f, bar2.Chords[0].Duration.FullDuration);
      // The three 160-tick notes from 2400 to 2880 make up exactly one beat and form one triplet
      // group.
      var triplet = bar2.TripletGroups.Single();
      Assert.Equal(new[] { 64, 66, 67 }, triplet.Chords.Select(c => c.Notes[0].Note));
      Assert.All(triplet.Chords, c => Assert.True(c.IsTriplet));
      Assert.False(triplet.IsBracketed);
      // The C from 2880 to 3840 is a half note, base duration 2.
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
      // Each half of the split note is 240 ticks, shown as an eighth (0.5).
      Assert.Equal(new[] { 0.5f, 0.5f }, bar.Chords.Skip(1).Take(2).Select(c => c.Duration.FullDuration));
      var chord = bar.Chords[3];
      Assert.Equal(new[] { 0.5f, 1f }, chord.Notes.Select(n => n.Line));
      Assert.Equal(new[] { 1, 0 }, chord.Notes.Select(n => n.Accidental));
    }

    [Fact]
    public void GetNotation_PlacesNotesOnGuitarAndBassStringsWithTheTabTranspose()
    {
      // Three notes at once on track 1: MIDI 45, 57 and 64.
      var notation = Notation(MidiBytes.Note(0, 1, 45, 480), MidiBytes.Note(0, 1, 57, 480), MidiBytes.Note(0, 1, 64, 480));
      notation.SetTabTranspose(1, -2);

      // GetTabTranspose returns the -2 set above, and passing it as the transpose drops all three
      // notes two semitones.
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
      // One list per measure and one entry per beat. A name starts a chord and "-" carries the
      // previous one on, so bar 1 has D on beat 1 and G on beat 3. Bar 2 continues G, then moves
      // to A7 halfway through.
      notation.SetChords(new List<List<string>> { new List<string> { "D", "-", "G", "-" }, new List<string> { "-", "A7" } });

      // Up a tone, in E major; bar 2 starts with the chord still sounding from bar 1.
      var up = notation.GetNotation(1, 2, 1, false);
      Assert.Equal(new[] { "A", "B7" }, up.Harmonies.Select(h => h.Chord));
      // The tied continuation of the A gets no name. The triplet and final note, raised two
      // semitones (64, 66, 67, 60 to 66, 68, 69, 62), read F♯, G♯, A, D.
      Assert.Equal(new[] { "F♯", "G♯", "A", "D" }, up.WesternNoteNames.Select(n => n.Text));
      // Indian names are relative to the key's tonic. In E major, F♯ is R and A is m, while D, a
      // semitone below the leading tone, is the lowercase n.
      Assert.Equal(new[] { "R", "G", "m", "n" }, up.IndianNoteNames.Select(n => n.Text));

      var bar1 = notation.GetNotation(1, 0, 0, false);
      Assert.Equal(new[] { "D", "G" }, bar1.Harmonies.Select(h => h.Chord));
      // G is the third of four beat entries, so it sits at 2/4 = 0.5 of the bar.
      Assert.Equal(new[] { 0f, 0.5f }, bar1.Harmonies.Select(h => h.Displacement));
      Assert.Equal(new[] { "D", "F♯", "F", "G", "A" }, bar1.WesternNoteNames.Select(n => n.Text));
      // In D major, D is S and A is P. The F natural, a semitone below the key's F♯, is the
      // lowercase g.
      Assert.Equal(new[] { "S", "G", "g", "m", "P" }, bar1.IndianNoteNames.Select(n => n.Text));
      Assert.Equal(new[] { "G", "A7" }, notation.GetNotation(1, 0, 1, false).Harmonies.Select(h => h.Chord));
    }

    [Fact]
    public void GetLyrics_TakesCsvThenScoreThenMidi()
    {
      // The notes at 0 and 1920 make two bars. A lyric's displacement is its tick over the bar's
      // end tick, so "two" at 960 gives 960/1919.
      var notation = Notation(MidiBytes.Note(0, 1, 60, 480), Lyric(0, "one"), Lyric(960, "two"), MidiBytes.Note(1920, 1, 60, 480));

      Assert.Equal(new[] { ("one", 0f), ("two", 960f / 1919) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));

      // Once a MusicXML score is added to track 1, its lyrics replace the MIDI ones. Two half
      // notes in 4/4 put "la" at 0 and "di" at 0.5, while GetMidiLyrics still reads the MIDI text
      // events.
      notation.AddScores(1, new ScoreData(@"<score-partwise><part-list><score-part id=""P1""/></part-list><part id=""P1"">
        <measure number=""1""><attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time></attributes>
          <note><pitch><step>C</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type><lyric><text>la</text></lyric></note>
          <note><pitch><step>C</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type><lyric><text>di</text></lyric></note></measure>
        </part></score-partwise>"));
      Assert.Equal(new[] { ("la", 0f), ("di", 0.5f) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));
      Assert.Equal(new[] { "one", "two" }, notation.GetMidiLyrics(-1, 0).Select(l => l.Text));

      // CSV lyrics take precedence over the score. With four entries per bar, "do" and "re" at
      // indices 0 and 2 land at 0 and 0.5, while "-" and "" give no word. The empty second list
      // leaves bar 2 with no lyrics.
      notation.SetCsvLyrics(new List<List<string>> { new List<string> { "do", "-", "re", "" }, new List<string>() });
      Assert.Equal(new[] { ("do", 0f), ("re", 0.5f) }, notation.GetLyrics(-1, 1, 0).Select(l => (l.Text, l.Displacement)));
      Assert.Empty(notation.GetLyrics(-1, 1, 1));
    }
  }

  /// <summary>
  /// The strip: a MusicView made as its prefab would be, with the placeholder sprites.
  /// </summary>
  [Collection("Engine")]
  public class MusicViewTests
  {
    /// <summary>
    /// One font per test instance feeds the placeholder sprites and the view's musicFont field
    /// alike.
    /// </summary>
    private readonly MusicFont font;

    public MusicViewTests()
    {
      // xUnit makes a new instance for every test, so the engine is reset before each test builds
      // its objects.
      Engine.Reset();
      font = PlaceholderFonts.CreateMusicFont();
    }

    private static T Add<T>(Component parent, string name) where T : Component
    {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent.transform, false);
      // The object is created with a RectTransform, so asking for that type returns the existing
      // one instead of adding a second.
      return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// The view's serialized fields are filled by name, as the prefab's inspector values would be.
    /// </summary>
    private static void Set(object target, string field, object value) => Example.Inspector.Set(target, field, value);

    // a measure prototype 100 high, hanging from its left edge, with its labels
    private static T Measure<T>(Component parent, params string[] labels) where T : MusicViewMeasure
    {
      var measure = Add<T>(parent, typeof(T).Name);
      // Both anchors sit at the left middle and the pivot at the bottom-left corner, with a height
      // of 100.
      measure.rectTransform.anchorMin = measure.rectTransform.anchorMax = new Vector2(0f, 0.5f);
      measure.rectTransform.pivot = Vector2.zero;
      measure.rectTransform.sizeDelta = new Vector2(0f, 100f);
      foreach (var label in labels)
        Set(measure, label, Add<Text>(measure, label));
      return measure;
    }

    private MusicView NewView(MusicNotationSong notation, float position = 1f)
    {
      var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
      var view = Add<MusicView>(canvas.transform, "MusicView");
      ((RectTransform)view.transform).sizeDelta = new Vector2(800f, 200f);
      PlaceholderMusicViewSprites.Fill(view.ScoreSprites = view.gameObject.AddComponent<ScoreSprites>(), font);
      PlaceholderMusicViewSprites.Fill(view.TabSprites = view.gameObject.AddComponent<TabSprites>(), font);
      var content = Add<RectTransform>(view, "Content");
      Set(view, "content", content);
      foreach (var field in new[] { "dummyLines", "marker" })
        Set(view, field, Add<RectTransform>(view, field));
      foreach (var field in new[] { "smallMarker", "largeMarker" })
        Set(view, field, Add<RectTransform>(view, field).gameObject);
      foreach (var field in new[] { "tempoLabel", "keySignatureLabel" })
        Set(view, field, Add<Text>(view, field));
      Set(view, "musicFont", font);
      var loop = Add<MusicViewLoop>(content, "Loop");
      foreach (var field in new[] { "region", "startHandle", "endHandle" })
        Set(loop, field, Add<RectTransform>(loop, field));

      // Each prototype gets the labels its fields expect; the score measure also needs parents for
      // both kinds of note names.
      var score = Measure<MusicViewMeasureScore>(view, "chordPrototype", "denominatorLabel", "numeratorLabel", "measureNumberLabel", "noteNamePrototype");
      foreach (var field in new[] { "indianNoteNamesParent", "westernNoteNamesParent" })
        Set(score, field, Add<RectTransform>(score, field).gameObject);
      Set(view, "sheetMeasurePrototype", score);
      Set(view, "tabMeasurePrototype", Measure<MusicViewMeasureTab>(view, "chordPrototype", "denominatorLabel", "numeratorLabel", "measureNumberLabel", "tuningPrototype"));
      Set(view, "chordMeasurePrototype", Measure<MusicViewMeasureLyrics>(view, "chordPrototype", "lyricsPrototype"));

      // The view reads the playback position through the third callback. The lyrics test passes
      // 1.5, which the view treats as halfway through the first measure. SetNotation follows
      // Initialize, and Show is called later by each test.
      view.Initialize(false, () => false, () => position, () => 4);
      view.SetNotation(notation);
      return view;
    }

    private static Text Label(MusicView view, string field)
    {
      // The label fields are not public, so they are read by reflection.
      return (Text)typeof(MusicView).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
    }

    [Fact]
    public void Show_LaysOutScoreMeasuresEndToEndThatDrawTheirStaffIntoTheMesh()
    {
      var notation = MusicNotationTests.Tune();
      var view = NewView(notation);
      var seeks = new List<long>();
      view.Seek += seeks.Add;

      // Score, BassScore and PianoBottom all draw one score measure view per notation measure.
      foreach (var mode in new[] { MusicViewMode.Score, MusicViewMode.BassScore, MusicViewMode.PianoBottom })
      {
        view.CurrentMode = mode;
        view.Show(1);
        Assert.Equal(notation.Count, view.MeasureViews.Count);
        Assert.All(view.MeasureViews, m => Assert.IsType<MusicViewMeasureScore>(m));
      }

      view.CurrentMode = MusicViewMode.Score;
      view.Show(1);
      var measures = view.MeasureViews;
      for (var i = 1; i < measures.Count; i++)
        Assert.Equal(measures[i - 1].X + measures[i - 1].Width, measures[i].X, 3);
      Assert.Equal("D major", Label(view, "keySignatureLabel").text);
      // The tune has no tempo event, and the label reads the MIDI default of 120.
      Assert.Equal("q =120", Label(view, "tempoLabel").text);

      // Forcing a canvas update rebuilds the graphics so that GetMesh returns the measure's drawn
      // geometry.
      Canvas.ForceUpdateCanvases();
      var bar2 = (MusicViewMeasureScore)measures[1];
      var vertices = bar2.canvasRenderer.GetMesh().vertices;
      var bottom = bar2.rectTransform.rect.min.y;
      // The staff comes first: five lines 2 high, 15 apart, across the measure.
      Assert.Equal(Enumerable.Range(0, 5).SelectMany(i => new[] { bottom + i * 15 - 1, bottom + i * 15 + 1 }).Distinct(),
        vertices.Take(20).Select(v => v.y).Distinct().OrderBy(y => y));
      Assert.Equal(bar2.Width, vertices.Take(20).Max(v => v.x) - vertices.Take(20).Min(v => v.x), 3);
      // The C below the staff gets its ledger line one staff space down.
      Assert.Contains(vertices, v => Mathf.Approximately(v.y, bottom - 15 - 1));

      // A tap halfway through bar 2's time seeks there.
      var content = (RectTransform)typeof(MusicView).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
      // Half of bar 2's time is 960 ticks after its start at 1920, so the seek expected below is
      // 2880.
      var local = new Vector3(bar2.X + bar2.CalculatePositionX(0.5f), 0f, 0f);
      var tap = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = content.TransformPoint(local) };
      // The potential-drag call comes first, as the event system makes it on press, before the
      // click.
      view.OnInitializePotentialDrag(tap);
      view.OnPointerClick(tap);
      Assert.Equal(new[] { 1920L + 960 }, seeks);
    }
  
    [Fact]
    public void Show_TabNamesTheCapoAndTheTuning()
    {
      var notation = MusicNotationTests.Tune();
      // A tab transpose of -3 is shown as a capo on fret 3, while the key label keeps the written
      // key.
      notation.SetTabTranspose(1, -3);
      var view = NewView(notation);
      view.CurrentMode = MusicViewMode.GuitarTab;

      view.Show(1);

      Assert.Equal("D major\nCapo on fret 3", Label(view, "keySignatureLabel").text);
      Assert.All(view.MeasureViews, m => Assert.IsType<MusicViewMeasureTab>(m));
      var first = (MusicViewMeasureTab)view.MeasureViews[0];
      // The tuning labels are the only one-letter texts; filtering on that keeps numbers and other
      // labels out.
      Assert.Equal(new[] { "E", "A", "D", "G", "B", "E" }, first.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Length == 1 && char.IsLetter(t[0])));
      Canvas.ForceUpdateCanvases();
      Assert.True(first.canvasRenderer.GetMesh().vertexCount > 0);
    }

    [Fact]
    public void Show_LyricsPlacesWordsAndChordsInTimeAndLightsTheSungWords()
    {
      // Two whole-note bars of 1920 ticks, with words at ticks 0, 480 and 1440 of the first.
      var notation = MusicNotationTests.Notation(MusicNotationTests.Lyric(0, "Twin"), MusicNotationTests.Lyric(480, "kle"),
        MusicNotationTests.Lyric(1440, "star"), MidiBytes.Note(0, 1, 60, 1920), MidiBytes.Note(1920, 1, 60, 1920));
      // Two chord entries put C at the bar start, level with "Twin", and F at its halfway point.
      notation.SetChords(new List<List<string>> { new List<string> { "C", "F" } });
      // A position of 1.5 is tick 960. The words at 0 and 480 count as sung and take the theme
      // colour; "star" at 1440 keeps the chord label's colour.
      var view = NewView(notation, 1.5f);
      view.themeColor = Color.red;
      view.CurrentMode = MusicViewMode.Lyrics;

      view.Show(1);
      // One engine frame runs the view's per-frame work before the colours are read.
      Engine.Frame();

      var first = (MusicViewMeasureLyrics)view.MeasureViews[0];
      // ToDictionary would throw on a repeated text; here all five labels differ.
      var labels = first.GetComponentsInChildren<Text>().ToDictionary(t => t.text);
      Assert.Equal(new[] { "C", "F", "Twin", "kle", "star" }, labels.Keys);
      Assert.True(labels["Twin"].transform.localPosition.x < labels["kle"].transform.localPosition.x);
      Assert.True(labels["kle"].transform.localPosition.x < labels["star"].transform.localPosition.x);
      Assert.Equal(labels["C"].transform.localPosition.x, labels["Twin"].transform.localPosition.x);
      // Halfway through the first measure: the first two words are sung.
      Assert.Equal(new[] { Color.red, Color.red, labels["C"].color }, new[] { "Twin", "kle", "star" }.Select(w => labels[w].color));
    }

    [Fact]
    public void LoopHandle_DraggedOntoAnotherMeasureMovesTheLoopEnd()
    {
      var view = NewView(MusicNotationTests.Tune());
      var loops = new List<(bool, long, long)>();
      view.Loop += (on, start, end) => loops.Add((on, start, end));
      view.CurrentMode = MusicViewMode.Score;
      view.Show(1);

      view.StartLoopingMeasure();
      // Looping the current measure at position 1 covers bar 1, ticks 0 to 1919.
      Assert.Equal((true, 0L, 1919L), loops.Last());

      var content = (RectTransform)typeof(MusicView).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
      var loop = view.GetComponentInChildren<MusicViewLoop>();
      // The first measure starts at 0, so its width is the x of the loop's end handle.
      var end = view.MeasureViews[0].Width;
      var target = view.MeasureViews[1].X + view.MeasureViews[1].Width / 2;
      var drag = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = content.TransformPoint(new Vector3(end, 0f, 0f)) };
      loop.OnBeginDrag(drag);
      // Dividing the delta by TouchAdjustmentInner offsets the view's touch scaling, so the handle
      // moves from the end of bar 1 to the middle of bar 2.
      drag.delta = new Vector2((target - end) / view.TouchAdjustmentInner, 0f);
      loop.OnDrag(drag);
      loop.OnEndDrag(drag);

      // The end snaps to the end of the measure it was dropped in: bar 2, ending at 3839.
      Assert.Equal((true, 0L, 3839L), loops.Last());
      Assert.Equal(2, view.LoopMeasureEnd);
    }

    [Fact]
    public void Show_WithAMusicXmlScoreShowsItsMeasuresAndSeeksByTheirColumns()
    {
      var notation = MusicNotationTests.Tune();
      // A MusicXML score with two 4/4 measures and two sharps. With it, the view draws the score's
      // measures instead of the MIDI-derived ones.
      notation.AddScores(1, new ScoreData(@"<score-partwise><part-list><score-part id=""P1""/></part-list><part id=""P1"">
        <measure number=""1""><attributes><divisions>1</divisions><key><fifths>2</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time>
          <clef><sign>G</sign><line>2</line></clef></attributes>
          <note><pitch><step>D</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type></note>
          <note><pitch><step>G</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>half</type></note></measure>
        <measure number=""2""><note><rest measure=""yes""/><duration>4</duration><voice>1</voice></note></measure>
        </part></score-partwise>"));
      var view = NewView(notation);
      // The score view prefab must be set before Show, which is when the score measures are built.
      Set(view, "scoreViewPrefab", Add<ScoreView>(view, "ScoreView"));
      var seeks = new List<long>();
      view.Seek += seeks.Add;
      view.CurrentMode = MusicViewMode.Score;

      view.Show(1);

      Assert.Equal(2, view.MeasureViews.Count);
      Assert.All(view.MeasureViews, m => Assert.IsType<GakufuMeasureAdapter>(m));
      // The first score measure starts at 0, so the second starts at its width.
      Assert.Equal(view.MeasureViews[0].Width, view.MeasureViews[1].X, 3);
      Assert.Equal("D major", Label(view, "keySignatureLabel").text);

      var content = (RectTransform)typeof(MusicView).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
      var scoreView = content.GetComponentInChildren<ScoreView>();
      // Column 1 holds the G, which starts half way through the first 1920-tick measure, so the
      // tap should seek to 960.
      var column = scoreView.Measures[0].Columns[1];
      // The column's x is in the score view's own space; scaling by its x scale and adding its
      // local position gives a point in the content's space.
      var local = scoreView.transform.localPosition + scoreView.transform.localScale.x * new Vector3(column.Position.x, 0f, 0f);
      var tap = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = content.TransformPoint(local) };
      view.OnInitializePotentialDrag(tap);
      view.OnPointerClick(tap);
      Assert.Equal(new[] { 960L }, seeks);
    }
  }
}
