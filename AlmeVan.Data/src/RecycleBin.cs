/*
 * Reports recycle bin contents per drive and empties them through the shell functions
 * SHQueryRecycleBinW and SHEmptyRecycleBin. Query walks ready fixed and removable drives and keeps
 * only those that hold items. Empty takes one of those drive roots, or null for every drive. Empty
 * reports failure as a message string rather than throwing, with null meaning success.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data;

/// <summary>
///     Windows Recycle Bin via <c>SHQueryRecycleBinW</c> and <c>SHEmptyRecycleBin</c>. The shell
///     knows about the per volume <c>$Recycle.Bin</c> layout and can empty it in one call, while
///     the legacy <c>RecycleBin.Folder</c> entry only points at a now empty per user folder that
///     fails with "file not found" on every NTFS volume.
/// </summary>
internal static class RecycleBin {
    /// <summary>
    /// Combined in Empty so the shell empties the bin with no confirmation dialog, progress window
    /// or sound.
    /// </summary>
    private const uint NoConfirmation = 0x00000001;
    private const uint NoProgressUi = 0x00000002;
    private const uint NoSound = 0x00000004;

    public sealed record BinInfo(string Drive, long Bytes, long Items);

    [DllImport("shell32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern int SHQueryRecycleBin(string rootPath, ref SHQUERYRBINFO info);

    [DllImport("shell32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern int SHEmptyRecycleBin(IntPtr hwnd, string? rootPath, uint flags);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHQUERYRBINFO {
        public int CbSize;
        public long Size;
        public long NumItems;
    }

    /// <summary>Per volume totals. Drives without contents are omitted.</summary>
    public static List<BinInfo> Query() {
        var results = new List<BinInfo>();
        DriveInfo[] drives;
        // If the drive list cannot be read, the result is an empty list, the same as having
        // nothing to clean.
        try { drives = DriveInfo.GetDrives(); } catch (Exception) { return results; }

        foreach (var d in drives) {
            try {
                if (!d.IsReady) continue;
                // Network, optical and RAM drives are skipped and never queried.
                if (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Removable) continue;

                var info = new SHQUERYRBINFO();
                info.CbSize = Marshal.SizeOf<SHQUERYRBINFO>();

                // A nonzero HRESULT means this drive could not be queried; it is skipped rather
                // than reported.
                if (SHQueryRecycleBin(d.Name, ref info) != 0) continue;
                if (info.NumItems <= 0) continue;

                results.Add(new BinInfo(d.Name, info.Size, info.NumItems));
            } catch (Exception) {
                // Drive unreadable, skip
            }
        }
        return results;
    }

    /// <summary>Empty the bin our scan covers. Null asks the shell to do every volume.</summary>
    public static string? Empty(string? drive) {
        try {
            var hr = SHEmptyRecycleBin(IntPtr.Zero, drive, NoConfirmation | NoProgressUi | NoSound);
            // E_UNEXPECTED comes back when the bin is already empty, so the call is done
            if (hr == 0 || hr == unchecked((int)0x8000FFFF)) return null;
            // Any other HRESULT is returned as eight hex digits, so a negative code prints as its
            // unsigned bit pattern.
            return "SHEmptyRecycleBin returned 0x" + hr.ToString("X8");
        } catch (Exception ex) {
            return ex.Message;
        }
    }
}
