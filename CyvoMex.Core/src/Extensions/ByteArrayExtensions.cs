/*
 * Bounds checks, slices and endian reads over byte arrays, as the SPD decoders and device readers
 * use them.
 */
using System.Buffers.Binary;

namespace CyvoMex.Core.Extensions;

public static class ByteArrayExtensions
{
    /// <summary>
    /// True when the array exists and holds length bytes starting at offset.
    /// </summary>
    public static bool HasRange(this byte[]? data, int offset, int length)
    {
        return data != null && offset >= 0 && length >= 0 && offset <= data.Length - length;
    }

    public static byte[] CopyRange(this byte[] data, int offset, int length)
    {
        return data.AsSpan(offset, length).ToArray();
    }

    public static ushort ToUInt16LittleEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));

    public static short ToInt16LittleEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(offset));

    public static ushort ToUInt16BigEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset));

    public static int ToInt32LittleEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(offset));

    public static uint ToUInt32LittleEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));

    public static float ToSingleLittleEndian(this byte[] data, int offset)
        => BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(offset));
}
