//common
//complexType: empty
//complexType: empty-placement
//complexType: formatted-text
//complexType: name-display
//complexType: placement-text
//complexType: text-element-data
//complexType: text-font-color
//complexType: typed-text
///
using System;
using System.Xml.Linq;

namespace Component_MusicXml
{
    ///common
    //complexType: empty

    //<xs:complexType name="empty">
    [ModelType("complexType")]
    public class Empty
    {
        /// <summary>
        /// Stores the local name of the source element, so one Empty type can stand for many
        /// element names; beat-unit-dot entries and articulation marks such as staccato keep their
        /// identity only through this field.
        /// </summary>
        public string ElementName;
        public Empty(XElement root)
        {
            ElementName = root.Name.LocalName;
        }
        public Empty()
        {
            // The parameterless form sets an empty name rather than leaving it null, so
            // ElementName is never null after construction.
            ElementName = String.Empty;
        }
    }

    //<xs:complexType name="empty-placement">
    [ModelType("complexType")]
    public class EmptyPlacement : Empty
    {
        public AboveBelow? Placement;
        public Position Position;

        public EmptyPlacement(XElement root)
            : base(root)
        {
            // Position and placement come from the element's own attributes through the shared
            // AttributeGroups readers, so every EmptyPlacement carries both.
            Position = AttributeGroups.Position(root);
            Placement = AttributeGroups.Placement(root);
        }
    }

    //<xs:complexType name="formatted-text">
    [ModelType("complexType")]
    public class FormattedText : StringNode
    {
        public readonly Position Position;
        public EnclosureShape? Enclosure;
        public FontStyle? FontStyle;
        public FormattedText(XElement root)
            : base(root)
        {
            Position = AttributeGroups.Position(root);
            Enclosure = XmlHelper.AtrEnumOpt<EnclosureShape>(root, "enclosure");
            FontStyle = XmlHelper.AtrEnumOpt<FontStyle>(root, "font-style");
        }
    }


    //<xs:complexType name="name-display">
    [ModelType("complexType")]
    public class NameDisplay //complexType name-display
    {
        /// <summary>
        /// Values keeps accidental-text and display-text entries in document order, mixed in one
        /// list, so callers must check each entry's type.
        /// </summary>
        public System.Collections.Generic.List<object> Values = new System.Collections.Generic.List<object>();
        public NameDisplay(XContainer root)
        {
            foreach (var e in root.Elements())
            {
                // Children with any other local name are skipped without error and leave no entry.
                switch (e.Name.LocalName)
                {
                    case "accidental-text": Values.Add(new AccidentalText(e)); break;
                    case "display-text": Values.Add(new FormattedText(e)); break;
                }
            }
        }
    }

    //<xs:complexType name="placement-text">
    [ModelType("complexType")]
    public class PlacementText : StringNode// complexType name="placement-text"
    {
        public AboveBelow? Placement;
        public Position Position;
        public PlacementText(XElement root) : base(root)
        {
            Position = AttributeGroups.Position(root);
            Placement = AttributeGroups.Placement(root);
        }
        /// <summary>
        /// Built from plain text with no element: Position becomes an empty Position rather than
        /// null, while Placement is left null.
        /// </summary>
        public PlacementText(string text) : base(text)
        {
            Position = new Position();
        }

    }

    //<xs:complexType name="text-element-data">
    [ModelType("complexType")]
    public class TextElementData : StringNode
    {
        public TextElementData(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="text-font-color">
    [ModelType("complexType")]
    public class TextFontColor : StringNode
    {
        public TextFontColor(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="typed-text">
    [ModelType("complexType")]
    public class TypedText : StringNode
    {
        public string Type;
        public TypedText(XElement root)
            : base(root)
        {
            var atrType = root.Attribute("type");
            // The explicit string conversion yields the attribute's text; when there is no type
            // attribute, Type is null and no default kind is assigned.
            Type = atrType != null ? (String)atrType : null;
        }
    }

}
