using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:complexType name="sound">
    [ModelType("complexType")]
    public class Sound
    {
        public bool Swing;

        public Sound(XElement root)
        {
            // A <swing> child asks for swung playback unless it holds <straight/>, which turns
            // swing off again.
            var swing = root.Element("swing");
            Swing = swing != null && swing.Element("straight") == null;
        }
    }
}
