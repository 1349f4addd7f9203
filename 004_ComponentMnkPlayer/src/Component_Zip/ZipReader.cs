/*
 * Wraps the bytes of a zip archive held in memory and reads them through the lzip plugin. The
 * constructor lists the entries once into a set. Later lookups check that set before extracting
 * anything, and GetText decodes an entry as UTF-8, returning null if the entry is missing or
 * decoding fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Component_Zip.Plugins;
using Calrero.Data;
using UnityEngine;

namespace Component_Zip
{
  public class ZipReader : IZipReader
  {
    private readonly byte[] data;

    private readonly HashSet<string> fileNames = new HashSet<string>();
    private readonly string persistentDataPath;

    /// <summary>
    /// Reads the whole archive into memory up front.
    /// </summary>
    public ZipReader(string path, string persistentDataPath)
        : this(File.ReadAllBytes(path), persistentDataPath) { }

    public ZipReader(byte[] data, string persistentDataPath)
    {
      this.data = data;
      this.persistentDataPath = persistentDataPath;
      GetFileNamesFromZip();
    }

    public IEnumerable<string> FileNames => fileNames;

    public bool Contains(string fileName) { return fileNames.Contains(fileName); }

    /// <summary>
    /// Pass the extension without the dot. HashSet order is unspecified, so with several matches
    /// any one of them may be returned.
    /// </summary>
    public string FindWithExtension(string extension) { return fileNames.FirstOrDefault(path => path.EndsWith("." + extension)); }

    public byte[] GetBytes(string fileName)
    {
      // Names not listed in the archive return null without calling the extractor.
      if (!Contains(fileName)) return null;

      var crc = lzip.entry2Buffer(null, fileName, data, null);
      return crc;
    }

    public string GetText(string fileName)
    {
      var bytes = GetBytes(fileName);
      if (bytes == null) return null;

      try { return Encoding.UTF8.GetString(bytes); }
      catch
      {
        return null;
      }
    }

    private void GetFileNamesFromZip()
    {
      fileNames.Clear();
      var count = lzip.getFileInfo(null, persistentDataPath, data);
      // On a negative count the error is logged and the name set stays empty, so every lookup then
      // misses.
      if (count < 0)
      {
        Debug.LogError($"lzip.getFileWith returned error {count}");
        return;
      }

      if (lzip.ninfo == null)
      {
        Debug.LogError("lzip.ninfo is null");
        return;
      }

      // The names are read from the static lzip.ninfo right after getFileInfo.
      foreach (var path in lzip.ninfo) { fileNames.Add(path); }
    }
  }
}
