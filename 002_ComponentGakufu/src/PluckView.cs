/*
 * Draws single-letter plucking fingerings in the fingering font at 0.7 scale. IsPluck accepts text
 * only when it is exactly one of the listed letters and its font style is unset or italic.
 */
using System.Linq;
using Component_Vector;
using UnityEngine;
using MusicXml = Component_MusicXml;

namespace Component_Gakufu
{
    public class PluckView : VectorText
    {
        private static readonly char[] FingeringChars = { 'p', 'm', 'i', 'a', 'o', 't', 'T', 'e' };
        private const float Scale = 0.7F;

        public PluckView(MusicFont musicFont, string text)
            : base(musicFont.Fingerings.Font, text, Scale)
        {
        }

        public static bool IsPluck(string text, MusicXml.FontStyle? fontStyle)
        {
            if ((fontStyle != null) && (fontStyle.Value != MusicXml.FontStyle.Italic))
            {
                return false;
            }

            return (text.Length == 1) && FingeringChars.Contains(text[0]);
        }
    }
}
