using System.IO;
using System.Text;

namespace Component_Calrero
{
    /// <summary>
    /// Writes 16-bit PCM as a RIFF/WAVE file.
    /// </summary>
    public static class WaveHelper
    {
        /// <summary>
        /// pcm16 holds interleaved little-endian 16-bit samples; only its first byteLength bytes
        /// are written. The stream is left open.
        /// </summary>
        public static void Write(Stream stream, byte[] pcm16, int byteLength, int channels, int sampleRate)
        {
            const int bitsPerSample = 16;
            var blockAlign = channels*bitsPerSample/8;

            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + byteLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));

                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short) 1);
                writer.Write((short) channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate*blockAlign);
                writer.Write((short) blockAlign);
                writer.Write((short) bitsPerSample);

                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(byteLength);
                writer.Write(pcm16, 0, byteLength);
            }
        }
    }
}
