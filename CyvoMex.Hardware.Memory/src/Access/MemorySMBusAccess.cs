/*
 * Detects which SPD memory generation the installed modules use by probing SMBus addresses
 * 0x50-0x57 on each usable controller and caches the result. Reads and writes aimed at those
 * addresses then go through page-aware SPD access, while other traffic passes straight to the
 * transport. The detected type, controller capabilities and confirmed DDR4 addresses are shared
 * state guarded by one lock, and RememberControllerCapabilities clears and refills that state
 * whenever the controller list is fetched. Every multi-step bus sequence, such as a page select
 * followed by reads or writes, runs inside the transport's exclusive-access scope so the page
 * cannot move in between. Each public entry point turns a TimeoutException into a Timeout error.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Public and explicit interface members never let a TimeoutException escape; they return false or
/// MemoryType.Other instead.
/// </summary>
public class MemorySMBusAccess : IMemorySMBusAccess, IMemorySMBusWriteAccess, IMemorySPDBlockAccess, IMemorySPDHubIdentityAccess
{
  /// <summary>
  /// Inclusive range of SMBus addresses treated as SPD devices: eight slots, 0x50 through 0x57.
  /// </summary>
  private const ushort SPDAddressBegin = 0x50;
  private const ushort SPDAddressEnd = 0x57;
  /// <summary>
  /// Upper limit for one SMBus block; public entry points reject longer requests, and
  /// per-controller limits are capped to it.
  /// </summary>
  private const ushort MaximumSMBusTransferLength = 32;
  private const ushort SPDMemoryTypeOffset = 2;
  private const ushort DDR5HubDeviceTypeMostRegister = 0x00;
  private const ushort DDR5HubDeviceTypeLeastRegister = 0x01;
  private const ushort DDR5HubVendorIDMostRegister = 0x03;
  private const ushort DDR5HubVendorIDLeastRegister = 0x04;
  private const byte DDR5HubDeviceTypeMost = 0x51;
  private const byte DDR5HubDeviceTypeLeast = 0x18;
  /// <summary>
  /// The low three bits of the DDR5 page select register hold the page, giving pages 0-7; any
  /// higher bit set ends the hub probe as non-hub.
  /// </summary>
  private const byte DDR5HubPageMask = 0x07;
  private const ushort DDR3SPDLength = 256;
  /// <summary>
  /// DDR4 page selection writes to bus address 54 for page 0 and 55 for page 1; receiving a byte
  /// from 54 is also used to check which page is active.
  /// </summary>
  private const ushort DDR4PageSelectAddress = 54;
  private const ushort DDR4ReadProtectionBlock3Address = 48;
  private const ushort DDR4SPDSizeOffset = 0x00;
  private const ushort DDR4SPDRevisionOffset = 0x01;
  private const ushort DDR4ModuleManufacturerContinuationOffset = 0x40;
  private const ushort DDR4ModuleManufacturerIDOffset = 0x41;
  private const ushort DDR4ModulePartNumberBegin = 0x49;
  private const ushort DDR4ModulePartNumberEnd = 0x5c;
  private const ushort DDR4SPDLength = 512;
  private const ushort DDR4PageLength = 256;
  private const byte DDR4PageSelectValue = 0xff;
  private const ushort DDR5PageSelectRegister = 0x0b;
  private const ushort DDR5SPDLength = 1024;
  private const ushort DDR5PageLength = 128;
  /// <summary>
  /// DDR5 SPD bytes are addressed from command 128 upward; commands below it reach hub registers.
  /// </summary>
  private const ushort DDR5EEPROMBase = 128;

  private readonly IMemorySMBusTransport _transport;
  private readonly object _memoryTypeLock = new();
  /// <summary>
  /// Controller indices reported with SPD write protection; DDR5 page changes on them go only
  /// through Process Call writes.
  /// </summary>
  private readonly HashSet<uint> _spdWriteProtectedControllerIndices = new();
  private readonly Dictionary<uint, ushort> _maximumTransferLengths = new();
  /// <summary>
  /// Controller and address pairs already proven to hold DDR4 SPD, so later DDR4 access skips
  /// re-probing; cleared whenever the controllers are re-read.
  /// </summary>
  private readonly HashSet<SMBusDeviceAddress> _confirmedDDR4Addresses = new();
  /// <summary>
  /// Controllers of the IntelSkylakeIMC type that pass the SPD filter; DDR4 access on them is
  /// allowed without probing.
  /// </summary>
  private readonly HashSet<uint> _DDR4IMCControllerIndices = new();
  /// <summary>
  /// Cached detection result; the default value means detection has not yet stored a result.
  /// </summary>
  private MemoryType _systemMemoryType;

  public MemorySMBusAccess(IMemorySMBusTransport transport)
  {
    _transport = transport ?? throw new ArgumentNullException(nameof(transport));
  }

  /// <summary>
  /// After the first successful detection the cached value is returned; a timeout during detection
  /// returns Other without caching anything.
  /// </summary>
  public MemoryType GetSystemMemoryType()
  {
    try
    {
      return GetSystemMemoryTypeCore();
    }
    catch (TimeoutException)
    {
      return MemoryType.Other;
    }
  }

  /// <summary>
  /// Runs the probe inside exclusive access; isDDR5Hub can only be true when the method returns
  /// true.
  /// </summary>
  bool IMemorySPDHubIdentityAccess.TryReadDDR5HubDeviceType(uint controllerIndex, ushort address, out bool isDDR5Hub, out MemoryAccessError error)
  {
    try
    {
      using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();
      return TryReadDDR5HubDeviceType(controllerIndex, address, out isDDR5Hub, out error);
    }
    catch (TimeoutException)
    {
      isDDR5Hub = false;
      error = new(MemoryAccessErrorKind.Timeout);
      return false;
    }
  }

  /// <summary>
  /// Refreshing the controller list also resets cached capabilities and DDR4 confirmations, but not
  /// the cached memory type.
  /// </summary>
  public bool TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out CyvoMex.Driver.Models.DriverIoctlFailure? failure)
  {
    if (!_transport.TryGetSMBusControllers(out controllers, out failure))
    {
      return false;
    }

    RememberControllerCapabilities(controllers);
    return true;
  }

  /// <summary>
  /// Lengths of 0 or above 32 and unknown access kinds fail with no error set. Reads at SPD
  /// addresses are split into page-aware chunks once the detected type passes IsSPDMemoryType;
  /// everything else goes to the transport unchanged.
  /// </summary>
  public bool TryReadSMBus(uint controllerIndex, ushort address, ushort command, ushort length, MemorySMBusAccessKind accessKind, MemorySMBusTransferFlags flags, out byte[] data, out MemoryAccessError error)
  {
    try
    {
      if (length == 0 || length > MaximumSMBusTransferLength)
      {
        data = Array.Empty<byte>();
        error = MemoryAccessError.None;
        return false;
      }

      if (accessKind == MemorySMBusAccessKind.SPDHubRegister)
      {
        return TryReadSPDHubRegister(controllerIndex, address, command, length, flags, out data, out error);
      }

      if (accessKind is not (MemorySMBusAccessKind.Default or MemorySMBusAccessKind.AutoOptimize or MemorySMBusAccessKind.BlockRead))
      {
        data = Array.Empty<byte>();
        error = MemoryAccessError.None;
        return false;
      }

      // Detection triggered here may probe the bus first and then cache its result.
      if (IsSPDAddress(address))
      {
        MemoryType systemMemoryType = GetSystemMemoryTypeCore();
        if (systemMemoryType.IsSPDMemoryType())
        {
          return TryReadSPDCore(controllerIndex, address, command, length, systemMemoryType, flags, GetMaximumTransferLength(controllerIndex), interTransferDelayMilliseconds: 0, out data, out error);
        }
      }

      return _transport.TryRead(controllerIndex, address, command, length, flags, out data, out error);
    }
    catch (TimeoutException)
    {
      data = Array.Empty<byte>();
      error = new(MemoryAccessErrorKind.Timeout);
      return false;
    }
  }

  /// <summary>
  /// The caller's chunk size is clamped between 1 and the controller's limit: 64 with a limit of 32
  /// gives 32, and 0 gives 1. A negative delay becomes 0.
  /// </summary>
  public bool TryReadSPDBlock(uint controllerIndex, ushort address, ushort offset, ushort length, MemorySMBusTransferFlags flags, ushort maximumTransferLength, int interTransferDelayMilliseconds, out byte[] data, out MemoryAccessError error)
  {
    try
    {
      MemoryType systemMemoryType = GetSystemMemoryTypeCore();
      if (!IsSPDAddress(address) || !systemMemoryType.IsSPDMemoryType())
      {
        data = Array.Empty<byte>();
        error = MemoryAccessError.None;
        return false;
      }

      return TryReadSPDCore(controllerIndex, address, offset, length, systemMemoryType, flags, (ushort)Math.Max(1, (int)Math.Min(maximumTransferLength, GetMaximumTransferLength(controllerIndex))), Math.Max(0, interTransferDelayMilliseconds), out data, out error);
    }
    catch (TimeoutException)
    {
      data = Array.Empty<byte>();
      error = new(MemoryAccessErrorKind.Timeout);
      return false;
    }
  }

  /// <summary>
  /// Accepts data of 1 to 32 bytes only, and error stays None on rejected input. Writes to SPD
  /// addresses go through TryWriteSPD with the command used as the SPD offset.
  /// </summary>
  public bool TryWriteSMBus(uint controllerIndex, ushort address, ushort command, byte[] data, MemorySMBusAccessKind accessKind, MemorySMBusTransferFlags flags, out MemoryAccessError error)
  {
    try
    {
      error = MemoryAccessError.None;
      if (data is null || data.Length == 0 || data.Length > MaximumSMBusTransferLength)
      {
        return false;
      }

      if (accessKind != MemorySMBusAccessKind.Default)
      {
        return false;
      }

      if (IsSPDAddress(address))
      {
        MemoryType systemMemoryType = GetSystemMemoryTypeCore();
        if (systemMemoryType.IsSPDMemoryType())
        {
          return TryWriteSPD(controllerIndex, address, command, data, systemMemoryType, flags, out error);
        }
      }

      return _transport.TryWrite(controllerIndex, address, command, data, MemorySMBusTransferAccessKind.Default, flags, out error);
    }
    catch (TimeoutException)
    {
      error = new(MemoryAccessErrorKind.Timeout);
      return false;
    }
  }

  /// <summary>
  /// Holding the lock during detection makes concurrent first callers wait and reuse the single
  /// result. RememberControllerCapabilities takes the same lock again, which works because the
  /// monitor is reentrant on one thread.
  /// </summary>
  private MemoryType GetSystemMemoryTypeCore()
  {
    lock (_memoryTypeLock)
    {
      if (_systemMemoryType != default)
      {
        return _systemMemoryType;
      }

      _systemMemoryType = DetectSystemMemoryType();
      return _systemMemoryType;
    }
  }

  /// <summary>
  /// A controller counts only if its type passes the SPD filter and it is enabled.
  /// </summary>
  private static bool IsControllerUsableForSPD(MemorySMBusController controller)
  {
    if (!CyvoMex.Hardware.Memory.Reading.MemorySMBusControllerFilter.IsSPDReadable(controller.Type))
    {
      return false;
    }

    return controller.IsEnabled;
  }

  private static bool IsSPDAddress(ushort address)
  {
    return address is >= SPDAddressBegin and <= SPDAddressEnd;
  }

  /// <summary>
  /// WordSwap is accepted only for exactly two bytes; any other flag value is refused.
  /// </summary>
  private static bool IsSupportedTransferFlags(ushort length, MemorySMBusTransferFlags flags)
  {
    return flags == MemorySMBusTransferFlags.None || (length == 2 && flags == MemorySMBusTransferFlags.WordSwap);
  }

  /// <summary>
  /// DDR3 is one 256-byte page, DDR4 is two 256-byte pages, and DDR5 is eight 128-byte pages
  /// starting at command 128. Other types have no layout and are refused.
  /// </summary>
  private static bool TryGetSPDLayout(MemoryType memoryType, out ushort spdEepromSize, out ushort pageSize, out ushort eepromBase)
  {
    switch (memoryType)
    {
      case MemoryType.DDR3:
        spdEepromSize = DDR3SPDLength;
        pageSize = DDR3SPDLength;
        eepromBase = 0;
        return true;
      case MemoryType.DDR4:
        spdEepromSize = DDR4SPDLength;
        pageSize = DDR4PageLength;
        eepromBase = 0;
        return true;
      case MemoryType.DDR5:
        spdEepromSize = DDR5SPDLength;
        pageSize = DDR5PageLength;
        eepromBase = DDR5EEPROMBase;
        return true;
      default:
        spdEepromSize = 0;
        pageSize = 0;
        eepromBase = 0;
        return false;
    }
  }

  /// <summary>
  /// Stops at the first positive answer, taking controllers in list order and addresses 0x50-0x57
  /// in turn. Other means no controller or address gave a conclusive SPD type.
  /// </summary>
  private MemoryType DetectSystemMemoryType()
  {
    if (!_transport.TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out CyvoMex.Driver.Models.DriverIoctlFailure? failure))
    {
      return MemoryType.Other;
    }

    // Capabilities are refreshed first because the hub probe below looks up write protection by
    // controller index.
    RememberControllerCapabilities(controllers);

    using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();

    foreach (MemorySMBusController controller in controllers)
    {
      if (!IsControllerUsableForSPD(controller))
      {
        continue;
      }

      if (controller.Type == MemorySMBusControllerType.IntelSkylakeIMC)
      {
        // Intel Core 6th-14th gen desktop integrated SMBus controllers only
        // reach DDR4 SPD over 0x50-0x57 when DIMMs are installed.
        return MemoryType.DDR4;
      }

      for (ushort address = SPDAddressBegin; address <= SPDAddressEnd; address++)
      {
        // Page-0 recovery for DDR4 runs first. When possibleUpperPage is set, a DDR4 module may
        // sit on page 1, and the DDR5 probe, which can write register 0x0B, is skipped for that
        // address.
        if (TryRecoverDDR4PageZero(controller.Index, address, out bool possibleUpperPage, out MemoryAccessError ddr4Error))
        {
          _confirmedDDR4Addresses.Add(new SMBusDeviceAddress(controller.Index, address));
          return MemoryType.DDR4;
        }

        // A false return from the hub probe is inconclusive and moves on to the next address.
        if (!possibleUpperPage && TryReadDDR5HubDeviceType(controller.Index, address, out bool isDDR5Hub, out MemoryAccessError hubError))
        {
          if (isDDR5Hub)
          {
            // A hub only counts once page 0 is selected and the type byte at command 130 (128 + 2)
            // reports DDR5.
            if (!TrySelectDDR5Page(controller.Index, address, page: 0, controller.HasSPDWriteProtection, out MemoryAccessError pageError)
                || TryReadMemoryType(controller.Index, address, DDR5EEPROMBase + SPDMemoryTypeOffset) != MemoryType.DDR5)
            {
              continue;
            }

            return MemoryType.DDR5;
          }

          // Non-hub devices are read as plain SPD: DDR3 needs only byte 2, while DDR4 must also
          // pass the header check.
          MemoryType ddr3Or4Type = TryReadMemoryType(controller.Index, address, SPDMemoryTypeOffset);
          if (ddr3Or4Type == MemoryType.DDR3)
          {
            return MemoryType.DDR3;
          }

          if (ddr3Or4Type == MemoryType.DDR4 && TryReadDDR4HeaderFields(controller.Index, address, out MemoryAccessError ddr4HeaderError))
          {
            _confirmedDDR4Addresses.Add(new SMBusDeviceAddress(controller.Index, address));
            return MemoryType.DDR4;
          }
        }
      }
    }

    return MemoryType.Other;
  }

  /// <summary>
  /// Byte 0 must fall in 17-18 or 33-36, and byte 1 must differ from 0xff, for the header to count
  /// as DDR4.
  /// </summary>
  private bool TryReadDDR4HeaderFields(uint controllerIndex, ushort address, out MemoryAccessError error)
  {
    return TryReadSMBusByte(controllerIndex, address, DDR4SPDSizeOffset, out byte spdSize, out error)
           && (spdSize is >= 17 and <= 18 or >= 33 and <= 36)
           && TryReadSMBusByte(controllerIndex, address, DDR4SPDRevisionOffset, out byte revisionMajor, out error)
           && revisionMajor < DDR4PageSelectValue;
  }

  /// <summary>
  /// Returns true only when a DDR4 module was found on page 1, then moved back to page 0 and
  /// verified. The receive at address 48 must answer, the module must show plausible manufacturer
  /// data, and a receive at 54 must fail. A success at 54 returns false with possibleUpperPage
  /// still false.
  /// </summary>
  private bool TryRecoverDDR4PageZero(uint controllerIndex, ushort address, out bool possibleUpperPage, out MemoryAccessError error)
  {
    possibleUpperPage = false;
    error = MemoryAccessError.None;

    if (_transport is not IMemorySMBusReceiveByteTransport receiveByteTransport
        || !receiveByteTransport.TryReceiveByte(controllerIndex, DDR4ReadProtectionBlock3Address, out _, out MemoryAccessError receiveError)
        || !HasDDR4ManufacturingData(controllerIndex, address)
        || receiveByteTransport.TryReceiveByte(controllerIndex, DDR4PageSelectAddress, out _, out MemoryAccessError upperPageError))
    {
      return false;
    }

    // From here the caller treats the address as DDR4 or nothing; an error from address 54 other
    // than DeviceMissing is passed on as inconclusive.
    possibleUpperPage = true;
    if (upperPageError.Kind != MemoryAccessErrorKind.DeviceMissing)
    {
      error = upperPageError;
      return false;
    }

    // Page 0 is selected with read-back verification, then byte 2 and the header are checked on
    // that page.
    return TrySelectDDR4Page(controllerIndex, page: 0, out error, verifyPage: true)
           && TryReadSMBusByte(controllerIndex, address, SPDMemoryTypeOffset, out byte reportedMemoryType, out error)
           && SPDDecoderUtilities.ToPortableMemoryType(reportedMemoryType) == MemoryType.DDR4
           && TryReadDDR4HeaderFields(controllerIndex, address, out error);
  }

  /// <summary>
  /// Both manufacturer bytes at 0x40 and 0x41 must have odd parity, and the low seven bits of the
  /// ID may not be 0 or 0x7f. Every part-number byte from 0x49 to 0x5c must be zero or printable
  /// ASCII (0x20-0x7e), and at least one must be above a space, so an all-blank or all-zero field
  /// fails.
  /// </summary>
  private bool HasDDR4ManufacturingData(uint controllerIndex, ushort address)
  {
    if (!TryReadSMBusByte(controllerIndex, address, DDR4ModuleManufacturerContinuationOffset, out byte continuationCode, out _)
        || !TryReadSMBusByte(controllerIndex, address, DDR4ModuleManufacturerIDOffset, out byte vendorCode, out _)
        || !HasOddParity(continuationCode)
        || !HasOddParity(vendorCode))
    {
      return false;
    }

    int vendorIdentity = vendorCode & 0x7f;
    if (vendorIdentity is 0 or 0x7f)
    {
      return false;
    }

    bool hasPartNumber = false;
    for (ushort offset = DDR4ModulePartNumberBegin; offset <= DDR4ModulePartNumberEnd; offset++)
    {
      if (!TryReadSMBusByte(controllerIndex, address, offset, out byte value, out _)
          || (value != 0 && value is < 0x20 or > 0x7e))
      {
        return false;
      }

      hasPartNumber |= value > 0x20;
    }

    return hasPartNumber;
  }

  /// <summary>
  /// XOR-folds the eight bits into bit 0. For example, 0x80 becomes 0x88, then 0xAA, then 0xFF, so
  /// bit 0 is 1 and the single set bit counts as odd; 0x00 gives false.
  /// </summary>
  private static bool HasOddParity(int value)
  {
    value ^= value >> 4;
    value ^= value >> 2;
    value ^= value >> 1;
    return (value & 1) != 0;
  }

  /// <summary>
  /// Access is allowed at once for IMC controllers or already confirmed addresses. Otherwise page-0
  /// recovery runs again; if it fails without hinting at an upper page, a plain byte 2 reporting
  /// DDR4 plus a valid header also confirms the address. Success is cached until the controllers
  /// are re-read.
  /// </summary>
  private bool CanAccessDDR4Address(uint controllerIndex, ushort address, out MemoryAccessError error)
  {
    // The lock is held across the bus probe, so another thread cannot clear or fill the
    // confirmation set mid-check.
    lock (_memoryTypeLock)
    {
      error = MemoryAccessError.None;
      SMBusDeviceAddress deviceAddress = new(controllerIndex, address);
      if (_DDR4IMCControllerIndices.Contains(controllerIndex) || _confirmedDDR4Addresses.Contains(deviceAddress))
      {
        return true;
      }

      using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();
      if (!TryRecoverDDR4PageZero(controllerIndex, address, out bool possibleUpperPage, out error)
          && (possibleUpperPage
              || !TryReadSMBusByte(controllerIndex, address, SPDMemoryTypeOffset, out byte reportedMemoryType, out error)
              || SPDDecoderUtilities.ToPortableMemoryType(reportedMemoryType) != MemoryType.DDR4
              || !TryReadDDR4HeaderFields(controllerIndex, address, out error)))
      {
        return false;
      }

      _confirmedDDR4Addresses.Add(deviceAddress);
      return true;
    }
  }

  /// <summary>
  /// Returns true when the answer is conclusive, with isDDR5Hub saying hub or not, and false when
  /// the device cannot be classified. A readable non-zero ID byte that differs from its expected
  /// half proves a non-hub. Zero or unreadable bytes lead to reading the page selector and, as a
  /// last step, a temporary select of page 0.
  /// </summary>
  private bool TryReadDDR5HubDeviceType(uint controllerIndex, ushort address, out bool isDDR5Hub, out MemoryAccessError error)
  {
    isDDR5Hub = false;
    error = MemoryAccessError.None;

    bool mostRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeMostRegister, out byte mostValue, out MemoryAccessError mostError);
    bool leastRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeLeastRegister, out byte leastValue, out MemoryAccessError leastError);
    // Reports the error of the first failed read: the most-significant byte's if that read failed,
    // otherwise the least-significant byte's.
    error = mostRead ? leastError : mostError;
    if (mostRead && leastRead && mostValue == DDR5HubDeviceTypeMost && leastValue == DDR5HubDeviceTypeLeast)
    {
      isDDR5Hub = true;
      return true;
    }

    // A readable byte that is non-zero and differs from its expected half rules out a hub
    // conclusively.
    if ((mostRead && mostValue is not 0 and not DDR5HubDeviceTypeMost) || (leastRead && leastValue is not 0 and not DDR5HubDeviceTypeLeast))
    {
      return true;
    }

    // Some DDR5 RCDs ignore register 0x0B outside page 0. A selector value
    // changes registers 0x00/0x01 from the hub IDs to SPD hub metadata; the
    // unmistakable 51h/18h device type then identifies a pageless DDR5 RCD.
    if (!TryReadSMBusByte(controllerIndex, address, DDR5PageSelectRegister, out byte selectedPage, out error))
    {
      return false;
    }

    mostRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeMostRegister, out mostValue, out mostError);
    leastRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeLeastRegister, out leastValue, out leastError);
    error = mostRead ? leastError : mostError;
    if (mostRead && leastRead && mostValue == DDR5HubDeviceTypeMost && leastValue == DDR5HubDeviceTypeLeast)
    {
      isDDR5Hub = true;
      return true;
    }

    // Bits above the page mask in the selector also end the probe as non-hub.
    if ((mostRead && mostValue is not 0 and not DDR5HubDeviceTypeMost)
        || (leastRead && leastValue is not 0 and not DDR5HubDeviceTypeLeast)
        || (selectedPage & ~DDR5HubPageMask) != 0)
    {
      return true;
    }

    // This is reached only when every non-zero byte equals its expected half, so only one half
    // matched; that partial match is inconclusive.
    if ((mostRead && mostValue is not 0) || (leastRead && leastValue is not 0))
    {
      error = NormalizeInconclusiveDeviceError(error);
      return false;
    }

    // Non-SPD RCDs and spare SMBus peripherals can legally expose their
    // first selector value. Only from that apparent device-missing state,
    // write page 0 before DIMM-based DDR4 identification may run.
    if ((selectedPage & DDR5HubPageMask) == 0)
    {
      // When both ID bytes read as zero on page 0, only a byte 2 reporting DDR3 or DDR4 settles
      // the device as non-hub.
      if (mostRead && leastRead)
      {
        MemoryType reportedMemoryType = TryReadMemoryType(controllerIndex, address, SPDMemoryTypeOffset);
        if (reportedMemoryType is MemoryType.DDR3 or MemoryType.DDR4)
        {
          return true;
        }
      }

      error = NormalizeInconclusiveDeviceError(error);
      return false;
    }

    // On a non-zero page, a DDR3 or DDR4 type byte, or any non-zero vendor ID byte, settles the
    // device as non-hub without a write.
    MemoryType spdMemoryType = TryReadMemoryType(controllerIndex, address, SPDMemoryTypeOffset);
    if (spdMemoryType is MemoryType.DDR3 or MemoryType.DDR4)
    {
      return true;
    }

    bool vendorMostDataRead = TryReadSMBusByte(controllerIndex, address, DDR5HubVendorIDMostRegister, out byte vendorMostData, out MemoryAccessError vendorMostError);
    bool vendorLeastDataRead = TryReadSMBusByte(controllerIndex, address, DDR5HubVendorIDLeastRegister, out byte vendorLeastData, out MemoryAccessError vendorLeastError);
    if (vendorMostDataRead && vendorMostData != 0 || vendorLeastDataRead && vendorLeastData != 0)
    {
      return true;
    }

    // When both vendor reads failed, the error from the first failing one is kept, with
    // DeviceMissing turned into TransportFailure.
    if (!vendorMostDataRead && !vendorLeastDataRead)
    {
      error = NormalizeInconclusiveDeviceError(vendorMostError.Kind != MemoryAccessErrorKind.None ? vendorMostError : vendorLeastError);
      return false;
    }

    // Some DDR5 RCDs reject an all-zero Process Call. A probe that selects
    // page 0 may leave a DIMM hub at that page. Never move a hub probed at
    // page 0 or 1 back to page 0; that could corrupt a normal SPD page.
    bool restorePage = false;
    // restorePage becomes true only after page 0 was written, so the finally block writes a page
    // only when this probe changed it.
    try
    {
      if (!TrySelectDDR5Page(controllerIndex, address, page: 0, IsSPDWriteProtected(controllerIndex), out error))
      {
        error = NormalizeInconclusiveDeviceError(error);
        return false;
      }

      restorePage = true;
      mostRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeMostRegister, out mostValue, out mostError);
      leastRead = TryReadSMBusByte(controllerIndex, address, DDR5HubDeviceTypeLeastRegister, out leastValue, out leastError);
      error = mostRead ? leastError : mostError;
      // A hub needs both bytes read and matching; both bytes readable without a match still counts
      // as a conclusive non-hub.
      isDDR5Hub = mostRead && leastRead && mostValue == DDR5HubDeviceTypeMost && leastValue == DDR5HubDeviceTypeLeast;
      if (!mostRead || !leastRead)
      {
        error = NormalizeInconclusiveDeviceError(error);
      }

      return mostRead && leastRead;
    }
    finally
    {
      // A device confirmed as a hub stays on page 0; any other device returns to the selector
      // value read earlier, and a failure of that write is ignored.
      if (restorePage && !isDDR5Hub)
      {
        _ = TrySelectDDR5Page(controllerIndex, address, selectedPage, IsSPDWriteProtected(controllerIndex), out _);
      }
    }
  }

  /// <summary>
  /// A probe that could not decide is never reported as DeviceMissing; the error becomes
  /// TransportFailure, keeping the native code and the ioctl failure.
  /// </summary>
  private static MemoryAccessError NormalizeInconclusiveDeviceError(MemoryAccessError error)
  {
    return error.Kind == MemoryAccessErrorKind.DeviceMissing ? new(MemoryAccessErrorKind.TransportFailure, error.NativeCode, error.IoctlFailure) : error;
  }

  /// <summary>
  /// A read that succeeds but returns no bytes still counts as a failure and leaves value at 0.
  /// </summary>
  private bool TryReadSMBusByte(uint controllerIndex, ushort address, ushort register, out byte value, out MemoryAccessError error)
  {
    value = 0;
    if (!_transport.TryRead(controllerIndex, address, register, 1, MemorySMBusTransferFlags.None, out byte[] data, out error) || data.Length < 1)
    {
      return false;
    }

    value = data[0];
    return true;
  }

  /// <summary>
  /// Any read failure, including empty data, maps to Other, which no caller treats as a match.
  /// </summary>
  private MemoryType TryReadMemoryType(uint controllerIndex, ushort address, ushort command)
  {
    if (!_transport.TryRead(controllerIndex, address, command, 1, MemorySMBusTransferFlags.None, out byte[] data, out _) || data.Length < 1)
    {
      return MemoryType.Other;
    }

    return SPDDecoderUtilities.ToPortableMemoryType(data[0]);
  }

  /// <summary>
  /// Rebuilds all per-controller state from scratch, so a controller missing from the new list
  /// loses its write-protection flag, its limit and its DDR4 confirmations. A reported limit of 0
  /// is stored as 1, and larger limits are capped at 32: 64 becomes 32, while 16 stays 16.
  /// </summary>
  private void RememberControllerCapabilities(IReadOnlyList<MemorySMBusController> controllers)
  {
    lock (_memoryTypeLock)
    {
      _spdWriteProtectedControllerIndices.Clear();
      _maximumTransferLengths.Clear();
      _confirmedDDR4Addresses.Clear();
      _DDR4IMCControllerIndices.Clear();
      foreach (MemorySMBusController controller in controllers)
      {
        if (controller.Type == MemorySMBusControllerType.IntelSkylakeIMC && IsControllerUsableForSPD(controller))
        {
          _DDR4IMCControllerIndices.Add(controller.Index);
        }

        if (controller.HasSPDWriteProtection)
        {
          _spdWriteProtectedControllerIndices.Add(controller.Index);
        }

        _maximumTransferLengths[controller.Index] = controller.MaximumTransferLength == 0
          ? (ushort)1
          : Math.Min(controller.MaximumTransferLength, MaximumSMBusTransferLength);
      }
    }
  }

  private bool IsSPDWriteProtected(uint controllerIndex)
  {
    lock (_memoryTypeLock)
    {
      return _spdWriteProtectedControllerIndices.Contains(controllerIndex);
    }
  }

  /// <summary>
  /// Unknown controllers fall back to 32 bytes.
  /// </summary>
  private ushort GetMaximumTransferLength(uint controllerIndex)
  {
    lock (_memoryTypeLock)
    {
      return _maximumTransferLengths.TryGetValue(controllerIndex, out ushort maximumTransferLength)
        ? maximumTransferLength
        : MaximumSMBusTransferLength;
    }
  }

  /// <summary>
  /// Splits the read at page boundaries and at the transfer limit, selecting a page only when it
  /// changes. For example, DDR5 with offset 250, length 20 and limit 32 reads 6 bytes at command
  /// 250 on page 1, then 14 bytes at command 128 on page 2. DDR3 never selects a page. Any failed
  /// chunk aborts the read and discards the partial data.
  /// </summary>
  private bool TryReadSPDCore(uint controllerIndex, ushort address, ushort offset, ushort length, MemoryType memoryType, MemorySMBusTransferFlags flags, ushort maximumTransferLength, int interTransferDelayMilliseconds, out byte[] data, out MemoryAccessError error)
  {
    data = Array.Empty<byte>();
    error = MemoryAccessError.None;

    if (length == 0 || !IsSupportedTransferFlags(length, flags) || !TryGetSPDLayout(memoryType, out ushort spdEepromSize, out ushort pageSize, out ushort eepromBase))
    {
      return false;
    }

    // Offset and length are both ushort, so their int sum cannot wrap; DDR4 offset 500 plus 20
    // gives 520, which is above 512 and is refused.
    if ((uint)(offset + length) > spdEepromSize)
    {
      return false;
    }

    // The DDR4 page select writes to addresses 54/55 rather than to the module, so the module
    // address must first be confirmed as DDR4.
    if (memoryType == MemoryType.DDR4 && !CanAccessDDR4Address(controllerIndex, address, out error))
    {
      return false;
    }

    byte[] readData = new byte[length];
    // Write protection only changes how DDR5 pages are selected; DDR4 ignores it.
    bool hasSPDWriteProtection = memoryType == MemoryType.DDR5 && IsSPDWriteProtected(controllerIndex);
    using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();
    int readOffset = 0;
    // Starting at -1 forces a page select before the first chunk, so the device page is set
    // whatever page it was left on.
    int selectedPage = -1;

    while (readOffset < length)
    {
      int absoluteOffset = offset + readOffset;
      byte page = (byte)(absoluteOffset / pageSize);
      ushort registerOffset = (ushort)(absoluteOffset % pageSize);
      // The chunk is the smallest of the bytes still wanted, the bytes left on the page and the
      // transfer limit.
      ushort chunkLength = (ushort)Math.Min(Math.Min(length - readOffset, pageSize - registerOffset), maximumTransferLength);

      if (memoryType != MemoryType.DDR3 && selectedPage != page)
      {
        if (!TrySelectPage(controllerIndex, address, memoryType, page, hasSPDWriteProtection, out error))
        {
          return false;
        }

        selectedPage = page;
      }

      // Chunks are always read without flags; WordSwap is applied once to the assembled buffer.
      if (!_transport.TryRead(controllerIndex, address, (ushort)(eepromBase + registerOffset), chunkLength, MemorySMBusTransferFlags.None, out byte[] chunkData, out error)
          || chunkData.Length < chunkLength)
      {
        return false;
      }

      Array.Copy(chunkData, 0, readData, readOffset, chunkLength);
      readOffset += chunkLength;

      if (interTransferDelayMilliseconds > 0)
      {
        System.Threading.Thread.Sleep(interTransferDelayMilliseconds);
      }
    }

    // This is reachable only with length 2, so swapping bytes 0 and 1 covers the whole result.
    if (flags == MemorySMBusTransferFlags.WordSwap)
    {
      byte temp = readData[0];
      readData[0] = readData[1];
      readData[1] = temp;
    }

    data = readData;
    return true;
  }

  /// <summary>
  /// Reads DDR5 hub registers only, keeping register + length at or below 128: register 0x7C with 4
  /// bytes is allowed, but 5 bytes is not. Page 0 is selected first under exclusive access, and the
  /// caller's flags go to the transport unchanged.
  /// </summary>
  private bool TryReadSPDHubRegister(uint controllerIndex, ushort address, ushort register, ushort length, MemorySMBusTransferFlags flags, out byte[] data, out MemoryAccessError error)
  {
    data = Array.Empty<byte>();
    error = MemoryAccessError.None;

    if (GetSystemMemoryTypeCore() != MemoryType.DDR5 || !IsSPDAddress(address) || length == 0 || length > MaximumSMBusTransferLength || (uint)(register + length) > DDR5EEPROMBase)
    {
      return false;
    }

    using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();
    bool hasSPDWriteProtection = IsSPDWriteProtected(controllerIndex);
    if (!TrySelectDDR5Page(controllerIndex, address, page: 0, hasSPDWriteProtection, out error))
    {
      return false;
    }

    return _transport.TryRead(controllerIndex, address, register, length, flags, out data, out error);
  }

  /// <summary>
  /// Follows the same page walk as TryReadSPDCore but splits only at page boundaries; the public
  /// entry already limits data to 32 bytes. A failure part-way leaves earlier chunks written.
  /// </summary>
  private bool TryWriteSPD(uint controllerIndex, ushort address, ushort offset, byte[] data, MemoryType memoryType, MemorySMBusTransferFlags flags, out MemoryAccessError error)
  {
    error = MemoryAccessError.None;

    if (!TryGetSPDLayout(memoryType, out ushort spdEepromSize, out ushort pageSize, out ushort eepromBase)
        || !IsSupportedTransferFlags((ushort)data.Length, flags)
        || offset + (uint)data.Length > spdEepromSize)
    {
      return false;
    }

    if (memoryType == MemoryType.DDR4 && !CanAccessDDR4Address(controllerIndex, address, out error))
    {
      return false;
    }

    byte[] payload = data;
    if (flags == MemorySMBusTransferFlags.WordSwap && data.Length is 2)
    {
      // A new array is built, so the caller's data keeps its byte order.
      payload = [data[1], data[0]];
    }

    bool hasSPDWriteProtection = memoryType == MemoryType.DDR5 && IsSPDWriteProtected(controllerIndex);
    using IDisposable exclusiveAccess = _transport.AcquireExclusiveAccess();
    int writeOffset = 0;
    int selectedPage = -1;

    while (writeOffset < payload.Length)
    {
      int absoluteOffset = offset + writeOffset;
      byte page = (byte)(absoluteOffset / pageSize);
      ushort registerOffset = (ushort)(absoluteOffset % pageSize);
      int chunkLength = Math.Min(payload.Length - writeOffset, pageSize - registerOffset);

      if (memoryType != MemoryType.DDR3 && selectedPage != page)
      {
        if (!TrySelectPage(controllerIndex, address, memoryType, page, hasSPDWriteProtection, out error))
        {
          return false;
        }

        selectedPage = page;
      }

      byte[] chunkData = new byte[chunkLength];
      Array.Copy(payload, writeOffset, chunkData, 0, chunkLength);
      if (!_transport.TryWrite(controllerIndex, address, (ushort)(eepromBase + registerOffset), chunkData, MemorySMBusTransferAccessKind.Default, MemorySMBusTransferFlags.None, out error))
      {
        return false;
      }

      writeOffset += chunkLength;
    }

    return true;
  }

  /// <summary>
  /// DDR3 and other types have no page select and return false with no error; both SPD loops skip
  /// this call for DDR3.
  /// </summary>
  private bool TrySelectPage(uint controllerIndex, ushort address, MemoryType memoryType, byte page, bool hasSPDWriteProtection, out MemoryAccessError error)
  {
    switch (memoryType)
    {
      case MemoryType.DDR4:
        return TrySelectDDR4Page(controllerIndex, page, out error);
      case MemoryType.DDR5:
        return TrySelectDDR5Page(controllerIndex, address, page, hasSPDWriteProtection, out error);
      default:
        error = MemoryAccessError.None;
        return false;
    }
  }

  /// <summary>
  /// Only pages 0 and 1 exist. Writes 0xff to address 54 + page; without verifyPage, a successful
  /// write is enough. With verifyPage, or when the write reports DeviceMissing, a receive at 54
  /// decides: page 0 is confirmed by an answer, and page 1 by a DeviceMissing failure.
  /// </summary>
  private bool TrySelectDDR4Page(uint controllerIndex, byte page, out MemoryAccessError error, bool verifyPage = false)
  {
    error = MemoryAccessError.None;
    if (page >= 2)
    {
      return false;
    }

    bool pageWritten = _transport.TryWrite(
      controllerIndex,
      (ushort)(DDR4PageSelectAddress + page),
      0,
      new[] { DDR4PageSelectValue },
      MemorySMBusTransferAccessKind.Default,
      MemorySMBusTransferFlags.None,
      out error);
    if (pageWritten && !verifyPage)
    {
      return true;
    }

    if (pageWritten || error.Kind == MemoryAccessErrorKind.DeviceMissing)
    {
      if (_transport is IMemorySMBusReceiveByteTransport receiveByteTransport)
      {
        bool pageExists = receiveByteTransport.TryReceiveByte(controllerIndex, DDR4PageSelectAddress, out _, out MemoryAccessError pageError);
        bool pageStateValid = page == 0 ? pageExists : !pageExists && pageError.Kind == MemoryAccessErrorKind.DeviceMissing;
        if (pageStateValid)
        {
          error = MemoryAccessError.None;
          return true;
        }

        // After a successful write that fails verification, the verification error is reported, or
        // TransportFailure if the receive gave no error.
        if (pageWritten)
        {
          error = pageError.Kind == MemoryAccessErrorKind.None
            ? new(MemoryAccessErrorKind.TransportFailure)
            : pageError;
        }
      }
    }

    // Without a receive-byte transport, the write's own error is returned, with DeviceMissing
    // turned into TransportFailure.
    error = NormalizeInconclusiveDeviceError(error);
    return false;
  }

  /// <summary>
  /// Pages 0-7 only. Without write protection, a plain byte write to register 0x0B is tried first,
  /// then the Process Call form.
  /// </summary>
  private bool TrySelectDDR5Page(uint controllerIndex, ushort address, byte page, bool hasSPDWriteProtection, out MemoryAccessError error)
  {
    error = MemoryAccessError.None;
    if (page >= 8)
    {
      return false;
    }

    // Windows marks a physical-device SPD range read-only when firmware
    // advises it. WMI_BLOCK_READ dereferences the same IOCTL pointer, so its
    // zero page write must use a Process Call WRITE region instead.
    if (hasSPDWriteProtection)
    {
      return TrySelectDDR5PageUsingProcessCall(controllerIndex, address, page, out error);
    }

    if (_transport.TryWrite(controllerIndex, address, DDR5PageSelectRegister, new[] { page }, MemorySMBusTransferAccessKind.Default, MemorySMBusTransferFlags.None, out error))
    {
      return true;
    }

    // Some controllers expose SPD-hub writes only as Process Call Writes.
    // The extra byte is an ignored read-result placeholder for this write.
    return TrySelectDDR5PageUsingProcessCall(controllerIndex, address, page, out error);
  }

  /// <summary>
  /// Writes the page and a second zero byte to register 0x0B using the ProcessCallRead access kind.
  /// </summary>
  private bool TrySelectDDR5PageUsingProcessCall(uint controllerIndex, ushort address, byte page, out MemoryAccessError error)
  {
    return _transport.TryWrite(controllerIndex, address, DDR5PageSelectRegister, new[] { page, (byte)0 }, MemorySMBusTransferAccessKind.ProcessCallRead, MemorySMBusTransferFlags.None, out error);
  }

  /// <summary>
  /// Value key for the confirmed-DDR4 set; two keys are equal when both controller index and
  /// address match.
  /// </summary>
  private readonly struct SMBusDeviceAddress : IEquatable<SMBusDeviceAddress>
  {
    public SMBusDeviceAddress(uint controllerIndex, ushort address)
    {
      ControllerIndex = controllerIndex;
      Address = address;
    }

    public uint ControllerIndex { get; }

    public ushort Address { get; }

    public bool Equals(SMBusDeviceAddress other)
    {
      return ControllerIndex == other.ControllerIndex && Address == other.Address;
    }

    public override bool Equals(object? obj)
    {
      return obj is SMBusDeviceAddress other && Equals(other);
    }

    public override int GetHashCode()
    {
      // Combines both fields by multiplying by 397 and XOR-ing, so equal keys always hash equally.
      return (ControllerIndex.GetHashCode() * 397) ^ Address.GetHashCode();
    }
  }
}
