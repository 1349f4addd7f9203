// Stand-in for UnityEngine.JsonUtility: Unity's field rules (public and [SerializeField] fields, base class first, declaration order, no properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
  public static class JsonUtility
  {

    public static string ToJson(object obj, bool prettyPrint)
    {
      if (obj == null) return "";
      var sb = new StringBuilder();
      WriteObject(sb, obj, prettyPrint, 0);
      return sb.ToString();
    }

    public static void FromJsonOverwrite(string json, object objectToOverwrite)
    {
      if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
      if (string.IsNullOrEmpty(json)) return;
      using (var doc = Parse(json)) ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType());
    }

    // ---- which fields: instance, public or [SerializeField], not [NonSerialized]/readonly/const, of a type Unity can hold.

    private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

    private static FieldInfo[] SerializedFields(Type type)
    {
      lock (fieldCache)
      {
        if (fieldCache.TryGetValue(type, out var cached)) return cached;
        var chain = new List<Type>();
        for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
        var result = new List<FieldInfo>();
        foreach (var t in chain)
        {
          // The engine's own base classes (MonoBehaviour, ScriptableObject ...) hold no user data.
          if (t.Assembly == typeof(JsonUtility).Assembly && !IsSerializableType(t)) continue;
          var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .OrderBy(f => f.MetadataToken);
          foreach (var f in fields)
          {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
            if (!CanSerialize(f.FieldType)) continue;
            result.Add(f);
          }
        }
        var array = result.ToArray();
        fieldCache[type] = array;
        return array;
      }
    }

    private static bool IsSerializableType(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

    private static bool IsPrimitive(Type t) =>
      t == typeof(string) || t == typeof(bool) || t == typeof(int) || t == typeof(uint) || t == typeof(long) ||
      t == typeof(ulong) || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte) ||
      t == typeof(float) || t == typeof(double);

    private static Type ElementType(Type t)
    {
      if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
      return null;
    }

    private static bool CanSerialize(Type t)
    {
      var element = ElementType(t);
      if (element != null) return ElementType(element) == null && CanSerializeSingle(element);
      return CanSerializeSingle(t);
    }

    private static bool CanSerializeSingle(Type t)
    {
      if (IsPrimitive(t) || t.IsEnum) return true;
      if (t.IsAbstract || t.IsInterface || t.IsPointer) return false;
      // System types ([Serializable] Dictionary, DateTime ...) are not Unity-serializable.
      if (t.Assembly == typeof(object).Assembly) return false;
      return IsSerializableType(t) && (t.IsClass || t.IsValueType);
    }

    private static object CreateInstance(Type type)
    {
      if (type.IsValueType) return Activator.CreateInstance(type);
      var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
      var ctor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
      if (ctor != null) return ctor.Invoke(null);
      // A constructor whose parameters are all optional runs the field initialisers too.
      ctor = type.GetConstructors(flags).FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
      if (ctor != null) return ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
      return RuntimeHelpers.GetUninitializedObject(type);
    }

    // ---- writing

    private static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
    {
      // No OnBeforeSerialize call is made before the fields are read, though reading does call
      // OnAfterDeserialize, whereas Unity's ToJson calls OnBeforeSerialize first on an
      // ISerializationCallbackReceiver.
      var fields = SerializedFields(obj.GetType());
      if (fields.Length == 0) { sb.Append("{}"); return; }
      sb.Append('{');
      for (var i = 0; i < fields.Length; i++)
      {
        if (i > 0) sb.Append(',');
        NewLine(sb, pretty, depth + 1);
        WriteString(sb, fields[i].Name);
        sb.Append(pretty ? ": " : ":");
        WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
      }
      NewLine(sb, pretty, depth);
      sb.Append('}');
    }

    /// <summary>
    /// Nested serializable classes recurse through WriteObject with no depth limit here, whereas
    /// Unity stops at ten levels of nesting and warns.
    /// </summary>
    private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
    {
      var element = ElementType(type);
      if (element != null)
      {
        var list = value as IList;
        if (list == null || list.Count == 0) { sb.Append("[]"); return; }
        sb.Append('[');
        for (var i = 0; i < list.Count; i++)
        {
          if (i > 0) sb.Append(',');
          NewLine(sb, pretty, depth + 1);
          WriteValue(sb, list[i], element, pretty, depth + 1);
        }
        NewLine(sb, pretty, depth);
        sb.Append(']');
        return;
      }
      if (type == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
      if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
      if (type.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
      if (type == typeof(float)) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
      if (type == typeof(double)) { sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
      if (IsPrimitive(type)) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
      // Unity holds no null for a serializable class: a missing instance is written with its defaults.
      WriteObject(sb, value ?? CreateInstance(type), pretty, depth);
    }

    private static void NewLine(StringBuilder sb, bool pretty, int depth)
    {
      if (!pretty) return;
      sb.Append('\n');
      sb.Append(' ', depth * 4);
    }

    private static void WriteString(StringBuilder sb, string s)
    {
      sb.Append('"');
      foreach (var c in s)
      {
        switch (c)
        {
          case '"': sb.Append("\\\""); break;
          case '\\': sb.Append("\\\\"); break;
          case '\n': sb.Append("\\n"); break;
          case '\r': sb.Append("\\r"); break;
          case '\t': sb.Append("\\t"); break;
          case '\b': sb.Append("\\b"); break;
          case '\f': sb.Append("\\f"); break;
          default:
            if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
            break;
        }
      }
      sb.Append('"');
    }

    // ---- reading: only the keys present are set; keys of no serialized field are ignored.

    private static JsonDocument Parse(string json)
    {
      try
      {
        return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
      }
      catch (JsonException ex)
      {
        throw new ArgumentException("JSON parse error: " + ex.Message, ex);
      }
    }

    private static object ReadObject(JsonElement json, object target, Type type)
    {
      if (json.ValueKind != JsonValueKind.Object) return target;
      var fields = SerializedFields(type);
      foreach (var property in json.EnumerateObject())
      {
        var field = fields.FirstOrDefault(f => f.Name == property.Name);
        if (field == null) continue;
        var current = field.GetValue(target);
        if (TryRead(property.Value, field.FieldType, current, out var value)) field.SetValue(target, value);
      }
      if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
      return target;
    }

    private static bool TryRead(JsonElement json, Type type, object current, out object value)
    {
      value = null;
      var element = ElementType(type);
      if (element != null)
      {
        if (json.ValueKind != JsonValueKind.Array && json.ValueKind != JsonValueKind.Null) return false;
        var items = new List<object>();
        if (json.ValueKind == JsonValueKind.Array)
        {
          foreach (var item in json.EnumerateArray())
            items.Add(TryRead(item, element, null, out var v) ? v : DefaultOf(element));
        }
        if (type.IsArray)
        {
          var array = Array.CreateInstance(element, items.Count);
          for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
          value = array;
        }
        else
        {
          var list = (IList)Activator.CreateInstance(type);
          foreach (var item in items) list.Add(item);
          value = list;
        }
        return true;
      }
      if (type == typeof(string))
      {
        if (json.ValueKind == JsonValueKind.String) { value = json.GetString(); return true; }
        if (json.ValueKind == JsonValueKind.Null) { value = ""; return true; }
        return false;
      }
      if (type == typeof(bool))
      {
        if (json.ValueKind == JsonValueKind.True || json.ValueKind == JsonValueKind.False) { value = json.GetBoolean(); return true; }
        return false;
      }
      if (type.IsEnum || IsPrimitive(type))
      {
        if (json.ValueKind != JsonValueKind.Number) return false;
        var target = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        object number;
        if (target == typeof(float) || target == typeof(double)) number = json.GetDouble();
        else if (json.TryGetInt64(out var l)) number = l;
        else if (json.TryGetUInt64(out var u)) number = u;
        else number = Math.Round(json.GetDouble());
        number = Convert.ChangeType(number, target, CultureInfo.InvariantCulture);
        value = type.IsEnum ? Enum.ToObject(type, number) : number;
        return true;
      }
      if (json.ValueKind != JsonValueKind.Object) return false;
      value = ReadObject(json, current ?? CreateInstance(type), type);
      return true;
    }

    private static object DefaultOf(Type type) =>
      type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : CreateInstance(type);
  }
}
