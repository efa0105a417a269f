/*
 * Describes each loaded module's address range with its name and version, and keeps a per-routine
 * threshold record that counts warning and critical events and tracks the largest critical
 * duration.
 */
namespace AlmeVan.Data
{
    public class ModuleInfo
    {
        public ModuleInfo(ulong baseAddress, ulong size, string moduleName, string version, bool isFromImageLoad = false)
        {
            BaseAddress = baseAddress;
            Size = size;
            ModuleName = moduleName;
            Version = version;
            IsFromImageLoad = isFromImageLoad;
        }

        public ulong BaseAddress { get; }
        public ulong Size { get; }
        public string ModuleName { get; }
        public string Version { get; }
        public bool IsFromImageLoad { get; }

        /// <summary>
        /// A half-open range: base 0x1000 with size 0x200 contains 0x1000 through 0x11FF but not
        /// 0x1200, and size 0 contains nothing.
        /// </summary>
        public bool ContainsAddress(ulong address) => address >= BaseAddress && address < BaseAddress + Size;
    }

    public class EventInfo
    {
        public EventInfo(double duration, string driver, ulong baseAddress, ulong routine, ulong offset, string version, int processorNumber, bool isCritical, bool isWarning, string eventType = "N/A")
        {
            Duration = duration;
            // Stays 0 until a critical duration is seen.
            MaxCriticalDuration = isCritical ? duration : 0;
            Driver = driver;
            BaseAddress = baseAddress;
            Routine = routine;
            Offset = offset;
            Version = version;
            ProcessorNumber = processorNumber;
            CriticalCount = isCritical ? 1 : 0;
            WarningCount = isWarning ? 1 : 0;
            // The first event counts once in TotalCount and in at most one of the two tallies.
            TotalCount = 1;
            EventType = eventType;
        }

        public double Duration { get; set; }
        public double MaxCriticalDuration { get; set; }
        public string Driver { get; set; }
        public ulong BaseAddress { get; set; }
        public ulong Routine { get; set; }
        public ulong Offset { get; set; }
        public string Version { get; set; }
        public int ProcessorNumber { get; set; }
        public int CriticalCount { get; set; }
        public int WarningCount { get; set; }
        public int TotalCount { get; set; }
        public string EventType { get; set; }

        public void Update(double duration, bool isCritical, bool isWarning)
        {
            // Duration always becomes the latest value, not the largest; MaxCriticalDuration keeps
            // the peak among critical events only.
            Duration = duration;
            if (isCritical && duration > MaxCriticalDuration)
                MaxCriticalDuration = duration;
            if (isCritical) CriticalCount += isCritical ? 1 : 0;
            if (isWarning) WarningCount += isWarning ? 1 : 0;
            // TotalCount grows on every update, so it equals warnings plus criticals when callers
            // pass one of the two flags each time.
            TotalCount++;
        }
    }
}
