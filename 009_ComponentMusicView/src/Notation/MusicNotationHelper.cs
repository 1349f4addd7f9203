using System.Collections.Generic;
using UnityEngine;

namespace Component_MusicView.Notation
{
    /// <summary>
    /// Pitch, staff and duration arithmetic shared by the notation classes. Staff positions are in
    /// lines: 0 is the bottom staff line, 2 the middle one, 4 the top one, and each diatonic step is
    /// half a line. Durations are in quarter-note beats.
    /// </summary>
    public static class MusicNotationHelper
    {
        private const float Epsilon = 0.001f;

        /// <summary>
        /// Diatonic step (octave * 7 + letter, C = 0) of the bottom staff line: E4 in the treble
        /// clef and G2 in the bass clef.
        /// </summary>
        private const int TrebleBottomLineStep = 4 * 7 + 2;
        private const int BassBottomLineStep = 2 * 7 + 4;

        /// <summary>
        /// Letter of each pitch class spelled with sharps, C = 0 to B = 6.
        /// </summary>
        private static readonly int[] SharpLetters = { 0, 0, 1, 1, 2, 3, 3, 4, 4, 5, 5, 6 };

        /// <summary>
        /// The black keys spelled as flats in the mixed spelling (E♭ and B♭), as GuitarHelper's
        /// mixed names.
        /// </summary>
        private static readonly bool[] MixedFlats = { false, false, false, true, false, false, false, false, false, false, true, false };

        private static readonly string[] Names = { "C", "C♯", "D", "D♯", "E", "F", "F♯", "G", "G♯", "A", "A♯", "B" };

        /// <summary>
        /// Written values without a triplet, longest first: dotted whole down to a 32nd.
        /// </summary>
        private static readonly float[] PlainBaseDurations = { 4f, 4f, 2f, 2f, 1f, 1f, 0.5f, 0.5f, 0.25f, 0.25f, 0.125f };
        private static readonly bool[] PlainDots = { true, false, true, false, true, false, true, false, true, false, false };

        /// <summary>
        /// Triplet values, longest first: a triplet lasts 2/3 of its base value.
        /// </summary>
        private static readonly float[] TripletBaseDurations = { 4f, 2f, 1f, 0.5f, 0.25f, 0.125f };

        /// <summary>
        /// Staff position of a MIDI note spelled with sharps: in the treble clef E4 (64) is line 0
        /// and F5 line 4; in the bass clef G2 (43) is line 0 and A3 line 4.
        /// </summary>
        public static float CalculateLine(int midiNote, bool isBassClef)
        {
            int octave = midiNote / 12 - 1;
            int step = octave * 7 + SharpLetters[midiNote % 12];
            return (step - (isBassClef ? BassBottomLineStep : TrebleBottomLineStep)) * 0.5f;
        }

        /// <summary>
        /// 1 (stem up) for notes below the middle line, -1 from the middle line up.
        /// </summary>
        public static int CalculateBeamDirection(float line)
        {
            return line < 2 ? 1 : -1;
        }

        /// <summary>
        /// Flags (or beams) of a base duration: 0 from a quarter up, 1 for an eighth, 2 for a 16th
        /// and 3 for a 32nd.
        /// </summary>
        public static int CalculateFlagCount(float baseDuration)
        {
            if (baseDuration >= 0.9f)
            {
                return 0;
            }

            if (baseDuration >= 0.45f)
            {
                return 1;
            }

            return baseDuration >= 0.2f ? 2 : 3;
        }

        /// <summary>
        /// The fewest equal columns that the slots can be split into so that every occupied slot
        /// starts a column: slots 0, 8, 16 and 24 of 32 give 4; only slot 0 gives 1.
        /// </summary>
        public static int CalculateSubdivisions(bool[] occupied)
        {
            int length = occupied.Length;
            for (int count = 1; count <= length; count++)
            {
                if (length % count != 0)
                {
                    continue;
                }

                int step = length / count;
                bool fits = true;
                for (int i = 0; i < length && fits; i++)
                {
                    fits = !occupied[i] || i % step == 0;
                }

                if (fits)
                {
                    return count;
                }
            }

            return 1;
        }

        /// <summary>
        /// Spells the black keys of a chord sorted from low to high: flats when preferFlats is
        /// true, sharps when false and E♭/B♭ with the other sharps when null. When two notes then
        /// share a line (F and F♯, G♭ and G), the black key moves to the neighbouring letter. Notes
        /// come spelled with sharps (Accidental 1), so running it again changes nothing.
        /// </summary>
        public static void FixEnharmonicsWhenNotesAreOnSameLine(List<MusicNotationNote> notes, bool? preferFlats)
        {
            foreach (MusicNotationNote note in notes)
            {
                // Notes carried over from the previous measure come already spelled.
                if (note.Accidental == 1 && (preferFlats == true || (preferFlats == null && MixedFlats[note.Note % 12])))
                {
                    SpellAsFlat(note);
                }
            }

            for (int i = 1; i < notes.Count; i++)
            {
                MusicNotationNote lower = notes[i - 1];
                MusicNotationNote upper = notes[i];
                if (!Mathf.Approximately(lower.Line, upper.Line))
                {
                    continue;
                }

                if (upper.Accidental == 1)
                {
                    SpellAsFlat(upper);
                }
                else if (lower.Accidental == -1)
                {
                    SpellAsSharp(lower);
                }
            }
        }

        /// <summary>
        /// Letter name of a MIDI note without octave, sharps for black keys: 40 gives "E".
        /// </summary>
        public static string GetNoteName(int midiNote)
        {
            return Names[midiNote % 12];
        }

        /// <summary>
        /// Whether a sum of beats fills a whole number of eighth notes (0.5 beat), as three
        /// eighth-note triplets do.
        /// </summary>
        public static bool IsEightNoteMultiple(float beats)
        {
            float eighths = beats / 0.5f;
            return beats > Epsilon && Mathf.Abs(eighths - Mathf.Round(eighths)) < 0.01f;
        }

        public static bool IsFurtherFromCenterThan(float line, float otherLine)
        {
            return Mathf.Abs(line - 2) > Mathf.Abs(otherLine - 2);
        }

        /// <summary>
        /// True for the black keys, which the sharp spelling writes with a sharp.
        /// </summary>
        public static bool IsSharp(int midiNote)
        {
            switch (midiNote % 12)
            {
                case 1:
                case 3:
                case 6:
                case 8:
                case 10:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A tick that falls on the sixth-of-a-beat grid of triplets but not on the eighth-of-a-beat
        /// grid of plain values: with 480 ticks a beat, tick 160 is a triplet and 120 is not.
        /// </summary>
        public static bool IsTriplet(long tick, long ticksPerBeat)
        {
            if (ticksPerBeat <= 0)
            {
                return false;
            }

            long position = tick % ticksPerBeat;
            return IsOnGrid(position, ticksPerBeat, 6) && !IsOnGrid(position, ticksPerBeat, 8);
        }

        /// <summary>
        /// Rewrites the parts of a note that starts off the beat. The displacement (fraction of the
        /// measure) over displacementPerBeat gives the start in beats. With complex subdivisions
        /// the note is cut at the next beat, the part before it shortest first and the rest
        /// longest first (an eighth on the "and" lasting a beat becomes two tied eighths);
        /// otherwise the parts only go shortest first.
        /// </summary>
        public static void NormalizeDurationList(List<MusicNotationDuration> durations, float displacement, float displacementPerBeat, bool useComplexSubdivisions)
        {
            if (durations.Count == 0 || displacementPerBeat <= 0)
            {
                return;
            }

            float start = displacement / displacementPerBeat;
            float untilBeat = Mathf.Ceil(start - Epsilon) - start;
            if (untilBeat < Epsilon)
            {
                return;
            }

            float total = 0;
            foreach (MusicNotationDuration duration in durations)
            {
                total += duration.FullDuration;
            }

            if (!useComplexSubdivisions || total <= untilBeat + Epsilon)
            {
                durations.Sort((a, b) => a.FullDuration.CompareTo(b.FullDuration));
                return;
            }

            List<MusicNotationDuration> head = SubdivideDuration(untilBeat, true);
            head.Sort((a, b) => a.FullDuration.CompareTo(b.FullDuration));
            List<MusicNotationDuration> tail = SubdivideDuration(total - untilBeat, true);
            durations.Clear();
            durations.AddRange(head);
            durations.AddRange(tail);
        }

        public static int SortFromLowToHighNote(MusicNotationNote a, MusicNotationNote b)
        {
            return a.Note.CompareTo(b.Note);
        }

        /// <summary>
        /// Cuts a length in beats into written values, longest first, dotted values allowed: 1.5
        /// gives a dotted quarter and 2.5 a half and an eighth. A length off the eighth-of-a-beat
        /// grid (only in measures with triplets) starts with the longest triplet value whose
        /// remainder is back on that grid: 2/3 gives a quarter-note triplet.
        /// </summary>
        public static List<MusicNotationDuration> SubdivideDuration(float duration, bool hasTriplets)
        {
            var durations = new List<MusicNotationDuration>();
            float remaining = duration;

            if (hasTriplets && !IsMultiple(remaining, 0.125f))
            {
                foreach (float baseDuration in TripletBaseDurations)
                {
                    float tripletDuration = baseDuration / 1.5f;
                    if (tripletDuration <= remaining + Epsilon && IsMultiple(remaining - tripletDuration, 0.125f))
                    {
                        durations.Add(new MusicNotationDuration { BaseDuration = baseDuration, IsTriplet = true });
                        remaining -= tripletDuration;
                        break;
                    }
                }
            }

            while (remaining > Epsilon)
            {
                MusicNotationDuration part = null;
                for (int i = 0; i < PlainBaseDurations.Length; i++)
                {
                    float fullDuration = PlainBaseDurations[i] * (PlainDots[i] ? 1.5f : 1f);
                    if (fullDuration <= remaining + Epsilon)
                    {
                        part = new MusicNotationDuration { BaseDuration = PlainBaseDurations[i], IsDot = PlainDots[i] };
                        break;
                    }
                }

                if (part == null)
                {
                    // Shorter than a 32nd: written as one.
                    part = new MusicNotationDuration { BaseDuration = 0.125f };
                    if (durations.Count > 0)
                    {
                        break;
                    }
                }

                durations.Add(part);
                remaining -= part.FullDuration;
            }

            return durations;
        }

        private static bool IsMultiple(float value, float unit)
        {
            float count = value / unit;
            return Mathf.Abs(count - Mathf.Round(count)) < 0.01f;
        }

        private static bool IsOnGrid(long position, long ticksPerBeat, int divisions)
        {
            double step = ticksPerBeat / (double)divisions;
            double nearest = System.Math.Round(position / step) * step;
            return System.Math.Abs(position - nearest) <= System.Math.Max(1.0, ticksPerBeat / 96.0);
        }

        private static void SpellAsFlat(MusicNotationNote note)
        {
            note.Line += 0.5f;
            note.Accidental = -1;
        }

        private static void SpellAsSharp(MusicNotationNote note)
        {
            note.Line -= 0.5f;
            note.Accidental = 1;
        }
    }
}
