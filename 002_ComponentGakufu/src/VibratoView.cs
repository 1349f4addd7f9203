/*
 * Tiles the vibrato sprite left to right from x 0, stepping by 85% of its width, until the run
 * passes width plus one step, so the last sprite may overhang.
 */
using Component_Vector;

namespace Component_Gakufu
{
    public class VibratoView : VectorGroup
    {
        public VibratoView(MusicFont musicFont, float width)
        {
            var sprite = musicFont.Notations.VibratoSprite;
            
            var spacing = sprite.GetSize().x*0.85f;

            for (var i = 0f; i < width + spacing; i += spacing)
            {
                var vsprite = new VectorSprite(sprite, new UnityEngine.Vector2(i, 0));

                Items.Add(vsprite);
            }

            SizeToFit();
        }
    }
}
