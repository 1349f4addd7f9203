using System.Xml.Linq;

namespace Component_MusicXml
{
    /// <summary>
    /// An element whose text is a simple-type value. Text that is empty or not a value of T gives
    /// the enum's first member (default), so a reader never fails on it.
    /// </summary>
    public class EnumNode<T> where T : struct, System.Enum
    {
        public T Value;

        public EnumNode(XElement root)
        {
            T value;
            Value = TextEnum<T>.TryParse(root.Value, out value) ? value : default(T);
        }
    }
}
