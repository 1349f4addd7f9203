namespace Component_MusicXml
{
    /// <summary>
    /// Helpers on the model's values that the score view uses.
    /// </summary>
    public static class TheoryExtensions
    {
        /// <summary>
        /// The clef's line, or the usual line of its sign: G on 2, F on 4, C on 3; the other signs
        /// (percussion, tab, none) take the middle line, 3.
        /// </summary>
        public static int LineOrDefault(this Clef clef)
        {
            if (clef.Line.HasValue)
                return clef.Line.Value;

            switch (clef.Sign)
            {
                case ClefSign.G: return 2;
                case ClefSign.F: return 4;
                default: return 3;
            }
        }

        /// <summary>
        /// The pitch that sits on a line of the clef, as a diatonic number (octave * 7 + step):
        /// G4 for a G clef, F3 for an F clef, C4 for a C clef, moved by the clef's octave change.
        /// Other signs, and no clef, place notes as a treble clef does.
        /// </summary>
        internal static void GetReference(Clef clef, bool ignoreOctaveChange, out int diatonic, out float line)
        {
            var sign = clef != null ? clef.Sign : ClefSign.G;
            switch (sign)
            {
                case ClefSign.F:
                    diatonic = 3 * 7 + (int)Step.F;
                    line = clef.LineOrDefault();
                    break;
                case ClefSign.C:
                    diatonic = 4 * 7 + (int)Step.C;
                    line = clef.LineOrDefault();
                    break;
                case ClefSign.G:
                    diatonic = 4 * 7 + (int)Step.G;
                    line = clef != null ? clef.LineOrDefault() : 2;
                    break;
                default:
                    diatonic = 4 * 7 + (int)Step.G;
                    line = 2;
                    break;
            }

            if (clef != null && !ignoreOctaveChange)
                diatonic += 7 * (clef.ClefOctaveChange ?? 0);
        }

        /// <summary>
        /// The transposition in semitones with its octave change: chromatic -2 with octave-change
        /// -1 (bass clarinet) is -14.
        /// </summary>
        public static int ChromaticWithOctave(this Transpose transpose)
        {
            return transpose.Chromatic + 12 * (transpose.OctaveChange ?? 0);
        }

        /// <summary>
        /// The accidental that an alter in semitones is written with.
        /// </summary>
        public static AccidentalValue FromAlter(this int alter)
        {
            switch (alter)
            {
                case 3: return AccidentalValue.tripleSharp;
                case 2: return AccidentalValue.doubleSharp;
                case 1: return AccidentalValue.sharp;
                case -1: return AccidentalValue.flat;
                case -2: return AccidentalValue.flatFlat;
                case -3: return AccidentalValue.tripleFlat;
                default: return AccidentalValue.natural;
            }
        }

        /// <summary>
        /// A number of semitones as a pitch class: 0..11 when positive is set (-2 gives 10),
        /// else the nearest one to zero, -5..6 (10 gives -2).
        /// </summary>
        public static int Normalize(this int semitones, bool positive)
        {
            var result = Pitch.Modulo(semitones, 12);
            if (!positive && result > 6)
                result -= 12;
            return result;
        }

        /// <summary>
        /// The two strokes of a barline style, left then right: 0 none, 1 thin, 2 thick.
        /// </summary>
        public static void GetLeftRight(this BarStyle barStyle, out int left, out int right)
        {
            switch (barStyle)
            {
                case BarStyle.none:
                    left = 0;
                    right = 0;
                    break;
                case BarStyle.heavy:
                    left = 2;
                    right = 0;
                    break;
                case BarStyle.light_light:
                    left = 1;
                    right = 1;
                    break;
                case BarStyle.light_heavy:
                    left = 1;
                    right = 2;
                    break;
                case BarStyle.heavy_light:
                    left = 2;
                    right = 1;
                    break;
                case BarStyle.heavy_heavy:
                    left = 2;
                    right = 2;
                    break;
                default:
                    // regular, dotted, dashed, tick and short are drawn as one thin line.
                    left = 1;
                    right = 0;
                    break;
            }
        }
    }
}
