using System;

namespace Component_MusicXml
{
    /// <summary>
    /// Marks a class or reader method with the kind of schema item it maps ("complexType",
    /// "attributeGroup", "simpleType"). Metadata only; nothing reads it at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ModelTypeAttribute : Attribute
    {
        public readonly string Kind;

        public ModelTypeAttribute(string kind)
        {
            Kind = kind;
        }
    }
}
