/*
 * Draws an octave-shift bracket as one vector group: the octave number sprite at the start,
 * optional parentheses around it, a dashed line starting just past the number, and an optional
 * vertical hook at the end. The up flag flips every vertical offset and the sprite's pivot. All
 * pieces are added before SizeToFit sizes the group to them.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class OctaveShiftView : VectorGroup
    {
        public OctaveShiftView(
            MusicFont musicFont,
            Vector2 start,
            Vector2 end,
            int number,
            bool up,
            bool hasEndLine = true,
            bool hasParen = false)
        {
            // Gap between the number sprite and the first dash; it becomes 24 below when
            // parentheses are drawn.
            float extraWidth = 6.0F;
            float thickness = (musicFont.SpaceHeight * musicFont.EngravingDefaults.OctaveLineThickness);
            Vector2 offsetMain = new Vector2(0, musicFont.SpaceHeight * 1.5F * (up ? -1 : 1));
            Vector2 offsetDash = new Vector2(0, thickness * 0.5F * (up ? 1 : -1));
            Vector2 currentVGStart = start;
            // The end takes start.y, so the line stays horizontal whatever end.y holds. The hook
            // runs from here to endMain, 1.5 space heights away.
            Vector2 currentVGEnd = new Vector2(end.x, currentVGStart.y);
            Vector2 startMain = currentVGStart + offsetMain;
            Vector2 endMain = currentVGEnd + offsetMain;
            VectorSprite vs = new VectorSprite(musicFont.Octaves.GetSprite(number), currentVGStart, 1, new Vector2(0, up ? 1 : 0));
            Items.Add(vs);
            if (hasParen)
            {
                Sprite parenOpen = musicFont.Accidentals.Font.GetSprite('(');
                Sprite parenClose = musicFont.Accidentals.Font.GetSprite(')');
                float openMarkPosOffsetY = (up ? -1 : 1);
                VectorSprite vsParenOpen = new VectorSprite(parenOpen, vs.Position + new Vector2(0, vs.Size.y * 0.5F * openMarkPosOffsetY), 1, new Vector2(1.0f, 0.5f));
                VectorSprite vsParenClose = new VectorSprite(parenClose, vs.Position + new Vector2(vs.Size.x, vs.Size.y * 0.5F * openMarkPosOffsetY), 1, new Vector2(0.0f, 0.5f));
                Items.Add(vsParenOpen);
                Items.Add(vsParenClose);
                // Make room for the paren.
                extraWidth = 24.0F;
            }
            if (hasEndLine)
            {
                Items.Add(VectorLine.Vertical(currentVGEnd, endMain, thickness));
            }
            Vector2 offsetTextDash = new Vector2(vs.Size.x + extraWidth, 0);
            // Dashes begin the number's width plus extraWidth past the start, shifted by half the
            // line thickness.
            CreateDashedLine(startMain + offsetDash + offsetTextDash, endMain + offsetDash, thickness);
            SizeToFit();
        }

        private void CreateDashedLine(
            Vector2 start,
            Vector2 end,
            float thickness)
        {
            // Each pass steps 35 units (15 plus 20) and draws a 20-unit dash, which leaves 15-unit
            // gaps; the last dash is cut at end.x. With start.x 0 and end.x 50 the dashes span
            // 0–20 and 35–50. If start.x is not below end.x, no dashes are drawn.
            for (float xPos = start.x; xPos < end.x; xPos += 15, xPos += 20)
            {
                Vector2 start2 = new Vector2(xPos, start.y);
                Vector2 end2 = new Vector2(Mathf.Min(xPos + 20, end.x), start.y);
                Items.Add(VectorLine.Horizontal(start2, end2, thickness));
            }
        }
    }
}
