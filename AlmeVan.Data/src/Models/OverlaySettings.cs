/*
 * Persisted settings for the in-game overlay: on/off, corner, font size, opacity, one toggle per
 * overlay row, process list size and sort, game detection, graphs, renderer, GPU priority and the
 * excluded-app list. Every setter goes through SetProperty; only FrametimeRefreshHz, GpuPriority
 * and ExcludedApps change the value before storing it. NormalizeAppName turns user input into the
 * bare process name stored in ExcludedApps. IsExcluded compares the name it is given exactly,
 * ignoring case, without normalizing it, so callers are expected to pass an already normalized
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlmeVan.Data.Localization;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public sealed class OverlaySettings : ViewModelBase
    {
        /// <summary>
        /// The overlay starts off, and Corner starts as the enum's default member.
        /// </summary>
        private bool _enabled;
        private OverlayCorner _corner;
        /// <summary>
        /// Font size and opacity have no range check; the opacity field holds a percentage, with
        /// 100 as the default.
        /// </summary>
        private double _fontSize = 15.0;
        private double _opacityPercent = 100.0;
        /// <summary>
        /// Every row toggle defaults to on except ShowWindowed and PreStartTraces.
        /// </summary>
        private bool _cpuLoad = true;
        private bool _cpuTemp = true;
        private bool _cpuClock = true;
        private bool _cpuPower = true;
        private bool _cpuCores = true;
        private bool _cpuCoresText = true;
        private bool _gameThreads = true;
        private bool _gameThreadNames = true;
        private bool _gpuLoad = true;
        private bool _gpuTemp = true;
        private bool _gpuHotSpot = true;
        private bool _gpuName = true;
        private bool _gpuClock = true;
        private bool _gpuPower = true;
        private bool _gpuVram = true;
        private bool _gpuGameVram = true;   // per-process VRAM toggle
        private bool _gameMemIo = true;     // system-wide memory read/write throughput row
        private bool _dpcBars = true;
        private bool _frameStats = true;
        private bool _frameStatsPresented = true;
        private bool _bound = true;
        private bool _presentMode = true;
        private bool _fpsPerWatt = true;
        private bool _processList = true;
        /// <summary>
        /// The process list shows 5 entries by default; the setter accepts any int, including zero
        /// or negative values.
        /// </summary>
        private int _processCount = 5;
        /// <summary>
        /// ProcessSort and Renderer start at their enum's default member.
        /// </summary>
        private OverlayProcessSort _processSort;
        private bool _autoGameDetect = true;
        private bool _showWindowed;              // also show on non-fullscreen (windowed/borderless) foreground apps
        private bool _showFps = true;
        private bool _fpsGraph = true;
        private bool _frametimeGraph = true;
        private int _frametimeRefreshHz = 30;    // 10/30/60
        private OverlayRenderer _renderer;
        private int _gpuPriority;                // 0 (off) … -7
        /// <summary>
        /// Off by default, unlike most toggles.
        /// </summary>
        private bool _preStartTraces;
        private bool _autoSwitchTab = true;
        private List<string> _excludedApps = new();   // process-name blacklist (no .exe), case-insensitive

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public OverlayCorner Corner
        {
            get => _corner;
            set => SetProperty(ref _corner, value);
        }

        public double FontSize
        {
            // Any double is stored as given.
            get => _fontSize;
            set => SetProperty(ref _fontSize, value);
        }

        public double OpacityPercent
        {
            // Any double is stored as given, even outside 0–100.
            get => _opacityPercent;
            set => SetProperty(ref _opacityPercent, value);
        }

        public bool CpuLoad
        {
            get => _cpuLoad;
            set => SetProperty(ref _cpuLoad, value);
        }

        public bool CpuTemp
        {
            get => _cpuTemp;
            set => SetProperty(ref _cpuTemp, value);
        }

        public bool CpuClock
        {
            get => _cpuClock;
            set => SetProperty(ref _cpuClock, value);
        }

        public bool CpuPower
        {
            get => _cpuPower;
            set => SetProperty(ref _cpuPower, value);
        }

        public bool CpuCores
        {
            get => _cpuCores;
            set => SetProperty(ref _cpuCores, value);
        }

        public bool CpuCoresText
        {
            get => _cpuCoresText;
            set => SetProperty(ref _cpuCoresText, value);
        }

        public bool GameThreads
        {
            get => _gameThreads;
            set => SetProperty(ref _gameThreads, value);
        }

        public bool GameThreadNames
        {
            get => _gameThreadNames;
            set => SetProperty(ref _gameThreadNames, value);
        }

        public bool GameMemIo
        {
            get => _gameMemIo;
            set => SetProperty(ref _gameMemIo, value);
        }

        public bool GpuLoad
        {
            get => _gpuLoad;
            set => SetProperty(ref _gpuLoad, value);
        }

        public bool GpuTemp
        {
            get => _gpuTemp;
            set => SetProperty(ref _gpuTemp, value);
        }

        public bool GpuHotSpot
        {
            get => _gpuHotSpot;
            set => SetProperty(ref _gpuHotSpot, value);
        }

        public bool GpuName
        {
            get => _gpuName;
            set => SetProperty(ref _gpuName, value);
        }

        public bool GpuClock
        {
            get => _gpuClock;
            set => SetProperty(ref _gpuClock, value);
        }

        public bool GpuPower
        {
            get => _gpuPower;
            set => SetProperty(ref _gpuPower, value);
        }

        public bool GpuVram
        {
            get => _gpuVram;
            set => SetProperty(ref _gpuVram, value);
        }

        public bool GpuGameVram
        {
            get => _gpuGameVram;
            set => SetProperty(ref _gpuGameVram, value);
        }

        public bool DpcBars
        {
            get => _dpcBars;
            set => SetProperty(ref _dpcBars, value);
        }

        public bool FrameStats
        {
            get => _frameStats;
            set => SetProperty(ref _frameStats, value);
        }

        public bool FrameStatsPresented
        {
            get => _frameStatsPresented;
            set => SetProperty(ref _frameStatsPresented, value);
        }

        public bool Bound
        {
            get => _bound;
            set => SetProperty(ref _bound, value);
        }

        public bool PresentMode
        {
            get => _presentMode;
            set => SetProperty(ref _presentMode, value);
        }

        public bool FpsPerWatt
        {
            get => _fpsPerWatt;
            set => SetProperty(ref _fpsPerWatt, value);
        }

        public bool ProcessList
        {
            get => _processList;
            set => SetProperty(ref _processList, value);
        }

        public int ProcessCount
        {
            get => _processCount;
            // No clamping is applied here, unlike GpuPriority.
            set => SetProperty(ref _processCount, value);
        }

        public OverlayProcessSort ProcessSort
        {
            get => _processSort;
            set => SetProperty(ref _processSort, value);
        }

        public bool AutoGameDetect
        {
            get => _autoGameDetect;
            set => SetProperty(ref _autoGameDetect, value);
        }

        public bool ShowWindowed
        {
            get => _showWindowed;
            set => SetProperty(ref _showWindowed, value);
        }

        public bool ShowFps
        {
            get => _showFps;
            set => SetProperty(ref _showFps, value);
        }

        public bool FpsGraph
        {
            get => _fpsGraph;
            set => SetProperty(ref _fpsGraph, value);
        }

        public bool FrametimeGraph
        {
            get => _frametimeGraph;
            set => SetProperty(ref _frametimeGraph, value);
        }

        // Any value other than 10/30/60 snaps to the default (30).
        public int FrametimeRefreshHz
        {
            get => _frametimeRefreshHz;
            // For example, 60 is kept as 60, while 45 or 0 become 30.
            set => SetProperty(ref _frametimeRefreshHz, value is 10 or 30 or 60 ? value : 30);
        }

        public OverlayRenderer Renderer
        {
            get => _renderer;
            set => SetProperty(ref _renderer, value);
        }

        public int GpuPriority
        {
            get => _gpuPriority;
            // Out-of-range input is clamped, for example 5 becomes 0 and -12 becomes -7.
            set => SetProperty(ref _gpuPriority, Math.Clamp(value, -7, 0));
        }

        public bool PreStartTraces
        {
            get => _preStartTraces;
            set => SetProperty(ref _preStartTraces, value);
        }

        public bool AutoSwitchTab
        {
            get => _autoSwitchTab;
            set => SetProperty(ref _autoSwitchTab, value);
        }

        // Null assignments normalize to an empty list.
        public List<string> ExcludedApps
        {
            get => _excludedApps;
            // The list is stored by reference; adding to or removing from it in place raises no
            // change notification.
            set => SetProperty(ref _excludedApps, value ?? new List<string>());
        }

        /// <summary>
        /// Normalizes a process name to the bare-basename convention used across AlmeVan
        /// (e.g. "game.exe" / "C:\path\game.EXE" → "game"). Returns null for blank input.
        /// </summary>
        public static string NormalizeAppName(string name)
        {
            // Null, empty or all-whitespace input returns null straight away.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Outer whitespace is removed first and then surrounding quotes; whitespace inside the
            // quotes is removed by the final Trim.
            string trimmed = name.Trim().Trim('"');

            try
            {
                // Keeps only the text after the last directory separator, for example
                // "C:\Games\game.EXE" becomes "game.EXE".
                trimmed = Path.GetFileName(trimmed);
            }
            catch (ArgumentException)
            {
                // Not a valid path — fall through and treat as a bare name
            }

            if (trimmed.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                trimmed = trimmed[..^4];

            trimmed = trimmed.Trim();
            // If nothing is left, as with ".exe" or "\"\"", the result is null rather than an
            // empty string.
            return trimmed.Length == 0 ? null : trimmed;
        }

        /// <summary>True if processName matches an excluded app (case-insensitive, no .exe).</summary>
        public bool IsExcluded(string processName)
        {
            // Null or empty names never match, and the list is not scanned for them.
            if (string.IsNullOrEmpty(processName))
                return false;

            // A linear, case-insensitive scan: "Game" matches the stored "game", but "game.exe"
            // does not, because processName is not normalized here.
            foreach (string app in _excludedApps)
            {
                if (string.Equals(app, processName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
