using System.Linq;
using System.Text;

namespace Component_MusicXml
{
    /// <summary>
    /// Reads the parts of a lyric out of its Values.
    /// </summary>
    public static class LyricExtensions
    {
        /// <summary>
        /// A key for the verse the lyric belongs to, from its name and number ("chorus#1"); null
        /// when it has neither.
        /// </summary>
        public static string GetNameAndNumber(this Lyric lyric)
        {
            if (lyric.Name == null && lyric.Number == null)
                return null;
            return lyric.Name + "#" + lyric.Number;
        }

        /// <summary>
        /// The lyric's text. Syllables joined by an elision are joined with the elision's text, or
        /// a space when it has none. "" when the lyric has no text.
        /// </summary>
        public static string GetText(this Lyric lyric)
        {
            var result = new StringBuilder();
            if (lyric.Values == null)
                return string.Empty;

            string elision = null;
            foreach (var value in lyric.Values)
            {
                var text = value as TextElementData;
                if (text != null)
                {
                    if (result.Length > 0)
                        result.Append(string.IsNullOrEmpty(elision) ? " " : elision);
                    result.Append(text.Value);
                    elision = null;
                }

                var elisionValue = value as TextFontColor;
                if (elisionValue != null)
                    elision = elisionValue.Value;
            }
            return result.ToString();
        }

        /// <summary>
        /// The first syllabic of the lyric, or Syllabic.None when it has none.
        /// </summary>
        public static Syllabic GetSyllabic(this Lyric lyric)
        {
            if (lyric.Values == null)
                return Syllabic.None;
            return lyric.Values.OfType<Syllabic>().Cast<Syllabic?>().FirstOrDefault() ?? Syllabic.None;
        }
    }
}
