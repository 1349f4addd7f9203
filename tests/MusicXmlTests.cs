/*
 * Parses MusicXML text with Score.FromText and checks the resulting tree: part-list entries,
 * measure elements in document order, and the values of attributes, directions, notes, notations
 * and barlines. It also checks the exceptions thrown for non-MusicXML or incomplete input. The
 * remaining tests call static helpers for key names, key transposition, key-signature placement,
 * MIDI note numbers, pitch transposition and staff lines. The shared TwoParts text feeds the
 * parsing tests, and one test removes a required step from it.
 */
using System;
using System.Linq;
using System.Xml;
using Component_MusicXml;
using Xunit;

public class MusicXmlTests
{
    // Two parts: a flute with a key, a time, accidentals, dots, a chord, a tie, a triplet, lyrics,
    // a direction (words and a metronome mark), an ending and a backward repeat; and a bass.
    const string TwoParts = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE score-partwise PUBLIC ""-//Recordare//DTD MusicXML 3.1 Partwise//EN"" ""http://www.musicxml.org/dtds/partwise.dtd"">
<score-partwise version=""3.1"">
  <part-list>
    <part-group type=""start"" number=""1""><group-symbol>bracket</group-symbol></part-group>
    <score-part id=""P1""><part-name>Flute</part-name></score-part>
    <score-part id=""P2""><part-name>Bass</part-name></score-part>
    <part-group type=""stop"" number=""1""/>
  </part-list>
  <part id=""P1"">
    <measure number=""1"">
      <barline location=""left""><ending number=""1, 2"" type=""start""/></barline>
      <attributes>
        <divisions>6</divisions>
        <key><fifths>-2</fifths><mode>major</mode></key>
        <time><beats>3</beats><beat-type>4</beat-type></time>
        <clef><sign>G</sign><line>2</line></clef>
      </attributes>
      <direction placement=""above"">
        <direction-type><words>Allegro</words></direction-type>
        <direction-type><metronome><beat-unit>quarter</beat-unit><beat-unit-dot/><per-minute>120</per-minute></metronome></direction-type>
        <sound tempo=""120""/>
      </direction>
      <note>
        <pitch><step>F</step><alter>1</alter><octave>4</octave></pitch>
        <duration>9</duration><tie type=""start""/><voice>1</voice><type>quarter</type><dot/>
        <accidental>sharp</accidental><stem>up</stem>
        <notations><tied type=""start""/></notations>
        <lyric number=""1""><syllabic>begin</syllabic><text>Hal</text></lyric>
      </note>
      <note>
        <chord/>
        <pitch><step>A</step><octave>4</octave></pitch>
        <duration>9</duration><voice>1</voice><type>quarter</type><dot/>
      </note>
      <note>
        <pitch><step>F</step><alter>1</alter><octave>4</octave></pitch>
        <duration>1</duration><tie type=""stop""/><voice>1</voice><type>16th</type>
        <time-modification><actual-notes>3</actual-notes><normal-notes>2</normal-notes></time-modification>
        <beam number=""1"">begin</beam>
        <notations><tied type=""stop""/><tuplet type=""start"" bracket=""yes""/></notations>
        <lyric number=""1""><syllabic>end</syllabic><text>lo</text></lyric>
      </note>
      <note>
        <pitch><step>B</step><alter>-1</alter><octave>4</octave></pitch>
        <duration>2</duration><voice>1</voice><type>half</type>
        <accidental parentheses=""yes"">flat</accidental>
        <notations/>
      </note>
      <barline location=""right""><bar-style>light-heavy</bar-style><repeat direction=""backward""/></barline>
    </measure>
  </part>
  <part id=""P2"">
    <measure number=""1"">
      <attributes><divisions>1</divisions><clef><sign>F</sign><line>4</line></clef></attributes>
      <note><rest measure=""yes""/><duration>3</duration><voice>1</voice></note>
    </measure>
  </part>
</score-partwise>";

    [Fact]
    public void FromText_GivesTheValuesOfATwoPartScore()
    {
        var score = Score.FromText(TwoParts);

        Assert.Equal(new[] { "P1", "P2" }, score.Parts.Select(p => p.Id));
        // The part list keeps group markers and score parts in document order: group start, P1,
        // P2, group stop.
        var list = score.Header.PartList.Elements;
        Assert.Equal(GroupSymbolValue.bracket, ((PartGroup)list[0]).GroupSymbol.Value);
        Assert.Equal(StartStop.Stop, ((PartGroup)list[3]).Type);
        Assert.Equal("P2", ((ScorePart)list[2]).Id);

        var elements = score.Parts[0].Measures[0].Elements;
        Assert.Equal("P1", score.Parts[0].Measures[0].PartId);
        // Document order: barline, attributes, direction, four notes, barline.
        Assert.Equal(new[] { typeof(Barline), typeof(Attributes), typeof(Direction), typeof(Note), typeof(Note), typeof(Note), typeof(Note), typeof(Barline) },
            elements.Select(e => e.GetType()));

        var attributes = (Attributes)elements[1];
        Assert.Equal(-2, attributes.Keys[0].Fifths);
        // GetName takes a transpose in semitones; with 0, minus two fifths in major is named "Bb
        // major".
        Assert.Equal("Bb major", attributes.Keys[0].GetName(0));
        // Beats stay as text, as they appear in the file.
        Assert.Equal("3", attributes.Times[0].Beats);
        Assert.Null(attributes.Times[0].SenzaMisura);
        // Elements absent from the file, such as senza-misura or transpose, come back as null.
        Assert.Null(attributes.Transposes);

        var direction = (Direction)elements[2];
        Assert.Equal(AboveBelow.Above, direction.Placement);
        Assert.Equal("Allegro", ((FormattedText)direction.DirectionTypes[0]).Value);
        Assert.Equal("words", ((FormattedText)direction.DirectionTypes[0]).ElementName);
        var metronome = (Metronome)direction.DirectionTypes[1];
        Assert.Equal(NoteTypeValue.Quarter, metronome.BeatUnit);
        // BeatUnitDot has one entry per <beat-unit-dot/> element.
        Assert.Single(metronome.BeatUnitDot);
        Assert.Equal("120", metronome.PerMinute.Value);

        var notes = elements.OfType<Note>().ToArray();
        Assert.Equal(Step.F, notes[0].Pitch.Step);
        Assert.Equal(1, notes[0].Pitch.Alter);
        Assert.Equal(AccidentalValue.sharp, notes[0].Accidental.Value);
        Assert.Single(notes[0].Dots);
        Assert.Equal(StemValue.Up, notes[0].Stem.Value);
        Assert.Equal(StartStopContinue.Start, ((Tied)notes[0].Notations[0].Values[0]).Type);
        Assert.Equal("Hal", notes[0].Lyrics[0].GetText());
        Assert.Equal(Syllabic.Begin, notes[0].Lyrics[0].GetSyllabic());
        // Only the note carrying <chord/> is marked; the note it stacks on is not.
        Assert.True(notes[1].Chord);
        Assert.False(notes[0].Chord);
        Assert.Equal(StartStopContinue.Stop, ((Tied)notes[2].Notations[0].Values[0]).Type);
        var tuplet = (Tuplet)notes[2].Notations[0].Values[1];
        Assert.Equal(StartStop.Start, tuplet.Type);
        Assert.Equal(YesNo.Yes, tuplet.Bracket);
        // Three in the time of two: actual-notes is 3, and normal-notes is 2 in the file.
        Assert.Equal(3, notes[2].TimeModification.ActualNotes);
        Assert.Equal(NoteTypeValue._16th, notes[2].Type.Value);
        Assert.Equal(BeamValue.begin, notes[2].Beams[0].Value);
        // The "half" type maps to the enum member _2.
        Assert.Equal(NoteTypeValue._2, notes[3].Type.Value);
        Assert.Equal(YesNo.Yes, notes[3].Accidental.Parentheses);
        // Marker lists are never null, so callers can loop without a check.
        Assert.Empty(notes[3].Notations[0].Values);
        Assert.Empty(notes[2].Dots);
        Assert.Empty(notes[3].Beams);
        // A note without lyric elements gets null Lyrics, unlike the marker lists above.
        Assert.Null(notes[3].Lyrics);

        // The ending number stays the raw string "1, 2" and is not split into separate numbers.
        var ending = ((Barline)elements[0]).Ending;
        Assert.Equal("1, 2", ending.Number);
        Assert.Equal(StartStopDiscontinue.start, ending.Type);
        Assert.Equal(RightLeftMiddle.Left, ((Barline)elements[0]).Location);
        var right = (Barline)elements[7];
        Assert.Equal(BarStyle.LightHeavy, right.BarStyle);
        Assert.Equal(BackwardForward.Backward, right.Repeat.Direction);

        // Index 1, because the bass measure's attributes come first.
        var rest = (Note)score.Parts[1].Measures[0].Elements[1];
        Assert.Equal(YesNo.Yes, rest.Rest.Measure);
        // The measure rest has no <type>, so Type is null.
        Assert.Null(rest.Type);
        Assert.False(score.IsSwing);
    }

    [Fact]
    public void FromText_ThrowsOnTextThatIsNotMusicXml()
    {
        // Text that is not XML fails in the XML reader. Well-formed XML whose root is not
        // score-partwise fails with a FormatException.
        Assert.Throws<XmlException>(() => Score.FromText("MThd this is a MIDI file"));
        Assert.Throws<FormatException>(() => Score.FromText("<html><body>song</body></html>"));
    }

    [Fact]
    public void FromText_ThrowsWhenARequiredValueIsMissing()
    {
        // A note's pitch must have a step; the reader does not guess one.
        var text = TwoParts.Replace("<step>A</step>", "");
        // The step is removed from the A of the chord, leaving a pitch with only an octave.
        Assert.Throws<FormatException>(() => Score.FromText(text));
    }

    [Fact]
    public void FromText_ReadsSwingAndPercussionStaves()
    {
        // Swing in the second measure's sound marks the whole score as swing. A note is percussive
        // only when the clef in effect for its measure is the percussion clef.
        var score = Score.FromText(@"<score-partwise><part-list><score-part id=""D""/></part-list>
<part id=""D"">
  <measure><attributes><clef><sign>G</sign></clef></attributes>
    <note><pitch><step>C</step><octave>5</octave></pitch><duration>1</duration></note></measure>
  <measure><attributes><clef><sign>percussion</sign></clef></attributes>
    <sound><swing><first>2</first><second>1</second></swing></sound>
    <note><pitch><step>C</step><octave>5</octave></pitch><duration>1</duration></note></measure>
</part></score-partwise>");

        Assert.True(score.IsSwing);
        Assert.False(score.Parts[0].Measures[0].Elements.OfType<Note>().Single().IsPercussive());
        Assert.True(score.Parts[0].Measures[1].Elements.OfType<Note>().Single().IsPercussive());
    }

    [Fact]
    public void KeyHelpers_NameTransposeAndPlaceKeys()
    {
        // Bb major moved up two semitones is named C major; G minor is the minor key with two
        // flats.
        Assert.Equal("C major", Key(-2, "major").GetName(2));
        Assert.Equal("G minor", Key(-2, "minor").GetName(0));
        // F# major is written as Gb major once transposed; untransposed keys stay as written.
        Assert.Equal(-6, KeyExtensions.Transpose(1, 11));
        Assert.Equal(7, KeyExtensions.Transpose(7, 0));

        // Treble sharps: F5 on the top line, C5, G5 above the staff, ...
        Assert.Equal(new[] { 5f, 3.5f, 5.5f, 4f, 2.5f, 4.5f, 3f }, KeyExtensions.GetTarget(ClefSign.G, 2, 3, 0));
        // Bass flats sit one line lower than treble flats: Bb2 on the second line.
        Assert.Equal(2f, KeyExtensions.GetTarget(ClefSign.F, 4, -1, 0)[0]);
        // Going to C major, the naturals go where the previous key's flats were.
        Assert.Equal(3f, KeyExtensions.GetTarget(ClefSign.G, 2, 0, -2)[0]);
        // A percussion clef takes no key signature, so there are no positions.
        Assert.Null(KeyExtensions.GetTarget(ClefSign.percussion, 3, 2, 0));
    }

    [Fact]
    public void PitchHelpers_NumberSpellAndPlacePitches()
    {
        Assert.Equal(60, new Pitch(Step.C, 0, 4).ToNoteNumber());
        // C4 is 60, and B flat 4 is 70.
        Assert.Equal(70, new Pitch(Step.B, -1, 4).ToNoteNumber());

        // E up a whole tone in F major (one flat) lands in G major: F#.
        var transposed = new Pitch(Step.E, 0, 4).Transpose(2, -1);
        Assert.Equal(Step.F, transposed.Step);
        Assert.Equal(1, transposed.Alter);
        Assert.Equal(4, transposed.Octave);
        // C down a semitone in C major lands in B major: B3, not Cb4.
        var down = new Pitch(Step.C, 0, 4).Transpose(-1, 0);
        Assert.Equal(Step.B, down.Step);
        Assert.Equal(3, down.Octave);
        Assert.Equal(59, down.ToNoteNumber());

        Assert.Equal(2f, new Pitch(Step.G, 0, 4).ToLine(new Clef(ClefSign.G), false));
        Assert.Equal(4f, new Pitch(Step.F, 0, 3).ToLine(new Clef(ClefSign.F), false));
        Assert.Equal(3f, new Pitch(Step.C, 0, 4).ToLine(new Clef(ClefSign.C), false));
        // A guitar's treble clef sounds an octave lower: E2 sits where E3 sits on a treble staff.
        Assert.Equal(-2.5f, new Pitch(Step.E, 0, 2).ToLine(new Clef(ClefSign.G, 2, -1), false));
    }

    static Key Key(int fifths, string mode)
    {
        // Builds a Key from a parsed key element, the same kind of element the reader passes.
        return new Key(System.Xml.Linq.XElement.Parse("<key><fifths>" + fifths + "</fifths><mode>" + mode + "</mode></key>"));
    }
}
