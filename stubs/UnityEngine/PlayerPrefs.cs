// Stand-in for UnityEngine.PlayerPrefs: key/value pairs kept in PlayerPrefs.json under Application.persistentDataPath (written by Save and when the program quits, Engine.Run's end).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    private const string FileName = "PlayerPrefs.json";
    private static readonly object sync = new object();
    private static Dictionary<string, object> values;
    private static string loadedFrom;

    public static bool HasKey(string key)
    {
      lock (sync) return Values.ContainsKey(key);
    }

    public static int GetInt(string key) => GetInt(key, 0);

    public static int GetInt(string key, int defaultValue)
    {
      lock (sync) return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
      lock (sync) Values[key] = value;
    }

    public static string GetString(string key) => GetString(key, "");

    public static string GetString(string key, string defaultValue)
    {
      lock (sync) return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
    }

    public static void SetString(string key, string value)
    {
      lock (sync) Values[key] = value ?? "";
    }

    public static void Save()
    {
      lock (sync)
      {
        if (values == null) return;
        Directory.CreateDirectory(loadedFrom);
        using (var stream = File.Create(Path.Combine(loadedFrom, FileName)))
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
        {
          writer.WriteStartObject();
          foreach (var pair in values)
          {
            if (pair.Value is int i) writer.WriteNumber(pair.Key, i);
            else writer.WriteString(pair.Key, (string)pair.Value);
          }
          writer.WriteEndObject();
        }
      }
    }

    // Read from the file of the current persistentDataPath (again when that setting changes).
    private static Dictionary<string, object> Values
    {
      get
      {
        var folder = Application.persistentDataPath;
        if (values != null && loadedFrom == folder) return values;
        values = new Dictionary<string, object>();
        loadedFrom = folder;
        // Unity keeps these pairs in a store that depends on the platform, such as the registry on
        // Windows, not in a JSON file under persistentDataPath.
        var path = Path.Combine(folder, FileName);
        if (!File.Exists(path)) return values;
        try
        {
          using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
          {
            foreach (var property in doc.RootElement.EnumerateObject())
            {
              // Only whole numbers and strings are kept here, whereas Unity also stores floats. A
              // fractional number makes GetInt32 throw, and the catch below logs it, so the keys
              // after it stay unread.
              if (property.Value.ValueKind == JsonValueKind.Number) values[property.Name] = property.Value.GetInt32();
              else if (property.Value.ValueKind == JsonValueKind.String) values[property.Name] = property.Value.GetString();
            }
          }
        }
        catch (Exception ex)
        {
          Debug.LogError("PlayerPrefs: cannot read " + path + ": " + ex.Message);
        }
        return values;
      }
    }
  }
}
