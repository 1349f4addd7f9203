/*
 * Draws ledger lines for notes, grace notes and whole or half rests that sit outside a staff,
 * adding them to each measure's vector canvas. Render visits every column of every measure and
 * handles regular notes, grace notes and rests in turn. CalculateLedgerLines builds a registry of
 * needed lines per staff and per side, widening each shared line to span every notehead that needs
 * it, and RenderLedgerLines turns that registry into horizontal lines stepped one space outward
 * from the staff edge.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Component_MusicXml;
using Component_Vector;

namespace Component_Gakufu
{
    /**
     * Handles rendering of ledger lines (outside of noteheads).
     */

    public static class LedgerLinesRenderer
    {
        public static void Render(ScoreView scoreView, MusicFont musicFont)
        {
            foreach (MeasureView measureView in scoreView.Measures)
            {
                foreach (MeasureColumnView columnView in measureView.Columns)
                {
                    RenderColumn(measureView, columnView, musicFont);
                    RenderColumnGraces(measureView, columnView, musicFont);
                    RenderWholeHalfRestLedgers(musicFont, columnView);
                }
            }
        }

        /// <summary>
        /// Horizontal extent of one ledger line, relative to the column; its height comes from its
        /// index in the per-side list.
        /// </summary>
        private class LedgerLine
        {
            public float Left;
            public float Right;
        }

        /// <summary>
        /// Returns staff index mapped to two lists, [0] below the staff and [1] above, each ordered
        /// from the staff outward. Line counts staff lines from 1 at the bottom to Lines at the
        /// top, in half steps for spaces. A list's length ends up equal to the need of its farthest
        /// notehead.
        /// </summary>
        private static Dictionary<int, List<LedgerLine>[]> CalculateLedgerLines(IEnumerable<NoteheadView> noteheads)
        {
            Dictionary<int, List<LedgerLine>[]> registry = new Dictionary<int, List<LedgerLine>[]>();
            foreach (NoteheadView noteheadView in noteheads)
            {
                if (noteheadView.NoteView.IsRest)
                    continue;

                StaffData staffData = noteheadView.Staff;
                // Midpoint threshold: a 5-line staff gives 3.0, so the middle line and anything
                // higher count as above.
                float lineUpper = staffData.Lines / 2f + 0.5f;
                bool above = noteheadView.Line >= lineUpper;

                // Determine total visible ledger lines.
                int lineEnd =
                    above
                        ? Mathf.FloorToInt(noteheadView.Line)
                        : Mathf.CeilToInt(noteheadView.Line);

                if (
                    lineEnd < 1 ||
                    lineEnd > staffData.Lines
                )
                {
                    // Ensure registry entry for staff.
                    int staffIndex = noteheadView.StaffIndex;
                    if (!registry.TryGetValue(staffIndex, out List<LedgerLine>[] linesByDirectionArray))
                    {
                        // Created only when needed, so staves without ledger lines have no entry
                        // and draw nothing.
                        linesByDirectionArray = new List<LedgerLine>[2];
                        linesByDirectionArray[0] = new List<LedgerLine>();
                        linesByDirectionArray[1] = new List<LedgerLine>();
                        registry[staffIndex] = linesByDirectionArray;
                    }
                    List<LedgerLine> linesByDirection = linesByDirectionArray[above ? 1 : 0];

                    // Calculate X extents.
                    // Use Left/Right, which are the actual limits, but without NoteheadWidth.
                    float left = noteheadView.Left + noteheadView.NoteView.Position.x;
                    float right = noteheadView.Right + noteheadView.NoteView.Position.x;

                    // Lines already in the list come from earlier noteheads on this side; only the
                    // first totalLinesMissing of them are widened, so an outer line is not
                    // stretched by a notehead nearer the staff.
                    int existingLinesCount = linesByDirection.Count;
                    // Above: lineEnd 7 on 5 lines gives 2 lines. Below: lineEnd 0 needs one line
                    // and -1 needs two, hence |lineEnd| + 1.
                    int totalLinesMissing = above ? (lineEnd - staffData.Lines) : (Mathf.Abs(lineEnd) + 1);

                    // For existing items, revise the start and end.
                    for (int i = 0; i < totalLinesMissing && i < existingLinesCount; i++)
                    {
                        LedgerLine currentLine = linesByDirection[i];
                        if (left < currentLine.Left)
                        {
                            currentLine.Left = left;
                        }
                        if (right > currentLine.Right)
                        {
                            currentLine.Right = right;
                        }
                    }

                    // For rest of ledger lines develop from this notehead.
                    for (int i = existingLinesCount; i < totalLinesMissing; i++)
                    {
                        // A new line starts with this notehead's extent; later noteheads widen it
                        // through the loop above.
                        LedgerLine line = new LedgerLine()
                        {
                            Left = left,
                            Right = right
                        };
                        linesByDirection.Add(line);
                    }
                }
            }
            return registry;
        }

        private static void RenderColumn(MeasureView measure, MeasureColumnView column, MusicFont musicFont) 
        {
            if (column.Notes.Count == 0)
                return;

            // All noteheads of all regular notes in the column share one registry, so chords and
            // voices get continuous lines.
            Dictionary<int, List<LedgerLine>[]> registry = CalculateLedgerLines(column.Notes.SelectMany(n => n.Noteheads));
            RenderLedgerLines(measure, column, musicFont, registry, 1f);
        }

        private static void RenderColumnGraces(MeasureView measure, MeasureColumnView column, MusicFont musicFont)
        {
            if (column.GraceNotes.Count == 0)
                return;

            foreach (NoteView noteView in column.GraceNotes)
            {
                // Each grace note is measured alone and drawn at its ScaleModifier, so its lines
                // match its smaller size.
                Dictionary<int, List<LedgerLine>[]> registry = CalculateLedgerLines(noteView.Noteheads);
                RenderLedgerLines(measure, column, musicFont, registry, noteView.ScaleModifier);
            }
        }

        /// <summary>
        /// Collects every line of the registry in one VectorGroup inserted at index 0 of the
        /// measure canvas; an empty registry adds nothing.
        /// </summary>
        private static void RenderLedgerLines(MeasureView measure, MeasureColumnView column, MusicFont musicFont, Dictionary<int, List<LedgerLine>[]> registry, float scale)
        {
            VectorGroup group = new VectorGroup();
            // Lines overhang their span by 9.25 units on each side; both overhang and thickness
            // shrink with the grace scale.
            float lengthModifier = 9.25f * scale;
            float thickness = musicFont.SpaceHeight * musicFont.EngravingDefaults.LegerLineThickness * scale;

            foreach (KeyValuePair<int, List<LedgerLine>[]> keyValue in registry)
            {
                int staffIndex = keyValue.Key;
                StaffData staffData = measure.Staves[staffIndex];

                List<LedgerLine>[] linesByDirectionArray = keyValue.Value;
                for (int i = 0; i < 2; i++)
                {
                    float y;
                    float yModifier;
                    if (i == 0)
                    {
                        y = staffData.Bottom;
                        yModifier = staffData.SpaceHeight * 1f;
                    }
                    else
                    {
                        y = staffData.Top;
                        yModifier = staffData.SpaceHeight * -1f;
                    }

                    List<LedgerLine> linesByDirection = linesByDirectionArray[i];
                    foreach (LedgerLine line in linesByDirection)
                    {
                        // Stepping before drawing puts the first line one space beyond the staff:
                        // down from Bottom for index 0, up from Top for index 1, as y grows
                        // downward.
                        y += yModifier;

                        Vector2 lineStart = new Vector2(column.Position.x + line.Left - lengthModifier, y);
                        Vector2 lineEnd = new Vector2(column.Position.x + line.Right + lengthModifier, y);
                        VectorLine vectorLine = VectorLine.Horizontal(lineStart, lineEnd, thickness);
                        group.Items.Add(vectorLine);
                    }
                }
            }

            if (group.Items.Count > 0)
            {
                measure.VectorCanvas.Insert(0, group);
            }
        }

        /// <summary>
        /// Whole and half rests with Line at most 0.85 or at least Lines + 0.15 (5.15 on five
        /// lines) get one unscaled line at the rest's y, spanning its widths plus 9.25 each side,
        /// appended to the canvas end.
        /// </summary>
        private static void RenderWholeHalfRestLedgers(MusicFont musicFont, MeasureColumnView column)
        {
            float thickness = musicFont.SpaceHeight * musicFont.EngravingDefaults.LegerLineThickness;
            foreach (NoteView noteView in column.Notes)
            {
                if (noteView.IsRest)
                {
                    if (noteView.NoteType == NoteTypeValue.whole || noteView.NoteType == NoteTypeValue.half)
                    {
                        NoteheadView noteheadView = noteView.Noteheads[0];
                        if (noteheadView.Line <= 0.85f || noteheadView.Line >= noteView.Staff.Lines + 0.15f)
                        {

                            float left = column.Position.x + noteView.Position.x + noteheadView.Position.x - noteheadView.LeftWidth;
                            float right = column.Position.x + noteView.Position.x + noteheadView.Position.x + noteheadView.RightWidth;

                            Vector2 start = new Vector2(left - 9.25f, noteheadView.Position.y);
                            Vector2 end = new Vector2(right + 9.25f, noteheadView.Position.y);
                            VectorLine vectorLine = VectorLine.Horizontal(start, end, thickness);
                            noteView.MeasureView.VectorCanvas.Add(vectorLine);
                        }
                    }
                }
            }
        }
    }
}
