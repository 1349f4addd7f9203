/*
 * Contract for adding archive entries at a destination path from bytes, text, or a source file
 * path.
 */
namespace Calrero.Data
{
    public interface IZipWriter
    {
        void AddBytes(string destinationPath, byte[] data);
        void AddFile(string destinationPath, string sourcePath);
        void AddText(string destinationPath, string text);
    }
}
