/*
 * Builds the clef, key and time signature changes drawn at the end of a measure for the next
 * measure's header data. The constructor creates each kind against the next measure, puts the
 * non-null groups side by side, adds gaps between them, then adds outer margins and computes
 * BarlineOffset. Key and time groups are also kept in rights so MoveRights can shift them while
 * clefs stay put.
 */
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;
using Time = Component_MusicXml.Time;

namespace Component_Gakufu
{
    /// <summary>
    ///     Measure footer is a view that displays key signatures, clefs and time signatures
    ///     immediately after the bar line of the measure.
    /// </summary>
    /// <remarks>This is mostly copy of <see cref="MeasureHeaderView" /> but with flexible padding.</remarks>
    public class MeasureFooterView : VectorGroup
    {
        /// <summary>
        /// Footer width minus the clef group and its margin when clefs exist, otherwise the full
        /// width.
        /// </summary>
        public float BarlineOffset;
        private readonly List<VectorItem> rights = new List<VectorItem>();

        public MeasureFooterView(
            MeasureView measure,
            MusicFont musicFont,
            MeasureHeaderData nextHeaderData)
        {
            var nextMeasure = measure.NextMeasureView;
            // Without a next measure nothing is built and BarlineOffset stays 0.
            if (nextMeasure == null) return;

            var clefsView = CreateClefs(nextMeasure, musicFont, nextHeaderData.Clefs);
            var keysView = CreateKeySignatures(nextMeasure, musicFont, nextHeaderData.Keys);
            var timesView = CreateTimeSignatures(nextMeasure, musicFont, nextHeaderData.Times);

            var hasClefs = clefsView != null;
            var hasKeys = keysView != null;
            var hasTimes = timesView != null;
            if (!hasClefs && !hasKeys && !hasTimes) return;

            var groups = new List<VectorGroup>();
            if (hasClefs) groups.Add(clefsView);
            if (hasKeys) groups.Add(keysView);
            if (hasTimes) groups.Add(timesView);

            StackHorizontal(groups);
            // Gap is 1.1 staff spaces; group i moves i times the gap. Example: SpaceHeight 10 puts
            // the second group 11 further and the third 22 further.
            ApplyPadding(groups, musicFont.SpaceHeight * 1.1f);

            SizeToFit();
            AlignLeft();

            var margin = 20;
            // Left margin is 20 with clefs and 40 without; the right margin is always 20.
            ApplyMargin(this, groups, margin + (hasClefs ? 0 : 20), margin);
            BarlineOffset = Size.x;

            if (hasClefs)
            {
                // Undoes the left margin on the clef group only. Example: clefs 40 and keys 30
                // wide with gap 11 give width 81, then 121 with margins; BarlineOffset = 121 - (40
                // + 20) = 61.
                groups[0].Position.x -= margin;
                BarlineOffset -= groups[0].Size.x + margin;
            }
        }


        public void MoveRights(float value)
        {
            // Moves only the key and time groups; clefs are never in rights.
            foreach (var item in rights) item.Position.x += value;
        }


        private static void ApplyMargin(
            VectorGroup parent,
            IList<VectorGroup> groups,
            float left,
            float right)
        {
            foreach (var group in groups) group.Position.x += left;
            // Groups move by the left margin only, while the width grows by both.
            parent.Size.x += left + right;
        }

        private static void ApplyPadding(IList<VectorGroup> groups, float value)
        {
            var count = groups.Count;
            if (count <= 1) return;

            for (var i = 1; i < count; i++) groups[i].Position.x += i * value;
        }

        private static void StackHorizontal(IList<VectorGroup> groups)
        {
            var count = groups.Count;
            if (count <= 1) return;

            var length = count - 1;
            for (var i = 0; i < length; i++)
            {
                // Each group moves right by the widths of all groups before it. Example: widths
                // 40, 30, 25 give shifts of 0, 40 and 70.
                var delta = groups[i].Size.x;
                for (var j = i + 1; j < count; j++) groups[j].Position.x += delta;
            }
        }

        private VectorGroup CreateClefs(
            MeasureView measure,
            MusicFont musicFont,
            IList<KeyValuePair<int, Clef>> clefs)
        {
            if (clefs == null || clefs.Count == 0) return null;

            var group = new VectorGroup();
            foreach (var item in clefs)
            {
                var junction = item.Key;
                var clef = item.Value;
                // A clef without a number goes to staff 1, zero-based index 0.
                var number = clef.Number ?? 1;
                var staff = number - 1;
                var line = clef.LineOrDefault();

                if (measure.PrevMeasureView != null)
                {
                    // Skipped when the previous measure's clef at tick int.MaxValue has the same
                    // sign and line.
                    var previousClef = measure.PrevMeasureView.GetClef(junction, staff, int.MaxValue);
                    if (previousClef != null &&
                        previousClef.Sign == clef.Sign &&
                        previousClef.LineOrDefault() == line)
                        continue;
                }

                var staffData = measure.Staves.GetStaff(junction, staff);
                var clefView = new ClefView(
                    musicFont,
                    clef.Sign,
                    staffData.Lines,
                    clef.ClefOctaveChange ?? 0, true);
                clefView.UpdatePosition(clef.Sign, staffData, line);
                group.Items.Add(clefView);
            }

            group.SizeToFit();
            // Zero width, such as when every clef was skipped, returns null and nothing is added.
            if (Mathf.Approximately(group.Size.x, 0)) return null;

            Items.Add(group);
            return group;
        }

        private VectorGroup CreateKeySignatures(
            MeasureView measure,
            MusicFont musicFont,
            IList<KeyValuePair<int, Key>> keys)
        {
            if (keys == null || keys.Count == 0) return null;

            var transpose = measure.ScoreView.Transpose;
            var group = new VectorGroup();
            // Apart from the emptiness check the keys list is not read; each staff's signature
            // comes from the measure's own fifths.
            for (var staffIndex = 0; staffIndex < measure.Staves.Count; staffIndex++)
            {
                var staff = measure.Staves[staffIndex];
                var clef = measure.GetClef(staff.Part, staff.LocalIndex, 0);
                var previous = measure.PrevMeasureView == null
                    ? default(int?)
                    : measure.PrevMeasureView.GetFifths(staffIndex);
                var fifths = measure.GetFifths(staffIndex);
                var view = new KeySignatureView(musicFont, fifths, clef, previous, transpose);
                view.Position.y = staff.Top;
                group.Items.Add(view);
            }

            group.SizeToFit();
            if (Mathf.Approximately(group.Size.x, 0)) return null;

            Items.Add(group);
            rights.Add(group);
            return group;
        }

        private VectorGroup CreateTimeSignatures(
            MeasureView measure,
            MusicFont musicFont,
            IList<KeyValuePair<int, Time>> times)
        {
            if (times == null || times.Count == 0) return null;

            // Only the first time entry is used, and it is drawn on every staff.
            var time = times[0].Value;
            // A senza misura entry produces no time signature.
            if (time.SenzaMisura != null) return null;

            var vectorGroup = new VectorGroup();
            for (var staffIndex = 0; staffIndex < measure.Staves.Count; staffIndex++)
            {
                var view = new TimeSignatureView(
                    musicFont,
                    time.Beats,
                    time.BeatType,
                    time.Symbol);
                view.Position.y = measure.Staves[staffIndex].Middle;
                vectorGroup.Items.Add(view);
            }

            vectorGroup.SizeToFit();
            if (Mathf.Approximately(vectorGroup.Size.x, 0)) return null;

            Items.Add(vectorGroup);
            rights.Add(vectorGroup);
            return vectorGroup;
        }
    }
}
