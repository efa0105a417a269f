/*
 * Reads system-wide GPU memory use in bytes from Windows performance counters. Dedicated and
 * shared usage are sums of raw values over "GPU Adapter Memory" instances ending in "phys_0",
 * optionally limited to one adapter by LUID. Dedicated usage falls back to summing per-process
 * dedicated usage when the adapter sum is zero. Every counter failure is swallowed and contributes
 * zero.
 */
using System.Diagnostics;
using AlmeVan.Data.Vram.Interop;

namespace AlmeVan.Data.Vram.Core;

public static class SystemVramReader
{
    private const string Category = "GPU Adapter Memory";
    private const string CounterDedicated = "Dedicated Usage";
    private const string CounterShared = "Shared Usage";
    private const string CounterBudget = "Total Budget";
    private const string FallbackCategory = "GPU Process Memory";
    private const string FallbackCounter = "Dedicated Usage";

    public static ulong GetSystemDedicatedUsageBytes(LUID? luid = null)
    {
        var v = SumAdapterMemory(CounterDedicated, luid);
        // Any zero result triggers the per-process fallback, whether the category is missing,
        // nothing matched or usage really is zero.
        if (v == 0) v = TryReadSumProcesses();
        return v;
    }

    public static ulong GetSystemSharedUsageBytes(LUID? luid = null)
        => SumAdapterMemory(CounterShared, luid);

    private static ulong SumAdapterMemory(string counter, LUID? luid)
    {
        try
        {
            if (!PerformanceCounterCategory.Exists(Category)) return 0;
            var instances = new PerformanceCounterCategory(Category).GetInstanceNames();
            ulong total = 0;
            int physSeen = 0;
            int physMatched = 0;
            foreach (var inst in instances)
            {
                // Instances without the phys_0 suffix are neither summed nor counted in physSeen.
                if (!inst.EndsWith("phys_0", StringComparison.OrdinalIgnoreCase)) continue;
                physSeen++;
                if (luid.HasValue && !GpuAdapters.InstanceMatchesLuid(inst, luid.Value)) continue;
                physMatched++;
                try
                {
                    using var pc = new PerformanceCounter(Category, counter, inst);
                    var val = pc.RawValue;
                    // Non-positive raw values are ignored, so the sum can only grow.
                    if (val > 0) total += (ulong)val;
                }
                catch { }
            }
            // When a LUID matched nothing although phys_0 instances exist, the sum is retried over
            // all adapters instead of returning 0. The retry passes null, so it cannot recurse
            // again.
            if (luid.HasValue && physMatched == 0 && physSeen > 0) return SumAdapterMemory(counter, null);
            return total;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Sums dedicated usage over every "GPU Process Memory" instance. It returns 0 if the category
    /// is absent or enumeration fails.
    /// </summary>
    private static ulong TryReadSumProcesses()
    {
        try
        {
            if (!PerformanceCounterCategory.Exists(FallbackCategory)) return 0;
            var cat = new PerformanceCounterCategory(FallbackCategory);
            var instances = cat.GetInstanceNames();
            ulong total = 0;
            foreach (var instance in instances)
            {
                try
                {
                    using var pc = new PerformanceCounter(FallbackCategory, FallbackCounter, instance);
                    var val = pc.RawValue;
                    if (val > 0) total += (ulong)val;
                }
                catch { }
            }
            return total;
        }
        catch
        {
            return 0;
        }
    }
}
