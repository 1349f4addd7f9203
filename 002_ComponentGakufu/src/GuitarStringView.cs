/*
 * Draws guitar string numbers in the guitar-string font at 0.7 scale.
 */
using System.Linq;
using Component_Vector;

namespace Component_Gakufu
{
    public class GuitarStringView : VectorText
    {
        private const float Scale = 0.7f;

        private static readonly string[] GuitarStrings =
        {
            "Circled 0",
            "Circled 1",
            "Circled 2",
            "Circled 3",
            "Circled 4",
            "Circled 5",
            "Circled 6"
        };

        public GuitarStringView(MusicFont musicFont, string text)
            : base(musicFont.GuitarStrings.Font, text, Scale)
        {
        }

        /// <summary>
        /// Exact match against "Circled 0" to "Circled 6". DirectionsRenderer then passes only the
        /// trailing digit as the text to draw.
        /// </summary>
        public static bool IsGuitarString(string text)
        {
            return GuitarStrings.Contains(text);
        }
    }
}
