/*
 * Writes entries one at a time into the single zip file at zipPath. The first write passes
 * fileExists as false, and every later write passes true.
 */
using System.IO;
using System.Text;
using Component_Zip.Plugins;
using Calrero.Data;

namespace Component_Zip
{
  public class ZipWriter : IZipWriter
  {
    private readonly string zipPath;
    private bool fileExists;

    public ZipWriter(string zipPath) { this.zipPath = zipPath; }

    public void AddBytes(string destinationPath, byte[] data)
    {
      lzip.buffer2File(9, zipPath, destinationPath, data, fileExists, null, null, false);

      // From now on, the calls to buffer2File pass true.
      fileExists = true;
    }

    public void AddFile(string destinationPath, string sourcePath) { AddBytes(destinationPath, File.ReadAllBytes(sourcePath)); }
    public void AddText(string destinationPath, string text)
    {
      // Null or empty text is stored as a single newline. Otherwise a trailing newline is added
      // only if it is missing, so "abc" is stored as "abc\n".
      if (string.IsNullOrEmpty(text))
      {
        text = "\n";
      }
      else
      {
        var last = text[text.Length - 1];
        if (last != '\n') { text += "\n"; }
      }
      AddBytes(destinationPath, Encoding.UTF8.GetBytes(text));
    }
  }
}
