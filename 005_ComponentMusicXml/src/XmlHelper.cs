using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Component_MusicXml
{
    /// <summary>
    /// Readers for attributes (Atr*) and child elements (Elm*) of one element. The *Opt readers
    /// give null when the item is absent or its text is not of the wanted type; the others are for
    /// items the schema requires and throw a FormatException when it is missing or unreadable.
    /// Numbers are read with the invariant culture, as MusicXML writes them.
    /// </summary>
    public static class XmlHelper
    {
        // Attributes

        public static string AtrStrOpt(XElement root, string name)
        {
            var attribute = root.Attribute(name);
            return attribute != null ? attribute.Value : null;
        }

        public static int? AtrIntOpt(XElement root, string name)
        {
            return ToInt(AtrStrOpt(root, name));
        }

        public static float? AtrFltOpt(XElement root, string name)
        {
            return ToFloat(AtrStrOpt(root, name));
        }

        public static T? AtrEnumOpt<T>(XElement root, string name) where T : struct, Enum
        {
            return ToEnum<T>(AtrStrOpt(root, name));
        }

        public static T AtrEnum<T>(XElement root, string name) where T : struct, Enum
        {
            return Required(AtrEnumOpt<T>(root, name), root, "@" + name);
        }

        // The element's own text

        public static int ValInt(XElement root)
        {
            return Required(ToInt(root.Value), root, "number");
        }

        // Child elements

        /// <summary>
        /// The text of the first child of that name: null when there is none, "" when it is
        /// present but empty (so an empty marker element such as senza-misura still counts).
        /// </summary>
        public static string ElmStrOpt(XElement root, string name)
        {
            var element = root.Element(name);
            return element != null ? element.Value : null;
        }

        public static int? ElmIntOpt(XElement root, string name)
        {
            return ToInt(ElmStrOpt(root, name));
        }

        public static int ElmInt(XElement root, string name)
        {
            return Required(ElmIntOpt(root, name), root, name);
        }

        public static float? ElmFltOpt(XElement root, string name)
        {
            return ToFloat(ElmStrOpt(root, name));
        }

        public static float ElmFlt(XElement root, string name)
        {
            return Required(ElmFltOpt(root, name), root, name);
        }

        public static T? ElmEnumOpt<T>(XElement root, string name) where T : struct, Enum
        {
            return ToEnum<T>(ElmStrOpt(root, name));
        }

        public static T ElmEnum<T>(XElement root, string name) where T : struct, Enum
        {
            return Required(ElmEnumOpt<T>(root, name), root, name);
        }

        /// <summary>
        /// The texts of all children of that name, or null when there is none.
        /// </summary>
        public static string[] ElmListStr(XElement root, string name)
        {
            var result = root.Elements(name).Select(e => e.Value).ToArray();
            return result.Length > 0 ? result : null;
        }

        /// <summary>
        /// One object for each child of that name, in document order. With nullIfEmpty the result
        /// is null when there is no such child, else an empty array.
        /// </summary>
        public static T[] ElmListObj<T>(XElement root, string name, Func<XElement, T> create, bool nullIfEmpty)
        {
            return ToArray(root.Elements(name), create, nullIfEmpty);
        }

        /// <summary>
        /// One object for each child, whatever its name, in document order; a null from create is
        /// kept as a null entry, so positions match the children.
        /// </summary>
        public static T[] ElmListObj<T>(XElement root, Func<XElement, T> create, bool nullIfEmpty)
        {
            return ToArray(root.Elements(), create, nullIfEmpty);
        }

        public static T ElmObjOpt<T>(XElement root, string name, Func<XElement, T> create) where T : class
        {
            var element = root.Element(name);
            return element != null ? create(element) : null;
        }

        public static T ElmObj<T>(XElement root, string name, Func<XElement, T> create) where T : class
        {
            var element = root.Element(name);
            if (element == null)
                throw Missing(root, name);
            return create(element);
        }

        // Conversions

        private static T[] ToArray<T>(System.Collections.Generic.IEnumerable<XElement> elements, Func<XElement, T> create, bool nullIfEmpty)
        {
            var result = elements.Select(create).ToArray();
            return result.Length == 0 && nullIfEmpty ? null : result;
        }

        private static int? ToInt(string text)
        {
            int value;
            if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            return null;
        }

        private static float? ToFloat(string text)
        {
            float value;
            if (text != null && float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return null;
        }

        private static T? ToEnum<T>(string text) where T : struct, Enum
        {
            T value;
            if (TextEnum<T>.TryParse(text, out value))
                return value;
            return null;
        }

        private static T Required<T>(T? value, XElement root, string name) where T : struct
        {
            if (!value.HasValue)
                throw Missing(root, name);
            return value.Value;
        }

        private static FormatException Missing(XElement root, string name)
        {
            return new FormatException(string.Format("<{0}> has no valid {1}", root.Name.LocalName, name));
        }
    }
}
