/*
 * Collects every bend found among a note head's technical notations, then Render draws each bend
 * as a BendView on the canvas of the note's measure. AddIfNeeded is called per note head during
 * layout. Render runs once notehead, note and column positions are set, and Clear empties the list
 * before the next pass. For each bend, Render picks a start point on the note head and an end
 * point above it to the right, and hands both to BendView with the bend amount.
 */
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    ///     Supports the renderering of Bends.  Use this class for the following flow:
    ///     renderer.AddIfNeeded(notehead)
    ///     renderer.Render(musicFont)
    /// </summary>
    public class BendRenderer
    {
        /// <summary>
        /// One entry per Bend element, so a note head with several bends adds several entries.
        /// </summary>
        private readonly List<BendHelper> bendList = new List<BendHelper>();

        public void AddIfNeeded(NoteheadView notehead)
        {
            var notations = notehead.Note.Notations;
            if (notations == null) return;
            foreach (var notation in notations)
            {
                if (notation.Values == null) return;
                foreach (var v in notation.Values)
                {
                    // Only technical notations are searched, and within them only Bend values are
                    // kept.
                    if (!(v is Technical technical)) continue;
                    foreach (var t in technical.Values)
                        if (t is Bend bend)
                            bendList.Add(new BendHelper(notehead, bend));
                }
            }
        }

        public void Clear()
        {
            bendList.Clear();
        }

        public void Render(MusicFont musicFont)
        {
            foreach (var helper in bendList)
            {
                // A missing bend-alter is treated as 2, which BendView labels "full". The sign of
                // the value chooses the upward or downward drawing.
                var bendAlterValue = helper.Bend.BendAlter != null ? helper.Bend.BendAlter.GetValueOrDefault() : 2f;

                var direction = bendAlterValue > 0 ? 1 : -1;

                var offsetX = helper.NoteheadView.NoteView.Column.RightWidth;
                var spaceHeight = musicFont.SpaceHeight;

                var mid = 0f;
                var startY = 0f;
                // Upward bends start to the right of the note head at its centre height. The
                // notehead, note and column x offsets are summed so the point sits in the space of
                // the measure canvas the view is added to.
                if (direction == 1)
                {
                    mid = helper.NoteheadView.Position.x + helper.NoteheadView.NoteView.Position.x +
                          helper.NoteheadView.NoteView.Column.Position.x +
                          helper.NoteheadView.NoteView.NoteheadWidth * 0.75f + 10f;
                    startY = helper.NoteheadView.Position.y;
                }
                else
                {
                    // Downward bends start at the note head's horizontal centre, 0.65 of its
                    // height higher, since smaller y is higher.
                    mid = helper.NoteheadView.Position.x + helper.NoteheadView.NoteView.Position.x +
                          helper.NoteheadView.NoteView.Column.Position.x +
                          (helper.NoteheadView.Left + helper.NoteheadView.Right) * 0.5f;
                    startY = helper.NoteheadView.Position.y - helper.NoteheadView.Size.y * 0.65f;
                }

                var endX = mid + offsetX;
                var endY = 0f;

                // A start at or below the staff top (0.1 tolerance) ends above the staff by
                // BendHeight plus 10. For example, SpaceHeight 10 and alter 1 give endY = Top -
                // 22.5. A start already above the staff ends 1.5 spaces plus 10 higher than
                // itself.
                if (startY >= helper.NoteheadView.Staff.Top - 0.1f)
                    endY = helper.NoteheadView.Staff.Top - BendHeight(musicFont, bendAlterValue) - 10f;
                else
                    endY = startY - spaceHeight * 1.5f - 10f;

                var bendView = BendView.Create(musicFont, new Vector2(mid, startY), new Vector2(endX, endY),
                    helper.Bend, bendAlterValue);

                helper.NoteheadView.NoteView.MeasureView.VectorCanvas.Add(bendView);
            }
        }

        /// <summary>
        /// Maps the bend size in semitones, sign ignored, to a rise of roughly 1.25 spaces per
        /// semitone for the listed half-step values from 0.5 to 4. Any other amount gets the
        /// 2-semitone height of 2.5 spaces.
        /// </summary>
        private static float BendHeight(MusicFont musicFont, float alterValue)
        {
            var absolute = Mathf.Abs(alterValue);
            if (Mathf.Approximately(absolute, 0.5f))
                return musicFont.SpaceHeight * 0.625f;
            if (Mathf.Approximately(absolute, 1.0f))
                return musicFont.SpaceHeight * 1.25f;
            if (Mathf.Approximately(absolute, 1.5f))
                return musicFont.SpaceHeight * 1.8725f;
            if (Mathf.Approximately(absolute, 2.0f))
                return musicFont.SpaceHeight * 2.5f;
            if (Mathf.Approximately(absolute, 2.5f))
                return musicFont.SpaceHeight * 3.125f;
            if (Mathf.Approximately(absolute, 3.0f))
                return musicFont.SpaceHeight * 3.75f;
            if (Mathf.Approximately(absolute, 3.5f))
                return musicFont.SpaceHeight * 4.375f;
            // theoretically we could do more than 4 but we'll see what happens
            if (Mathf.Approximately(absolute, 4.0f))
            {
                return musicFont.SpaceHeight * 5f;
            }

            return musicFont.SpaceHeight * 2.5f;
        }

        /// <summary>
        /// Pairs a bend with the note head it belongs to until Render positions it.
        /// </summary>
        private class BendHelper
        {
            public Bend Bend;
            public NoteheadView NoteheadView;

            public BendHelper(NoteheadView noteheadView, Bend bend)
            {
                NoteheadView = noteheadView;
                Bend = bend;
            }
        }
    }
}
