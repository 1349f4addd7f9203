using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:element name="score-partwise">
    [ModelType("element")]
    public class Score
    {
        public readonly List<Part> Parts;
        public ScoreHeader Header;
        public bool IsSwing;

        public Score(XElement root)
        {
            // Only the part-wise layout is read; anything else is not a score this reader knows.
            if (root.Name.LocalName != "score-partwise")
                throw new FormatException(string.Format("<{0}> is not a MusicXML score-partwise document", root.Name.LocalName));

            Header = new ScoreHeader(root);
            Parts = root.Elements("part").Select(e => new Part(e)).ToList();

            // Swing is on when any sound of any part asks for it, on its own in a measure or
            // inside a direction.
            IsSwing = Parts.SelectMany(p => p.Measures).SelectMany(m => m.Elements).Any(IsSwingSound);
        }

        /// <summary>
        /// Parses MusicXML text. Text that is not XML, or XML that is not a score-partwise
        /// document, throws (XmlException or FormatException).
        /// </summary>
        public static Score FromText(string text)
        {
            return new Score(XDocument.Parse(text).Root);
        }

        private static bool IsSwingSound(object element)
        {
            var sound = element as Sound;
            if (sound == null)
            {
                var direction = element as Direction;
                sound = direction != null ? direction.Sound : null;
            }
            return sound != null && sound.Swing;
        }
    }

    //<xs:group name="score-header">
    [ModelType("group")]
    public class ScoreHeader
    {
        public PartList PartList;

        public ScoreHeader(XElement root)
        {
            PartList = XmlHelper.ElmObj(root, "part-list", e => new PartList(e));
        }
    }

    //<xs:complexType name="part-list">
    [ModelType("complexType")]
    public class PartList
    {
        /// <summary>
        /// PartGroup and ScorePart entries in document order.
        /// </summary>
        public readonly object[] Elements;

        public PartList(XElement root)
        {
            Elements = XmlHelper.ElmListObj(root, Create, false).Where(o => o != null).ToArray();
        }

        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "part-group": return new PartGroup(e);
                case "score-part": return new ScorePart(e);
                default: return null;
            }
        }
    }

    //<xs:complexType name="part-group">
    [ModelType("complexType")]
    public class PartGroup
    {
        public GroupSymbol GroupSymbol;
        public StartStop Type;

        public PartGroup(XElement root)
        {
            Type = XmlHelper.AtrEnum<StartStop>(root, "type");
            GroupSymbol = XmlHelper.ElmObjOpt(root, "group-symbol", e => new GroupSymbol(e));
        }
    }

    //<xs:complexType name="group-symbol">
    [ModelType("complexType")]
    public class GroupSymbol : EnumNode<GroupSymbolValue>
    {
        public GroupSymbol(XElement root) : base(root)
        {
        }
    }

    //<xs:complexType name="score-part">
    [ModelType("complexType")]
    public class ScorePart
    {
        public string Id;

        public ScorePart(XElement root)
        {
            Id = XmlHelper.AtrStrOpt(root, "id");
        }
    }

    //<xs:element name="part"> (score-partwise)
    [ModelType("element")]
    public class Part
    {
        public readonly List<Measure> Measures;
        public string Id;

        public Part(XElement root)
        {
            Id = XmlHelper.AtrStrOpt(root, "id");
            Measures = root.Elements("measure").Select(e => new Measure(e, Id)).ToList();
            MarkPercussiveNotes();
        }

        /// <summary>
        /// Follows the clefs of each staff through the part in document order and marks every
        /// note written while its staff has a percussion clef.
        /// </summary>
        private void MarkPercussiveNotes()
        {
            var signs = new Dictionary<int, ClefSign>();
            foreach (var element in Measures.SelectMany(m => m.Elements))
            {
                var attributes = element as Attributes;
                if (attributes != null && attributes.Clefs != null)
                {
                    foreach (var clef in attributes.Clefs)
                        signs[clef.Number ?? 1] = clef.Sign;
                }

                var note = element as Note;
                ClefSign sign;
                if (note != null && signs.TryGetValue(note.Staff ?? 1, out sign))
                    note.Percussive = sign == ClefSign.percussion;
            }
        }
    }

    //<xs:element name="measure"> (score-partwise)
    [ModelType("element")]
    public class Measure
    {
        /// <summary>
        /// The measure's contents in document order: Note, Backup, Forward, Direction,
        /// Attributes, Harmony, Print, Sound and Barline. Other elements are left out.
        /// </summary>
        public readonly List<object> Elements;
        public string PartId;

        public Measure(XElement root, string partId)
        {
            PartId = partId;
            Elements = XmlHelper.ElmListObj(root, Create, false).Where(o => o != null).ToList();
        }

        private static object Create(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "note": return new Note(e);
                case "backup": return new Backup(e);
                case "forward": return new Forward(e);
                case "direction": return new Direction(e);
                case "attributes": return new Attributes(e);
                case "harmony": return new Harmony(e);
                case "print": return new Print(e);
                case "sound": return new Sound(e);
                case "barline": return new Barline(e);
                default: return null;
            }
        }
    }

    //<xs:complexType name="backup">
    [ModelType("complexType")]
    public class Backup
    {
        public int Duration;

        public Backup(XElement root)
        {
            // Durations are decimals in the schema; they are counted in whole divisions here.
            Duration = (int)XmlHelper.ElmFlt(root, "duration");
        }
    }

    //<xs:complexType name="forward">
    [ModelType("complexType")]
    public class Forward
    {
        public int Duration;

        public Forward(XElement root)
        {
            // Durations are decimals in the schema; they are counted in whole divisions here.
            Duration = (int)XmlHelper.ElmFlt(root, "duration");
        }
    }

    //<xs:complexType name="print">
    // Layout hints of the exporting program; the score view makes its own systems and pages.
    [ModelType("complexType")]
    public class Print
    {
        public Print(XElement root)
        {
        }
    }
}
