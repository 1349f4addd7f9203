// Stand-in for UnityEngine.AssetBundle: a bundle file is a zip whose entries are its assets by name (".txt" and other text
// files -> TextAsset, ".wav" -> AudioClip); loads finish at once and their requests can be yielded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
  public class AssetBundle : Object
  {
    private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md" };

    private readonly Dictionary<string, byte[]> entries;
    private readonly List<Object> loaded = new List<Object>();

    private AssetBundle(string name, Dictionary<string, byte[]> entries)
    {
      this.name = name;
      this.entries = entries;
    }

    /// <summary>The bundle of a zip file; its assetBundle is null when the file is missing or no zip.</summary>
    public static AssetBundleCreateRequest LoadFromFileAsync(string path)
    {
      AssetBundle bundle = null;
      try
      {
        using (var zip = ZipFile.OpenRead(path))
        {
          var entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
          foreach (var entry in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
            using (var stream = entry.Open())
            using (var copy = new MemoryStream())
            {
              stream.CopyTo(copy);
              entries[entry.FullName.Replace('\\', '/')] = copy.ToArray();
            }
          bundle = new AssetBundle(Path.GetFileNameWithoutExtension(path), entries);
        }
      }
      catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
      {
        Debug.LogError("Unable to open archive file: " + path);
      }
      var request = new AssetBundleCreateRequest(bundle);
      request.Finish();
      return request;
    }

    /// <summary>The entries' paths, in lower case as Unity gives them.</summary>
    public string[] GetAllAssetNames() => entries.Keys.Select(k => k.ToLowerInvariant()).ToArray();

    /// <summary>An asset by its path in the bundle, or by its file name with or without the extension.</summary>
    public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

    public Object LoadAsset(string name, Type type)
    {
      if (name == null) return null;
      var key = entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
        ?? entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase))
        ?? entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
      if (key == null) return null;
      var asset = CreateAsset(key, entries[key], type);
      if (asset != null) loaded.Add(asset);
      return asset;
    }

    public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
    {
      var request = new AssetBundleRequest(LoadAsset(name, typeof(T)));
      request.Finish();
      return request;
    }

    /// <summary>Frees the bundle, and with true the assets loaded from it too.</summary>
    public void Unload(bool unloadAllLoadedObjects)
    {
      if (unloadAllLoadedObjects) foreach (var asset in loaded) DestroyImmediate(asset, true);
      loaded.Clear();
      entries.Clear();
      DestroyImmediate(this, true);
    }

    /// <summary>The asset a file makes, when it is of the asked type (null otherwise).</summary>
    internal static Object CreateAsset(string path, byte[] bytes, Type type)
    {
      var name = Path.GetFileNameWithoutExtension(path);
      var extension = Path.GetExtension(path).ToLowerInvariant();
      Object asset = null;
      if (extension == ".wav") asset = AudioClip.FromWav(name, bytes);
      else if (TextExtensions.Contains(extension)) asset = new TextAsset(name, bytes);
      return asset != null && type.IsInstanceOfType(asset) ? asset : null;
    }
  }

  public class AssetBundleCreateRequest : AsyncOperation
  {
    internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

    public AssetBundle assetBundle { get; }
  }

  public class AssetBundleRequest : AsyncOperation
  {
    internal AssetBundleRequest(Object asset) { this.asset = asset; }

    public Object asset { get; }
  }
}
