using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class TapView : VectorGroup
    {
        private const float Scale = 0.8f;

        /// <summary>
        /// Creates a sprite (VectorSprite) in the shape of a tap.
        /// </summary>
        public static VectorSprite CreateSprite(MusicFont musicFont)
        {
            var point = new Vector2(0, 0);

            // The sprite sits at the origin; the caller has to position it.
            return new VectorSprite(musicFont.Notations.RightHandTapSprite, point, Scale);
        }

        /// <summary>
        /// Detects whether the given text is a tap notation.
        /// </summary>
        public static bool IsTap(string text)
        {
            // Only this one exact string counts as a tap.
            return text == "Closed/mute below";
        }
    }
}
