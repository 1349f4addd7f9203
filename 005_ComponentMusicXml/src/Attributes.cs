/*
 * Models the attributes element of a measure and its child types: clef, key, part-symbol,
 * staff-details, staff-tuning, time and transpose. Parsing flows top-down. The Attributes
 * constructor reads scalar children and hands each repeated child element to its type's
 * constructor through XmlHelper.ElmListObj. Clef, Key and Time read their XML attributes first,
 * then the shared Position via AttributeGroups, then their own child elements. Values are stored
 * as parsed; nothing here checks numbers such as a clef's Number against Staves.
 */
using System;
using System.Xml.Linq;

namespace Component_MusicXml
{
    // complexType class
    //===============================================

    //<xs:complexType name="attributes">
    [ModelType("complexType")]
    public class Attributes
    {
        /// <summary>
        /// The arrays are readonly references assigned once in the constructor, but their elements
        /// can still be replaced by callers.
        /// </summary>
        public readonly Clef[] Clefs;
        public readonly string[] Directives;
        public readonly Key[] Keys;
        public readonly StaffDetails[] StaffDetails;
        public readonly Time[] Times;
        public readonly Transpose[] Transposes;
        public int? Divisions;   //A divisions value is used to indicate the number of divisions per quarter note used to indicate duration.
        public int? Instruments; //The instruments element is only used when different parts have different numbers of instruments...
        public PartSymbol PartSymbol;   //The part-symbol indicates how a symbol for a multi-staff part is indicated in the score.
        public int? Staves;      //The staves element is used if more than one staff is represented in the part data...

        public Attributes(XElement root)
        {
            Divisions = XmlHelper.ElmIntOpt(root, "divisions");
            // Key, time, clef and similar children become arrays because one attributes element
            // may carry several, told apart by each entry's Number.
            Keys = XmlHelper.ElmListObj(root, "key", e => new Key(e), true);
            Times = XmlHelper.ElmListObj(root, "time", e => new Time(e), true);
            Staves = XmlHelper.ElmIntOpt(root, "staves");
            PartSymbol = XmlHelper.ElmObjOpt(root, "part-symbol", e => new PartSymbol(e));
            Instruments = XmlHelper.ElmIntOpt(root, "instruments");
            Clefs = XmlHelper.ElmListObj(root, "clef", e => new Clef(e), true);
            StaffDetails = XmlHelper.ElmListObj(root, "staff-details", e => new StaffDetails(e), true);
            Transposes = XmlHelper.ElmListObj(root, "transpose", e => new Transpose(e), true);
            // Directives are kept as plain strings, one per directive child, with no attributes
            // read.
            Directives = XmlHelper.ElmListStr(root, "directive");
        }
    }


    //<xs:complexType name="clef">
    [ModelType("complexType")]
    public class Clef
    {
        public YesNo? Additional;
        public YesNo? AfterBarline;
        public int? ClefOctaveChange;
        public int? Line;
        public int? Number;
        public Position Position;
        public ClefSign Sign;
        public SymbolSize? Size;
        /// <summary>
        /// Builds a clef in code rather than from XML. Only sign, line and octave change are set,
        /// while Number, Position, Size and the yes/no flags stay null, so code that reads Position
        /// must allow for null.
        /// </summary>
        public Clef(ClefSign sign, int? line = null, int? clefOctaveChange = null)
        {
            Sign = sign;
            Line = line;
            ClefOctaveChange = clefOctaveChange;
        }

        /// <summary>
        /// Sign is read with the non-optional ElmEnum, unlike every other member of Clef, so it is
        /// the one value the clef element is expected to supply.
        /// </summary>
        public Clef(XElement root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
            Additional = XmlHelper.AtrEnumOpt<YesNo>(root, "additional");
            Size = XmlHelper.AtrEnumOpt<SymbolSize>(root, "size");
            AfterBarline = XmlHelper.AtrEnumOpt<YesNo>(root, "after-barline");

            Position = AttributeGroups.Position(root);

            Sign = XmlHelper.ElmEnum<ClefSign>(root, "sign");
            Line = XmlHelper.ElmIntOpt(root, "line");
            // clef-octave-change shifts the written clef by octaves, for example -1 for a treble
            // clef with an 8 below it.
            ClefOctaveChange = XmlHelper.ElmIntOpt(root, "clef-octave-change");
        }
    }

    //<xs:complexType name="key">
    [ModelType("complexType")]
    public class Key
    {
        public int? Fifths;
        public Mode? Mode;
        public int? Number;
        public Position Position;

        public Key(XElement root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
            Position = AttributeGroups.Position(root);
            // Fifths counts sharps as positive and flats as negative: 2 means two sharps, and -3
            // means three flats.
            Fifths = XmlHelper.ElmIntOpt(root, "fifths");
            Mode = XmlHelper.ElmEnumOpt<Mode>(root, "mode");
        }
    }

    //<xs:complexType name="part-symbol">
    [ModelType("complexType")]
    public class PartSymbol : EnumNode<GroupSymbolValue>
    {
        public int? BottomStaff;
        public Position Position;
        public int? TopStaff;
        /// <summary>
        /// The staff range comes from the top-staff and bottom-staff attributes; the element is
        /// also passed to the EnumNode&lt;GroupSymbolValue&gt; base.
        /// </summary>
        public PartSymbol(XElement root) : base(root)
        {
            TopStaff = XmlHelper.AtrIntOpt(root, "top-staff");
            BottomStaff = XmlHelper.AtrIntOpt(root, "bottom-staff");
            Position = AttributeGroups.Position(root);
        }
    }



    //<xs:complexType name="staff-details">
    [ModelType("complexType")]
    public class StaffDetails
    {
        public readonly StaffTuning[] StaffTunings;
        public int? Capo;
        public int? Number;
        public ShowFrets? ShowFrets;
        public int? StaffLines;
        public float? StaffSize;
        public StaffType? StaffType;

        /// <summary>
        /// number and show-frets are XML attributes, while staff-type, staff-lines, capo and
        /// staff-size are child elements. The staff-tuning children each become one StaffTuning.
        /// </summary>
        public StaffDetails(XElement root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
            ShowFrets = XmlHelper.AtrEnumOpt<ShowFrets>(root, "show-frets");
            StaffType = XmlHelper.ElmEnumOpt<StaffType>(root, "staff-type");
            StaffLines = XmlHelper.ElmIntOpt(root, "staff-lines");
            StaffTunings = XmlHelper.ElmListObj(root, "staff-tuning", e => new StaffTuning(e), true);
            Capo = XmlHelper.ElmIntOpt(root, "capo");
            StaffSize = XmlHelper.ElmFltOpt(root, "staff-size");
        }
    }

    //#: complexType staff-details
    //<xs:complexType name="staff-tuning">
    [ModelType("complexType")]
    public class StaffTuning : Tuning
    {
        public int? Line;
        /// <summary>
        /// Adds the line attribute on top of the Tuning base, which receives the same element, to
        /// say which staff line the tuning applies to.
        /// </summary>
        public StaffTuning(XElement root) : base(root)
        {
            Line = XmlHelper.AtrIntOpt(root, "line");
        }
    }

    //<xs:complexType name="time">
    [ModelType("complexType")]
    public class Time
    {
        /// <summary>
        /// Beats and BeatType stay strings because MusicXML allows composite values such as 3+2,
        /// which an int could not hold.
        /// </summary>
        public string Beats;
        public string BeatType;
        public int? Number;
        public Position Position;
        public string SenzaMisura;
        public TimeSeparator? Separator;
        public TimeSymbol? Symbol;
        public Time(XElement root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
            Symbol = XmlHelper.AtrEnumOpt<TimeSymbol>(root, "symbol");
            Separator = XmlHelper.AtrEnumOpt<TimeSeparator>(root, "separator");
            Position = AttributeGroups.Position(root);

            Beats = XmlHelper.ElmStrOpt(root, "beats");
            BeatType = XmlHelper.ElmStrOpt(root, "beat-type");
            // SenzaMisura holds the text of the senza-misura child, which marks unmeasured time.
            SenzaMisura = XmlHelper.ElmStrOpt(root, "senza-misura");
        }
    }


    //<xs:complexType name="transpose">
    [ModelType("complexType")]
    public class Transpose
    {
        public int Chromatic;
        public int? Diatonic;
        public bool Double;
        public int? Number;
        public int? OctaveChange;
        public Transpose(XElement root)
        {
            Number = XmlHelper.AtrIntOpt(root, "number");
            Diatonic = XmlHelper.ElmIntOpt(root, "diatonic");
            // chromatic is parsed as a float and the cast truncates it toward zero, so 2.5 becomes
            // 2 and -1.5 becomes -1. Unlike Number, Diatonic and OctaveChange, it is read with the
            // non-optional ElmFlt.
            Chromatic = (int)XmlHelper.ElmFlt(root, "chromatic");
            OctaveChange = XmlHelper.ElmIntOpt(root, "octave-change");
            // Double is a presence flag: an empty double child sets it to true, and no double
            // child leaves it false.
            Double = root.Element("double") != null;
        }
    }




}
