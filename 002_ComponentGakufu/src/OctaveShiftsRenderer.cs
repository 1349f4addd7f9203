/*
 * Collects octave-shift directions while the score is read and draws them as brackets once layout
 * is done. Add pairs each start with its stop through a pending registry keyed by staff, voice,
 * number and size, and moves each finished pair into the list that Render walks.
 * AddOrRemoveCurrentShift separately keeps the active shift per staff and voice, which
 * GetCurrentShift reports as signed octaves. Clear empties all three collections, so nothing
 * carries over into the next score.
 */
using System.Collections.Generic;
using Component_Vector;
using UnityEngine;
using MusicXml = Component_MusicXml;

namespace Component_Gakufu
{
    public class OctaveShiftsRenderer
    {
        /// <summary>
        /// Active shift per "staff_voice" key, in octaves: positive for up shifts, negative for
        /// down shifts.
        /// </summary>
        private readonly Dictionary<string, int> currentShifts = new Dictionary<string, int>(20);

        private readonly List<Item> octaveShifts = new List<Item>(20);

        /// <summary>
        /// Started shifts still waiting for their stop, keyed by CalculateKey. A start whose stop
        /// never arrives stays here and is never drawn.
        /// </summary>
        private readonly Dictionary<string, Item> registry = new Dictionary<string, Item>(20);

        /// <summary>
        /// One start/stop pair with its columns; the End fields are filled only when the matching
        /// stop arrives.
        /// </summary>
        private class Item
        {
            public MusicXml.OctaveShift End;
            public MeasureColumnView EndColumn;
            public bool EndShiftHasPositiveOffset;
            public int StaffIndex;
            public MusicXml.OctaveShift Start;
            public MeasureColumnView StartColumn;
        }

        public void Add(MusicXml.Direction direction, MusicXml.OctaveShift octaveShift, MeasureColumnView column, int staffIndex)
        {
            // A stop only matches a start with the same staff, voice, number and size.
            string key = CalculateKey(direction, octaveShift, staffIndex);
            bool ok = registry.ContainsKey(key);
            if ((octaveShift.Type == MusicXml.UpDownStopContinue.Up) || (octaveShift.Type == MusicXml.UpDownStopContinue.Down))
            {
                // A second start with the same key replaces the pending one. Continue types match
                // neither branch and are ignored.
                Item item = new Item();
                item.Start = octaveShift;
                item.StaffIndex = staffIndex;
                item.StartColumn = column;
                registry[key] = item;
            }
            else if (octaveShift.Type == MusicXml.UpDownStopContinue.Stop)
            {
                // A stop with no pending start is dropped.
                if (ok)
                {
                    Item item = registry[key];
                    item.End = octaveShift;
                    item.EndColumn = column;
                    // A positive offset on the stop's direction makes Render carry the bracket
                    // past the stop's column.
                    item.EndShiftHasPositiveOffset = (direction.Offset != null) && ((int)direction.Offset.Value > 0);
                    octaveShifts.Add(item);
                    registry.Remove(key);
                }
            }
        }

        public void AddOrRemoveCurrentShift(MusicXml.Direction direction, MusicXml.OctaveShift octaveShift, int staffIndex)
        {
            string voice = direction.Voice ?? "1";
            string key = staffIndex + "_" + voice;
            if ((octaveShift.Type == MusicXml.UpDownStopContinue.Up) || (octaveShift.Type == MusicXml.UpDownStopContinue.Down))
            {
                // Sizes map to octave counts: 15 gives 2, 22 gives 3, and any other size gives 1.
                // A down shift of size 15 stores -2.
                int sign = (octaveShift.Type == MusicXml.UpDownStopContinue.Up) ? 1 : -1;
                int size = (octaveShift.Size == 15) ? 2 : 1;
                if (octaveShift.Size == 22)
                {
                    size = 3;
                }
                currentShifts[key] = (size * sign);
            }
            else if (octaveShift.Type == MusicXml.UpDownStopContinue.Stop)
            {
                // Removal by staff and voice alone ends whatever shift is active there, whatever
                // its number or size.
                currentShifts.Remove(key);
            }
        }

        public void Clear()
        {
            registry.Clear();
            octaveShifts.Clear();
            currentShifts.Clear();
        }

        public int GetCurrentShift(int staffIndex, int voice)
        {
            // Returns early without building a key string when no shift is active.
            if (currentShifts.Count == 0)
            {
                return 0;
            }
            int shift;
            // The int voice is joined as its decimal text, so it matches only a stored voice
            // string written the same way, such as "1".
            if (!currentShifts.TryGetValue(staffIndex + "_" + voice, out shift))
            {
                return 0;
            }
            return shift;
        }

        /// <summary>
        /// Must run after layout, because positions come from the placed columns and measures. The
        /// stored Start and End positions are only read, so a reload draws the same brackets.
        /// </summary>
        public void Render(MusicFont musicFont)
        {
            foreach (Item item in octaveShifts)
            {
                MeasureView startMeasureView = item.StartColumn.MeasureView;
                MeasureColumnView endColumn = item.EndColumn;
                float lengthenedBy = 0;
                // For a stop that is offset forward, the bracket runs to the next column, or 3
                // space heights further when there is none. With SpaceHeight 10 that adds 30.
                if (item.EndShiftHasPositiveOffset)
                {
                    if (endColumn.NextColumn != null)
                    {
                        endColumn = endColumn.NextColumn;
                    }
                    else
                    {
                        lengthenedBy += (musicFont.SpaceHeight * 3);
                    }
                }
                // Copies without DefaultX make both ends follow their columns instead of the file's
                // x; the shared positions are left as read, so a reload gives the same bracket.
                MusicXml.Position start = new MusicXml.Position { DefaultY = item.Start.Position.DefaultY };
                MusicXml.Position end = new MusicXml.Position { DefaultY = item.End.Position.DefaultY };
                // Moves DefaultY 16 units toward the staff on either side.
                if (start.DefaultY != null)
                {
                    if (start.DefaultY.Value > 0)
                    {
                        start.DefaultY -= 16;
                    }
                    else if (start.DefaultY.Value < 0)
                    {
                        start.DefaultY += 16;
                    }
                }
                Vector2 startPosition = DirectionsRenderer.CalculateDirectionViewPosition(musicFont, item.StartColumn, start, null, item.StaffIndex);
                Vector2 endPosition = DirectionsRenderer.CalculateDirectionViewPosition(musicFont, endColumn, end, null, item.StaffIndex, lengthenedBy);
                // Pulls both ends left, the end 16 units more than the start.
                startPosition.x -= 32;
                endPosition.x -= 48;
                // Within one measure the bracket is at least 96 units long: a start at 100 and an
                // end at 150 move the end to 196. Spans across measures are left as computed.
                if ((startMeasureView == endColumn.MeasureView) && (endPosition.x < startPosition.x + 96))
                {
                    endPosition.x = startPosition.x + 96;    // Ensure it's not too short.
                }
                float endOffsetY = -musicFont.SpaceHeight * 1.25f;
                float endHeight = 0;
                // RenderMultiMeasureSpan splits the span over the measures from start to end, and
                // each piece gets its own view on its measure's canvas. The end hook goes only on
                // the piece where i equals c - 1, and parentheses go on every piece after the
                // first. Down shifts pass true as the up flag.
                MeasureView.RenderMultiMeasureSpan(startMeasureView, startPosition, endColumn.MeasureView, endPosition, endOffsetY, endHeight, (m, s, e, i, c) =>
                {
                    OctaveShiftView view = new OctaveShiftView(musicFont, s, e, item.Start.Size, item.Start.Type == MusicXml.UpDownStopContinue.Down, i == c - 1, i != 0);
                    m.VectorCanvas.Add(view);
                });
            }
        }

        private static string CalculateKey(MusicXml.Direction direction, MusicXml.OctaveShift octaveShift, int staffIndex)
        {
            // Voice falls back to "1", the same default that AddOrRemoveCurrentShift uses.
            int number = octaveShift.Number;
            int size = octaveShift.Size;
            string voice = direction.Voice ?? "1";
            return staffIndex + "_" + voice + "_" + number + "_" + size;
        }
    }
}
