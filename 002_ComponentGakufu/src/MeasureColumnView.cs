/*
 * Lays out one column of a measure, identified by Tick, split into one staff view per global staff
 * index. Add sends each note to its staff view, where grace notes are held per voice apart from
 * regular notes. After then sizes the column, moves rests out of other voices' way, places
 * requested clefs left of the content, shifts colliding voice 2 and 4 noteheads right and stacks
 * grace notes leftward, resizing at the end. CalculateLinks joins neighbouring columns and the
 * same staff across columns. FixAccidentals separately spaces and deduplicates the accidentals of
 * the column's notes.
 */
using System.Collections.Generic;
using System.Linq;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    /// One staff's slice of a column: regular notes become drawn items at once, grace notes only
    /// when LayoutGraceNotes positions them.
    /// </summary>
    public class MeasureColumnStaffView : VectorGroup
    {
        public readonly List<NoteView> Notes = new List<NoteView>();

        /// <summary>
        /// Keyed by voice number; grace notes stay out of Items until LayoutGraceNotes adds them,
        /// working from the last note back to the first.
        /// </summary>
        private readonly Dictionary<int, List<NoteView>> graceNotesPerVoice =
            new Dictionary<int, List<NoteView>>();

        public MeasureColumnView Column;
        public MeasureColumnStaffView NextStaff;
        public MeasureColumnStaffView PreviousStaff;
        public int StaffIndex;

        /// <summary>
        /// Largest padding any regular note asks for, or 0 when the staff has none; grace notes are
        /// not counted.
        /// </summary>
        public float MinPadding
        {
            get
            {
                if (Notes.Count == 0) return 0;
                return Notes.Max(n => n.MinPadding);
            }
        }

        public void Add(NoteView noteView)
        {
            // Grace notes skip Notes, so MinPadding, collision handling and rest placement ignore
            // them.
            if (noteView.IsGrace)
            {
                List<NoteView> voiceList;
                if (!graceNotesPerVoice.TryGetValue(noteView.Voice, out voiceList))
                {
                    voiceList = new List<NoteView>();
                    graceNotesPerVoice[noteView.Voice] = voiceList;
                }
                voiceList.Add(noteView);
                return;
            }

            Notes.Add(noteView);
            Items.Add(noteView);
        }

        public void FixMultiVoiceNoteheadCollisions()
        {
            // Only the first note found for voices 1 and 2, and the first for voices 3 and 4, are
            // compared; the second voice of each pair is the one moved.
            if (Notes.Count <= 1) return;

            var notes1 = Notes.FirstOrDefault(n => n.Voice == 1);
            var notes2 = Notes.FirstOrDefault(n => n.Voice == 2);
            ResolveCollision(notes1, notes2);

            var notes3 = Notes.FirstOrDefault(n => n.Voice == 3);
            var notes4 = Notes.FirstOrDefault(n => n.Voice == 4);
            ResolveCollision(notes3, notes4);
        }

        public void LayoutGraceNotes()
        {
            if (graceNotesPerVoice.Count == 0) return;

            // Sized first so LeftWidth gives the left extent of the regular notes, where every
            // grace chain starts.
            SizeToFit();
            var leftWidth = LeftWidth;

            foreach (var voiceNotes in graceNotesPerVoice.Values)
            {
                // Each voice starts from the same left edge on its own, so grace chains in
                // different voices are not stacked against each other.
                var offset = -leftWidth;
                NoteView nextNote = null;
                var firstNote = voiceNotes[0];
                var lastNote = voiceNotes[voiceNotes.Count - 1];
                // An up-stemmed, flagged last grace note shifts that voice's whole chain 20 units
                // to the right.
                if (lastNote.Direction == 1 && lastNote.HasFlag) offset += 20;

                // User layout from right because that is where end of note chain is,
                // that has the stem/flag.
                for (var i = voiceNotes.Count - 1; i >= 0; i--)
                {
                    var note = voiceNotes[i];
                    note.SizeToFit();
                    // Each gap is 20 plus the facing widths. Example: leftWidth 30, two notes each
                    // LeftWidth 10 and RightWidth 12, no flag: the last note goes to -30 - (12 +
                    // 20 + 0) = -62, the first to -62 - (12 + 20 + 10) = -104.
                    offset -= note.RightWidth + 20 + (nextNote != null ? nextNote.LeftWidth : 0);
                    note.Position.x = offset;
                    Items.Add(note);
                    nextNote = note;
                }

                // Only when the first grace note's Tick is above 0 is the white sprite added,
                // placed 10 units plus the note's LeftWidth to the left of its first notehead and
                // starting with a clear colour.
                if (firstNote.Tick > 0)
                {
                    // The purpose of this is to hide the beam under the main note if tie
                    // will form a quaver with it.
                    var maskSprite = lastNote.MeasureView.ScoreView.MusicFont.WhiteSprite;
                    var position = firstNote.FirstNotehead.Position +
                                   firstNote.Position -
                                   new Vector2(firstNote.LeftWidth + 10, 0);
                    var maskAnimation = new VectorSprite(maskSprite, position, Vector2.one, Vector2.zero)
                    {
                        Color = UnityEngine.Color.clear
                    };
                    Items.Add(maskAnimation);
                }
            }

            // Resized so the staff bounds include the grace notes and sprites just added.
            SizeToFit();
        }

        /// <summary>
        /// b is left alone when its top line is more than 0.75 smaller than a's bottom line, or
        /// exactly equal to it; otherwise it moves 37 units right. Example: a bottom 2, b top 1.5:
        /// 1.5 is not below 1.25 and not equal, so b shifts.
        /// </summary>
        private static void ResolveCollision(NoteView a, NoteView b)
        {
            if (a == null || b == null) return;
            var topNoteLine = a.BottomNoteLine;
            var bottomNoteLine = b.TopNoteLine;
            if (bottomNoteLine < topNoteLine - 0.75f) return;
            if (Mathf.Approximately(topNoteLine, bottomNoteLine)) return;
            b.Position.x += 37;
        }
    }

    public class MeasureColumnView : VectorGroup, System.IComparable<int>
    {
        /// <summary>
        /// Created on the first AddClef; each pair holds a staff index and the clef view that After
        /// places on that staff.
        /// </summary>
        private List<KeyValuePair<int, ClefView>> clefRequests;

        public readonly List<NoteView> GraceNotes = new List<NoteView>();

        public readonly Dictionary<int, HarmonyView> HarmonyViews =
            new Dictionary<int, HarmonyView>();

        public readonly List<NoteView> Notes = new List<NoteView>();
        public float EndDisplacement;
        public MeasureView MeasureView;
        public MeasureColumnView NextColumn;
        public MeasureColumnView PreviousColumn;
        public float StartDisplacement;
        public int Tick;

        private readonly Dictionary<int, MeasureColumnStaffView> staves =
            new Dictionary<int, MeasureColumnStaffView>();

        /// <summary>
        /// Smallest advance among regular notes, 0 for a column without them.
        /// </summary>
        public float Advance
        {
            get
            {
                if (Notes.Count == 0) return 0;
                return Notes.Min(n => n.Advance);
            }
        }

        public IEnumerable<MeasureColumnStaffView> Staves => staves.Values;


        public void Add(NoteView noteView)
        {
            // Staff views are keyed by GlobalStaffIndex and created on demand, so a column only
            // has staves that received a note, harmony or clef.
            var staffView = GetOrCreateStaff(noteView.GlobalStaffIndex);
            staffView.Add(noteView);

            if (noteView.IsGrace) GraceNotes.Add(noteView);
            else Notes.Add(noteView);

            // StaffView is set before AfterStaffViewAssign is called.
            noteView.StaffView = staffView;
            noteView.AfterStaffViewAssign();
        }

        public void AddClef(ClefView clefView, int staff)
        {
            if (clefRequests == null) clefRequests = new List<KeyValuePair<int, ClefView>>();
            clefRequests.Add(new KeyValuePair<int, ClefView>(staff, clefView));
        }

        public void AddHarmony(string text, int staffIndex)
        {
            // The first harmony for a staff wins; later calls for that staff are ignored.
            if (HarmonyViews.ContainsKey(staffIndex)) return;
            var harmonyView = new HarmonyView(
                MeasureView.ScoreView.MusicFont,
                text,
                staffIndex,
                MeasureView.ScoreView.SecondaryColor)
            {
                Position =
                {
                    x = 18.5f,
                    y = MeasureView.ScoreView.ScoreData.Staves[staffIndex].Middle
                }
            };
            GetOrCreateStaff(staffIndex).Items.Add(harmonyView);
            HarmonyViews.Add(staffIndex, harmonyView);
        }

        /// <summary>
        /// Meant to run after every note and clef request is added; SizeToFit is repeated before
        /// steps that read LeftWidth, and collision shifts happen before grace layout reads it.
        /// </summary>
        public void After(MusicFont font)
        {
            SizeToFit();
            FixMultiVoiceRests();

            if (clefRequests != null && clefRequests.Count > 0)
            {
                var spacing = font.SpaceHeight * 0.5f;
                SizeToFit();

                foreach (var kv in clefRequests)
                {
                    var staffView = GetOrCreateStaff(kv.Key);
                    var size = kv.Value.Size.x;

                    // The clef's right edge sits half a staff space left of the staff's content.
                    // Example: clef width 40, spacing 10, LeftWidth 25 gives x = -75.
                    kv.Value.Position.x = -size - spacing - staffView.LeftWidth;
                    staffView.Items.Add(kv.Value);
                }
            }

            foreach (var staff in Staves) staff.FixMultiVoiceNoteheadCollisions();
            foreach (var staff in Staves) staff.LayoutGraceNotes();
            SizeToFit();
        }

        /// <summary>
        /// Expects columns in order with index as this column's position; a staff's predecessor is
        /// searched backward past columns lacking that staff, and gets the matching back link.
        /// </summary>
        public void CalculateLinks(List<MeasureColumnView> columns, int index)
        {
            if (index > 0) PreviousColumn = columns[index - 1];
            if (index < columns.Count - 1) NextColumn = columns[index + 1];

            foreach (var kv in staves)
            {
                var staffIndex = kv.Key;
                var staffView = kv.Value;

                staffView.PreviousStaff = GetPreviousColumnStaff(columns, index, staffIndex);
                if (staffView.PreviousStaff != null)
                    staffView.PreviousStaff.NextStaff = staffView;
            }
        }

        /// <summary>
        /// Compares the Tick against a plain integer, letting a column list be searched by tick.
        /// </summary>
        public int CompareTo(int other)
        {
            return Tick.CompareTo(other);
        }

        public void FixAccidentals()
        {
            FixAccidentals(Notes);
            // Each grace note is handled alone, so its accidentals are never checked against other
            // grace notes or the main notes.
            foreach (var n in GraceNotes) FixAccidentals(new[] { n });
        }

        public MeasureColumnStaffView GetOrCreateStaff(int staff)
        {
            MeasureColumnStaffView staffView;
            if (!staves.TryGetValue(staff, out staffView))
            {
                staffView = new MeasureColumnStaffView
                {
                    Column = this,
                    StaffIndex = staff
                };
                Items.Add(staffView);
                staves[staff] = staffView;
            }

            return staffView;
        }

        public MeasureColumnStaffView GetStaff(int staff)
        {
            if (!staves.ContainsKey(staff)) return null;
            return staves[staff];
        }

        /// <summary>
        /// Resizes only the staff views, not the column itself.
        /// </summary>
        public void UpdateBounds()
        {
            foreach (var staff in staves.Values) staff.SizeToFit();
        }

        /// <summary>
        ///     For each accidental sorted by height it checks notehead and previous accidental collisions and
        ///     then sees if another accidental in the same height shows the same accidental and hides it.
        /// </summary>
        private static void FixAccidentals(IList<NoteView> notes)
        {
            if (notes.Count == 0) return;
            var accidentals = new List<AccidentalView>();
            var seenAccidentals = new List<AccidentalView>();
            var noteheads = new List<VectorItem>();
            var seenAccidentalValues = new Dictionary<int, HashSet<AccidentalValue>>();

            foreach (var note in notes)
            {
                foreach (var accidental in note.accidentals) accidentals.Add(accidental);
                foreach (var notehead in note.Noteheads) noteheads.Add(notehead);
            }

            // Sorted by y, so each accidental is checked only against accidentals earlier in that
            // order.
            accidentals.Sort((a, b) => a.Position.y.CompareTo(b.Position.y));

            foreach (var accidental in accidentals)
            {
                // Default place is 8 units left of its own notehead.
                accidental.Position.x = accidental.Notehead.Left - accidental.Size.x - 8;

                //note collisions of heights
                foreach (var notehead in noteheads)
                    if (accidental.Intersects(notehead))
                        accidental.Position.x = notehead.Left - accidental.Size.x - 8;

                // Then it moves 2 units left of any already placed accidental it still overlaps.
                foreach (var a in seenAccidentals)
                    if (accidental.Intersects(a))
                        accidental.Position.x = a.Left - accidental.Size.x - 2;

                seenAccidentals.Add(accidental);

                // Notehead y is rounded, so accidentals whose noteheads round to the same integer
                // count as one height.
                var height = Mathf.RoundToInt(accidental.Notehead.Position.y);
                HashSet<AccidentalValue> values;
                if (seenAccidentalValues.TryGetValue(height, out values))
                {
                    // A repeated value at the same height is removed from its note and from the
                    // seen list, so later accidentals do not move around it.
                    if (values.Contains(accidental.Value))
                    {
                        accidental.Notehead.NoteView.RemoveAccidental(accidental);
                        seenAccidentals.Remove(accidental);
                    }
                    else
                    {
                        values.Add(accidental.Value);
                    }
                }
                else
                {
                    seenAccidentalValues.Add(height, new HashSet<AccidentalValue>
                    {
                        accidental.Value
                    });
                }
            }
        }

        private static MeasureColumnStaffView GetPreviousColumnStaff(
            IList<MeasureColumnView> columns,
            int index,
            int staff)
        {
            for (var i = index - 1; i >= 0; i--)
                if (columns[i].staves.ContainsKey(staff))
                    return columns[i].staves[staff];
            return null;
        }

        private void FixMultiVoiceRests()
        {
            foreach (var staff in Staves)
            {
                // Only staves with more than one regular note and at least one rest are changed.
                if (staff.Notes.Count <= 1) continue;
                if (!staff.Notes.Any(n => n.IsRest)) continue;
                foreach (var note in staff.Notes)
                {
                    var voice = note.Voice;
                    if (!note.IsRest) continue;
                    var rest = note.Noteheads[0];

                    //first and third voice prefer a slightly inverted notehead to prevent colliding
                    //with lower voices which tend be placed above the bar
                    var normalPreference = voice == 1 || voice == 3;
                    var line = normalPreference ? 4f : 1f;

                    // Voices 1 and 3, and 2 and 4, are paired; any other voice keeps 0.
                    var counterpart = 0;
                    switch (voice)
                    {
                        case 1:
                            counterpart = 3;
                            break;
                        case 2:
                            counterpart = 4;
                            break;
                        case 3:
                            counterpart = 1;
                            break;
                        case 4:
                            counterpart = 2;
                            break;
                    }

                    // Quarter and eighth rests keep a 2-line gap from other notes, other types 3.
                    var spacingDelta = note.NoteType == NoteTypeValue.X4th || note.NoteType == NoteTypeValue.X8th ? 2 : 3;

                    //we start we the voice's offset perference each time assuming
                    //the ideal case of no collision:
                    //q5 with v1up and v2down rest will be at line designed for v2 through
                    //the offset below
                    foreach (var otherNote in staff.Notes)
                    {
                        if (otherNote.IsRest) continue;
                        if (otherNote == note) continue;
                        if (otherNote.Voice == voice) continue;
                        //if other note is in opposite direction pair voice tick like: 1/3 or 2/4
                        //normal pairs are 1/2 3/4, for down pairs the lower (smaller) voice is pushed
                        //for up pairs the top (larger) voice is pushed
                        if (otherNote.Voice == counterpart) continue;

                        if (normalPreference)
                        {
                            var top = otherNote.TopNoteLine;
                            // Example: top 4.5, delta 2: 6.5 is above 4, so line becomes
                            // floor(4.5) + 2 = 6.
                            if (top + spacingDelta > line) line = Mathf.Floor(top) + spacingDelta;
                        }
                        else
                        {
                            var bottom = otherNote.BottomNoteLine;
                            // Example: bottom 1.5, delta 3: -1.5 is below 1, so line becomes
                            // ceil(1.5) - 3 = -1.
                            if (bottom - spacingDelta < line) line = Mathf.Ceil(bottom) - spacingDelta;
                        }
                    }

                    // Set even when no other note changed it, so each such rest lands on at least
                    // its voice's starting line.
                    rest.ChangeLine(line);
                }
            }
        }
    }
}
