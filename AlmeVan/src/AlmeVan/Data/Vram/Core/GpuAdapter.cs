/*
 * Holds a graphics adapter's identity and dedicated video memory, and builds a display label that
 * adds the size in gigabytes only when it is at least 64 MiB.
 */
using AlmeVan.Data.Vram.Interop;

namespace AlmeVan.Data.Vram.Core;

public sealed class GpuAdapter
{
    public string Name { get; init; } = string.Empty;
    public ulong DedicatedVideoBytes { get; init; }
    public LUID Luid { get; init; }
    public uint VendorId { get; init; }
    public uint DeviceId { get; init; }

    public string Display
    {
        get
        {

            if (DedicatedVideoBytes < (64ul << 20))
            {

                return Name;
            }

            // For example, 1610612736 bytes divided by 1073741824 gives 1.5, shown as "(1.5 GB)".
            return $"{Name} ({DedicatedVideoBytes / (double)(1 << 30):0.#} GB)";
        }
    }
}
