/*
 * Draws expression words in the text font at 0.45 scale, and recognises them by exact lookup in a
 * fixed word list.
 */
using System.Linq;
using Component_Vector;

namespace Component_Gakufu
{
    public class ExpressionView : VectorText
    {
        private const float Scale = 0.45f;

        public ExpressionView(MusicFont musicFont, string text)
            : base(musicFont.TextFont, text, Scale)
        {
        }

        // https://usermanuals.musicxml.com/MusicXML/Content/CT-MusicXML-syllabic-words-and-expression.htm
        private static readonly string[] AllowedExpressions =
        {
            "cresc.",
            "dim.",
            "dolce",
            "express.",
            "legato",
            "leggiero",
            "marcato",
            "meno",
            "molto",
            "niente",
            "più",
            "poco",
            "sempre",
            "staccato",
            "subito",
            "con",
            "senza",
            "Ped",
            "tenuto",
        };

        /// <summary>
        /// Exact, case-sensitive match against the list: "dolce" passes, while "Dolce" or "cresc"
        /// without its full stop does not.
        /// </summary>
        public static bool IsExpression(string text)
        {
            return AllowedExpressions.Contains(text);
        }
    }
}
