/*
 * Draws barre marks as small text in the text font, and tells which direction text counts as a
 * barre mark.
 */
using System.Linq;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
    public class BarreView : VectorText
    {
        private const float Scale = 0.45f;

        private static readonly char[] BarreChars = new[] {'C', 'I', 'V', 'X'};

        public BarreView(MusicFont musicFont, string text)
            : base(musicFont.TextFont, text, Scale)
        {
        }

        /// <summary>
        /// True only for two or more characters, all taken from C, I, V and X. For example, "CIV"
        /// passes, while "V" and "C2" fail.
        /// </summary>
        public static bool IsBarre(string text)
        {
            if (text.Length <= 1)
                return false;

            foreach (var c in text)
            {
                if (!BarreChars.Contains(c))
                    return false;
            }

            return true;
        }
    }
}
