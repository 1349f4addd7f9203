/*
 * Models the direction element and the types it can hold, plus harmony, lyric and articulations.
 * Direction's constructor passes each direction-type child to DirectionType.Create. Create picks
 * one model by checking child names in a fixed order and returns it as object, so DirectionTypes
 * holds single objects and lists that callers must type-check. Harmony builds Root, Kind, Bass and
 * Degree from its children. Lyric and Articulations route each child through a private Create that
 * switches on the local name and returns null for names it does not model.
 */
using System.Linq;
using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="direction">
    [ModelType("complexType")]
    public class Direction
    {
        /// <summary>
        /// Each entry is what DirectionType.Create returned for one direction-type child, for
        /// example a Metronome, Pedal, Wedge, FormattedText, or a collection of Dynamics or
        /// FormattedText.
        /// </summary>
        public readonly object[] DirectionTypes;
        public float? Offset;
        public AboveBelow? Placement;
        public Sound Sound;
        public int? Staff;
        public string Voice;
        public Direction(XElement root)
        {
            // Placement is read directly, using the same attribute name that
            // AttributeGroups.Placement uses.
            Placement = XmlHelper.AtrEnumOpt<AboveBelow>(root, "placement");
            DirectionTypes = XmlHelper.ElmListObj(root, "direction-type", DirectionType.Create, true);
            Offset = XmlHelper.ElmFltOpt(root, "offset");
            Voice = XmlHelper.ElmStrOpt(root, "voice");
            Staff = XmlHelper.ElmIntOpt(root, "staff");
            Sound = XmlHelper.ElmObjOpt(root, "sound", e => new Sound(e));
        }
    }

    //<xs:complexType name="direction-type">
    [ModelType("complexType")]
    public static class DirectionType
    {
        /// <summary>
        /// Checks run in a fixed order and the first hit wins, so a direction-type holding both
        /// dynamics and a wedge yields only the dynamics. Moving a check changes which child is
        /// kept.
        /// </summary>
        public static object Create(XElement root)
        {
            // Dynamics returns the list reader's result even for a single dynamics child, so its
            // shape does not depend on count.
            if (root.Elements("dynamics").Any())
                return XmlHelper.ElmListObj(root, "dynamics", e => new Dynamics(e), true);

            var dynamics = root.Element("metronome");
            if (dynamics != null) return new Metronome(dynamics);

            var pedal = root.Element("pedal");
            if (pedal != null) return new Pedal(pedal);

            var ocShift = root.Element("octave-shift");
            if (ocShift != null) return new OctaveShift(ocShift);

            var stringMute = root.Element("string-mute");
            if (stringMute != null) return new StringMute(stringMute);

            var wedge = root.Element("wedge");
            if (wedge != null) return new Wedge(wedge);

            // words is the only case whose return shape depends on count: one words child gives a
            // FormattedText, and two or more give a List<FormattedText> in document order.
            if (root.Element("words") != null)
            {
                var formatedTexts = root.Elements("words").ToList();
                if (formatedTexts.Count == 1)
                    return new FormattedText(formatedTexts[0]);
                if (formatedTexts.Count > 1)
                    return formatedTexts.Select(e => new FormattedText(e)).ToList();
            }

            var rehers = root.Element("rehearsal");
            if (rehers != null) return new FormattedText(rehers);

            var direction = root.Element("other-direction");
            if (direction != null) return new OtherDirection(direction);

            // Returns null when none of the checked names is present, for example for a
            // direction-type whose only child is a segno.
            return null;
        }
    }

    //<xs:complexType name="metronome">
    [ModelType("complexType")]
    public class Metronome
    {
        /// <summary>
        /// There is one Empty per beat-unit-dot child, so the array length is the dot count; a
        /// double-dotted beat unit gives a length of 2.
        /// </summary>
        public readonly Empty[] BeatUnitDot;
        public NoteTypeValue? BeatUnit;
        public PerMinute PerMinute;
        public Position Position;
        public Metronome(XElement root)
        {
            Position = AttributeGroups.Position(root);
            BeatUnit = XmlHelper.ElmEnumOpt<NoteTypeValue>(root, "beat-unit");
            BeatUnitDot = XmlHelper.ElmListObj(root, "beat-unit-dot", e => new Empty(e), true);
            // PerMinute is a StringNode, so the tempo stays as text rather than being parsed into
            // a number.
            PerMinute = XmlHelper.ElmObjOpt(root, "per-minute", e => new PerMinute(e));
        }
    }

    //<xs:complexType name="octave-shift">
    [ModelType("complexType")]
    public class OctaveShift
    {
        public int Number;
        public Position Position;
        public int Size;
        public UpDownStopContinue Type;

        public OctaveShift(XElement root)
        {
            Type = XmlHelper.AtrEnum<UpDownStopContinue>(root, "type");
            // A missing number defaults to 1 and a missing size to 8, so an octave-shift with only
            // a type attribute gets Number 1 and Size 8. Type uses the non-optional AtrEnum.
            Number = XmlHelper.AtrIntOpt(root, "number") ?? 1;
            Size = XmlHelper.AtrIntOpt(root, "size") ?? 8;
            Position = AttributeGroups.Position(root);
        }
    }

    //<xs:complexType name="other-direction">
    [ModelType("complexType")]
    public class OtherDirection : StringNode
    {
        public Position Position;
        public OtherDirection(XElement root) : base(root)
        {
            Position = AttributeGroups.Position(root);
        }
    }

    //<xs:complexType name="pedal">
    [ModelType("complexType")]
    public class Pedal
    {
        public YesNo? Line;
        public Position Position;
        public YesNo? Sign;
        public StartStopChangeContinue Type;
        public Pedal(XElement root)
        {
            // Only type is read with the non-optional AtrEnum; line and sign stay nullable yes/no
            // values.
            Type = XmlHelper.AtrEnum<StartStopChangeContinue>(root, "type");
            Line = XmlHelper.AtrEnumOpt<YesNo>(root, "line");
            Sign = XmlHelper.AtrEnumOpt<YesNo>(root, "sign");
            Position = AttributeGroups.Position(root);
        }
    }

    //<xs:complexType name="per-minute">
    [ModelType("complexType")]
    public class PerMinute : StringNode
    {
        public PerMinute(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="string-mute">
    [ModelType("complexType")]
    public class StringMute
    {
        public Position Position;
        public OnOff Type;
        public StringMute(XElement root)
        {
            Type = XmlHelper.AtrEnum<OnOff>(root, "type");
            Position = AttributeGroups.Position(root);
        }
    }

    //<xs:complexType name="wedge">
    [ModelType("complexType")]
    public class Wedge
    {
        public float? DashLength;
        public LineType? LineType;
        public YesNo? Niente;
        public int? Number;
        public Position Position;
        public float? SpaceLength;
        public float? Spread;
        public WedgeType Type;
        public Wedge(XElement root)
        {
            // Wedge reads dash-length and space-length itself, with the same attribute names as
            // DashedFormatting, instead of building that class.
            Type = XmlHelper.AtrEnum<WedgeType>(root, "type");
            Number = XmlHelper.AtrIntOpt(root, "number");
            Spread = XmlHelper.AtrFltOpt(root, "spread");
            Niente = XmlHelper.AtrEnumOpt<YesNo>(root, "niente");
            LineType = XmlHelper.AtrEnumOpt<LineType>(root, "line-type");
            DashLength = XmlHelper.AtrFltOpt(root, "dash-length");
            SpaceLength = XmlHelper.AtrFltOpt(root, "space-length");
            Position = AttributeGroups.Position(root);
        }
    }






    //<xs:complexType name="bass">
    [ModelType("complexType")]
    public class Bass
    {
        public int BassAlter;
        public Step BassStep;

        public Bass(XElement root)
        {
            BassStep = XmlHelper.ElmEnum<Step>(root, "bass-step");
            // A missing bass-alter gives 0, and a present value is truncated toward zero, so -1
            // stays -1 and 0.5 becomes 0.
            BassAlter = (int)(XmlHelper.ElmFltOpt(root, "bass-alter") ?? 0);
        }
    }

    //<xs:complexType name="degree">
    [ModelType("complexType")]
    public class Degree
    {
        public int DegreeAlter;
        public DegreeTypeValue DegreeType;
        public int DegreeValue;

        public Degree(XElement root)
        {
            DegreeValue = XmlHelper.ElmInt(root, "degree-value");
            // Unlike Bass and Root, degree-alter is read with the non-optional ElmFlt and no
            // default, and is then truncated the same way.
            DegreeAlter = (int)XmlHelper.ElmFlt(root, "degree-alter");
            DegreeType = XmlHelper.ElmEnum<DegreeTypeValue>(root, "degree-type");
        }
    }

    //<xs:complexType name="harmony">
    public class Harmony
    {
        public readonly Degree[] Degrees;
        public Bass Bass;
        public Kind Kind;
        public float? Offset;
        public Root Root;
        public int? Staff;
        public Harmony(XElement root)
        {
            // Only kind is read with the non-optional ElmObj. root, bass, offset and staff may be
            // absent, and Degrees is built from the degree children.
            Root = XmlHelper.ElmObjOpt(root, "root", e => new Root(e));
            Kind = XmlHelper.ElmObj(root, "kind", e => new Kind(e));
            Bass = XmlHelper.ElmObjOpt(root, "bass", e => new Bass(e));
            Degrees = XmlHelper.ElmListObj(root, "degree", e => new Degree(e), true);
            Offset = XmlHelper.ElmFltOpt(root, "offset");
            Staff = XmlHelper.ElmIntOpt(root, "staff");
        }


    }

    //<xs:complexType name="kind">
    [ModelType("complexType")]
    public class Kind : EnumNode<KindValue>
    {
        public YesNo? ParenthesesDegrees;

        public YesNo? StackDegrees;
        public YesNo? UseSymbols;

        public Kind(XElement root)
            : base(root)
        {
            // The three yes/no flags come from kind's attributes; the element itself is also
            // passed to the EnumNode<KindValue> base.
            UseSymbols = XmlHelper.AtrEnumOpt<YesNo>(root, "use-symbols");
            StackDegrees = XmlHelper.AtrEnumOpt<YesNo>(root, "stack-degrees");
            ParenthesesDegrees = XmlHelper.AtrEnumOpt<YesNo>(root, "parentheses-degrees");
        }
    }


    //<xs:complexType name="root">
    [ModelType("complexType")]
    public class Root
    {
        public int RootAlter;
        public Step RootStep;

        public Root(XElement root)
        {
            RootStep = XmlHelper.ElmEnum<Step>(root, "root-step");
            // root-alter follows the same rule as bass-alter: a missing value gives 0, and
            // fractional values are truncated toward zero.
            RootAlter = (int)(XmlHelper.ElmFltOpt(root, "root-alter") ?? 0);
        }
    }





    //<xs:complexType name="extend">
    [ModelType("complexType")]
    public class Extend
    {
        public Position Position;
        public StartStopContinue? Type;
        public Extend(XElement root)
        {
            // Type uses the optional reader, unlike the required types of OctaveShift, Pedal,
            // StringMute and Wedge.
            Type = XmlHelper.AtrEnumOpt<StartStopContinue>(root, "type");
            Position = AttributeGroups.Position(root);
        }
    }

    //<xs:complexType name="lyric">
    [ModelType("complexType")]
    public class Lyric
    {
        public readonly object[] Values;
        public Extend Extend;
        public LeftCenterRight? Justify;
        public string Name;
        public string Number;
        public AboveBelow? Placement;
        public Position Position;
        public Lyric(XElement root)
        {
            Number = XmlHelper.AtrStrOpt(root, "number");
            Name = XmlHelper.AtrStrOpt(root, "name");
            Justify = XmlHelper.AtrEnumOpt<LeftCenterRight>(root, "justify");
            Position = AttributeGroups.Position(root);
            Placement = AttributeGroups.Placement(root);

            // Values holds syllabic, text and elision children mapped by Create, as a Syllabic
            // value, TextElementData or TextFontColor.
            Values = XmlHelper.ElmListObj(root, Create, true);
            // extend is not mapped by Create and is read separately into Extend.
            Extend = XmlHelper.ElmObjOpt(root, "extend", e => new Extend(e));
        }

        static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                // syllabic becomes an enum value parsed from the element's text through
                // TextEnum<Syllabic>.Parse, not an object wrapping the element.
                case "syllabic": return TextEnum<Syllabic>.Parse((string)e);//Enum parse
                case "text": return new TextElementData(e);
                case "elision": return new TextFontColor(e);
                // Any other child name, including extend, maps to null.
                default: return null;
            }
        }
    }

    //<xs:complexType name="articulations">
    [ModelType("complexType")]
    public class Articulations
    {
        public readonly object[] Values;

        public Articulations(XElement root)
        {
            Values = XmlHelper.ElmListObj(root, Create, true);
        }

        /// <summary>
        /// Wraps a single other-articulation built in code, for articulations that have no source
        /// element.
        /// </summary>
        public Articulations(PlacementText otherArticulation)
        {
            Values = new object[] { otherArticulation };
        }

        /// <summary>
        /// Nine names map to EmptyPlacement, which keeps which mark it is only in ElementName.
        /// other-articulation keeps its text as a PlacementText, and unknown names give null.
        /// </summary>
        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "accent": return new EmptyPlacement(e);
                case "detached-legato": return new EmptyPlacement(e);
                case "staccato": return new EmptyPlacement(e);
                case "tenuto": return new EmptyPlacement(e);
                case "staccatissimo": return new EmptyPlacement(e);
                case "spiccato": return new EmptyPlacement(e);
                case "strong-accent": return new EmptyPlacement(e);
                case "breath-mark": return new EmptyPlacement(e);
                case "caesura": return new EmptyPlacement(e);
                case "other-articulation": return new PlacementText(e);
                default: return null;
            }
        }
    }




}
