/*
 * Reads what the Home tab shows about the machine. GetAllInfoAsync fills App.AppData.SysInfo from
 * WMI and logs the specs once; GetDriveInfo refreshes App.AppData.DriveCollection in place
 * (matched by drive letter, so a selection and a trim value survive the four-second refresh).
 */
using System.Management;
using AlmeVan.Data.Models;

namespace AlmeVan.Data;

public static class SystemInfo
{
    public static async Task GetAllInfoAsync()
    {
        var info = App.AppData.SysInfo;
        // The four WMI queries run on a thread-pool task, so the caller is not blocked while WMI
        // answers; the fields of info are set only after the await.
        var specs = await Task.Run(() =>
        {
            var cpu = First("SELECT Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
            var gpu = First("SELECT Name, DriverVersion FROM Win32_VideoController");
            var board = First("SELECT Manufacturer, Product FROM Win32_BaseBoard");
            var os = First("SELECT Caption, Version, TotalVisibleMemorySize FROM Win32_OperatingSystem");
            return (cpu, gpu, board, os);
        });
        // Text yields null when a query failed or a property is missing, so only CpuName and
        // GpuName fall back to an empty string and the others can stay null.
        info.CpuName = Text(specs.cpu, "Name") ?? "";
        info.Core = Text(specs.cpu, "NumberOfCores");
        info.CoreCount = Text(specs.cpu, "NumberOfLogicalProcessors");
        info.GpuName = Text(specs.gpu, "Name") ?? "";
        info.GpuDriver = Text(specs.gpu, "DriverVersion");
        info.BoardBrand = Text(specs.board, "Manufacturer");
        info.BoardModel = Text(specs.board, "Product");
        info.Os = Text(specs.os, "Caption");
        info.OsVersion = Text(specs.os, "Version");
        // TotalVisibleMemorySize is in KiB.
        if (ulong.TryParse(Text(specs.os, "TotalVisibleMemorySize"), out var kib))
            info.Ram = $"{Math.Round(kib / 1048576.0)} GB";

        // Ram keeps its earlier value when the size does not parse; for example 16,777,216 KiB
        // divided by 1,048,576 gives 16 GB.
        NewLogs.AddMessages(LogEntry.ActionType.Specs,
        [
            "CPU: " + info.CpuName + " (" + info.Core + "/" + info.CoreCount + ")",
            "RAM: " + info.Ram,
            "GPU: " + info.GpuName + " " + info.GpuDriver,
            "Board: " + info.BoardBrand + " " + info.BoardModel,
            "OS: " + info.Os + " " + info.OsVersion
        ]);
    }

    public static void GetDriveInfo(DetectSSD detectSsd)
    {
        var collection = App.AppData.DriveCollection;
        // Only fixed drives that are ready count, so removable or not-ready drives drop out of the
        // collection.
        var ready = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).ToList();
        // The ToList copy lets entries be removed without changing the collection while it is
        // being enumerated.
        foreach (var gone in collection.Where(c => ready.All(d => d.Name != c.Letter)).ToList())
            collection.Remove(gone);
        foreach (var drive in ready)
        {
            // Drive.Name includes the trailing separator, and Letter stores that same string, so
            // the match is exact.
            var entry = collection.FirstOrDefault(c => c.Letter == drive.Name);
            if (entry == null)
            {
                // IsSsd runs only when a drive first appears; later calls reuse the stored Ssd
                // value.
                entry = new Drives { Letter = drive.Name, Ssd = detectSsd.IsSsd(drive.Name) };
                collection.Add(entry);
            }
            entry.FreeSpace = drive.AvailableFreeSpace;
        }
    }

    /// <summary>
    /// Returns the first WMI result or null; any query failure is logged as a warning and becomes
    /// null.
    /// </summary>
    private static ManagementBaseObject? First(string query)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            return searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(LogEntry.ActionType.Specs, query + ": " + ex.Message);
            return null;
        }
    }

    private static string? Text(ManagementBaseObject? item, string property) => item?[property]?.ToString()?.Trim();
}
