/*
 * Takes one system-wide process snapshot from NtQuerySystemInformation and pulls out the entry for
 * a single pid: per thread kernel plus user time and creation time, along with the process working
 * set, hard fault count and I/O byte totals. Read owns the unmanaged buffer, grows it until the
 * query fits, and hands it to Parse. Parse walks the variable-length process entries by their
 * next-entry offset and reads fields at the fixed byte offsets declared below. Any failure yields
 * null rather than a partial snapshot.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data;

/// <summary>
///     Per thread CPU reader for the on demand thread modal. Asks <c>NtQuerySystemInformation</c>
///     with <c>SystemProcessInformation</c> once and keeps only the rows that match the requested
///     pid. Per thread cycle counts are not exposed by this path, but <c>KernelTime</c> and
///     <c>UserTime</c> in 100ns units are, and the caller turns their sum into a percentage across
///     two samples. Returns null when the query fails, which the caller treats as no breakdown
///     available.
/// </summary>
internal static class OverlayThreadSampler {
    /// <summary>
    /// CpuTime100ns is kernel plus user time already summed. Tid and CreateTime together tell a
    /// thread apart from a later thread that reuses the same id.
    /// </summary>
    public readonly record struct ThreadCpu(int Tid, long CpuTime100ns, long CreateTime);

    /// <summary>
    /// IoReadBytes and IoWriteBytes are the cumulative transfer counts held in the process entry,
    /// not a per-sample delta.
    /// </summary>
    public sealed record ProcessSnap(List<ThreadCpu> Threads,
        long WorkingSetBytes, uint HardFaultCount, long IoReadBytes, long IoWriteBytes);

    private const int SystemProcessInformation = 5;
    /// <summary>
    /// The only status that triggers another attempt with a larger buffer; any other failure ends
    /// the read with null.
    /// </summary>
    private const int StatusInfoLengthMismatch = unchecked((int)0xC0000004);

    /// <summary>
    /// Byte offsets inside one process entry. ProcThreadsArray is where the thread rows begin, and
    /// Parse also uses it as the smallest entry that must fit in the buffer.
    /// </summary>
    private const int ProcNextEntryOffset = 0x00;
    private const int ProcNumberOfThreads = 0x04;
    private const int ProcHardFaultCount = 0x10;
    private const int ProcUniqueProcessId = 0x50;
    private const int ProcWorkingSetSize = 0x90;
    private const int ProcReadTransferCount = 0xE8;
    private const int ProcWriteTransferCount = 0xF0;
    private const int ProcThreadsArray = 0x100;

    /// <summary>
    /// Each thread row is ThreadStride bytes long, and the Thread* offsets are measured from the
    /// start of that row.
    /// </summary>
    private const int ThreadStride = 0x50;
    private const int ThreadKernelTime = 0x00;
    private const int ThreadUserTime = 0x08;
    private const int ThreadCreateTime = 0x10;
    private const int ThreadUniqueThread = 0x30;

    /// <summary>Creation timestamp, kernel plus user CPU for every thread of <paramref name="pid" />.</summary>
    public static ProcessSnap? Read(int pid) {
        var buffer = IntPtr.Zero;
        try {
            var size = 0;
            // The zero-length call only learns the needed size, so its status is ignored.
            NtQuerySystemInformation(SystemProcessInformation, IntPtr.Zero, 0, out size);
            for (var attempt = 0; attempt < 4; attempt++) {
                // Headroom is added on every attempt because processes and threads can appear
                // between calls; a reported 300000 bytes becomes a 431072 byte buffer.
                size += 128 * 1024;
                buffer = Marshal.AllocHGlobal(size);
                var status = NtQuerySystemInformation(SystemProcessInformation, buffer, size, out var returned);
                // A returned length outside 1..size is not trusted, so the whole buffer is parsed;
                // the finally block frees the buffer after Parse returns.
                if (status == 0) return Parse(buffer, returned > 0 && returned <= size ? returned : size, pid);

                // Freed and zeroed here so the finally block does not free the same block twice.
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
                if (status != StatusInfoLengthMismatch) return null;

                // The next attempt starts from the larger size and adds headroom again; four
                // mismatches in a row give null.
                size = Math.Max(size, returned);
            }

            return null;
        } catch {
            return null;
        } finally {
            if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
        }
    }

    private static ProcessSnap? Parse(IntPtr buffer, int usable, int pid) {
        var offset = 0L;
        while (true) {
            // Stops once the fixed part of the next entry would run past the usable bytes, so a
            // pid that is not found also ends here with null.
            if (offset < 0 || offset + ProcThreadsArray > usable) return null;

            var entry = IntPtr.Add(buffer, (int)offset);
            if (Marshal.ReadIntPtr(entry, ProcUniqueProcessId).ToInt64() == pid) {
                var threadCount = Marshal.ReadInt32(entry, ProcNumberOfThreads);
                // Number of whole thread rows left in the buffer; with usable 10000 and offset
                // 9000, (1000 - 256) / 80 gives 9, so a larger or negative count is cut to 9.
                var room = (usable - offset - ProcThreadsArray) / ThreadStride;
                if (threadCount < 0 || threadCount > room) threadCount = room > 0 ? (int)room : 0;

                var threads = new List<ThreadCpu>(threadCount);
                for (var i = 0; i < threadCount; i++) {
                    var entryOffset = ProcThreadsArray + i * ThreadStride;
                    var cpu = Marshal.ReadInt64(entry, entryOffset + ThreadKernelTime)
                        + Marshal.ReadInt64(entry, entryOffset + ThreadUserTime);
                    var createTime = Marshal.ReadInt64(entry, entryOffset + ThreadCreateTime);
                    // The thread id is pointer-sized in the row and is narrowed to int.
                    var tid = (int)Marshal.ReadIntPtr(entry, entryOffset + ThreadUniqueThread).ToInt64();
                    threads.Add(new ThreadCpu(tid, cpu, createTime));
                }

                return new ProcessSnap(
                    threads,
                    Marshal.ReadInt64(entry, ProcWorkingSetSize),
                    (uint)Marshal.ReadInt32(entry, ProcHardFaultCount),
                    Marshal.ReadInt64(entry, ProcReadTransferCount),
                    Marshal.ReadInt64(entry, ProcWriteTransferCount));
            }

            // A zero step marks the last entry, so a pid that is not found ends here with null.
            var step = Marshal.ReadInt32(entry, ProcNextEntryOffset);
            if (step <= 0) return null;

            offset += step;
        }
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQuerySystemInformation(
        int systemInformationClass, IntPtr systemInformation, int systemInformationLength, out int returnLength);
}
