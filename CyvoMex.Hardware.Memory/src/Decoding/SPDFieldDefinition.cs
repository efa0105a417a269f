/*
 * Describes labelled SPD byte ranges and reads them into MemorySPDField values. Each definition
 * holds an offset and length, one category key and one name key from either the memory or the
 * hardware text set, and an optional decoder. The reader turns each definition whose range fits
 * into a field with a decoded value and a raw hex string.
 */
using CyvoMex.Hardware.Memory.Localization;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Core.Utilities;
using static CyvoMex.Core.Extensions.ByteArrayExtensions;

namespace CyvoMex.Hardware.Memory.Decoding;

using CyvoMex.Hardware.Localization;

internal sealed class SPDFieldDefinition
{
    /// <summary>
    /// The four constructors cover each pairing of key types. Exactly one category key and one name
    /// key end up set, and the other of each pair stays null.
    /// </summary>
    public SPDFieldDefinition(int offset, int length, MemoryTextKey categoryKey, MemoryTextKey nameKey, System.Func<byte[], string> decoder = null)
    {
        Offset = offset;
        Length = length;
        CategoryKey = categoryKey;
        NameKey = nameKey;
        Decoder = decoder;
    }

    public SPDFieldDefinition(int offset, int length, MemoryTextKey categoryKey, HardwareTextKey nameKey, System.Func<byte[], string> decoder = null)
    {
        Offset = offset;
        Length = length;
        CategoryKey = categoryKey;
        HardwareNameKey = nameKey;
        Decoder = decoder;
    }

    public SPDFieldDefinition(int offset, int length, HardwareTextKey categoryKey, MemoryTextKey nameKey, System.Func<byte[], string> decoder = null)
    {
        Offset = offset;
        Length = length;
        HardwareCategoryKey = categoryKey;
        NameKey = nameKey;
        Decoder = decoder;
    }

    public SPDFieldDefinition(int offset, int length, HardwareTextKey categoryKey, HardwareTextKey nameKey, System.Func<byte[], string> decoder = null)
    {
        Offset = offset;
        Length = length;
        HardwareCategoryKey = categoryKey;
        HardwareNameKey = nameKey;
        Decoder = decoder;
    }

    public int Offset { get; }
    public int Length { get; }
    public MemoryTextKey? CategoryKey { get; }
    public HardwareTextKey? HardwareCategoryKey { get; }
    public MemoryTextKey? NameKey { get; }
    public HardwareTextKey? HardwareNameKey { get; }
    public System.Func<byte[], string> Decoder { get; }
}

internal static class SPDFieldReader
{
    public static IReadOnlyList<MemorySPDField> Read(byte[] SPD, IEnumerable<SPDFieldDefinition> definitions)
    {
        List<MemorySPDField> result = new();

        foreach (SPDFieldDefinition definition in definitions)
        {
            // Definitions whose range exceeds the array are skipped silently, so a short dump
            // yields fewer fields while the rest keep their order.
            if (!SPD.HasRange(definition.Offset, definition.Length))
            {
                continue;
            }

            // The decoder gets only the copied slice, so its index 0 is the field's first byte,
            // not an SPD offset.
            byte[] data = SPD.CopyRange(definition.Offset, definition.Length);
            // Without a decoder, the value falls back to the same space-separated hex as the raw
            // value.
            string value = definition.Decoder != null ? definition.Decoder(data) : StringUtilities.ToHexString(data, 0, data.Length, " ");
            string rawValue = StringUtilities.ToHexString(data, 0, data.Length, " ");

            result.Add(new MemorySPDField(definition, value, rawValue));
        }

        return result;
    }
}
