/*
 * Root of all persisted options. It groups the sub-settings for file cleaning, registry,
 * monitoring, DPC, optimizer and overlay, together with language, theme, UI scale, log retention,
 * layout dictionaries and update state. Every property with a backing field raises a change
 * notification when set. Replacing a sub-settings object raises one notification for that
 * property, while edits inside it notify through the sub-object itself. The layout dictionaries
 * and the pending-update strings are plain auto-properties and raise no notification.
 */
using System.Collections.Generic;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class Options : ViewModelBase
    {
        private FileCleanSettings _fileClean = new FileCleanSettings();
        private RegistrySettings _registry = new RegistrySettings();
        private MonitoringSettings _monitoring = new MonitoringSettings();
        private DpcSettings _dpc = new DpcSettings();
        private OptimizerSettings _optimizer = new OptimizerSettings();
        private OverlaySettings _overlay = new OverlaySettings();
        /// <summary>
        /// Language and Theme have no initializer, so they stay null until assigned or loaded.
        /// </summary>
        private string _language;
        private string _theme;
        private bool _autoUpdate = true;
        private bool _firstLaunch = true;
        private double _uiScale = 1.0;   // persisted UI zoom factor
        /// <summary>
        /// Defaults to 30; the setter stores any value, including zero or a negative number.
        /// </summary>
        private int _maxLogFiles = 30;

        public int MaxLogFiles
        {
            get => _maxLogFiles;
            set { _maxLogFiles = value; OnPropertyChanged(nameof(MaxLogFiles)); }
        }

        public string Language
        {
            get => _language;
            set { _language = value; OnPropertyChanged(nameof(Language)); }
        }

        public string Theme
        {
            get => _theme;
            set { _theme = value; OnPropertyChanged(nameof(Theme)); }
        }

        // Persisted UI zoom factor.
        public double UiScale
        {
            get => _uiScale;
            set { _uiScale = value; OnPropertyChanged(nameof(UiScale)); }
        }

        /// <summary>
        /// Keyed by string, with one array of widths per key; neither dictionary raises change
        /// notifications, and they start empty rather than null.
        /// </summary>
        public Dictionary<string, double[]> ColumnWidths { get; set; } = new();

        public Dictionary<string, WindowRect> WindowPlacement { get; set; } = new();


        public FileCleanSettings FileClean
        {
            get => _fileClean;
            // Replacing the whole FileClean object notifies only this property; anyone still
            // holding the old instance keeps seeing the old values.
            set { _fileClean = value; OnPropertyChanged(nameof(FileClean)); }
        }

        public RegistrySettings Registry
        {
            get => _registry;
            set { _registry = value; OnPropertyChanged(nameof(Registry)); }
        }

        public MonitoringSettings Monitoring
        {
            get => _monitoring;
            set { _monitoring = value; OnPropertyChanged(nameof(Monitoring)); }
        }
        public DpcSettings Dpc
        {
            get => _dpc;
            set { _dpc = value; OnPropertyChanged(nameof(Dpc)); }
        }

        public OptimizerSettings Optimizer
        {
            get => _optimizer;
            set { _optimizer = value; OnPropertyChanged(nameof(Optimizer)); }
        }

        public OverlaySettings Overlay
        {
            get => _overlay;
            set { _overlay = value; OnPropertyChanged(nameof(Overlay)); }
        }

        public bool AutoUpdate
        {
            get => _autoUpdate;
            set { _autoUpdate = value; OnPropertyChanged(nameof(AutoUpdate)); }
        }

        /// <summary>
        /// Both strings stay null until set and raise no change notification.
        /// </summary>
        public string PendingUpdateVersion { get; set; }
        public string PendingUpdateNotesUrl { get; set; }

        public bool FirstLaunch
        {
            get => _firstLaunch;
            // Starts true for a fresh options object; only saved settings or an explicit set turn
            // it false.
            set { _firstLaunch = value; OnPropertyChanged(nameof(FirstLaunch)); }
        }
    }
}
