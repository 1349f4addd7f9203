using System;
using System.Collections.Generic;
using System.Text;

namespace Component_MusicXml
{
    /// <summary>
    /// Maps the text of a schema simple type to a member of T. The one rule for every enum: a
    /// member matches when its name and the text are equal once '-', ' ', '_' and '@' are dropped
    /// and case is ignored, so "double-sharp" gives doubleSharp, "16th" gives _16th, "long" gives
    /// @long and "inverted triangle" gives inverted_triangle. Aliases (Yes = yes) map to the same
    /// value, so any of their spellings is accepted.
    /// </summary>
    public static class TextEnum<T> where T : struct, Enum
    {
        private static readonly Dictionary<string, T> values = CreateValues();

        public static T Parse(string text)
        {
            T value;
            if (!TryParse(text, out value))
                throw new FormatException(string.Format("'{0}' is not a {1} value", text, typeof(T).Name));
            return value;
        }

        public static bool TryParse(string text, out T value)
        {
            if (text == null)
            {
                value = default(T);
                return false;
            }
            return values.TryGetValue(Normalize(text), out value);
        }

        private static Dictionary<string, T> CreateValues()
        {
            var result = new Dictionary<string, T>();
            foreach (var name in Enum.GetNames(typeof(T)))
                result[Normalize(name)] = (T)Enum.Parse(typeof(T), name);
            return result;
        }

        private static string Normalize(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (var c in text.Trim())
            {
                if (c == '-' || c == ' ' || c == '_' || c == '@')
                    continue;
                builder.Append(char.ToLowerInvariant(c));
            }
            return builder.ToString();
        }
    }
}
