using System;
using System.Linq;
using Component_Vector;

namespace Component_Gakufu
{
    public class StrummingView : VectorText
    {
        /// <summary>
        /// An undocumented list of strumming notation.
        /// </summary>
        private static readonly string[] StrummingNotation =
        {
            "Up-bow above", "Down-bow above", "Up-bow below", "Down-bow below"
        };

        private const float Scale = 0.8f;

        public StrummingView(MusicFont musicFont, string text)
            : base(musicFont.GuitarStrings.Font, text, Scale)
        {
        }

        /// <summary>
        /// Detects whether the given text is strumming notation.
        /// </summary>
        public static bool IsStrumming(string text)
        {
            return StrummingNotation.Contains(text);
        }
    }
}
