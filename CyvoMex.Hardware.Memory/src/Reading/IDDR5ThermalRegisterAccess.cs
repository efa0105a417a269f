/*
 * Reads DDR5 thermal registers, addressed by an 8-bit register number, as bytes or 16-bit words.
 */
namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Represents DDR5 register access.
/// </summary>
interface IDDR5ThermalRegisterAccess
{
    /// <summary>
    /// Attempts to read byte.
    /// </summary>
    bool TryReadByte(byte register, out byte value);

    /// <summary>
    /// Word counterpart of TryReadByte, using the same register addressing.
    /// </summary>
    bool TryReadWord(byte register, out ushort value);

}
