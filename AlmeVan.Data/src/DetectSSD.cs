/*
 * Tells whether a drive letter lives on a solid-state disk, through the Storage WMI classes:
 * MSFT_Partition gives the disk number behind the letter, MSFT_PhysicalDisk its media type (4 is
 * SSD). Answers are kept per letter, since the drive list is refreshed every few seconds.
 */
using System.Management;

namespace AlmeVan.Data;

public class DetectSSD
{
    private const string Scope = @"\\.\root\Microsoft\Windows\Storage";
    private readonly Dictionary<string, bool> _known = [];

    /// <param name="root">A drive root such as "C:\".</param>
    public bool IsSsd(string root)
    {
        if (_known.TryGetValue(root, out var ssd))
            return ssd;
        try
        {
            var letter = root.TrimEnd('\\', ':');
            using var partitions = new ManagementObjectSearcher(Scope, $"SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter = '{letter}'");
            var disk = partitions.Get().Cast<ManagementBaseObject>().FirstOrDefault()?["DiskNumber"];
            if (disk != null)
            {
                using var disks = new ManagementObjectSearcher(Scope, $"SELECT MediaType FROM MSFT_PhysicalDisk WHERE DeviceId = '{disk}'");
                var media = disks.Get().Cast<ManagementBaseObject>().FirstOrDefault()?["MediaType"];
                ssd = media != null && Convert.ToInt32(media) == 4;
            }
        }
        catch (Exception)
        {
            ssd = false;
        }
        _known[root] = ssd;
        return ssd;
    }
}
