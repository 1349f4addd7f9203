/*
 * Draws a hairpin as two anti-aliased lines. A crescendo opens from the start point to a 1.3-space
 * gap at the end, and a diminuendo closes from a 1.3-space gap at the start to the end point. Any
 * other wedge type adds no lines.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    /// Represents a wedge marking that can be drawn onto the score.
    /// </summary>
    public class WedgeView : VectorGroup
    {
        public WedgeView(MusicFont musicFont, Vector2 start, Vector2 end, WedgeType wedgeType)
        {
            var thickness = musicFont.SpaceHeight * musicFont.EngravingDefaults.HairpinThickness;
            // This is half the opening. With SpaceHeight 20, the open ends sit 13 units either
            // side of the given y, 26 apart.
            var baseOffset = musicFont.SpaceHeight * 1.3f * 0.5f;

            // crescendo
            if (wedgeType == WedgeType.crescendo)
            {
                var topY    = end.y + baseOffset;
                var bottomY = end.y - baseOffset;

                // The start and end keep their own y values, so sloped input points tilt the whole
                // hairpin.
                var lineUp = VectorLine.Regular(start, new Vector2(end.x, topY), thickness);
                lineUp.Sprite = musicFont.AntiAliasLineSprite;
                var lineDown = VectorLine.Regular(start, new Vector2(end.x, bottomY), thickness);
                lineDown.Sprite = musicFont.AntiAliasLineSprite;
                Items.Add(lineUp);
                Items.Add(lineDown);
            }
            // diminuendo
            else if (wedgeType == WedgeType.diminuendo)
            {
                var topY    = start.y + baseOffset;
                var bottomY = start.y - baseOffset;

                var lineUp = VectorLine.Regular(new Vector2(start.x, topY), end, thickness);
                lineUp.Sprite = musicFont.AntiAliasLineSprite;
                var lineDown = VectorLine.Regular(new Vector2(start.x, bottomY), end, thickness);
                lineDown.Sprite = musicFont.AntiAliasLineSprite;
                Items.Add(lineUp);
                Items.Add(lineDown);
            }

            SizeToFit();
        }
    }
}
