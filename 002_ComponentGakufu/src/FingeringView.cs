/*
 * Draws fingering text in the fingering font. IsFingering accepts exactly one digit or "T", so "3"
 * passes and "12" does not.
 */
using Component_Vector;

namespace Component_Gakufu
{
    public class FingeringView : VectorText
    {
        private const float Scale = 0.85f;

        public FingeringView(MusicFont musicFont, string text)
            : base(musicFont.Fingerings.Font, text, Scale)
        {
        }

        public static bool IsFingering(string text)
        {
            return text.Length == 1 && (char.IsDigit(text[0]) || text == "T");
        }
    }
}
