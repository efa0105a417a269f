/*
 * Shares one open driver device among the register users of a plug-in. TryAcquire hands out a
 * lease on the device while the host is open and the device is usable; disposing the host closes
 * the device once the last lease is returned.
 */
using CyvoMex.Driver.Devices;

namespace LibreHardwareMonitor.KernelDriver.Hawk;

public sealed class DeviceHost : IDisposable
{
    private readonly object _syncRoot = new();
    private readonly DriverDevice _driver;
    private int _leaseCount;
    private bool _disposed;

    public DeviceHost(DriverDevice driver)
    {
        _driver = driver ?? throw new ArgumentNullException(nameof(driver));
    }

    public bool TryAcquire(out Lease lease)
    {
        lock (_syncRoot)
        {
            if (_disposed || _driver.IsHandleInvalid)
            {
                lease = null!;
                return false;
            }

            _leaseCount++;
            lease = new Lease(this, _driver);
            return true;
        }
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_disposed)
                return;

            _disposed = true;
            if (_leaseCount == 0)
                _driver.Dispose();
        }
    }

    private void Release()
    {
        lock (_syncRoot)
        {
            _leaseCount--;
            if (_disposed && _leaseCount == 0)
                _driver.Dispose();
        }
    }

    public sealed class Lease : IDisposable
    {
        private DeviceHost? _host;

        internal Lease(DeviceHost host, DriverDevice driver)
        {
            _host = host;
            Driver = driver;
        }

        public DriverDevice Driver { get; }

        public void Dispose() => Interlocked.Exchange(ref _host, null)?.Release();
    }
}
