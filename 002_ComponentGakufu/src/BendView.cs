using System;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class BendView : VectorGroup
    {
        /// <summary>
        ///     start is the start pos of the line, end is the end pos of the line
        ///     bend may be null in which case no curve is drawn
        ///     bendValue defaults to 2.0f which results in a full step
        /// </summary>
        private BendView(MusicFont musicFont, Vector2 start, Vector2 end, Bend bend = null, float bendValue = 2.0f)
        {
            // Negative bend values are releases and point the arrow down; zero counts as upward.
            var direction = bendValue < 0 ? -1 : 1;

            var p0 = start;
            // Control points pulled 65% toward the other end give the curve a horizontal start and
            // vertical finish.
            var p1 = new Vector2(Mathf.Lerp(start.x, end.x, 0.65f), start.y);
            var p2 = new Vector2(end.x, Mathf.Lerp(end.y, start.y, 0.65f));
            var p3 = end;

            var lineEnd = 0f;

            if (bend != null && direction != 1)
            {
                // A release first rises straight up to the end height, drawn only for a pre-bend,
                // then curves back down to the start height.
                var p00 = new Vector2(start.x, end.y);
                var line = VectorLine.Regular(start, p00, musicFont.SpaceHeight * 0.1f);
                lineEnd = line.End.y;
                p1 = new Vector2(Mathf.Lerp(p00.x, end.x, 0.65f), p00.y);
                p2 = new Vector2(end.x, Mathf.Lerp(end.y, p00.y, 0.65f));
                p3.y = start.y;
                var bez = new VectorBezier(p00, p1, p2, p3, musicFont.SpaceHeight * 0.1f);

                if (bend.PreBend)
                    Items.Add(line);
                Items.Add(bez);
            }
            else if (bend != null && direction == 1)
            {
                var bezie = new VectorBezier(p0, p1, p2, p3, musicFont.SpaceHeight * 0.1f);
                Items.Add(bezie);
            }


            // draw the trailing bit
            var arrow = new VectorSprite(musicFont.Notations.BendArrowSprite, p3);
            // A release turns the arrow 180 degrees so it points downward at p3.
            arrow.Rotation = direction == -1 ? 180f : 0f;
            Items.Add(arrow);
            if (direction == 1)
                AddBendText(musicFont, start, end, direction, bendValue, 0f);
            else
                AddBendText(musicFont, start, end, direction, bendValue, lineEnd);

            SizeToFit();
        }

        /// <summary>
        ///     start is the start pos of the line, end is the end pos of the line
        ///     bend may be null in which case no curve is drawn
        ///     bendValue defaults to 2.0f which results in a full step
        /// </summary>
        public static BendView Create(MusicFont musicFont, Vector2 start, Vector2 end, Bend bend = null,
            float bendValue = 2.0f)
        {
            var bendView = new BendView(musicFont, start, end, bend, bendValue);
            return bendView;
        }

        private void AddBendText(MusicFont musicFont, Vector2 start, Vector2 end, int direction = 1,
            float bendValue = 2.0f, float lineEnd = 0)
        {
            // we test for the most common one first (a full step bend) then do the costly calc bit if required.
            if (Mathf.Approximately(Mathf.Abs(bendValue), 2f))
            {
                var vText = new VectorText(musicFont.TextFont, "full", 0.45f, TextAlignment.Center);
                vText.Position.x = end.x;
                // Release labels are placed from the top of the rising line rather than the curve
                // end.
                vText.Position.y = direction == 1 ? end.y - musicFont.SpaceHeight * 1.2f : lineEnd - musicFont.SpaceHeight * 1.2f;
                Items.Add(vText);
                return;
            }

            // turns out the bend value isn't a full step, or 2 half steps which is what we expected,
            // so we do some additional work to print out what it is
            var textValue = string.Empty;
            // Example: bendValue 3 gives 1.5 steps, printed as "1 1/2"; bendValue 1 gives "1/2".
            var halfSteps = bendValue * 0.5f;
            var steps = (float) Math.Truncate(Mathf.Abs(halfSteps));
            var remains = Mathf.Abs(halfSteps) - steps;

            // Whole steps of zero are omitted so a half-step bend shows only the fraction.
            textValue = Mathf.Approximately(steps, 0f) ? string.Empty : steps.ToString();
            // Remainders other than quarters are left unlabelled.
            if (remains > 0f)
                if (Mathf.Approximately(remains, 0.25f))
                    textValue += " 1/4";
                else if (Mathf.Approximately(remains, 0.5f))
                    textValue += " 1/2";
                else if (Mathf.Approximately(remains, 0.75f))
                    textValue += " 3/4";

            var vectorText = new VectorText(musicFont.TextFont, textValue.Trim(), 0.45f, TextAlignment.Center);
            vectorText.Position.x = end.x;
            vectorText.Position.y = direction == 1 ? end.y - musicFont.SpaceHeight * 1.2f : lineEnd - musicFont.SpaceHeight * 1.2f;
            Items.Add(vectorText);
        }
    }
}
