/*
 * One SPD cell: its byte offset and length, its formatted and raw values, and text keys for its
 * category and name. A key is either a hardware text key or a memory text key. Category and Name
 * prefer the hardware key and otherwise use the memory key, translating on every read. The
 * invariant variants resolve the same keys in the invariant culture.
 */
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Localization;

namespace CyvoMex.Hardware.Memory.Models;

/// <summary>Raw and formatted SPD inventory cell.</summary>
public sealed class MemorySPDField
{
    /// <summary>
    /// Sets only memory keys; the hardware keys stay null, so the text always comes from
    /// MemoryTextTranslation.
    /// </summary>
    public MemorySPDField(
        int offset,
        int length,
        MemoryTextKey categoryKey,
        MemoryTextKey nameKey,
        string value,
        string rawValue)
    {
        Offset = offset;
        Length = length;
        CategoryKey = categoryKey;
        NameKey = nameKey;
        Value = value ?? string.Empty;
        RawValue = rawValue ?? string.Empty;
    }

    /// <summary>
    /// Copies both key pairs from the definition. For category and for name, at least one key of
    /// the pair must be set, or reading the text throws on the null memory key.
    /// </summary>
    internal MemorySPDField(
        SPDFieldDefinition definition,
        string value,
        string rawValue)
    {
        Offset = definition.Offset;
        Length = definition.Length;
        CategoryKey = definition.CategoryKey;
        HardwareCategoryKey = definition.HardwareCategoryKey;
        NameKey = definition.NameKey;
        HardwareNameKey = definition.HardwareNameKey;
        Value = value ?? string.Empty;
        RawValue = rawValue ?? string.Empty;
    }

    public int Offset { get; }
    public int Length { get; }
    public MemoryTextKey? CategoryKey { get; }
    public HardwareTextKey? HardwareCategoryKey { get; }
    public MemoryTextKey? NameKey { get; }
    public HardwareTextKey? HardwareNameKey { get; }
    /// <summary>
    /// Looked up on every read rather than stored, so the text follows whatever culture the
    /// translation uses at that moment.
    /// </summary>
    public string Category => HardwareCategoryKey is { } categoryKey
        ? HardwareTextTranslation.GetText(categoryKey)
        : MemoryTextTranslation.GetText(CategoryKey!.Value);
    public string Name => HardwareNameKey is { } nameKey
        ? HardwareTextTranslation.GetText(nameKey)
        : MemoryTextTranslation.GetText(NameKey!.Value);
    public string Value { get; }
    public string RawValue { get; }
    /// <summary>
    /// Culture-independent text, for output that must not change with the user's language.
    /// </summary>
    internal string InvariantCategory => HardwareCategoryKey is { } categoryKey
        ? HardwareTextTranslation.GetInvariantText(categoryKey)
        : MemoryTextTranslation.GetInvariantText(CategoryKey!.Value);
    internal string InvariantName => HardwareNameKey is { } nameKey
        ? HardwareTextTranslation.GetInvariantText(nameKey)
        : MemoryTextTranslation.GetInvariantText(NameKey!.Value);
}
