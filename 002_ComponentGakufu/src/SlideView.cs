using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    /// <summary>
    /// Represents a line in that connects two notes on different pitches.
    /// </summary>
    public class SlideView : VectorLine
    {
        /// <summary>
        /// Creates a regular VectorLine.
        /// </summary>
        public static SlideView Create(MusicFont musicFont, Vector2 start, Vector2 end)
        {
            // The thickness follows the font's slur midpoint thickness, in units of SpaceHeight.
            var thickness = musicFont.SpaceHeight * musicFont.EngravingDefaults.SlurMidpointThickness;
            var extrude = VectorLine.CalculateExtrudeRegular(start, end, thickness);

            return new SlideView(musicFont, start, end, extrude);
        }

        /// <summary>
        /// Creates a slide (VectorLine) from two points and assigns it an anti-alias sprite if it is not horizontal.
        /// </summary>
        private SlideView(MusicFont musicFont, Vector2 start, Vector2 end, Vector2 extrude)
            : base(start, end, extrude)
        {
            // Only a slanted line gets the anti-alias sprite; a level one keeps the default.
            if (!Mathf.Approximately(start.y, end.y))
            {
                Sprite = musicFont.AntiAliasLineSprite;
            }
        }
    }
}
