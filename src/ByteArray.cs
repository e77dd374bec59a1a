/*
 * Collects bytes written one at a time in a memory stream and returns them as an array.
 */
using System.IO;
using System.IO.Compression;
using Ionic.Zlib;

internal class ByteArray
{
    private MemoryStream stream;
    private BinaryWriter writer;

    public ByteArray()
    {
        stream = new MemoryStream();
        writer = new BinaryWriter(stream);
    }

    public void writeByte(byte value)
    {
        writer.Write(value);
    }

    /// <summary>
    /// Rewinds and copies the whole stream; the position ends at the end, so later writes still
    /// append.
    /// </summary>
    public byte[] GetAllBytes()
    {
        byte[] result = new byte[stream.Length];

        stream.Position = 0;
        stream.Read(result, 0, result.Length);

        return result;
    }
}
