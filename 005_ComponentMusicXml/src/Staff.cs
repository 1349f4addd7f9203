using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:element name="staff" type="xs:positiveInteger">
    // Notes, directions and harmonies read their staff number as an int; this names the element
    // itself.
    [ModelType("element")]
    public class Staff : StringNode
    {
        public Staff(XElement root) : base(root)
        {
        }
    }
}
