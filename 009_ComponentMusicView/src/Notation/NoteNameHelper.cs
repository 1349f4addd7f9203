namespace Component_MusicView.Notation
{
    /// <summary>
    /// Note names shown under the score: Indian sargam syllables relative to the key's tonic, or
    /// Western letter names.
    /// </summary>
    public static class NoteNameHelper
    {
        /// <summary>
        /// Sargam syllables by semitones above the tonic: Sa, komal Re, Re, komal Ga, Ga, Ma, tivra
        /// Ma, Pa, komal Dha, Dha, komal Ni, Ni.
        /// </summary>
        private static readonly string[] IndianNames = { "S", "r", "R", "g", "G", "m", "M", "P", "d", "D", "n", "N" };

        private static readonly string[] Flats = { "C", "D♭", "D", "E♭", "E", "F", "G♭", "G", "A♭", "A", "B♭", "B" };
        private static readonly string[] Mixed = { "C", "C♯", "D", "E♭", "E", "F", "F♯", "G", "G♯", "A", "B♭", "B" };
        private static readonly string[] Sharps = { "C", "C♯", "D", "D♯", "E", "F", "F♯", "G", "G♯", "A", "A♯", "B" };

        /// <summary>
        /// The syllable of a note in the key whose tonic is the given MIDI note, in any octave:
        /// with the tonic D (62), A (69) is "P".
        /// </summary>
        public static string MidiToIndianName(int midiNote, int tonicMidiNote)
        {
            int interval = (midiNote - tonicMidiNote) % 12;
            if (interval < 0)
            {
                interval += 12;
            }

            return IndianNames[interval];
        }

        /// <summary>
        /// The letter name without octave; null picks the mixed spelling, true flats, false sharps.
        /// </summary>
        public static string MidiToWesternName(int midiNote, bool? preferFlats)
        {
            int pitchClass = midiNote % 12;
            if (preferFlats == null)
            {
                return Mixed[pitchClass];
            }

            return preferFlats.Value ? Flats[pitchClass] : Sharps[pitchClass];
        }
    }
}
