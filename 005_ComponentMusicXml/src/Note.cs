using System.Linq;
using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="note">
    [ModelType("complexType")]
    public class Note
    {
        public readonly Beam[] Beams;           // never null: empty when the note has no beam
        public readonly Empty[] Dots;           // never null: one entry per augmentation dot
        public readonly Lyric[] Lyrics;
        public readonly Notations[] Notations;  // never null: empty when the note has none
        public Accidental Accidental;
        public bool Chord;
        public bool Cue;
        public int? Duration;
        public Grace Grace;
        public Notehead Notehead;
        public Pitch Pitch;
        public Position Position;
        public Rest Rest;
        public int? Staff;
        public Stem Stem;
        public TimeModification TimeModification;
        public NoteType Type;
        public Unpitched Unpitched;
        public string Voice;

        /// <summary>
        /// Set by Part: the note's staff has a percussion clef where the note stands.
        /// </summary>
        internal bool Percussive;

        public Note(XElement root)
        {
            Position = AttributeGroups.Position(root);

            Grace = XmlHelper.ElmObjOpt(root, "grace", e => new Grace(e));
            // Like double in Transpose, these are marker elements: only presence counts.
            Cue = root.Element("cue") != null;
            Chord = root.Element("chord") != null;

            Pitch = XmlHelper.ElmObjOpt(root, "pitch", e => new Pitch(e));
            Unpitched = XmlHelper.ElmObjOpt(root, "unpitched", e => new Unpitched(e));
            Rest = XmlHelper.ElmObjOpt(root, "rest", e => new Rest(e));

            // Grace notes have no duration; decimals are counted in whole divisions.
            var duration = XmlHelper.ElmFltOpt(root, "duration");
            Duration = duration.HasValue ? (int)duration.Value : (int?)null;

            Voice = XmlHelper.ElmStrOpt(root, "voice");
            Type = XmlHelper.ElmObjOpt(root, "type", e => new NoteType(e));
            Dots = XmlHelper.ElmListObj(root, "dot", e => new Empty(e), false);
            Accidental = XmlHelper.ElmObjOpt(root, "accidental", e => new Accidental(e));
            TimeModification = XmlHelper.ElmObjOpt(root, "time-modification", e => new TimeModification(e));
            Stem = XmlHelper.ElmObjOpt(root, "stem", e => new Stem(e));
            Notehead = XmlHelper.ElmObjOpt(root, "notehead", e => new Notehead(e));
            Staff = XmlHelper.ElmIntOpt(root, "staff");
            Beams = XmlHelper.ElmListObj(root, "beam", e => new Beam(e), false);
            Notations = XmlHelper.ElmListObj(root, "notations", e => new Notations(e), false);
            Lyrics = XmlHelper.ElmListObj(root, "lyric", e => new Lyric(e), true);
        }

        /// <summary>
        /// The 0-based staff within the part; a note without a staff is on the first.
        /// </summary>
        public int StaffOrDefault()
        {
            return (Staff ?? 1) - 1;
        }

        /// <summary>
        /// True for a note on a staff with a percussion clef: its pitch only says where it is
        /// drawn, so it is neither transposed nor named.
        /// </summary>
        public bool IsPercussive()
        {
            return Percussive;
        }

        /// <summary>
        /// The string and fret of the technical marks of the note; false unless both are given.
        /// </summary>
        public bool GetGuitarStringFret(out int guitarString, out int guitarFret)
        {
            var technicals = Notations.Where(n => n.Values != null)
                .SelectMany(n => n.Values.OfType<Technical>())
                .Where(t => t.Values != null)
                .SelectMany(t => t.Values)
                .ToList();
            var stringNumber = technicals.OfType<StringNumber>().FirstOrDefault();
            var fret = technicals.OfType<Fret>().FirstOrDefault();

            guitarString = stringNumber != null ? stringNumber.Value : 0;
            guitarFret = fret != null ? fret.Value : 0;
            return stringNumber != null && fret != null;
        }
    }

    //<xs:complexType name="pitch">
    [ModelType("complexType")]
    public class Pitch
    {
        // Semitones of each step above C, in Step order.
        private static readonly int[] StepSemitones = { 0, 2, 4, 5, 7, 9, 11 };

        public int Alter;
        public int Octave;
        public Step Step;

        public Pitch(XElement root)
        {
            Step = XmlHelper.ElmEnum<Step>(root, "step");
            // Microtonal alters are rounded to the nearest semitone.
            Alter = (int)System.Math.Round(XmlHelper.ElmFltOpt(root, "alter") ?? 0);
            Octave = XmlHelper.ElmInt(root, "octave");
        }

        public Pitch(Step step, int alter, int octave)
        {
            Step = step;
            Alter = alter;
            Octave = octave;
        }

        /// <summary>
        /// The MIDI note number, C4 = 60.
        /// </summary>
        public int ToNoteNumber()
        {
            return ToNoteNumber(Step, Alter, Octave);
        }

        public static int ToNoteNumber(Step step, int alter, int octave)
        {
            return (octave + 1) * 12 + StepSemitones[(int)step] + alter;
        }

        /// <summary>
        /// The pitch a number of semitones away, spelled for the key that the key of the given
        /// fifths becomes: the letter moves as far as the tonic's letter does, and the alter makes
        /// up the rest. So E in C major up 3 is G, and up 2 with the key of F (1 flat) is F#.
        /// </summary>
        public Pitch Transpose(int semitones, int fifths)
        {
            if (semitones == 0)
                return new Pitch(Step, Alter, Octave);

            var target = KeyExtensions.Transpose(fifths, semitones);
            var letters = Modulo((int)KeyExtensions.GetTonicStep(target) - (int)KeyExtensions.GetTonicStep(fifths), 7);
            // The letters are taken within the octave of the shift: about 7 letters go with 12
            // semitones, so a result far from that (C# major to Db major) wraps by a whole octave.
            var octaves = (int)System.Math.Floor(semitones / 12.0);
            var expected = (semitones - octaves * 12) * 7 / 12f;
            if (letters - expected > 3.5f)
                letters -= 7;
            else if (expected - letters > 3.5f)
                letters += 7;
            var diatonic = Octave * 7 + (int)Step + letters + octaves * 7;

            var step = (Step)Modulo(diatonic, 7);
            var octave = (int)System.Math.Floor(diatonic / 7.0);
            var noteNumber = ToNoteNumber() + semitones;
            return new Pitch(step, noteNumber - ToNoteNumber(step, 0, octave), octave);
        }

        /// <summary>
        /// The staff line the pitch sits on for the clef: the bottom line is 1 and each step adds
        /// 0.5, so on a treble staff G4 gives 2 and F5 gives 5. The clef's octave change is applied
        /// unless ignoreOctaveChange is set.
        /// </summary>
        public float ToLine(Clef clef, bool ignoreOctaveChange)
        {
            return ToLine(Step, Octave, clef, ignoreOctaveChange);
        }

        internal static float ToLine(Step step, int octave, Clef clef, bool ignoreOctaveChange)
        {
            int referenceDiatonic;
            float referenceLine;
            TheoryExtensions.GetReference(clef, ignoreOctaveChange, out referenceDiatonic, out referenceLine);
            var diatonic = octave * 7 + (int)step;
            return referenceLine + (diatonic - referenceDiatonic) * 0.5f;
        }

        internal static int Modulo(int value, int modulus)
        {
            return ((value % modulus) + modulus) % modulus;
        }
    }

    //<xs:complexType name="unpitched">
    [ModelType("complexType")]
    public class Unpitched
    {
        public int DisplayOctave;
        public Step DisplayStep;

        public Unpitched(XElement root)
        {
            // Without a display position the note goes on the middle line (B4 on a treble
            // staff).
            DisplayStep = XmlHelper.ElmEnumOpt<Step>(root, "display-step") ?? Step.B;
            DisplayOctave = XmlHelper.ElmIntOpt(root, "display-octave") ?? 4;
        }

        /// <summary>
        /// The staff line of the display position, as Pitch.ToLine.
        /// </summary>
        public float ToLine(Clef clef, bool ignoreOctaveChange)
        {
            return Pitch.ToLine(DisplayStep, DisplayOctave, clef, ignoreOctaveChange);
        }
    }

    //<xs:complexType name="rest">
    [ModelType("complexType")]
    public class Rest
    {
        public YesNo? Measure;

        public Rest(XElement root)
        {
            Measure = XmlHelper.AtrEnumOpt<YesNo>(root, "measure");
        }
    }

    //<xs:complexType name="grace">
    [ModelType("complexType")]
    public class Grace
    {
        public YesNo? Slash;

        public Grace(XElement root)
        {
            Slash = XmlHelper.AtrEnumOpt<YesNo>(root, "slash");
        }
    }

    //<xs:complexType name="note-type">
    [ModelType("complexType")]
    public class NoteType : EnumNode<NoteTypeValue>
    {
        public NoteType(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="stem">
    [ModelType("complexType")]
    public class Stem : EnumNode<StemValue>
    {
        public Stem(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="notehead">
    [ModelType("complexType")]
    public class Notehead : EnumNode<NoteheadValue>
    {
        public YesNo? Filled;
        public YesNo? Parentheses;

        public Notehead(XElement root) : base(root)
        {
            Filled = XmlHelper.AtrEnumOpt<YesNo>(root, "filled");
            Parentheses = XmlHelper.AtrEnumOpt<YesNo>(root, "parentheses");
        }
    }

    //<xs:complexType name="accidental">
    [ModelType("complexType")]
    public class Accidental : EnumNode<AccidentalValue>
    {
        public YesNo? Parentheses;

        public Accidental(XElement root) : base(root)
        {
            Parentheses = XmlHelper.AtrEnumOpt<YesNo>(root, "parentheses");
        }
    }

    //<xs:complexType name="beam">
    [ModelType("complexType")]
    public class Beam : EnumNode<BeamValue>
    {
        public int? Number;

        public Beam(XElement root) : base(root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
        }
    }

    //<xs:complexType name="time-modification">
    [ModelType("complexType")]
    public class TimeModification
    {
        public int ActualNotes;

        public TimeModification(XElement root)
        {
            ActualNotes = XmlHelper.ElmInt(root, "actual-notes");
        }
    }
}
