/*
 * Draws a bracket from a top cap sprite, a vertical line and a bottom cap sprite, all shifted 24
 * units left. The line runs from 8 units above 0 to 8 past the given height. Its width is a
 * quarter of the top sprite's width, and it is centred under the cap's left part.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class BracketView : VectorGroup {
        public BracketView(MusicFont musicFont, float height) {
            float lineWidth = musicFont.Staves.BracketTopSprite.GetSize().x * 0.25f;
            float xOffset = -24f;

            var top = new VectorSprite(musicFont.Staves.BracketTopSprite, new Vector2(0f + xOffset, -8f));
            var line = VectorLine.Vertical(
                new Vector2(lineWidth * 0.5f + xOffset, -8f),
                new Vector2(lineWidth * 0.5f + xOffset, height + 8f),
                lineWidth);
            var bottom = new VectorSprite(musicFont.Staves.BracketBottomSprite, new Vector2(0f + xOffset, height + 8f));

            Items.Add(top);
            Items.Add(line);
            Items.Add(bottom);

            SizeToFit();
        }
    }
}
