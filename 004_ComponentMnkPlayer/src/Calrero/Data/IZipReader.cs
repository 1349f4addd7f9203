/*
 * Contract for reading archive entries by path, as bytes or text, and for listing entry names.
 */
using System.Collections.Generic;

namespace Calrero.Data
{
    public interface IZipReader
    {
        bool Contains(string path);
        byte[] GetBytes(string path);
        string GetText(string path);
        IEnumerable<string> FileNames { get; }
    }
}
