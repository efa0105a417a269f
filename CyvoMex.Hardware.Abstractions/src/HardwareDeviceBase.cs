/*
 * Abstract base for device drivers that holds identity fields and a protocol object of the
 * subclass's chosen type. Subclasses supply the sensor list and Refresh, and may override
 * Initialize and Dispose. The static helpers read multi-byte integers from raw buffers for them.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Core.Extensions;

namespace CyvoMex.Hardware.Abstractions;

public abstract class HardwareDeviceBase<TProtocol> : Interfaces.IHardwareDevice
{
    protected HardwareDeviceBase(string id, string name, string manufacturer, string model, string serialNumber, Enums.HardwareType hardwareType, TProtocol protocol)
    {
        // ID is the only required value. The descriptive strings are coerced to empty, so they
        // start out non-null.
        ID = id ?? throw new ArgumentNullException(nameof(id));
        Name = name ?? String.Empty;
        Manufacturer = manufacturer ?? String.Empty;
        Model = model ?? String.Empty;
        SerialNumber = serialNumber ?? String.Empty;
        HardwareType = hardwareType;
        Protocol = protocol;
    }

    public string ID { get; }
    public string Name { get; protected set; }
    public string Manufacturer { get; protected set; }
    public string Model { get; protected set; }
    public string SerialNumber { get; protected set; }
    public Enums.HardwareType HardwareType { get; protected set; }
    public string HardwareVersion { get; protected set; } = String.Empty;
    public string FirmwareVersion { get; protected set; } = String.Empty;
    public abstract IReadOnlyList<Interfaces.ISensor> Sensors { get; }
    public TProtocol Protocol { get; }

    /// <summary>
    /// By default Dispose releases nothing and Initialize reports success, so a subclass needs to
    /// override them only when it has setup or cleanup to do.
    /// </summary>
    public virtual void Dispose()
    {
    }

    public virtual Boolean Initialize()
    {
        return true;
    }

    public abstract Boolean Refresh();

    /// <summary>
    /// Each reader forwards to a byte-array extension method, so bounds checking and byte order
    /// come from that extension. Only UInt16 has a big-endian variant here.
    /// </summary>
    protected static UInt16 ReadUInt16LittleEndian(Byte[] data, Int32 offset)
    {
        return data.ToUInt16LittleEndian(offset);
    }

    protected static Int16 ReadInt16LittleEndian(Byte[] data, Int32 offset)
    {
        return data.ToInt16LittleEndian(offset);
    }

    protected static UInt16 ReadUInt16BigEndian(Byte[] data, Int32 offset)
    {
        return data.ToUInt16BigEndian(offset);
    }

    protected static Int32 ReadInt32LittleEndian(Byte[] data, Int32 offset)
    {
        return data.ToInt32LittleEndian(offset);
    }

    protected static UInt32 ReadUInt32LittleEndian(Byte[] data, Int32 offset)
    {
        return data.ToUInt32LittleEndian(offset);
    }
}
