// Stand-in for UnityEngine.Resources: Load reads the file Resources/<path>.<extension> under a folder that is a setting
// (UNITY_RESOURCES_PATH, else ./Resources): text files and WAV as in asset bundles, and a ScriptableObject type from
// the JSON of a ".json" or ".asset" file (JsonUtility).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
  public static class Resources
  {
    private static string Folder
    {
      get
      {
        var value = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
        return string.IsNullOrEmpty(value) ? Path.Combine(Directory.GetCurrentDirectory(), "Resources") : value;
      }
    }

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    public static Object Load(string path, Type type)
    {
      var full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
      var directory = Path.GetDirectoryName(full);
      if (!Directory.Exists(directory)) return null;

      foreach (var file in Directory.GetFiles(directory, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal))
      {
        if (file.EndsWith(".meta", StringComparison.Ordinal)) continue;
        var extension = Path.GetExtension(file).ToLowerInvariant();
        if (typeof(ScriptableObject).IsAssignableFrom(type) && (extension == ".json" || extension == ".asset"))
        {
          var asset = ScriptableObject.CreateInstance(type);
          JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
          asset.name = Path.GetFileNameWithoutExtension(file);
          return asset;
        }
        var made = AssetBundle.CreateAsset(file, File.ReadAllBytes(file), type);
        if (made != null) return made;
      }
      return null;
    }

    public static ResourceRequest LoadAsync<T>(string path) where T : Object
    {
      var request = new ResourceRequest(Load(path, typeof(T)));
      request.Finish();
      return request;
    }
  }

  public class ResourceRequest : AsyncOperation
  {
    internal ResourceRequest(Object asset) { this.asset = asset; }

    public Object asset { get; }
  }
}
