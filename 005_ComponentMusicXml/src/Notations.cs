/*
 * Turns the children of a MusicXML notations element into objects. Notations, Ornaments and
 * Technical each pass their children through XmlHelper.ElmListObj with a local Create switch that
 * picks a class from the element name. Every mark class reads its own attributes or text in its
 * constructor, so an object is complete once it is constructed and there is no call order to keep.
 * The types share no state. A child name no switch knows becomes a null entry, so code reading
 * Values has to skip nulls or match by type.
 */
using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="notations">
    [ModelType("complexType")]
    public class Notations
    {
        /// <summary>
        /// Which kinds appear depends on the children present, so callers find a mark by type test
        /// (is Tied) rather than by position.
        /// </summary>
        public readonly object[] Values;

        public Notations(XElement root)
        {
            // Children in document order; kinds without a class here map to null entries. Never
            // null: an empty element gives no values, and callers loop without a check.
            Values = XmlHelper.ElmListObj(root, Create, false);
        }

        /// <summary>
        /// Matches on LocalName only, so a child in another XML namespace but with a known local
        /// name still maps to its class.
        /// </summary>
        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "tied": return new Tied(e);
                case "slur": return new Slur(e);
                case "tuplet": return new Tuplet(e);
                case "glissando": return new Glissando(e);
                case "slide": return new Slide(e);
                case "ornaments": return new Ornaments(e);
                case "technical": return new Technical(e);
                case "articulations": return new Articulations(e);
                case "dynamics": return new Dynamics(e);
                case "fermata": return new Fermata(e);
                case "arpeggiate": return new Arpeggiate(e);
                default: return null;
            }
        }
    }

    //<xs:complexType name="tied">
    [ModelType("complexType")]
    public class Tied
    {
        /// <summary>
        /// Null when the attribute is absent; unlike Slur no default level is filled in, so a
        /// missing number stays distinct from an explicit 1.
        /// </summary>
        public int? Number;
        public OverUnder? Orientation;
        public StartStopContinue Type;

        public Tied(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStopContinue>(root, "type");
            Number = XmlHelper.AtrIntOpt(root, "number");
            // The shared attribute-group reader returns OverUnder?, so Orientation can stay null.
            Orientation = AttributeGroups.Orientation(root);
        }
    }

    //<xs:complexType name="slur">
    [ModelType("complexType")]
    public class Slur
    {
        /// <summary>
        /// A plain int, unlike Tied.Number: a start and a stop that both omit the number meet on
        /// level 1 and pair up.
        /// </summary>
        public int Number;
        public OverUnder? Orientation;
        public StartStopContinue Type;

        public Slur(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStopContinue>(root, "type");
            // The schema's default number level is 1.
            Number = XmlHelper.AtrIntOpt(root, "number") ?? 1;
            Orientation = AttributeGroups.Orientation(root);
        }
    }

    //<xs:complexType name="tuplet">
    [ModelType("complexType")]
    public class Tuplet
    {
        public YesNo? Bracket;
        public int? Number;
        /// <summary>
        /// Comes from the shared attribute-group reader and may be null, as for Orientation in
        /// Tied.
        /// </summary>
        public AboveBelow? Placement;
        public StartStop Type;

        public Tuplet(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStop>(root, "type");
            Number = XmlHelper.AtrIntOpt(root, "number");
            Bracket = XmlHelper.AtrEnumOpt<YesNo>(root, "bracket");
            Placement = AttributeGroups.Placement(root);
        }
    }

    //<xs:complexType name="glissando">
    [ModelType("complexType")]
    public class Glissando
    {
        public StartStop Type;

        /// <summary>
        /// Only the start/stop type is kept; the element's text and its other attributes are not
        /// read.
        /// </summary>
        public Glissando(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStop>(root, "type");
        }
    }

    //<xs:complexType name="slide">
    [ModelType("complexType")]
    public class Slide
    {
        public StartStop Type;

        public Slide(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStop>(root, "type");
        }
    }

    //<xs:complexType name="fermata">
    [ModelType("complexType")]
    public class Fermata : EnumNode<FermataShape>
    {
        /// <summary>
        /// All reading happens in the EnumNode&lt;FermataShape&gt; base; this constructor adds
        /// nothing.
        /// </summary>
        public Fermata(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="arpeggiate">
    [ModelType("complexType")]
    public class Arpeggiate
    {
        /// <summary>
        /// The field takes its enum's name; null when the arpeggio gives no arrow direction.
        /// </summary>
        public UpDown? UpDown;

        public Arpeggiate(XElement root)
        {
            // The arrow direction is the "direction" attribute.
            UpDown = XmlHelper.AtrEnumOpt<UpDown>(root, "direction");
        }
    }

    //<xs:complexType name="ornaments">
    [ModelType("complexType")]
    public class Ornaments
    {
        public readonly object[] Values;

        public Ornaments(XElement root)
        {
            // Never null, as for Notations.
            Values = XmlHelper.ElmListObj(root, Create, false);
        }

        /// <summary>
        /// Variants share a class: both mordents give Mordent and all four turns give
        /// HorizontalTurn. As in Technical, ElementName from the EmptyPlacement base is what tells
        /// them apart.
        /// </summary>
        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "mordent": return new Mordent(e);
                case "inverted-mordent": return new Mordent(e);
                case "turn": return new HorizontalTurn(e);
                case "inverted-turn": return new HorizontalTurn(e);
                case "delayed-turn": return new HorizontalTurn(e);
                case "delayed-inverted-turn": return new HorizontalTurn(e);
                case "wavy-line": return new WavyLine(e);
                case "tremolo": return new Tremolo(e);
                default: return null;
            }
        }
    }

    //<xs:complexType name="mordent">
    [ModelType("complexType")]
    public class Mordent : EmptyPlacement
    {
        public Mordent(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="horizontal-turn">
    [ModelType("complexType")]
    public class HorizontalTurn : EmptyPlacement
    {
        /// <summary>
        /// Null means the slash attribute was not given, which is not the same as an explicit no.
        /// </summary>
        public YesNo? Slash;

        public HorizontalTurn(XElement root) : base(root)
        {
            Slash = XmlHelper.AtrEnumOpt<YesNo>(root, "slash");
        }
    }

    //<xs:complexType name="wavy-line">
    [ModelType("complexType")]
    public class WavyLine
    {
        /// <summary>
        /// Null when absent; unlike Slur there is no level-1 default.
        /// </summary>
        public int? Number;
        public StartStopContinue Type;

        public WavyLine(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStopContinue>(root, "type");
            Number = XmlHelper.AtrIntOpt(root, "number");
        }
    }

    //<xs:complexType name="tremolo">
    [ModelType("complexType")]
    public class Tremolo
    {
        public StartStopSingle Type;
        public int Value;

        public Tremolo(XElement root)
        {
            // The schema's default type is single; the text is the number of strokes.
            Type = XmlHelper.AtrEnumOpt<StartStopSingle>(root, "type") ?? StartStopSingle.single;
            Value = XmlHelper.ValInt(root);
        }
    }

    //<xs:complexType name="technical">
    [ModelType("complexType")]
    public class Technical
    {
        public readonly object[] Values;

        public Technical(XElement root)
        {
            // Never null, as for Notations.
            Values = XmlHelper.ElmListObj(root, Create, false);
        }

        /// <summary>
        /// Marks without content are EmptyPlacement, told apart by ElementName; unknown names give
        /// null.
        /// </summary>
        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "up-bow": return new EmptyPlacement(e);
                case "down-bow": return new EmptyPlacement(e);
                case "open-string": return new EmptyPlacement(e);
                case "thumb-position": return new EmptyPlacement(e);
                case "double-tongue": return new EmptyPlacement(e);
                case "triple-tongue": return new EmptyPlacement(e);
                case "stopped": return new EmptyPlacement(e);
                case "snap-pizzicato": return new EmptyPlacement(e);
                case "string": return new StringNumber(e);
                case "fret": return new Fret(e);
                case "bend": return new Bend(e);
                default: return null;
            }
        }
    }

    //<xs:complexType name="string">
    [ModelType("complexType")]
    public class StringNumber
    {
        public int Value;

        public StringNumber(XElement root)
        {
            Value = XmlHelper.ValInt(root);
        }
    }

    //<xs:complexType name="fret">
    [ModelType("complexType")]
    public class Fret
    {
        public int Value;

        /// <summary>
        /// The fret number is the element's text content, not an attribute.
        /// </summary>
        public Fret(XElement root)
        {
            Value = XmlHelper.ValInt(root);
        }
    }

    //<xs:complexType name="bend">
    [ModelType("complexType")]
    public class Bend
    {
        /// <summary>
        /// Null when there is no bend-alter child; kept as float so a fractional alter such as 0.5
        /// survives.
        /// </summary>
        public float? BendAlter;
        public bool PreBend;

        public Bend(XElement root)
        {
            BendAlter = XmlHelper.ElmFltOpt(root, "bend-alter");
            // A marker element: only presence counts.
            PreBend = root.Element("pre-bend") != null;
        }
    }
}
