// Stand-in for the native zip plug-in Component_Zip.Plugins.lzip: the members ZipReader and ZipWriter call, over System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Component_Zip.Plugins
{
  public static class lzip
  {
    /// <summary>Entry names (files only) listed by the last getFileInfo.</summary>
    public static List<string> ninfo = new List<string>();

    /// <summary>
    /// Lists the archive's file entries into ninfo; the archive is FileBuffer, or the file zipArchive when FileBuffer is
    /// null. `path` is the plug-in's working folder, which this stand-in does not need. Returns the entry count, or -1
    /// when the archive cannot be read.
    /// </summary>
    public static int getFileInfo(string zipArchive, string path, byte[] FileBuffer)
    {
      ninfo = new List<string>();
      try
      {
        using (var archive = Open(zipArchive, FileBuffer))
        {
          foreach (var entry in archive.Entries)
          {
            // Folder entries end with a slash and hold no data.
            if (entry.FullName.EndsWith("/")) continue;
            ninfo.Add(entry.FullName);
          }
        }
        return ninfo.Count;
      }
      catch (Exception)
      {
        return -1;
      }
    }

    /// <summary>The bytes of one entry, or null when the archive or the entry cannot be read (encrypted entries are not supported).</summary>
    public static byte[] entry2Buffer(string zipArchive, string entry, byte[] FileBuffer, string password)
    {
      try
      {
        using (var archive = Open(zipArchive, FileBuffer))
        {
          var found = archive.GetEntry(entry);
          if (found == null) return null;
          using (var input = found.Open())
          using (var output = new MemoryStream())
          {
            input.CopyTo(output);
            return output.ToArray();
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Writes buffer as entry arc_filename of the archive file zipArchive, deflated at levelOfCompression (0-9).
    /// append=false replaces any existing archive with a new one; append=true adds to the existing archive (made when
    /// missing). Password, comment and bzip2 are not supported (the callers pass none).
    /// </summary>
    public static bool buffer2File(int levelOfCompression, string zipArchive, string arc_filename, byte[] buffer, bool append, string comment, string password, bool useBz2)
    {
      try
      {
        var exists = append && File.Exists(zipArchive);
        using (var stream = new FileStream(zipArchive, exists ? FileMode.Open : FileMode.Create, FileAccess.ReadWrite))
        using (var archive = new ZipArchive(stream, exists ? ZipArchiveMode.Update : ZipArchiveMode.Create))
        {
          var entry = archive.CreateEntry(arc_filename, Level(levelOfCompression));
          using (var output = entry.Open())
          {
            output.Write(buffer, 0, buffer.Length);
          }
        }
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    private static ZipArchive Open(string zipArchive, byte[] FileBuffer)
    {
      Stream stream = FileBuffer != null ? new MemoryStream(FileBuffer, false) : File.OpenRead(zipArchive);
      return new ZipArchive(stream, ZipArchiveMode.Read, false);
    }

    private static CompressionLevel Level(int levelOfCompression)
    {
      if (levelOfCompression <= 0) return CompressionLevel.NoCompression;
      if (levelOfCompression <= 3) return CompressionLevel.Fastest;
      if (levelOfCompression <= 8) return CompressionLevel.Optimal;
      return CompressionLevel.SmallestSize;
    }
  }
}
