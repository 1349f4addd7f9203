// Stand-in for UnityEngine.Resources and TextAsset: Resources.Load reads the file Resources/<path>.<ext> under the resources folder
// (setting UNITY_RESOURCES_PATH, else Resources beside the program): a ScriptableObject type from a .json (or .asset) file holding its serialized
// fields as JsonUtility writes them, a TextAsset from any file, a Texture2D from a .png/.jpg.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
  public class TextAsset : Object
  {
    private readonly byte[] data;

    public TextAsset() : this("") { }

    public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }

    internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

    public string text => Encoding.UTF8.GetString(data);

    public byte[] bytes => (byte[])data.Clone();

    public long dataSize => data.Length;

    public override string ToString() => text;
  }

  public static class Resources
  {
    /// <summary>UNITY_RESOURCES_PATH, else the Resources folder beside the program (its build copies the repo's Resources/ there).</summary>
    public static string folder
    {
      get
      {
        var value = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
        return string.IsNullOrEmpty(value) ? Path.Combine(AppContext.BaseDirectory, "Resources") : value;
      }
    }

    public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

    public static Object Load(string path) => Load(path, typeof(Object));

    /// <summary>The asset at Resources/path (no extension) of the asked type, or null.</summary>
    public static Object Load(string path, Type systemTypeInstance)
    {
      if (string.IsNullOrEmpty(path)) return null;
      var full = Path.Combine(folder, path.Replace('\\', '/'));
      var directory = Path.GetDirectoryName(full);
      if (!Directory.Exists(directory)) return null;
      var name = Path.GetFileName(full);
      var files = Directory.GetFiles(directory)
        .Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.Ordinal))
        .OrderBy(f => f, StringComparer.Ordinal);
      foreach (var file in files)
      {
        var asset = Read(file, systemTypeInstance);
        if (asset != null)
        {
          asset.name = name;
          return asset;
        }
      }
      return null;
    }

    private static Object Read(string file, Type type)
    {
      var ext = Path.GetExtension(file).ToLowerInvariant();
      if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && (ext == ".json" || ext == ".asset"))
      {
        var so = ScriptableObject.CreateInstance(type);
        if (so == null) return null;
        JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
        return so;
      }
      if ((type == typeof(Texture2D) || type == typeof(Texture)) && (ext == ".png" || ext == ".jpg" || ext == ".jpeg"))
      {
        var texture = new Texture2D(2, 2);
        return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
      }
      if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllBytes(file));
      return null;
    }
  }
}
