// Stand-in for Unity's serializer rules: which fields of an object Unity keeps (public or [SerializeField], not static, const,
// readonly or [NonSerialized], of a type Unity can serialize). Instantiate and the scene loader use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Runtime
{
  public static class Serialization
  {
    private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

    /// <summary>The serialized fields of a type, base class first, in declaration order.</summary>
    public static FieldInfo[] SerializedFields(Type type)
    {
      lock (cache)
      {
        if (cache.TryGetValue(type, out var fields)) return fields;
        var chain = new List<Type>();
        for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
        fields = chain
          .SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          .Where(IsSerialized)
          .ToArray();
        cache[type] = fields;
        return fields;
      }
    }

    public static bool IsSerialized(FieldInfo f)
    {
      if (f.IsStatic || f.IsLiteral || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
      if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return false;
      if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
      return IsSerializableType(f.FieldType, true);
    }

    /// <summary>Primitive, enum, string, engine object, [Serializable] struct or class, or a one-dimensional array or List of those.</summary>
    public static bool IsSerializableType(Type t, bool allowCollection)
    {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
      if (typeof(Object).IsAssignableFrom(t)) return true;
      if (allowCollection)
      {
        if (t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), false);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], false);
      }
      if (t.IsArray || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
      if (t.IsAbstract) return false;
      if (t.IsGenericTypeDefinition) return false;
      if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
      return t.IsDefined(typeof(SerializableAttribute), false);
    }

    public static bool IsSerializableClass(Type t) =>
      t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !IsList(t) && IsSerializableType(t, false);

    public static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    /// <summary>Deep copy of a serialized value; engine-object references go through remap (or stay as they are).</summary>
    public static object CopyValue(object value, Type declared, Func<Object, Object> remap, int depth = 0)
    {
      if (value == null) return null;
      if (value is Object o) return remap != null ? remap(o) : o;
      var t = value.GetType();
      if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
      if (depth > 10) return null;
      if (t.IsArray)
      {
        var src = (Array)value;
        var dst = Array.CreateInstance(t.GetElementType(), src.Length);
        for (var i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), t.GetElementType(), remap, depth + 1), i);
        return dst;
      }
      if (IsList(t))
      {
        var src = (IList)value;
        var dst = (IList)Activator.CreateInstance(t);
        var element = t.GetGenericArguments()[0];
        foreach (var item in src) dst.Add(CopyValue(item, element, remap, depth + 1));
        return dst;
      }
      if (!IsSerializableType(t, false)) return value;
      var copy = t.IsValueType ? Activator.CreateInstance(t) : CreateInstance(t);
      if (copy == null) return null;
      CopyFields(value, copy, remap, depth + 1);
      return copy;
    }

    internal static object CreateInstance(Type t)
    {
      try
      {
        return Activator.CreateInstance(t, true);
      }
      catch (MissingMethodException)
      {
        return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
      }
    }

    /// <summary>Copies the serialized fields of source into target (same type).</summary>
    public static void CopyFields(object source, object target, Func<Object, Object> remap, int depth = 0)
    {
      foreach (var f in SerializedFields(source.GetType()))
        f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, remap, depth));
      // Boxed structs: SetValue on the box works since target is the box itself.
    }
  }
}
