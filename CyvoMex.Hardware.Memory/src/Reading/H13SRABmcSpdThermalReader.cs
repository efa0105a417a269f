/*
 * Reads DDR5 module thermal data on one board by asking the BMC, through the DriverDevice, for a
 * slot's SPD5118 thermal registers. The nested ThermalRegisterAccess adapts that driver call to
 * IDDR5ThermalRegisterAccess, and both entry points pass it to DDR5MemoryThermalReader for
 * decoding. Probe discovers everything for one slot. ReadVolatileData reuses the sensor facts
 * already in a snapshot and rereads only the temperature, falling back to Probe while those facts
 * are unknown. The reader keeps no cache, and every call builds a new access object and result.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Platform-specific BMC SPD thermal reader for Supermicro H13SRA-TF.
/// Uses IPMI SPD5118 Hub commands to read thermal sensor registers.
/// </summary>
internal sealed class H13SRABmcSpdThermalReader : IMemoryVolatileDataReader
{
    /// <summary>
    /// Primary SPD SMBus interface index.
    /// </summary>
    private const uint InterfaceIndex = 0;

    /// <summary>
    /// Source label for temperature data read through the BMC.
    /// </summary>
    private const string TemperatureSource = "SPD5118 Hub via IPMI";

    /// <summary>
    /// The DriverDevice for sending IOCTL requests.
    /// </summary>
    private readonly DriverDevice _device;

    /// <summary>
    /// Whether volatile data reading is enabled.
    /// </summary>
    private readonly bool _readVolatileData;

    /// <summary>
    /// Initializes a new H13SRABmcSpdThermalReader.
    /// </summary>
    internal H13SRABmcSpdThermalReader(DriverDevice device, MemoryReaderOptions options)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        // A null options object falls back to the defaults of a new MemoryReaderOptions.
        _readVolatileData = (options ?? new MemoryReaderOptions()).ReadVolatileData;
    }

    /// <summary>
    /// Probes whether the given DIMM slot has a thermal sensor and reads its data.
    /// </summary>
    /// <param name="slot">The SPD slot address to probe.</param>
    /// <returns>The probed volatile thermal data.</returns>
    internal MemoryVolatileData Probe(byte slot)
    {
        var result = new MemoryVolatileData();
        var access = new ThermalRegisterAccess(_device, slot);
        // Null is passed as the fallback enable state. If the enable register can't be read,
        // ThermalSensorEnabled stays null, and the != false test below still reads the
        // temperature.
        DDR5MemoryThermalReader.Probe(result, null, access);

        // The source label is set only for a confirmed sensor. A failed capability read returns
        // the result with HasThermalSensor null and no source.
        if (result.HasThermalSensor == true)
        {
            result.TemperatureSource = TemperatureSource;

            if (_readVolatileData && result.ThermalSensorEnabled != false)
                DDR5MemoryThermalReader.ReadTemperature(result, access);
        }

        return result;
    }

    /// <summary>
    /// Reads volatile data (primarily temperature) for a detected slot.
    /// Probes H13SRA SPD thermal registers through the BMC.
    /// </summary>
    /// <param name="snapshot">The memory module snapshot containing slot information.</param>
    /// <returns>Freshly probed data, or the known sensor state with a newly read temperature.</returns>
    MemoryVolatileData IMemoryVolatileDataReader.ReadVolatileData(MemoryModuleSnapshot snapshot)
    {
        // With volatile reading switched off, an empty result comes back without any BMC traffic,
        // even for slots never probed.
        if (!_readVolatileData)
            return new MemoryVolatileData();

        byte slot = (byte)snapshot.Location.SlotIndex;

        // A missing snapshot result or an unknown HasThermalSensor means discovery never
        // succeeded, so the slot is probed again in full.
        if (snapshot.VolatileData == null || snapshot.VolatileData.HasThermalSensor == null)
            return Probe(slot);

        // Only the sensor facts carry over. The limits and status from the earlier probe aren't
        // copied and are left unset here.
        var result = new MemoryVolatileData
        {
            HasThermalSensor = snapshot.VolatileData.HasThermalSensor,
            ThermalSensorEnabled = snapshot.VolatileData.ThermalSensorEnabled,
            TemperatureResolutionCelsius = snapshot.VolatileData.TemperatureResolutionCelsius,
            TemperatureSource = snapshot.VolatileData.TemperatureSource,
        };

        // The temperature is read when the sensor exists and isn't known to be disabled, which
        // includes an unknown enable state.
        if (snapshot.VolatileData.HasThermalSensor == true &&
            snapshot.VolatileData.ThermalSensorEnabled != false)
        {
            var access = new ThermalRegisterAccess(_device, slot);
            DDR5MemoryThermalReader.ReadTemperature(result, access);
        }

        return result;
    }

    /// <summary>
    /// DDR5 SPD thermal register access backed by the native IPMI SPD5118 Hub reader.
    /// </summary>
    private sealed class ThermalRegisterAccess : IDDR5ThermalRegisterAccess
    {
        /// <summary>
        /// The DriverDevice for ioctl requests.
        /// </summary>
        private readonly DriverDevice _device;

        /// <summary>
        /// Target DIMM slot address.
        /// </summary>
        private readonly byte _slot;

        /// <summary>
        /// Initializes a new thermal register access.
        /// </summary>
        internal ThermalRegisterAccess(DriverDevice device, byte slot)
        {
            _device = device;
            _slot = slot;
        }

        /// <summary>
        /// Attempts to read a one-byte standard SPD thermal register.
        /// </summary>
        public bool TryReadByte(byte register, out byte value)
        {
            value = 0;
            if (!TryRead(register, 1, out byte[]? response) || response is null)
                return false;

            value = response[0];
            return true;
        }

        /// <summary>
        /// Attempts to read a two-byte little-endian standard SPD thermal register.
        /// </summary>
        public bool TryReadWord(byte register, out ushort value)
        {
            value = 0;
            if (!TryRead(register, 2, out byte[]? response) || response is null)
                return false;

            // The low byte comes first, so a reply of 0x90, 0x01 gives 0x0190, which is 400.
            value = (ushort)(response[0] | (response[1] << 8));
            return true;
        }

        /// <summary>
        /// Reads from a standard SPD thermal register by slot and register address.
        /// </summary>
        private bool TryRead(byte register, int length, out byte[]? response)
        {
            try
            {
                bool success = _device.TryReadH13SRASpdThermalRegister(
                    InterfaceIndex,
                    _slot,
                    register,
                    out byte ccCode,
                    out response,
                    out DriverIoctlFailure? failure);

                // The length isn't sent to the driver and only checks the reply. A read succeeds
                // only when the call succeeds, the IPMI completion code is zero and exactly the
                // expected number of bytes came back.
                return success && ccCode == 0 && response?.Length == length;
            }
            catch (ObjectDisposedException)
            {
                // A disposed device counts as an ordinary failed read instead of throwing to the
                // caller.
                response = null;
                return false;
            }
        }
    }
}
