using System.Linq;
using Component_Vector;

namespace Component_Gakufu
{
    public class StringTechniqueView : VectorText
    {
        /// <summary>
        /// An undocumented list of allowed string techniques.
        /// </summary>
        private static readonly string[] AllowedTechniques =
        {
            "sul pont.", "sul tasto", "pizz.", "tremolo", "flautando", "arco", "con sord.", "div.", "divisi", "l.v.",
            "mute", "nat.", "open", "pizz.", "senza sord.", "solo", "sul pont.", "sul tasto", "tre corde", "tremolo",
            "tutti", "una corda", "unis.", "golpe", "let ring", "P.M."
        };

        private const float Scale = 0.45f;

        public StringTechniqueView(MusicFont musicFont, string text)
            : base(musicFont.TextFont, text, Scale)
        {
        }

        /// <summary>
        /// Detects whether the give text is a string technique.
        /// </summary>
        public static bool IsStringTechnique(string text)
        {
            // Uses LINQ Contains with the default string comparer, which is ordinal.
            return AllowedTechniques.Contains(text);
        }
    }
}
