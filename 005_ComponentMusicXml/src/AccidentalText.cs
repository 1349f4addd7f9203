/*
 * Wraps an accidental-text element as an EnumNode over AccidentalValue, passing the element
 * straight to that base.
 */
using System.Xml.Linq;

namespace Component_MusicXml
{
    ///common
    //complexType: accidental-text
    [ModelType("complexType")]
    public class AccidentalText : EnumNode<AccidentalValue>
    {
        public AccidentalText(XElement root)
            : base(root)
        {
        }

    }
}
