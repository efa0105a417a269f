/*
 * Adapts the reader's SMBus access to the byte and word reads that the DDR5 thermal reader needs.
 * Each instance is bound to one module's SPD hub and a fixed retry count. Probing passes the
 * configuration retry count, and temperature refreshes pass the thermal-sensor count.
 */
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

public sealed partial class DDR5MemoryModuleReader
{
    // Keeps low-level SMBus details out of the public reader partials.
    private sealed class ThermalRegisterAccess : IDDR5ThermalRegisterAccess
    {
        private readonly IMemorySMBusAccess _access;
        private readonly MemoryReaderOptions _options;
        private readonly MemoryModuleLocation _location;
        private readonly int _retries;

        internal ThermalRegisterAccess(
            IMemorySMBusAccess access,
            MemoryReaderOptions options,
            MemoryModuleLocation location,
            int retries)
        {
            _access = access;
            _options = options;
            _location = location;
            _retries = retries;
        }

        /// <summary>
        /// Reads one hub register and returns false with value 0 when the read fails or returns no
        /// data. The hub address is non-null because both creators return early or skip this path
        /// when it is missing.
        /// </summary>
        public bool TryReadByte(byte register, out byte value)
        {
            value = 0;
            if (!SMBusReadHelper.TryRead(
                _access,
                _options,
                _location.SMBusControllerIndex,
                _location.SPDHubAddress!.Value,
                register,
                1,
                MemorySMBusAccessKind.SPDHubRegister,
                MemorySMBusTransferFlags.None,
                _retries,
                out byte[] data)
                || data.Length < 1)
            {
                return false;
            }

            value = data[0];
            return true;
        }

        /// <summary>
        /// Reads two bytes and combines them little-endian, so bytes 0x10 then 0x02 give 0x0210.
        /// </summary>
        public bool TryReadWord(byte register, out ushort value)
        {
            return SMBusReadHelper.TryReadUInt16LittleEndian(
                _access,
                _options,
                _location.SMBusControllerIndex,
                _location.SPDHubAddress!.Value,
                register,
                MemorySMBusAccessKind.SPDHubRegister,
                MemorySMBusTransferFlags.None,
                _retries,
                out value);
        }
    }
}
