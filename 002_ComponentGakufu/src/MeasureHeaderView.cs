/*
 * Builds the clef, key signature and time signature block at the start of a measure. Clefs and
 * keys are made for every staff from the measure's own state at tick 0; time signatures come only
 * from the header data. The groups are then offset so keys follow clefs by one staff space and
 * time follows keys by 1.25 staff spaces, and the whole block is left aligned.
 */
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;
using Time = Component_MusicXml.Time;

namespace Component_Gakufu
{
    public class MeasureHeaderView : VectorGroup
    {
        public MeasureHeaderView(
            MeasureView measure,
            MusicFont musicFont,
            MeasureHeaderData headerData)
        {
            var clefsView = CreateClefs(measure, musicFont);
            var keysView = CreateKeySignatures(measure, musicFont);
            var timesView = CreateTimeSignatures(measure, musicFont, headerData.Times);

            if (clefsView != null)
            {
                // Example: clefs 40 wide and SpaceHeight 10 put keys and time at 50; keys 30 wide
                // then add 42.5, leaving time at 92.5.
                var padding = clefsView.Size.x + musicFont.SpaceHeight;
                if (keysView != null) keysView.Position.x += padding;
                if (timesView != null) timesView.Position.x += padding;
            }

            if (keysView != null)
            {
                var keyPadding = keysView.Size.x + musicFont.SpaceHeight * 1.25f;
                if (timesView != null) timesView.Position.x += keyPadding;
            }

            SizeToFit();
            AlignLeft();
        }

        private VectorGroup CreateClefs(MeasureView measure, MusicFont musicFont)
        {
            var group = new VectorGroup();

            for (var staffIndex = 0; staffIndex < measure.Staves.Count; staffIndex++)
            {
                var staff = measure.Staves[staffIndex];
                // Tick 0 picks the clef at the start of this measure.
                var clef = measure.GetClef(staff.Part, staff.LocalIndex, 0);
                var line = clef.LineOrDefault();
                var view = new ClefView(
                    musicFont,
                    clef.Sign,
                    staff.Lines,
                    clef.ClefOctaveChange ?? 0,
                    false);

                view.UpdatePosition(clef.Sign, staff, line);
                group.Items.Add(view);
            }

            group.SizeToFit();
            // A zero-width group returns null, so the constructor adds no padding for it.
            if (Mathf.Approximately(group.Size.x, 0)) return null;

            Items.Add(group);
            return group;
        }

        private VectorGroup CreateKeySignatures(MeasureView measure, MusicFont musicFont)
        {
            var transpose = measure.ScoreView.Transpose;
            var group = new VectorGroup();

            for (var staffIndex = 0; staffIndex < measure.Staves.Count; staffIndex++)
            {
                var staff = measure.Staves[staffIndex];
                var clef = measure.GetClef(staff.Part, staff.LocalIndex, 0);
                // The previous measure's fifths, or null for the first measure, are passed with
                // this measure's fifths and the score transposition.
                var previous = measure.PrevMeasureView == null
                    ? default(int?)
                    : measure.PrevMeasureView.GetFifths(staffIndex);
                var fifths = measure.GetFifths(staffIndex);
                var view = new KeySignatureView(musicFont, fifths, clef, previous, transpose);
                view.Position.y = staff.Top;

                group.Items.Add(view);
            }

            group.SizeToFit();
            // Zero width returns null and the group is never added.
            if (Mathf.Approximately(group.Size.x, 0)) return null;

            Items.Add(group);
            return group;
        }

        private VectorGroup CreateTimeSignatures(
            MeasureView measure,
            MusicFont musicFont,
            IList<KeyValuePair<int, Time>> times)
        {
            if (times == null || times.Count == 0) return null;

            // Only the first time entry is read, and it is drawn on every staff.
            var time = times[0].Value;
            // A senza misura entry yields no time signature.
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
            return vectorGroup;
        }
    }
}
