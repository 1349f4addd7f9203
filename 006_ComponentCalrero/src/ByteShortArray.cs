/*
 * Overlays a byte array and a short array on the same reference, so PCM samples written through
 * Shorts can be read as raw bytes.
 */
using System.Runtime.InteropServices;

namespace Component_Calrero
{
    [StructLayout(LayoutKind.Explicit)]
    public struct ByteShortArray
    {
        [FieldOffset(0)] public readonly byte[] Bytes;
        [FieldOffset(0)] public readonly short[] Shorts;

        public ByteShortArray(int bytesLength) : this()
        {
            Bytes = new byte[bytesLength];
        }

        public int BytesLength
        {
            get { return Bytes.Length; }
        }

        public int ShortsLength
        {
            // Derived from the byte count, two bytes per short, so 10 bytes give 5 shorts.
            get { return BytesLength/2; }
        }
    }
}
