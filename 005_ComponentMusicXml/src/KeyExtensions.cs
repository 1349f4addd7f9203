namespace Component_MusicXml
{
    /// <summary>
    /// Key signature arithmetic on the circle of fifths (fifths: sharps positive, flats negative).
    /// </summary>
    public static class KeyExtensions
    {
        private static readonly string[] MajorNames =
        {
            "Cb", "Gb", "Db", "Ab", "Eb", "Bb", "F", "C", "G", "D", "A", "E", "B", "F#", "C#"
        };

        private static readonly string[] MinorNames =
        {
            "Ab", "Eb", "Bb", "F", "C", "G", "D", "A", "E", "B", "F#", "C#", "G#", "D#", "A#"
        };

        // Staff positions (bottom line 1, top line 5, a space between is .5) of the accidentals in
        // the order they are written, on a treble staff.
        private static readonly float[] SharpPositions = { 5f, 3.5f, 5.5f, 4f, 2.5f, 4.5f, 3f };
        private static readonly float[] FlatPositions = { 3f, 4.5f, 2.5f, 4f, 2f, 3.5f, 1.5f };

        /// <summary>
        /// The key after transposing by a number of semitones. Each semitone is seven fifths; the
        /// result is the spelling with at most 5 sharps or 6 flats (F# major becomes Gb major).
        /// With no transposition the key stays as written.
        /// </summary>
        public static int Transpose(int fifths, int transpose)
        {
            if (transpose == 0)
                return fifths;

            var result = fifths + transpose * 7;
            while (result > 5)
                result -= 12;
            while (result < -6)
                result += 12;
            return result;
        }

        /// <summary>
        /// The letter of the major tonic of the key: a fifth is four letters up from the last.
        /// </summary>
        public static Step GetTonicStep(int fifths)
        {
            return (Step)Pitch.Modulo(fifths * 4, 7);
        }

        /// <summary>
        /// The staff positions of the accidentals of a key signature for the clef, in writing
        /// order, as staff lines (bottom line 1, top line 5). A key without accidentals gives the
        /// positions of the previous key, where naturals cancel it. Null when there is nothing to
        /// draw or the clef has no key signature (percussion, tab).
        /// </summary>
        public static float[] GetTarget(ClefSign sign, int line, int fifths, int previousFifths)
        {
            var accidentals = fifths != 0 ? fifths : previousFifths;
            if (accidentals == 0)
                return null;

            // How far the clef moves the treble positions, in lines: a treble clef on line 2 moves
            // them by 0. The shift is brought into one octave (3.5 lines) so that the accidentals
            // stay on and around the staff.
            float shift;
            switch (sign)
            {
                case ClefSign.G:
                    shift = line - 2;
                    break;
                case ClefSign.F:
                    // F3 is two lines below the treble staff.
                    shift = line + 2;
                    break;
                case ClefSign.C:
                    // C4 is on line 0 of a treble staff.
                    shift = line;
                    break;
                default:
                    return null;
            }

            while (shift > 0.5f)
                shift -= 3.5f;
            while (shift <= -3.5f)
                shift += 3.5f;

            var positions = accidentals > 0 ? SharpPositions : FlatPositions;
            var result = new float[positions.Length];
            for (var i = 0; i < positions.Length; i++)
                result[i] = positions[i] + shift;
            return result;
        }

        /// <summary>
        /// The name of the key after transposing, e.g. "Bb major" or "F# minor". Modes other than
        /// minor are named as major.
        /// </summary>
        public static string GetName(this Key key, int transpose)
        {
            var fifths = Transpose(key.Fifths ?? 0, transpose);
            if (fifths < -7 || fifths > 7)
                fifths = 0;

            if (key.Mode == Mode.minor)
                return MinorNames[fifths + 7] + " minor";
            return MajorNames[fifths + 7] + " major";
        }
    }
}
