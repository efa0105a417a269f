/*
 * Holds one decoded DDR5 SPD extension profile: where it starts, its kind and revision, and
 * optional PMIC and flag details. Values the decoder did not find stay null, and the voltage list
 * is empty instead of null. All properties are read-only, so a profile does not change after it is
 * built.
 */
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Captures a DDR5 module extension profile decoded from SPD.
/// </summary>
public sealed class MemoryExtensionProfile
{
    /// <summary>
    /// Initializes a new extension profile.
    /// </summary>
    /// <param name="profileKind">The extension profile kind.</param>
    /// <param name="offset">The offset where the structure starts in SPD.</param>
    /// <param name="revision">The module encoder revision.</param>
    /// <param name="profileIndex">The profile/copy index when available.</param>
    /// <param name="hasASCIISignature">A value indicating whether an ASCII signature is present.</param>
    /// <param name="PMICCount">Number of jointly managed PMICs declared by a PMIC extension.</param>
    /// <param name="PMICVoltageStepMillivolts">PMIC voltage programming step in millivolts.</param>
    /// <param name="profileFlags">Optional profile flags.</param>
    /// <param name="timingFlags">Optional timing flags.</param>
    /// <param name="voltages">Decoded PMIC voltage programming values.</param>
    public MemoryExtensionProfile(
        MemoryExtensionProfileKind profileKind,
        int offset,
        string revision,
        int? profileIndex = null,
        bool hasASCIISignature = false,
        int? PMICCount = null,
        int? PMICVoltageStepMillivolts = null,
        byte? profileFlags = null,
        byte? timingFlags = null,
        IReadOnlyList<MemoryVoltageData>? voltages = null)
    {
        ProfileKind = profileKind;
        Offset = offset;
        // A null revision becomes an empty string, so Revision is never null.
        Revision = revision ?? string.Empty;
        ProfileIndex = profileIndex;
        HasASCIISignature = hasASCIISignature;
        // The parameter has the same name as the property, so the this. qualifier is needed to
        // assign the property instead of the parameter to itself.
        this.PMICCount = PMICCount;
        this.PMICVoltageStepMillivolts = PMICVoltageStepMillivolts;
        // The flag bytes stay null when absent, which keeps them distinct from a present value of
        // zero.
        ProfileFlags = profileFlags;
        TimingFlags = timingFlags;
        // A null list becomes an empty array, so callers can enumerate Voltages without a null
        // check.
        Voltages = voltages ?? Array.Empty<MemoryVoltageData>();
    }

    /// <summary>
    /// Gets a value indicating whether an ASCII signature is present.
    /// </summary>
    public bool HasASCIISignature { get; }

    /// <summary>
    /// Gets the offset where the structure starts in SPD.
    /// </summary>
    public int Offset { get; }

    /// <summary>
    /// Gets number of jointly managed PMICs declared by a PMIC extension.
    /// </summary>
    public int? PMICCount { get; }

    /// <summary>
    /// Gets PMIC voltage programming step in millivolts.
    /// </summary>
    public int? PMICVoltageStepMillivolts { get; }

    /// <summary>
    /// Gets the extension profile kind.
    /// </summary>
    public MemoryExtensionProfileKind ProfileKind { get; }

    /// <summary>
    /// Gets the profile/copy index when known.
    /// </summary>
    public int? ProfileIndex { get; }

    /// <summary>
    /// Gets optional profile flags.
    /// </summary>
    public byte? ProfileFlags { get; }

    /// <summary>
    /// Gets the module encoder revision.
    /// </summary>
    public string Revision { get; }

    /// <summary>
    /// Gets optional timing flags.
    /// </summary>
    public byte? TimingFlags { get; }

    /// <summary>
    /// Gets decoded PMIC voltage programming values.
    /// </summary>
    public IReadOnlyList<MemoryVoltageData> Voltages { get; }
}
