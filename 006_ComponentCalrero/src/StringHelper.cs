/*
 * Wraps a string's UTF-8 bytes in a memory stream; null yields an empty stream.
 */
using System.IO;
using System.Text;

namespace Component_Calrero
{
    public static class StringHelper
    {
        public static Stream ToStream(this string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }
    }
}
