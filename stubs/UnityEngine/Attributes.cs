// Stand-in for UnityEngine's attributes (metadata only, as the engine's serializer and inspector read them).
using System;
using System.Linq;

namespace UnityEngine
{
  // Unity's SerializeField has no AttributeUsage restriction (one sits on a method in the project).
  public sealed class SerializeField : Attribute { }
  public sealed class HideInInspector : Attribute { }
  public sealed class ExecuteInEditMode : Attribute { }
  public sealed class PreferBinarySerialization : Attribute { }
  public sealed class DisallowMultipleComponent : Attribute { }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute
  {
    public Type m_Type0;
    public Type m_Type1;
    public Type m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    internal Type[] Types => new[] { m_Type0, m_Type1, m_Type2 }.Where(t => t != null).ToArray();
  }

  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class CreateAssetMenuAttribute : Attribute
  {
    public string menuName { get; set; }
  }

  public abstract class PropertyAttribute : Attribute { }

  public sealed class RangeAttribute : PropertyAttribute
  {
    public readonly float min;
    public readonly float max;
    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
  }

  public class SpaceAttribute : PropertyAttribute
  {
    public readonly float height;
    public SpaceAttribute() { height = 8f; }
  }

  public class TooltipAttribute : PropertyAttribute
  {
    public readonly string tooltip;
    public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
  }
}

namespace UnityEngine.Serialization
{
  // The namespace that 001's CommerceThemeGameObject names; no field here carries the attribute.
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class FormerlySerializedAsAttribute : Attribute
  {
  }
}
