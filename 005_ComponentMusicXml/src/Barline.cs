using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="barline">
    [ModelType("complexType")]
    public class Barline
    {
        public BarStyle? BarStyle;
        public Ending Ending;
        public RightLeftMiddle Location;
        public Repeat Repeat;

        /// <summary>
        /// For a barline made in code, without repeat or ending.
        /// </summary>
        public Barline(BarStyle barStyle, RightLeftMiddle location)
        {
            BarStyle = barStyle;
            Location = location;
        }

        public Barline(XElement root)
        {
            // The schema's default location is right.
            Location = XmlHelper.AtrEnumOpt<RightLeftMiddle>(root, "location") ?? RightLeftMiddle.Right;
            BarStyle = XmlHelper.ElmEnumOpt<BarStyle>(root, "bar-style");
            Ending = XmlHelper.ElmObjOpt(root, "ending", e => new Ending(e));
            Repeat = XmlHelper.ElmObjOpt(root, "repeat", e => new Repeat(e));
        }
    }

    //<xs:complexType name="repeat">
    [ModelType("complexType")]
    public class Repeat
    {
        public BackwardForward Direction;

        public Repeat(XElement root)
        {
            Direction = XmlHelper.AtrEnum<BackwardForward>(root, "direction");
        }
    }

    //<xs:complexType name="ending">
    [ModelType("complexType")]
    public class Ending
    {
        public string Number;
        public StartStopDiscontinue Type;

        public Ending(XElement root)
        {
            // The number is a list such as "1" or "1, 2", so it stays text.
            Number = XmlHelper.AtrStrOpt(root, "number");
            Type = XmlHelper.AtrEnum<StartStopDiscontinue>(root, "type");
        }
    }
}
