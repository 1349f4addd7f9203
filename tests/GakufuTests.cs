/*
 * Tests that turn MusicXML strings into score data and laid-out score views, and check the parsed
 * staves, keys, tunings and lyrics, then the drawn symbols, transposition, guitar frets and
 * note-name modes. `ScoreData` is built from a string and an optional list of part indexes.
 * `ScoreView.Load` takes the font, that data, a transpose amount and an optional mode, and builds
 * measure views whose vector items the tests search. The helpers make a fresh view, read a text
 * item's private string and walk nested item groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Component_Gakufu;
using Component_MusicXml;
using Component_Vector;
using GakufuAssets;
using UnityEngine;
using UnityEngine.Runtime;
using Xunit;

/// <summary>
/// xUnit runs test classes in the same named collection one after another, not in parallel, so
/// tests sharing the static `Engine` never overlap.
/// </summary>
[Collection("Engine")]
public class GakufuTests
{
    // Piano (two staves, two flats, lyrics, swing, a final repeat), clarinet in Bb an octave
    // lower, and a guitar tab with a tuning and a capo; the last two bracketed.
    const string ThreeParts = @"<score-partwise>
  <part-list>
    <score-part id=""P1""/>
    <part-group type=""start"" number=""1""><group-symbol>bracket</group-symbol></part-group>
    <score-part id=""P2""/><score-part id=""P3""/>
    <part-group type=""stop"" number=""1""/>
  </part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes>
        <divisions>2</divisions><key><fifths>-2</fifths></key><time><beats>2</beats><beat-type>4</beat-type></time>
        <staves>2</staves>
        <clef number=""1""><sign>G</sign><line>2</line></clef><clef number=""2""><sign>F</sign><line>4</line></clef>
      </attributes>
      <sound><swing><first>2</first><second>1</second></swing></sound>
      <note><pitch><step>D</step><octave>5</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type><staff>1</staff>
        <lyric><syllabic>begin</syllabic><text>Hal</text></lyric></note>
      <note><pitch><step>C</step><octave>5</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type><staff>1</staff>
        <lyric><syllabic>end</syllabic><text>lo</text></lyric></note>
      <backup><duration>4</duration></backup>
      <note><pitch><step>B</step><alter>-1</alter><octave>2</octave></pitch><duration>4</duration><voice>2</voice><type>half</type><staff>2</staff></note>
    </measure>
    <measure number=""2"">
      <note><rest measure=""yes""/><duration>4</duration><voice>1</voice><staff>1</staff></note>
      <barline location=""right""><bar-style>light-heavy</bar-style><repeat direction=""backward""/></barline>
    </measure>
  </part>
  <part id=""P2"">
    <measure number=""1"">
      <attributes><divisions>2</divisions><key><fifths>0</fifths></key>
        <clef><sign>G</sign><line>2</line></clef>
        <transpose><diatonic>-8</diatonic><chromatic>-2</chromatic><octave-change>-1</octave-change></transpose></attributes>
      <note><rest/><duration>4</duration><voice>1</voice><type>half</type></note>
    </measure>
    <measure number=""2""><note><rest measure=""yes""/><duration>4</duration><voice>1</voice></note></measure>
  </part>
  <part id=""P3"">
    <measure number=""1"">
      <attributes><divisions>2</divisions>
        <clef><sign>TAB</sign><line>5</line></clef>
        <staff-details><staff-lines>6</staff-lines>
          <staff-tuning line=""1""><tuning-step>E</tuning-step><tuning-octave>2</tuning-octave></staff-tuning>
          <staff-tuning line=""2""><tuning-step>A</tuning-step><tuning-octave>2</tuning-octave></staff-tuning>
          <staff-tuning line=""3""><tuning-step>D</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""4""><tuning-step>G</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""5""><tuning-step>B</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""6""><tuning-step>E</tuning-step><tuning-octave>4</tuning-octave></staff-tuning>
          <capo>2</capo>
        </staff-details></attributes>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>4</duration><voice>1</voice><type>half</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
    </measure>
    <measure number=""2""><note><rest measure=""yes""/><duration>4</duration><voice>1</voice></note></measure>
  </part>
</score-partwise>";

    // One treble staff in G major: words, a metronome mark, a pedal change and a crescendo over a
    // quarter with a lyric, two beamed eighths and a half tied into the next measure.
    const string Melody = @"<score-partwise>
  <part-list><score-part id=""P1""/></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes><divisions>2</divisions><key><fifths>1</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time>
        <clef><sign>G</sign><line>2</line></clef></attributes>
      <direction placement=""above""><direction-type><words>Allegro</words></direction-type>
        <direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>96</per-minute></metronome></direction-type></direction>
      <direction><direction-type><pedal type=""change""/></direction-type></direction>
      <direction placement=""below""><direction-type><wedge type=""crescendo"" default-x=""12""/></direction-type></direction>
      <note><pitch><step>E</step><octave>4</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type><stem>up</stem>
        <lyric><syllabic>begin</syllabic><text>Hal</text></lyric></note>
      <note><pitch><step>F</step><alter>1</alter><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>eighth</type><stem>up</stem>
        <beam number=""1"">begin</beam><lyric><syllabic>end</syllabic><text>lo</text></lyric></note>
      <note><pitch><step>G</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>eighth</type><stem>up</stem>
        <beam number=""1"">end</beam></note>
      <direction><direction-type><wedge type=""stop"" default-x=""-8""/></direction-type></direction>
      <note><pitch><step>C</step><octave>5</octave></pitch><duration>4</duration><voice>1</voice><type>half</type><stem>down</stem>
        <notations><tied type=""start""/></notations></note>
    </measure>
    <measure number=""2"">
      <note><pitch><step>C</step><octave>5</octave></pitch><duration>4</duration><voice>1</voice><type>half</type><stem>down</stem>
        <notations><tied type=""stop""/></notations></note>
      <note><rest/><duration>4</duration><voice>1</voice><type>half</type></note>
    </measure>
  </part>
</score-partwise>";

    // A guitar part of two staves: the notes on a treble staff and the same on a six-line tab.
    const string StaffAndTab = @"<score-partwise>
  <part-list><score-part id=""P1""/></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes><divisions>1</divisions><staves>2</staves>
        <clef number=""1""><sign>G</sign><line>2</line></clef><clef number=""2""><sign>TAB</sign><line>5</line></clef>
        <staff-details number=""2""><staff-lines>6</staff-lines></staff-details></attributes>
      <note><rest measure=""yes""/><duration>4</duration><voice>1</voice><staff>1</staff></note>
    </measure>
  </part>
</score-partwise>";

    // Two voices on one staff, the lower one sliding from its first note to its second.
    const string SlideInTheLowerVoice = @"<score-partwise>
  <part-list><score-part id=""P1""/></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes><divisions>1</divisions><time><beats>2</beats><beat-type>4</beat-type></time>
        <clef><sign>G</sign><line>2</line></clef></attributes>
      <note><pitch><step>C</step><octave>5</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>
      <note><pitch><step>D</step><octave>5</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>
      <backup><duration>2</duration></backup>
      <note><pitch><step>E</step><octave>4</octave></pitch><duration>1</duration><voice>2</voice><type>quarter</type>
        <notations><slide type=""start""/></notations></note>
      <note><pitch><step>G</step><octave>4</octave></pitch><duration>1</duration><voice>2</voice><type>quarter</type>
        <notations><slide type=""stop""/></notations></note>
    </measure>
  </part>
</score-partwise>";

    /// <summary>
    /// Built fresh for each test by the constructor and passed to every `Load` call.
    /// </summary>
    readonly MusicFont font;

    /// <summary>
    /// xUnit makes a new instance for each test, so this setup runs before every test.
    /// </summary>
    public GakufuTests()
    {
        // Clears engine state left by an earlier test before the font and any game objects are
        // made.
        Engine.Reset();
        font = PlaceholderFonts.CreateMusicFont();
    }

    static ScoreView NewScoreView()
    {
        // The game object gets a `RectTransform` from the start; the tests later read measure
        // positions through `anchoredPosition`.
        return new GameObject("Score", typeof(RectTransform)).AddComponent<ScoreView>();
    }

    static string TextOf(VectorText text)
    {
        // Reads the private `text` field by reflection. If that field is renamed, `GetField`
        // returns null and this call throws.
        return (string)typeof(VectorText).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
    }

    /// <summary>
    /// Walks items depth first, yielding each group before the items inside it, at any depth.
    /// </summary>
    static IEnumerable<VectorItem> Flatten(IEnumerable<VectorItem> items)
    {
        foreach (var item in items)
        {
            yield return item;
            // Only groups are walked into; other items are yielded alone.
            if (item is VectorGroup group)
                foreach (var inner in Flatten(group.Items))
                    yield return inner;
        }
    }

    [Fact]
    public void ScoreData_GivesTheMeasuresStavesAndSettingsOfTheChosenParts()
    {
        // Parts 0 and 2 are chosen, so the clarinet (part 1) is left out.
        var data = new ScoreData(ThreeParts, new[] { 0, 2 });

        // Both chosen parts have two measures, and the result has two measures, not four.
        Assert.Equal(2, data.Measures.Count);
        // The piano gives two staves and the guitar one, so the tab staff is at index 2.
        Assert.Equal(3, data.Staves.Count);
        Assert.Equal(ClefSign.TAB, data.Staves[2].ClefSign);
        Assert.Equal(6, data.Staves[2].Lines);
        Assert.Equal(ClefSign.F, data.Clefs.Get(0, 1, 0).Sign);
        // Keys carry on into measures that do not repeat them.
        Assert.Equal(-2, data.Keys.Get(1, 1));
        // The tunings come back in the order of the `staff-tuning` line numbers, 1 to 6.
        Assert.Equal(new[] { Step.E, Step.A, Step.D, Step.G, Step.B, Step.E }, data.Tunings.GetTunings(2).Select(t => t.TuningStep));
        Assert.Equal(2, data.Tunings.GetCapo(2));
        // A syllable marked `begin` gets a trailing hyphen; one marked `end` does not.
        Assert.Equal(new[] { "Hal-", "lo" }, data.Lyrics.GetLyrics(0).Select(l => l.Text));
        // With 2 divisions per quarter, the second quarter note starts at tick 2, so its lyric has
        // that tick.
        Assert.Equal(2, data.Lyrics.GetLyrics(0).Last().Tick);
        // The swing setting comes from the piano's `sound` element.
        Assert.True(data.IsSwing);
        // The final backward repeat keeps its dots.
        Assert.NotNull(data.Measures[1].Barlines.Right.Repeat);

        var clarinet = new ScoreData(ThreeParts, new[] { 1 });
        // Chromatic -2 plus an octave change of -1 (-12) gives -14 semitones.
        Assert.Equal(-14, clarinet.Transposes.Get(1, 0));
        // The clarinet part has no `barline` element, so its last measure has no repeat.
        Assert.Null(clarinet.Measures[1].Barlines.Right.Repeat);
        // Even without a barline in its data, the last measure still ends light-heavy.
        Assert.Equal(BarStyle.LightHeavy, clarinet.Measures[1].Barlines.Right.BarStyle);

        // The bracket starts below both staves of the ungrouped piano.
        var all = new ScoreData(ThreeParts);
        // Offset 2 counts the piano's two staves, which come before the bracketed parts.
        Assert.Equal(2, all.Staves.BraceGroups.Single().Offset);
        Assert.Equal(new[] { false, false, true, true }, Enumerable.Range(0, 4).Select(i => all.Staves[i].IsBracketed));

        // Each staff of a part keeps its own clef and lines.
        var guitar = new ScoreData(StaffAndTab);
        // A G clef with no staff details gets 5 lines; the tab staff keeps the 6 set by
        // `staff-details number="2"`.
        Assert.Equal(new[] { (ClefSign.G, 5), (ClefSign.TAB, 6) }, Enumerable.Range(0, 2).Select(i => (guitar.Staves[i].ClefSign, guitar.Staves[i].Lines)));
    }

    [Fact]
    public void GetMainKeySignatureName_NamesTheFirstKeyTransposed()
    {
        var data = new ScoreData(ThreeParts);

        // -2 fifths is two flats, so the first key names Bb major.
        Assert.Equal("Bb major", data.GetMainKeySignatureName(0));
        // The parts after the piano have no flats or sharps, so index 2 names C major.
        Assert.Equal("C major", data.GetMainKeySignatureName(2));
    }

    [Fact]
    public void Load_LaysOutOneMeasureViewPerMeasureWithItsSymbols()
    {
        var view = NewScoreView();
        // Transpose 0, so the notes keep their written pitches.
        view.Load(font, new ScoreData(Melody), 0);

        Assert.Equal(2, view.Measures.Count);
        // Each measure view links to the one before it.
        Assert.Same(view.Measures[0], view.Measures[1].PrevMeasureView);
        // The second measure starts no earlier than the first measure's width, so measures do not
        // overlap.
        Assert.True(view.Measures[1].RectTransform.anchoredPosition.x >= view.Measures[0].Width);
        // The text is built from the beat unit `quarter` and 96 per minute.
        Assert.Equal("q = 96", view.MetronomeMark);

        var first = view.Measures[0];
        // Ticks at 2 divisions per quarter: the quarter at 0, the eighths at 2 and 3, the half at
        // 4.
        Assert.Equal(new[] { 0, 2, 3, 4 }, first.Columns.Select(c => c.Tick));
        var notes = first.Columns.SelectMany(c => c.Notes).ToList();
        // E, F#, G and C each have one notehead.
        Assert.Equal(4, notes.Sum(n => n.Noteheads.Count));
        Assert.All(notes, n => Assert.NotNull(n.Stem));
        Assert.Equal(2, first.LyricViews.Count);
        // `notes[1]` is the F# eighth, which opens the beam.
        Assert.True(notes[1].Beamed);

        var items = first.VectorCanvas.Items;
        Assert.Single(items.OfType<MeasureHeaderView>());
        Assert.Equal(2, items.OfType<BarlineView>().Count());     // the system's and the right one
        Assert.Equal(2, items.OfType<VectorLine>().Count());      // the beam, the hyphen of Hal-lo
        Assert.Single(items.OfType<VectorBezier>());                // the tie, drawn from its start
        Assert.Single(items.OfType<WedgeView>());
        Assert.Equal(5, items.OfType<StaffView>().Single().Items.Count);
        // The words are drawn, the pedal change is not drawn as words.
        Assert.Equal("Allegro", TextOf((VectorText)items.OfType<WordsView>().Single().Items[0]));

        // The last measure ends with the final barline.
        Assert.Equal(BarStyle.LightHeavy, view.Measures[1].VectorCanvas.Items.OfType<BarlineView>().Single().BarStyle);

        // The next frame turns the items into the measure's mesh.
        Engine.Frame();
        // Items become mesh vertices only after a frame has run, so `Engine.Frame` must come
        // before this check.
        Assert.NotEmpty(first.GetComponent<CanvasRenderer>().GetMesh().vertices);

        // A slide in the lower voice is drawn from its note to the next.
        var slid = NewScoreView();
        // The slide starts in voice 2, after a `backup` moves back to tick 0.
        slid.Load(font, new ScoreData(SlideInTheLowerVoice), 0);
        Assert.Single(slid.Measures[0].VectorCanvas.Items.OfType<SlideView>());
    }

    [Fact]
    public void Reload_AfterATransposeKeepsTheTransposedNotesAndTheWedge()
    {
        var fresh = NewScoreView();
        // This view is loaded only once, straight at +2 semitones, as the reference for the wedge
        // position.
        fresh.Load(font, new ScoreData(Melody), 2);

        var view = NewScoreView();
        var data = new ScoreData(Melody);
        view.Load(font, data, 0);
        // Line of the first notehead, E4, at transpose 0.
        var line = view.Measures[0].Columns[0].Notes[0].FirstNotehead.Line;
        // Loading the same data object again at +2 checks that repeated loads do not build on each
        // other.
        view.Load(font, data, 2);
        var transposed = view.Measures[0].Columns[0].Notes[0].FirstNotehead;
        view.Reload();
        var reloaded = view.Measures[0].Columns[0].Notes[0].FirstNotehead;

        // E4 up a tone is F#4, half a line higher, also after the reload.
        Assert.Equal(line + 0.5f, transposed.Line);
        // `Reload` keeps the last transpose, not the first.
        Assert.Equal(transposed.Line, reloaded.Line);
        // F#4 is kept as a raised pitch, with alter 1.
        Assert.Equal(1, reloaded.TransposedPitch.Alter);
        // Loading again does not change the score data: the wedge keeps its offsets.
        Assert.Equal(Wedge(fresh), Wedge(view));
    }

    static Vector2 Wedge(ScoreView view)
    {
        // Position of the first item of the only wedge in the first measure.
        return view.Measures[0].VectorCanvas.Items.OfType<WedgeView>().Single().Items[0].Position;
    }

    [Fact]
    public void Load_TabStaffTakesFretsFromTheTunings()
    {
        var view = NewScoreView();
        // Only the guitar part is loaded, transposed down one semitone, so the open A2 becomes a
        // note below the A string's open pitch.
        view.Load(font, new ScoreData(ThreeParts, new[] { 2 }), -1);

        // Open A down a semitone cannot be played on the A string: fret 4 of the low E string.
        var notehead = view.Measures[0].Columns[0].Notes[0].FirstNotehead;
        // The note is shown as a tab note because its staff has a TAB clef.
        Assert.True(notehead.NoteView.IsTab);
        // String 6 is the low E string.
        Assert.Equal(6, notehead.GuitarString);
        // From E2, four semitones up reaches the transposed note.
        Assert.Equal(4, notehead.GuitarFret);
        Assert.Equal(1f, notehead.Line);
    }

    [Fact]
    public void Load_WritesNoteNamesInWesternAndIndianModes()
    {
        var view = NewScoreView();
        var data = new ScoreData(Melody);

        string[] Names()
        {
            // For each note, in column order, this takes the one text item on its first notehead,
            // or null if there is none. `SingleOrDefault` throws if a notehead has two.
            return view.Measures[0].Columns.SelectMany(c => c.Notes).Select(n => n.FirstNotehead.Items.OfType<VectorText>().Select(TextOf).SingleOrDefault()).ToArray();
        }

        view.Load(font, data, 0, ScoreViewMode.Western);
        // The F# comes from the note's alter of 1 and is written with the sharp sign.
        Assert.Equal(new[] { "E", "F♯", "G", "C" }, Names());

        // In G major, sa is G: E is dha, F# ni, G sa and C ma.
        view.Load(font, data, 0, ScoreViewMode.Indian);
        // Same four notes as in Western mode, now named relative to G as sa.
        Assert.Equal(new[] { "D", "N", "S", "m" }, Names());

        // In Notes mode no notehead carries a name, so each entry is null.
        view.Load(font, data, 0, ScoreViewMode.Notes);
        Assert.Equal(new string[] { null, null, null, null }, Names());
    }
}
