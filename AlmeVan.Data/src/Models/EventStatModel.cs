/*
 * Holds per-driver statistics for one DPC or interrupt event type, along with identifying data
 * from a kernel event: timestamp, routine and base addresses, processor and version. Only the four
 * duration figures, the three counters and Version raise PropertyChanged. Identity fields such as
 * Driver, EventType and the addresses are plain properties, read when a binding evaluates.
 */
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class EventStatModel : ViewModelBase
    {
        /// <summary>
        /// The counters are plain ints set from outside; nothing here increments them or keeps
        /// CriticalCount and WarningCount within TotalCount.
        /// </summary>
        private int _criticalCount;
        private int _warningCount;
        private int _totalCount;
        /// <summary>
        /// Duration, MaxDuration, CurrentDuration and AvgDuration are each stored as given; this
        /// class computes none of them from the others.
        /// </summary>
        private double _duration;
        private double _maxDuration;
        private double _currentDuration;
        private double _avgDuration;
        /// <summary>
        /// Holds the trimmed form produced by the Version setter, not the raw input.
        /// </summary>
        private string _version;

        /// <summary>
        /// Event timestamp from the ETW kernel event
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Driver file name
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Event type: Interrupt, DPC, TimerDPC, ThreadedDPC
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Routine offset relative to the driver base
        /// </summary>
        public ulong Offset { get; set; }

        /// <summary>
        /// Event duration in microseconds
        /// </summary>
        public double Duration
        {
            get => _duration;
            set { _duration = value; OnPropertyChanged(nameof(Duration)); }
        }

        /// <summary>
        /// Maximum duration observed for this driver/event type
        /// </summary>
        public double MaxDuration
        {
            get => _maxDuration;
            set { _maxDuration = value; OnPropertyChanged(nameof(MaxDuration)); }
        }

        /// <summary>
        /// Current duration
        /// </summary>
        public double CurrentDuration
        {
            get => _currentDuration;
            set { _currentDuration = value; OnPropertyChanged(nameof(CurrentDuration)); }
        }

        /// <summary>
        /// Average duration
        /// </summary>
        public double AvgDuration
        {
            get => _avgDuration;
            set { _avgDuration = value; OnPropertyChanged(nameof(AvgDuration)); }
        }

        /// <summary>
        /// Absolute routine address (address of the DPC/ISR callback)
        /// </summary>
        public ulong Routine { get; set; }

        /// <summary>
        /// Driver base address
        /// </summary>
        public ulong BaseAddress { get; set; }

        /// <summary>
        /// Processor that executed the DPC
        /// </summary>
        public int ProcessorNumber { get; set; }

        /// <summary>
        /// Driver version info
        /// </summary>
        public string Version
        {
            get => _version;
            set
            {
                // Clean version string - keep only up to first '(' character
                int idx = value.IndexOf('(');
                // The text before the first '(' is kept with trailing whitespace removed: "1.2.3
                // (extra build info)" becomes "1.2.3", and a value with no '(' is stored
                // unchanged.
                _version = idx >= 0 ? value.Substring(0, idx).TrimEnd() : value;
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// Count of events above critical threshold
        /// </summary>
        public int CriticalCount { get => _criticalCount; set { _criticalCount = value; OnPropertyChanged(nameof(CriticalCount)); } }
        /// <summary>
        /// Count of events above warning threshold
        /// </summary>
        public int WarningCount { get => _warningCount; set { _warningCount = value; OnPropertyChanged(nameof(WarningCount)); } }
        /// <summary>
        /// Total count of events
        /// </summary>
        public int TotalCount { get => _totalCount; set { _totalCount = value; OnPropertyChanged(nameof(TotalCount)); } }
    }
}
