/*
 * Lays out a row of augmentation dots, one font sprite per dot, spaced 18 × scale apart from x 0.
 * For example, two dots at scale 0.5 sit at x 0 and x 9. Zero dots give an empty group.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class AugmentationDotView : VectorGroup {
        public readonly float Scale;

        public AugmentationDotView(MusicFont musicFont, int dots, float scale = 1f) {
            Scale = scale;
            float offset = 18f * scale;

            for (int i = 0; i < dots; i++) {
                var position = new Vector2(i * offset, 0f);
                var sprite = new VectorSprite(musicFont.Dots.AugmentationSprite, position, scale);
                Items.Add(sprite);
            }

            SizeToFit();
        }
    }
}
