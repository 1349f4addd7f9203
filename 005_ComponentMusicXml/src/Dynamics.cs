using System.Linq;
using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="dynamics">
    [ModelType("complexType")]
    public class Dynamics
    {
        public readonly string[] Values;
        public Position PrintStyleAlign;

        public Dynamics(XElement root)
        {
            PrintStyleAlign = AttributeGroups.PrintStyleAlign(root);
            // One entry per marking in document order: the element name ("p", "sfz", ...), or
            // the text of other-dynamics.
            Values = root.Elements()
                .Select(e => e.Name.LocalName == "other-dynamics" ? e.Value : e.Name.LocalName)
                .ToArray();
        }
    }
}
