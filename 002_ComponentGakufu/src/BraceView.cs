/*
 * Draws the brace sprite at the requested height plus 8, placed 4 units up and left and anchored
 * at (1, 0). Its width is rounded to a whole unit.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class BraceView : VectorGroup {
        public BraceView(MusicFont renderer, float height) {
            var sprite = renderer.Staves.BraceSprite;
            var size = sprite.GetSizeWithHeight(height + 8f);
            size.x = Mathf.Round(size.x);

            var spr = new VectorSprite(sprite, new Vector2(-4f, -4f), size, new Vector2(1f, 0f));
            Items.Add(spr);

            SizeToFit();
        }
    }
}
