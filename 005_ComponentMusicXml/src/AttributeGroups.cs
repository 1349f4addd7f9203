/*
 * Maps MusicXML attribute groups to small readers. Each static member that takes an XElement reads
 * that group's attributes from the element it is given. The result is either a nullable scalar or
 * enum, or one of the helper classes BendSound, DashedFormatting and Position defined below.
 * Element classes elsewhere, such as Clef, Key, EmptyPlacement and PlacementText, call
 * AttributeGroups.Position and AttributeGroups.Placement from their constructors, so shared
 * attribute sets are read the same way everywhere. No state is kept: every call reads afresh from
 * the element passed in, and nothing checks which kind of element that is.
 */
using System.Xml.Linq;

namespace Component_MusicXml
{
    static public class AttributeGroups
    {
        // SRC: <xs:attributeGroup name="bend-sound">
        [ModelType("attributeGroup")]
        static public BendSound BendSound(XElement root)
        {
            // Delegates to the BendSound constructor, which reads accelerate, beats, first-beat
            // and last-beat from this same element.
            return new BendSound(root);
        }

        //<xs:attributeGroup name="bezier">
        static public object Bezier()
        {
            return null;
        }

        //<xs:attributeGroup name="color">
        [ModelType("attributeGroup")]
        static public string Color(XElement root)
        {
            // The color attribute comes back as a string rather than a parsed color value, so
            // callers get the document's text as written.
            return XmlHelper.AtrStrOpt(root, "color");
        }

        //<xs:attributeGroup name="dashed-formatting">
        [ModelType("attributeGroup")]
        static public DashedFormatting DashedFormatting(XElement root)
        {
            return new DashedFormatting(root);
        }

        //<xs:attributeGroup name="directive">
        [ModelType("attributeGroup")]
        static public YesNo? Directive(XElement root)
        {
            // The nullable return type lets callers tell a directive that is not given apart from
            // an explicit yes or no.
            return XmlHelper.AtrEnumOpt<YesNo>(root, "directive");
        }
        //<xs:attributeGroup name="document-attributes">
        static public string DocumentAttributes()
        {
            return null;
        }
        //<xs:attributeGroup name="element-position">
        static public object ElementPosition()
        {
            return null;
        }

        //<xs:attributeGroup name="enclosure">
        [ModelType("attributeGroup")]
        static public EnclosureShape? Enclosure(XElement root)
        {
            return XmlHelper.AtrEnumOpt<EnclosureShape>(root, "enclosure");
        }

        //<xs:attributeGroup name="font">
        static public object Font()
        {
            return null;
        }

        //<xs:attributeGroup name="group-name-text">
        static public object GroupNameText()
        {
            return null;
        }

        //<xs:attributeGroup name="halign">
        [ModelType("attributeGroup")]
        static public LeftCenterRight? HAlign(XElement root)
        {
            // HAlign and Justify parse into the same LeftCenterRight enum but read different
            // attributes, halign and justify, so one element can carry both with different values.
            return XmlHelper.AtrEnumOpt<LeftCenterRight>(root, "halign");
        }

        //<xs:attributeGroup name="image-attributes">
        static public object ImageAttributes()
        {
            return null;
        }

        //<xs:attributeGroup name="justify">
        [ModelType("attributeGroup")]
        static public LeftCenterRight? Justify(XElement root)
        {
            return XmlHelper.AtrEnumOpt<LeftCenterRight>(root, "justify");
        }

        //<xs:attributeGroup name="letter-spacing">
        static public NumberOrNormal LetterSpacing()
        {
            return null;
        }

        //<xs:attributeGroup name="level-display">
        static public object LevelDisplay()
        {
            return null;
        }

        //<xs:attributeGroup name="line-height">
        static public NumberOrNormal LineHeight()
        {
            return null;
        }

        //<xs:attributeGroup name="line-shape">
        [ModelType("attributeGroup")]
        static public LineShape? LineShape(XElement root)
        {
            return XmlHelper.AtrEnumOpt<LineShape>(root, "line-shape");
        }

        //<xs:attributeGroup name="line-type">
        [ModelType("attributeGroup")]
        static public LineType? LineType(XElement root)
        {
            return XmlHelper.AtrEnumOpt<LineType>(root, "line-type");
        }

        //<xs:attributeGroup name="link-attributes">
        static public object LinkAttributes()
        {
            return null;
        }

        //<xs:attributeGroup name="measure-attributes">
        static public object MeasureAttributes()
        {
            return null;
        }

        //<xs:attributeGroup name="orientation">
        [ModelType("attributeGroup")]
        static public OverUnder? Orientation(XElement root)
        {
            return XmlHelper.AtrEnumOpt<OverUnder>(root, "orientation");
        }

        //<xs:attributeGroup name="part-attributes">
        static public object PartAttributes()
        {
            return null;
        }

        //<xs:attributeGroup name="part-name-text">
        static public object PartNameText()
        {
            return null;
        }

        //<xs:attributeGroup name="placement">
        [ModelType("attributeGroup")]
        static public AboveBelow? Placement(XElement root)
        {
            // EmptyPlacement, PlacementText and Lyric call this together with Position; Direction
            // reads the same placement attribute directly with the same helper.
            return XmlHelper.AtrEnumOpt<AboveBelow>(root, "placement");
        }

        //<xs:attributeGroup name="position">
        [ModelType("attributeGroup")]
        static public Position Position(XElement root)
        {
            // Position, PrintStyle, PrintStyleAlign, XPosition and YPosition all build the same
            // Position from default-x, default-y, relative-x and relative-y. As a result, the y
            // fields are filled even for x-position, and the x fields for y-position.
            return new Position(root);
        }

        //<xs:attributeGroup name="print-attributes">
        static public object PrintAttributes()
        {
            return null;
        }

        //<xs:attributeGroup name="print-object">
        [ModelType("attributeGroup")]
        static public YesNo? PrintObject(XElement root)
        {
            return XmlHelper.AtrEnumOpt<YesNo>(root, "print-object");
        }

        //<xs:attributeGroup name="printout">
        static public object Printout()
        {
            return null;
        }

        //<xs:attributeGroup name="print-spacing">
        [ModelType("attributeGroup")]
        static public YesNo? PrintSpacing(XElement root)
        {
            return XmlHelper.AtrEnumOpt<YesNo>(root, "print-spacing");
        }

        //<xs:attributeGroup name="print-style">
        static public Position PrintStyle(XElement root)
        {
            return new Position(root);
        }

        //<xs:attributeGroup name="print-style-align">
        static public Position PrintStyleAlign(XElement root)
        {
            return new Position(root);
        }

        //<xs:attributeGroup name="text-decoration">
        static public object TextDecoration()
        {
            return null;
        }

        //<xs:attributeGroup name="text-direction">
        [ModelType("attributeGroup")]
        static public TextDirection? TextDirection(XElement root)
        {
            // The text-direction group's attribute is named dir in the document, not
            // text-direction, which is why the key differs from the member name.
            return XmlHelper.AtrEnumOpt<TextDirection>(root, "dir");
        }

        //<xs:attributeGroup name="text-formatting">
        static public object TextFormatting()
        {
            return null;
        }

        //<xs:attributeGroup name="text-rotation">
        [ModelType("attributeGroup")]
        static public float? TextRotation(XElement root)
        {
            // Rotation is read as a float, so fractional angles such as 22.5 are kept rather than
            // rounded.
            return XmlHelper.AtrFltOpt(root, "rotation");
        }

        //<xs:attributeGroup name="trill-sound">
        static public object TrillSound()
        {
            return null;
        }

        //<xs:attributeGroup name="valign">
        [ModelType("attributeGroup")]
        static public VAlign? VAlign(XElement root)
        {
            // VAlign and VAlignImage read the same valign attribute and differ only in the enum
            // they parse into. Pick the one whose values match the element being read.
            return XmlHelper.AtrEnumOpt<VAlign>(root, "valign");
        }
        //<xs:attributeGroup name="valign-image">
        [ModelType("attributeGroup")]
        static public VAlignImage? VAlignImage(XElement root)
        {
            return XmlHelper.AtrEnumOpt<VAlignImage>(root, "valign");
        }
        
        //<xs:attributeGroup name="x-position">
        [ModelType("attributeGroup")]
        static public Position XPosition(XElement root)
        {
            return new Position(root);
        }
        
        //<xs:attributeGroup name="y-position">
        [ModelType("attributeGroup")]
        static public Position YPosition(XElement root)
        {
            return new Position(root);
        }
           
    }


    //Supporting classes
    //Groups    

    // SRC:<xs:attributeGroup name="bend-sound">
    public class BendSound 
    {
        public YesNo? Accelerate;      //An accelerate attribute of "yes" indicates a bend is affected by a preceding accelerando. The value is "no" if not specified.
        public float? Beats;           //The beats value specifies the total number of beats in the bend, using the current divisions value.
        public float? FirstBeat;       //The first-beat value is a percentage indicating where the bend begins in relation to the current divisions value
        public float? LastBeat;        //The last-beat value is a percentage indicating where the bend ends in relation to the current divisions value.

        /// <summary>
        /// Each of the four attributes is read on its own, so an element may carry any subset of
        /// them. No value is derived from another; for example, first-beat and last-beat are stored
        /// exactly as given.
        /// </summary>
        public BendSound(XElement root)
        {
            Accelerate = XmlHelper.AtrEnumOpt<YesNo>(root, "accelerate");
            Beats = XmlHelper.AtrFltOpt(root, "beats");
            FirstBeat = XmlHelper.AtrFltOpt(root, "first-beat");
            LastBeat = XmlHelper.AtrFltOpt(root, "last-beat");
        }
    }

    //<xs:attributeGroup name="dashed-formatting">
    public class DashedFormatting
    {
        public float? DashLength;
        public float? SpaceLength;

        /// <summary>
        /// Wedge reads these same two attribute names into its own fields instead of building this
        /// class.
        /// </summary>
        public DashedFormatting(XElement root)
        {
            DashLength = XmlHelper.AtrFltOpt(root, "dash-length");
            SpaceLength = XmlHelper.AtrFltOpt(root, "space-length");
        }
    }

    //<xs:attributeGroup name="position">
    public class Position
    {
        /// <summary>
        /// The four offsets are independent optional values; none is computed from another, and a
        /// default offset does not imply a relative one.
        /// </summary>
        public float? DefaultX;
        public float? DefaultY;
        public float? RelativeX;
        public float? RelativeY;

        public Position(XElement root)
        {
            DefaultX = XmlHelper.AtrFltOpt(root, "default-x");
            DefaultY = XmlHelper.AtrFltOpt(root, "default-y");
            RelativeX = XmlHelper.AtrFltOpt(root, "relative-x");
            RelativeY = XmlHelper.AtrFltOpt(root, "relative-y");
        }
        /// <summary>
        /// Gives a Position with all four offsets unset, for objects built without an element, as
        /// in PlacementText's text constructor.
        /// </summary>
        public Position() { }

        /// <summary>
        /// Null offsets format as empty text. For example, DefaultX 12.5 with the rest unset gives
        /// "DefaultX: 12.5, DefaultY: , RelativeX: , RelativeY: ", using the current culture's
        /// decimal separator.
        /// </summary>
        public override string ToString()
        { 
            return string.Format("DefaultX: {0}, DefaultY: {1}, RelativeX: {2}, RelativeY: {3}", DefaultX, DefaultY, RelativeX, RelativeY);
        }


    }



}
