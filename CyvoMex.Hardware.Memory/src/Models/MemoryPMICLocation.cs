/*
 * Immutable bus address and identity of one PMIC on a module. WithProbeData returns a copy that is
 * marked present and carries the revision and vendor bytes read from the PMIC.
 */
namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryPMICLocation
{
    public MemoryPMICLocation(
        int index,
        ushort address,
        string deviceType,
        bool isPresent = false,
        byte? revisionID = null,
        byte? vendorID0 = null,
        byte? vendorID1 = null)
    {
        Index = index;
        Address = address;
        // Null is stored as an empty string, so DeviceType is never null.
        DeviceType = deviceType ?? string.Empty;
        IsPresent = isPresent;
        RevisionID = revisionID;
        VendorID0 = vendorID0;
        VendorID1 = vendorID1;
    }

    public int Index { get; }
    public ushort Address { get; }
    public string DeviceType { get; }
    public bool IsPresent { get; }
    public byte? RevisionID { get; }
    public byte? VendorID0 { get; }
    public byte? VendorID1 { get; }

    /// <summary>
    /// The revision byte is required here, so any PMIC marked present by this method has a
    /// revision; the index, address and device type carry over unchanged.
    /// </summary>
    public MemoryPMICLocation WithProbeData(
        byte revisionID,
        byte? vendorID0,
        byte? vendorID1)
        => new(
            Index,
            Address,
            DeviceType,
            isPresent: true,
            revisionID,
            vendorID0,
            vendorID1);
}
