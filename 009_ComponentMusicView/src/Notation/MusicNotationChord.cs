/*
 * Holds one chord of a measure: its notes (one per pitch), duration, tie and beam links, stem
 * geometry, dots, accidentals, and guitar and bass fretting. Derived data is filled in steps.
 * InitializeEnharmonics sorts the notes from low to high and sets LineBottom, LineTop and
 * LineFurthestFromCenter, measured against 2 as the centre line. InitializeStem,
 * DisplaceNotesInChordToAvoidOverlap and MusicNotationBeamGroup.Initialize read those values, so
 * InitializeEnharmonics has to run before them. TurnRest empties a chord and unhooks its ties from
 * both neighbours.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Component_MusicView.Notation
{
    public class MusicNotationChord
    {
        public readonly  MusicNotationAccidentalGroup AccidentalGroup = new MusicNotationAccidentalGroup();
        public readonly  MusicNotationMeasure         Measure;
        /// <summary>
        /// Pitches already in the chord; Add uses this to ignore a second note with the same Note
        /// value.
        /// </summary>
        private readonly HashSet<int>                 alreadyUsedNotes = new HashSet<int>();
        public           float                        BeamEnd;
        public           MusicNotationChord           BeamNext;
        public           MusicNotationChord           BeamPrevious;
        public           float                        BeamStart;
        public           Color?                       DebugColor;
        public readonly  HashSet<int>                 Dots = new HashSet<int>();
        public readonly  MusicNotationDuration        Duration = new MusicNotationDuration();
        public           bool                         HideFromTab;
        public           int                          Index;
        private readonly List<MusicNotationNote>      notes = new List<MusicNotationNote>();
        public           float                        SoundDuration;
        public           int                          StemDirection;
        public           float                        StemEnd;
        public           float                        StemStart;
        public           MusicNotationChord           TieNext;
        public           MusicNotationChord           TiePrevious;
        public           bool                         TieWithPreviousMeasure;

        public MusicNotationChord(MusicNotationMeasure measure)
        {
            Measure = measure;
        }

        public int Count => notes.Count;

        /// <summary>
        /// Position within the measure as a fraction; for example, bucket 4 of 16 gives 0.25.
        /// </summary>
        public float Displacement => (float)Index / Measure.BucketCount;

        public bool HasAccidentals => AccidentalGroup.AccidentalsCount > 0;

        public bool HasDots => Dots.Count > 0;

        public bool HasFlag
        {
            get
            {
                // A flag is drawn only on a chord with no beam link on either side that has flags
                // and is not a rest.
                return BeamNext == null && BeamPrevious == null
                    && Duration.FlagCount > 0 && !Duration.IsRest;
            }
        }

        /// <summary>
        /// Holds the stem direction (1 or -1) when some note was shifted sideways, and 0 otherwise.
        /// </summary>
        public int HasOffset { get; private set; }

        public bool IsTriplet => Duration.IsTriplet;

        public float LineBottom { get; private set; }

        public float LineFurthestFromCenter { get; private set; }
        public float LineTop { get; private set; }

        public IList<MusicNotationNote> Notes => notes;

        public void Add(MusicNotationNote musicNotationNote)
        {
            if (alreadyUsedNotes.Contains(musicNotationNote.Note))
            {
                return;
            }

            alreadyUsedNotes.Add(musicNotationNote.Note);
            notes.Add(musicNotationNote);
        }

        /// <summary>
        /// Copies only the line values, SoundDuration and cloned notes attached to the clone.
        /// Duration, Index, links, stem values, dots and accidentals start fresh.
        /// </summary>
        public MusicNotationChord Clone(MusicNotationMeasure measure)
        {
            MusicNotationChord clone = new MusicNotationChord(measure);
            clone.LineFurthestFromCenter = LineFurthestFromCenter;
            clone.LineTop = LineTop;
            clone.LineBottom = LineBottom;
            clone.SoundDuration = SoundDuration;
            foreach (MusicNotationNote note in notes)
            {
                clone.notes.Add(note.Clone(clone));
            }

            return clone;
        }

        public void DisplaceNotesInChordToAvoidOverlap()
        {
            int direction = StemDirection;
            bool anyNoteWithOffset = false;
            if (direction == -1)
            {
                int delta = 0;
                for (int i = notes.Count - 2; i >= 0; i--)
                {
                    if (Mathf.Abs(notes[i].Line - notes[i + 1].Line) <= 0.75f)
                    {
                        delta = 1 - delta;
                        anyNoteWithOffset = true;
                    }
                    else
                    {
                        delta = 0;
                    }

                    notes[i].OffsetX = delta * direction;
                }

                for (int i = 0; i < notes.Count; i++)
                {
                    notes[i].IsPartOfChordWithOffset = anyNoteWithOffset;
                }
            }
            else if (direction == 1)
            {
                int delta = 0;
                for (int i = 1; i < notes.Count; i++)
                {
                    if (Mathf.Abs(notes[i].Line - notes[i - 1].Line) <= 0.75f)
                    {
                        delta = 1 - delta;
                        anyNoteWithOffset = true;
                    }
                    else
                    {
                        delta = 0;
                    }

                    notes[i].OffsetX = delta * direction;
                }

                for (int i = 0; i < notes.Count; i++)
                {
                    notes[i].IsPartOfChordWithOffset = anyNoteWithOffset;
                }
            }

            HasOffset = anyNoteWithOffset ? direction : 0;
        }

        public void InitializeDots()
        {
            if (!Duration.IsDot)
            {
                return;
            }

            if (Duration.IsRest)
            {
                // A rest gets a single dot at 3 when FullNoteIndex is 5 (the 1/8 table entry) and
                // at 2 otherwise.
                Dots.Add(Duration.FullNoteIndex >= 5 ? 3 : 2);
                return;
            }

            foreach (MusicNotationNote note in notes)
            {
                int line = Mathf.FloorToInt(note.Line);
                Dots.Add(Dots.Contains(line) ? line - 1 : line);
            }
        }

        public void InitializeEnharmonics(bool? preferFlats)
        {
            // An empty chord keeps its previous line values.
            if (notes.Count <= 0)
            {
                return;
            }

            notes.Sort(MusicNotationHelper.SortFromLowToHighNote);
            MusicNotationHelper.FixEnharmonicsWhenNotesAreOnSameLine(notes, preferFlats);

            LineFurthestFromCenter = GetFurthestNoteFromCenter().Line;
            LineBottom = notes[0].Line;
            LineTop = notes[notes.Count - 1].Line;
        }

        /// <summary>
        /// Maps each note to a string and fret for guitar and bass, with a maximum fret of 20. It
        /// then groups the notes by string (six for guitar, four for bass), leaving out any string
        /// index outside that range. Finally it spreads the groups so each string keeps at most one
        /// note.
        /// </summary>
        public void InitializeGuitarAndBassNotes()
        {
            foreach (MusicNotationNote note in notes)
            {
                GuitarHelper.NoteToFretboard(GuitarHelper.StandardTuning, note.Note,
                    20, out note.GuitarNote.GuitarString,
                    out note.GuitarNote.GuitarFret);
                GuitarHelper.NoteToFretboard(GuitarHelper.BassTuning, note.Note,
                    20, out note.BassNote.GuitarString,
                    out note.BassNote.GuitarFret);
            }

            List<List<MusicNotationNote>> guitarChords = new List<List<MusicNotationNote>>();
            List<List<MusicNotationNote>> bassChords = new List<List<MusicNotationNote>>();

            for (int i = 0; i < 6; i++)
            {
                guitarChords.Add(new List<MusicNotationNote>());
            }

            for (int i = 0; i < 4; i++)
            {
                bassChords.Add(new List<MusicNotationNote>());
            }

            foreach (MusicNotationNote note in notes)
            {
                if (note.GuitarNote.GuitarString >= 0 && note.GuitarNote.GuitarString < 6)
                {
                    guitarChords[note.GuitarNote.GuitarString].Add(note);
                }

                if (note.BassNote.GuitarString >= 0 && note.BassNote.GuitarString < 4)
                {
                    bassChords[note.BassNote.GuitarString].Add(note);
                }
            }

            RemoveMultipleNotesOnSameString(20, guitarChords, false);
            RemoveMultipleNotesOnSameString(20, bassChords, true);
        }

        public void InitializeStem(int direction)
        {
            if (notes.Count == 0)
            {
                StemDirection = 1;
                StemStart = StemEnd = 2;
            }
            else
            {
                StemDirection = direction;
                float stemStart = direction == 1 ? LineBottom : LineTop;
                float furthestLineFromCenter = direction == 1 ? LineTop : LineBottom;
                int flagCount = Duration.FlagCount;
                // The stem extends 3.5 past the far note. When that note already lies beyond the
                // centre on the stem side, the length shrinks toward 2.5 (3 for two flags),
                // reaching it 3 lines away. Each flag beyond two adds 1. For example, an up stem
                // with LineTop 5 and one flag gives 5 + 2.5 = 7.5.
                float furthestStemFromCenter = 3.5f;
                float center = flagCount == 2 ? 3f : 2.5f;
                if ((direction == 1 && furthestLineFromCenter > 2) || (direction == -1 && furthestLineFromCenter < 2))
                {
                    float distance = Mathf.Clamp(Mathf.Abs(furthestLineFromCenter - 2) / 3, 0f, 1f);
                    furthestStemFromCenter = Mathf.Lerp(furthestStemFromCenter, center, distance);
                }

                furthestStemFromCenter += flagCount >= 3 ? (1f * (flagCount - 2)) : 0;
                float stemEnd = furthestLineFromCenter + direction * furthestStemFromCenter;
                // The stem end never falls short of the centre line; for example, an up stem from
                // LineTop -3 would end at 0.5 and is raised to 2.
                if (direction == 1 && stemEnd < 2)
                {
                    stemEnd = 2;
                }
                else if (direction == -1 && stemEnd > 2)
                {
                    stemEnd = 2;
                }

                StemStart = stemStart;
                StemEnd = stemEnd;
            }
        }

        /// <summary>
        /// Clears the ties on both sides so neither neighbour still points at this chord, then
        /// resets notes and lines to the centre.
        /// </summary>
        public void TurnRest()
        {
            Duration.IsRest = true;

            if (TiePrevious != null)
            {
                TiePrevious.TieNext = null;
            }

            if (TieNext != null)
            {
                TieNext.TiePrevious = null;
            }

            TiePrevious = null;
            TieNext = null;
            notes.Clear();

            StemDirection = 1;
            StemEnd = StemStart = 2;
            LineTop = LineBottom = LineFurthestFromCenter = 2;
        }

        private MusicNotationNote GetFurthestNoteFromCenter()
        {
            float furthestDistance = float.NegativeInfinity;
            int chosenIndex = -1;
            for (int i = 0; i < Count; i++)
            {
                MusicNotationNote note = notes[i];
                float distanceFromCenterLine = Mathf.Abs(2 - note.Line);
                // Strict comparison keeps the first of equally distant notes, which is the lower
                // one after sorting; it is only called on a non-empty chord.
                if (distanceFromCenterLine > furthestDistance)
                {
                    furthestDistance = distanceFromCenterLine;
                    chosenIndex = i;
                }
            }

            return notes[chosenIndex];
        }

        private void RemoveMultipleNotesOnSameString(int maxFret, List<List<MusicNotationNote>> chord, bool isBass)
        {
            // Walks the strings from the highest index down. On each string the notes are sorted
            // by fret, and only the highest-fret note stays.
            for (int i = chord.Count - 1; i >= 0; i--)
            {
                List<MusicNotationNote> list = chord[i];
                if (isBass)
                {
                    list.Sort((a, b) => a.BassNote.GuitarFret.CompareTo(b.BassNote.GuitarFret));
                }
                else
                {
                    list.Sort((a, b) => a.GuitarNote.GuitarFret.CompareTo(b.GuitarNote.GuitarFret));
                }

                if (i == 0)
                {
                    // String index 0 has no next string, so its extra lower-fret notes are simply
                    // dropped.
                    while (list.Count > 1)
                    {
                        list.RemoveAt(0);
                    }
                }

                // Each lower-fret note moves to string i - 1, with its fret raised by the tuning
                // difference between the two strings. If the new fret passes maxFret, the note is
                // not moved.
                while (list.Count > 1)
                {
                    MusicNotationNote note = list.First();
                    list.RemoveAt(0);
                    if (isBass)
                    {
                        note.BassNote.GuitarFret += GuitarHelper.BassTuning[i] - GuitarHelper.BassTuning[i - 1];
                        if (note.BassNote.GuitarFret > maxFret)
                        {
                            continue;
                        }

                        note.BassNote.GuitarString--;
                    }
                    else
                    {
                        note.GuitarNote.GuitarFret += GuitarHelper.StandardTuning[i] - GuitarHelper.StandardTuning[i - 1];
                        if (note.GuitarNote.GuitarFret > maxFret)
                        {
                            continue;
                        }

                        note.GuitarNote.GuitarString--;
                    }

                    chord[i - 1].Add(note);
                }
            }
        }
    }
}
