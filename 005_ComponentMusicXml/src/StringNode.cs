using System;
using System.Xml.Linq;

namespace Component_MusicXml
{
    /// <summary>
    /// An element whose content is plain text: Value is the text ("" for an empty element, never
    /// null) and ElementName the tag's local name, so kinds that share one class ("words",
    /// "rehearsal") can still be told apart.
    /// </summary>
    public class StringNode
    {
        public string ElementName;
        public string Value;

        public StringNode(XElement root)
        {
            ElementName = root.Name.LocalName;
            Value = root.Value;
        }

        /// <summary>
        /// For nodes built in code; ElementName is empty.
        /// </summary>
        public StringNode(string text)
        {
            ElementName = String.Empty;
            Value = text ?? String.Empty;
        }
    }
}
