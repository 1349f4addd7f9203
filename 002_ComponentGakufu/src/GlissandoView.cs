/*
 * Builds a wavy line by repeating the vibrato sprite from start toward end, with each copy rotated
 * to the line's angle. Create is the only way to make one.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class GlissandoView : VectorGroup
    {
        private GlissandoView(MusicFont musicFont, Vector2 start, Vector2 end)
        {
            var sprite = musicFont.Notations.VibratoSprite;

            var spriteWidth = SpriteHelper.GetSize(sprite).x * 0.85f;

            var directionUnitVector = (end - start).normalized;
            var directionAngle = Vector2.SignedAngle(Vector2.right, directionUnitVector);
            // SignedAngle gives degrees, used as the sprite rotation, while Cos and Sin need
            // radians.
            var directionAngleRad = directionAngle * Mathf.PI / 180.0f;
            var totalDistance = Vector2.Distance(start, end);

            var curX = start.x;
            var curY = start.y;
            // Copies are spaced 0.85 of the sprite width and stop when less than half a step
            // remains. For example, width 10 over distance 100 places copies at 0, 8.5 and so on
            // up to 93.5, twelve in all.
            for (var i = 0f; i < totalDistance - spriteWidth * 0.5f; i += spriteWidth)
            {
                var pos = new Vector2(curX, curY);
                var gmm = new VectorSprite(sprite, pos) {Rotation = directionAngle};
                Items.Add(gmm);

                curX += Mathf.Cos(directionAngleRad) * spriteWidth;
                curY += Mathf.Sin(directionAngleRad) * spriteWidth;
            }

            SizeToFit();
        }

        public static GlissandoView Create(MusicFont musicFont, Vector2 start, Vector2 end)
        {
            var vibratoView = new GlissandoView(musicFont, start, end);
            return vibratoView;
        }
    }
}
