/*
 * Lists physical GPUs from DXGI, dropping software adapters and repeated LUIDs. Entries that share
 * vendor, device, name and dedicated memory are then collapsed to one, preferring the entry whose
 * LUID appears in a PDH GPU counter instance name. The result is sorted with the largest dedicated
 * memory first. InstanceMatchesLuid is also used by SystemVramReader to pick per-adapter counter
 * instances.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using AlmeVan.Data.Vram.Interop;

namespace AlmeVan.Data.Vram.Core;

public static class GpuAdapters
{
    private const uint AdapterFlagSoftware = 2;

    /// <summary>
    /// Captures the two hex parts of a "luid_0x…_0x…" token inside PDH instance names.
    /// </summary>
    private static readonly Regex LuidRegex = new("luid_0x([0-9A-Fa-f]+)_0x([0-9A-Fa-f]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static List<GpuAdapter> Enumerate()
    {
        var adapters = new List<GpuAdapter>();
        var seenLuids = new HashSet<(uint, int)>();
        foreach (var d in DxgiAdapter3.EnumerateAdapterDescs())
        {
            if ((d.Flags & AdapterFlagSoftware) != 0) continue;
            if (!seenLuids.Add((d.AdapterLuid.LowPart, d.AdapterLuid.HighPart))) continue;
            adapters.Add(new GpuAdapter
            {
                Name = (d.Description ?? string.Empty).TrimEnd('\0'),
                DedicatedVideoBytes = d.DedicatedVideoMemory,
                Luid = d.AdapterLuid,
                VendorId = d.VendorId,
                DeviceId = d.DeviceId,
            });
        }
        var pdh = GetPdhAdapterInstances();
        bool HasPdh(GpuAdapter a) => pdh.Exists(inst => InstanceMatchesLuid(inst, a.Luid));
        var best = new Dictionary<string, GpuAdapter>();
        var order = new List<string>();
        foreach (var a in adapters)
        {
            var key = $"{a.VendorId}:{a.DeviceId}:{a.Name}:{a.DedicatedVideoBytes}";
            // The first adapter per key keeps its position in order. A later duplicate replaces it
            // only if that duplicate has PDH instances and the kept one does not.
            if (!best.TryGetValue(key, out var cur)) { best[key] = a; order.Add(key); continue; }
            if (!HasPdh(cur) && HasPdh(a)) best[key] = a;
        }
        var result = new List<GpuAdapter>(order.Count);
        foreach (var k in order) result.Add(best[k]);
        // List.Sort is unstable, so adapters with equal dedicated memory may not keep their
        // first-seen order.
        result.Sort((a, b) => b.DedicatedVideoBytes.CompareTo(a.DedicatedVideoBytes));
        return result;
    }

    private static List<string> GetPdhAdapterInstances()
    {
        var instances = new List<string>();
        foreach (var category in new[] { "GPU Adapter Memory", "GPU Engine" })
        {
            try
            {
                if (!PerformanceCounterCategory.Exists(category)) continue;
                instances.AddRange(new PerformanceCounterCategory(category).GetInstanceNames());
                // Stops at the first category that yields instances. Exceptions are swallowed, so
                // a failing category just moves on to the next.
                if (instances.Count > 0) break;
            }
            catch { }
        }
        return instances;
    }

    public static bool InstanceMatchesLuid(string instance, LUID luid)
    {
        if (string.IsNullOrEmpty(instance)) return false;
        var m = LuidRegex.Match(instance);
        if (!m.Success) return false;
        if (!ulong.TryParse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var high)) return false;
        if (!ulong.TryParse(m.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var low)) return false;
        var lowCand = (ulong)luid.LowPart;
        var highCand = (uint)luid.HighPart;
        // Accepts both orders of the two hex parts. The first group is compared with HighPart
        // reinterpreted as uint, the second with LowPart. For example,
        // "luid_0x00000000_0x0000D1A2" matches LowPart 0xD1A2 and HighPart 0, or the reverse.
        return (high == highCand && low == lowCand) || (high == lowCand && low == highCand);
    }
}
