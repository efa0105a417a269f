/*
 * Runs a once-a-second loop that refreshes every LibreHardwareMonitor hardware node and copies the
 * readings into the monitoring view model, and can export them as JSON at a set interval.
 * StartMonitorAsync opens the Computer and does one refresh. It then builds the CPU and GPU
 * selection lists through SetComboBox and calls GetStatsInfo, first once and then on every timer
 * tick. GetStatsInfo sends each pass to the CPU, GPU, motherboard and memory readers, depending on
 * which categories are enabled and whether the tab or a pop-out is showing. Each reader keeps a
 * name-to-index dictionary beside each observable list, so a sensor is appended once and
 * afterwards updated in place. Some sensor names are shortened and written back onto the sensor,
 * so later lookups find the sensor under its short name.
 */
using LibreHardwareMonitor.Hardware;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AlmeVan.Data.Models;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data;

/// <summary>
/// Owns no loop state of its own apart from the static active flag. Every call reads the shared
/// Computer, and the readers write into collections held by the view model that is passed in.
/// </summary>
public sealed class Monitoring : IDisposable
{
    /// <summary>
    /// Visitor handed to Computer.Accept. VisitComputer traverses the top-level hardware, and
    /// VisitHardware calls Update on each node and then recurses into its sub-hardware, so one
    /// Accept refreshes the whole tree.
    /// </summary>
    internal class UpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }
        public void VisitHardware(IHardware hardware)
        {
            // Update refreshes this node's own sensor values. Sub-hardware is visited explicitly
            // afterwards, so nested chips are refreshed in the same pass.
            hardware.Update();
            foreach (IHardware nhardware in hardware.SubHardware)
            {
                nhardware.Accept(this);
            }
        }
        /// <summary>
        /// Sensors and parameters need no visit of their own because their values come from the
        /// owning hardware's Update.
        /// </summary>
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }

    private readonly Computer _computer;
    /// <summary>
    /// Shared by AmdCoreBaseName and SensorNameAjust to find the core number inside a sensor name.
    /// </summary>
    private const string CorePrefix = "Core #";
    /// <summary>
    /// Stripped from the front of CPU sensor names by SensorNameAjust, so that "CPU Total" becomes
    /// "Total".
    /// </summary>
    private const string CpuPrefix = "CPU ";
    /// <summary>
    /// Static and volatile, so the flag is shared by every instance and a write from the loop's
    /// thread pool continuation is seen by readers on other threads.
    /// </summary>
    private static volatile bool _loopActive;

    public Monitoring(Computer computer)
    {
        _computer = computer;
    }
    /// <summary>
    /// True only between the first refresh of a run and the moment that run ends, whether by
    /// cancellation or by error.
    /// </summary>
    public static bool LoopActive => _loopActive;

    public async Task StartMonitorAsync(MonitoringTabViewModel monitoringTabViewModel, CancellationTokenSource cancellationTokenSource)
    {
        // A token that is already cancelled stops the method before it opens the Computer or
        // builds any lists.
        if (cancellationTokenSource.IsCancellationRequested)
            return;

        // Worked out once per run from the CPU name, with case ignored. The flag then chooses
        // which renaming rules GetCpuInfo applies to new CPU sensors.
        var isAmd = App.AppData.SysInfo.CpuName.Contains("amd", StringComparison.OrdinalIgnoreCase);

        // The open call runs on a pool thread so the caller is not blocked while hardware is
        // probed. Because the await keeps its context, the code up to the first timer wait resumes
        // on the caller's context.
        await Task.Run(() => ComputerGate.EnsureOpen(_computer));

        var updateVisitor = new UpdateVisitor();
        // Disposed when the method leaves by any path. The period only sets the spacing between
        // ticks; if a pass takes longer than a second, the next wait completes at once.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Taken before the first refresh, so the first export comes about one interval after start
        // and not on the first tick.
        var exportTimeCheck = Stopwatch.GetTimestamp();

        try
        {
            // Checked again because cancellation may have arrived while the Computer was being
            // opened.
            if (cancellationTokenSource.IsCancellationRequested)
                return;

            _loopActive = true;

            // The lock is held only while the visitor refreshes values. The readers that follow
            // read the sensors outside it.
            lock (_computer)
            {
                _computer.Accept(updateVisitor);
            }

            // Must run before the first GetStatsInfo: it adds the detected CPUs and GPUs and, for
            // an empty list, selects the first one, and the CPU and GPU readers dereference the
            // selection.
            SetComboBox(monitoringTabViewModel);
            GetStatsInfo(monitoringTabViewModel, isAmd);
            // Set after the first full pass, so the view is told that every list has its initial
            // rows.
            monitoringTabViewModel.FinalWidth = true;

            // ConfigureAwait(false) means every pass after the first runs on a thread pool thread.
            // That is why the selection setters go through the WPF dispatcher. When the token is
            // cancelled, the wait throws OperationCanceledException, and that exception ends the
            // loop.
            while (await timer.WaitForNextTickAsync(cancellationTokenSource.Token).ConfigureAwait(false))
            {
                lock (_computer)
                {
                    _computer.Accept(updateVisitor);
                }

                GetStatsInfo(monitoringTabViewModel, isAmd);

                // Export is checked only on ticks, so the real spacing rounds up to whole seconds.
                // With an interval of 2.5, for example, the export happens on the third tick after
                // the last reset.
                if (App.AppData.Options.Monitoring.Export)
                {
                    if (Stopwatch.GetElapsedTime(exportTimeCheck).TotalSeconds >= App.AppData.Options.Monitoring.ExportInterval)
                    {
                        ManageOptions.JsonExport(monitoringTabViewModel.Hardware);
                        // The timestamp is reset only after an export, so elapsed time is measured
                        // from the last export and not from the last tick.
                        exportTimeCheck = Stopwatch.GetTimestamp();
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop for good. The message and stack trace are logged
            // as one string, and the finally block still clears the active flag.
            NewLogs.AddCritical(LogEntry.ActionType.Registry, ex.Message + ex.StackTrace);
        }
        finally
        {
            _loopActive = false;
        }
    }

    /// <summary>
    /// Each category is read while its tab is showing or while its own pop-out is open. A disabled
    /// category is cleared once, and its Clear flag then stops the clear from being repeated on
    /// every tick.
    /// </summary>
    private void GetStatsInfo(MonitoringTabViewModel monitoringTabViewModel, bool isAmd)
    {
        if (monitoringTabViewModel.Options.CpuEnable)
        {
            if (monitoringTabViewModel.TabSelected)
            {
                GetCpuInfo(monitoringTabViewModel, isAmd);
            }
            else if (!monitoringTabViewModel.TabSelected && monitoringTabViewModel.CpuPop)
            {
                GetCpuInfo(monitoringTabViewModel, isAmd);
            }
        }
        else if (!monitoringTabViewModel.Options.CpuEnable && !monitoringTabViewModel.Options.CpuClear)
        {
            // The Clear flag is set right after clearing, so later ticks with the category still
            // disabled skip this branch.
            monitoringTabViewModel.SelectedCpu.ClearCpuData(false);
            monitoringTabViewModel.Options.CpuClear = true;
        }

        if (monitoringTabViewModel.Options.GpuEnable)
        {
            if (monitoringTabViewModel.TabSelected)
            {
                GetGpuInfo(monitoringTabViewModel);
            }
            else if (!monitoringTabViewModel.TabSelected && monitoringTabViewModel.GpuPop)
            {
                GetGpuInfo(monitoringTabViewModel);
            }
        }
        else if (!monitoringTabViewModel.Options.GpuEnable && !monitoringTabViewModel.Options.GpuClear)
        {
            monitoringTabViewModel.SelectedGpu.ClearGpuData(false);
            monitoringTabViewModel.Options.GpuClear = true;
        }

        // The motherboard switch also controls the memory readings, so both are read or neither
        // is, and disabling it clears only the motherboard data object.
        if (monitoringTabViewModel.Options.MoboEnable)
        {
            if (monitoringTabViewModel.TabSelected)
            {
                GetMoboInfo(monitoringTabViewModel);
                GetMemoryInfo(monitoringTabViewModel);
            }
            else if (!monitoringTabViewModel.TabSelected && monitoringTabViewModel.MoboPop)
            {
                GetMoboInfo(monitoringTabViewModel);
                GetMemoryInfo(monitoringTabViewModel);
            }
        }
        else if (!monitoringTabViewModel.Options.MoboEnable && !monitoringTabViewModel.Options.MoboClear)
        {
            monitoringTabViewModel.Hardware.MotherboardSensor.ClearMotherboardData(false);
            monitoringTabViewModel.Options.MoboClear = true;
        }
    }

    /// <summary>
    /// Reduces a name to "Core #" plus the token that follows it, and returns names without "Core
    /// #" unchanged. For example, "Core #3 VID" finds "Core #" at 0, leaves "3 VID", cuts at the
    /// space and returns "Core #3".
    /// </summary>
    private static string AmdCoreBaseName(string sensorName)
    {
        var target = CorePrefix.AsSpan();
        var nameSpan = sensorName.AsSpan();
        var index = nameSpan.IndexOf(target);
        if (index >= 0)
        {
            nameSpan = nameSpan[(index + target.Length)..];
            var nextSpaceIndex = nameSpan.IndexOf(' ');
            // With no space after the number, the rest of the name is the number, so "Core #12"
            // returns "Core #12".
            if (nextSpaceIndex < 0)
                nextSpaceIndex = nameSpan.Length;
            var number = nameSpan[..nextSpaceIndex];
            return $"{CorePrefix}{number}";
        }
        return sensorName;
    }

    /// <summary>
    /// First drops a leading "CPU ", then turns any name that contains "TjMax" and a core number
    /// into a short label. For example, "CPU Core #2 Distance to TjMax" becomes "Core #2 Distance
    /// to TjMax" and then "Core #2 TjMax Dist.", while "CPU Core #2" simply becomes "Core #2".
    /// </summary>
    private static string SensorNameAjust(string name)
    {
        if (name.StartsWith(CpuPrefix))
        {
            // Trim removes spaces left after the prefix, so "CPU  Package" still comes out as
            // "Package".
            name = name[CpuPrefix.Length..].Trim();
        }
        if (name.Contains("TjMax"))
        {
            var target = CorePrefix.AsSpan();
            var nameSpan = name.AsSpan();
            var index = nameSpan.IndexOf(target);
            // A TjMax name with no "Core #" falls through and is returned with only the prefix
            // removed.
            if (index >= 0)
            {
                nameSpan = nameSpan[(index + target.Length)..];
                var nextSpaceIndex = nameSpan.IndexOf(' ');
                if (nextSpaceIndex < 0)
                    nextSpaceIndex = nameSpan.Length;
                var number = nameSpan[..nextSpaceIndex];
                return $"{CorePrefix}{number} TjMax Dist.";
            }
        }
        return name;
    }

    /// <summary>
    /// Maps the four memory sensor names to shorter labels; any other name is returned unchanged.
    /// </summary>
    private static string MemoryName(string sensor) => sensor switch
    {
        "Memory Used" => "Mem Used",
        "Memory Available" => "Mem Free",
        "Virtual Memory Available" => "Virtual Free",
        "Virtual Memory Used" => "Virtual Used",
        _ => sensor
    };

    /// <summary>
    /// Alert level used for the colour: 95 and above gives 2, 85 up to below 95 gives 1, anything
    /// lower gives 0. A null reading gives 0, because lifted comparisons with null are false.
    /// </summary>
    private static int TempetureLevel(float? temp)
    {
        return temp >= 95 ? 2 : temp >= 85 ? 1 : 0;
    }

    /// <summary>
    /// Reads only Data sensors of memory hardware. A new sensor is renamed to its short label
    /// before it is added, so on later ticks the lookup under the sensor's now-short name finds the
    /// existing row.
    /// </summary>
    private void GetMemoryInfo(MonitoringTabViewModel monitoringTabViewModel)
    {
        var moboSensor = monitoringTabViewModel.Hardware.MotherboardSensor;
        foreach (var hardware in _computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.Memory)
            {
                foreach (var sensor in hardware.Sensors)
                {
                    if (sensor.SensorType == SensorType.Data)
                    {
                        // The map value is the row's position in MotherboardMemory. This holds
                        // because a row and its map entry are always added together and neither
                        // collection is removed from here.
                        if (moboSensor.MoboMemMap.TryGetValue(sensor.Name, out var index))
                        {
                            // Memory Data sensors report GiB; times 1024 gives MiB, the unit of the GPU rows.
                            var value = sensor.Value * 1024;
                            var stats = moboSensor.MotherboardMemory[index];
                            // The value is assigned only when it changed, so readings that stay
                            // the same are not re-set on each tick.
                            if (stats.Memory != value)
                            {
                                stats.Memory = value;
                            }
                        }
                        else
                        {
                            // The short label is written onto the sensor itself, which is what
                            // lets the TryGetValue above match it on the next pass.
                            sensor.Name = MemoryName(sensor.Name);
                            // Guards against adding a second row when a renamed sensor takes a
                            // label that is already listed.
                            if (!moboSensor.MoboMemMap.ContainsKey(sensor.Name))
                            {
                                moboSensor.MotherboardMemory.Add(new SensorData
                                {
                                    Name = sensor.Name,
                                    Memory = sensor.Value * 1024
                                });
                                // Count before the add is the index of the row just appended. For
                                // example, the third sensor gets index 2.
                                moboSensor.MoboMemMap.Add(sensor.Name, moboSensor.MoboMemMap.Count);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads fans, voltages and temperatures from the motherboard's sub-hardware only; sensors
    /// sitting directly on the board node are not read. Each kind has its own list and name map, so
    /// the same name can appear once in each list.
    /// </summary>
    private void GetMoboInfo(MonitoringTabViewModel monitoringTabViewModel)
    {
        var moboSensor = monitoringTabViewModel.Hardware.MotherboardSensor;
        foreach (var hardware in _computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.Motherboard)
            {
                // Sets the board name on first sight and never replaces it afterwards.
                if (string.IsNullOrEmpty(moboSensor.Name))
                {
                    moboSensor.Name = hardware.Name;
                }
                foreach (var subHardware in hardware.SubHardware)
                {
                    foreach (var sensor in subHardware.Sensors)
                    {
                        switch (sensor.SensorType)
                        {
                            case SensorType.Fan:
                                // On later ticks the existing fan row is updated by name. An
                                // unknown name appends a row with index equal to the map's count
                                // before the add.
                                if (moboSensor.MoboFanMap.TryGetValue(sensor.Name, out var fanIndex))
                                {
                                    var value = sensor.Value;
                                    var stats = moboSensor.MotherboardFan[fanIndex];
                                    if (stats.Fan != value)
                                    {
                                        stats.Fan = value;
                                    }
                                }
                                else
                                {
                                    moboSensor.MotherboardFan.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Fan = sensor.Value
                                    });
                                    moboSensor.MoboFanMap.Add(sensor.Name, moboSensor.MoboFanMap.Count);
                                }
                                break;
                            case SensorType.Voltage:
                                if (moboSensor.MoboVoltMap.TryGetValue(sensor.Name, out var voltIndex))
                                {
                                    var value = sensor.Value;
                                    var stats = moboSensor.MotherboardVolt[voltIndex];
                                    if (stats.Volt != value)
                                    {
                                        stats.Volt = value;
                                    }
                                }
                                else
                                {
                                    moboSensor.MotherboardVolt.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Volt = sensor.Value
                                    });
                                    moboSensor.MoboVoltMap.Add(sensor.Name, moboSensor.MoboVoltMap.Count);
                                }
                                break;
                            // Temperature is left to the separate check below because it needs
                            // min, max and alert-level handling.
                            default:
                                break;
                        }
                        if (sensor.SensorType == SensorType.Temperature)
                        {
                            // For a known temperature, current, min, max and alert level are each
                            // copied only when they differ, with min and max taken from the
                            // sensor's own running values.
                            if (moboSensor.MoboTempMap.TryGetValue(sensor.Name, out var index))
                            {
                                var stats = moboSensor.MotherboardTemp[index];
                                var value = sensor.Value;
                                var minValue = sensor.Min;
                                var maxValue = sensor.Max;
                                var cTemp = TempetureLevel(value);
                                if (stats.TempCelsius != value)
                                {
                                    stats.TempCelsius = sensor.Value;
                                }
                                if (stats.TempMinCelsius != minValue)
                                {
                                    stats.TempMinCelsius = sensor.Min;
                                }
                                if (stats.TempMaxCelsius != maxValue)
                                {
                                    stats.TempMaxCelsius = sensor.Max;
                                }
                                if (stats.ColorTemp != cTemp)
                                {
                                    stats.ColorTemp = cTemp;
                                }
                            }
                            else
                            {
                                // Clears the sensor's stored min and max before the first row is
                                // shown, so the tracked range starts from this reading. The new
                                // row therefore begins with current, min and max all equal.
                                sensor.ResetMin();
                                sensor.ResetMax();
                                float? value = sensor.Value;
                                moboSensor.MotherboardTemp.Add(new SensorData
                                {
                                    Name = sensor.Name,
                                    TempCelsius = value,
                                    TempMinCelsius = value,
                                    TempMaxCelsius = value,
                                    ColorTemp = TempetureLevel(value)
                                });
                                moboSensor.MoboTempMap.Add(sensor.Name, moboSensor.MoboTempMap.Count);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the selection on the UI thread. It assigns directly when already there and otherwise
    /// blocks on Dispatcher.Invoke until the assignment has run.
    /// </summary>
    private static void SetSelectedCpuOnViewModel(MonitoringTabViewModel monitoringTabViewModel, Cpu selected)
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            monitoringTabViewModel.SelectedCpu = selected;
        }
        else
        {
            Application.Current.Dispatcher.Invoke(() => monitoringTabViewModel.SelectedCpu = selected);
        }
    }

    /// <summary>
    /// Adds each CPU and GPU that is not yet listed, matched by Identifier, so a repeat run adds no
    /// duplicates. Only the first item added to an empty list becomes the selection, and an
    /// existing selection is left as it is.
    /// </summary>
    private void SetComboBox(MonitoringTabViewModel monitoringTabViewModel)
    {
        Cpu? cpu = null; Gpu? gpu = null;
        var moboSensor = monitoringTabViewModel.Hardware.MotherboardSensor;

        foreach (var hardware in _computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.Cpu)
            {
                cpu = monitoringTabViewModel.Hardware.CpuSensor.FirstOrDefault(cpu => cpu.Identifier == hardware.Identifier);
                if (cpu == null)
                {
                    cpu = new Cpu { Name = hardware.Name, Identifier = hardware.Identifier };
                    monitoringTabViewModel.Hardware.CpuSensor.Add(cpu);
                    // A count of 1 right after the add means the list was empty, so only the first
                    // detected CPU is selected automatically.
                    if (monitoringTabViewModel.Hardware.CpuSensor.Count == 1)
                    {
                        SetSelectedCpuOnViewModel(monitoringTabViewModel, cpu);
                    }
                }
            }
            // Intel, AMD and NVIDIA GPU types are all treated alike here and in GetGpuInfo.
            if (hardware.HardwareType == HardwareType.GpuIntel || hardware.HardwareType == HardwareType.GpuAmd || hardware.HardwareType == HardwareType.GpuNvidia)
            {
                gpu = monitoringTabViewModel.Hardware.GpuSensor.FirstOrDefault(gpu => gpu.Identifier == hardware.Identifier);
                if (gpu == null)
                {
                    gpu = new Gpu { Name = hardware.Name, Identifier = hardware.Identifier };
                    monitoringTabViewModel.Hardware.GpuSensor.Add(gpu);
                    if (monitoringTabViewModel.Hardware.GpuSensor.Count == 1)
                    {
                        SetSelectedGpuOnViewModel(monitoringTabViewModel, gpu);
                    }
                }
            }
            if (hardware.HardwareType == HardwareType.Motherboard)
            {
                if (string.IsNullOrEmpty(moboSensor.Name))
                {
                    moboSensor.Name = hardware.Name;
                }
            }
        }
    }

    /// <summary>
    /// Reads sensors only from the CPU whose Identifier matches the current selection, and sorts
    /// them into two lists: clock, power, voltage and temperature rows share CpuStats and
    /// CpuStatsMap, and load rows go to CpuUsage.
    /// </summary>
    private void GetCpuInfo(MonitoringTabViewModel monitoringTabViewModel, bool isAmd)
    {
        var cpu = monitoringTabViewModel.SelectedCpu;
        foreach (var hardware in _computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.Cpu)
            {
                // The selection is read again for each CPU node, so a selection change made on the
                // UI thread during a pass takes effect for the remaining nodes.
                if (cpu.Identifier != monitoringTabViewModel.SelectedCpu.Identifier)
                {
                    cpu = monitoringTabViewModel.SelectedCpu;
                }
                foreach (var sensor in hardware.Sensors)
                {
                    switch (sensor.SensorType)
                    {
                        case SensorType.Clock:
                            if (hardware.Identifier == cpu.Identifier)
                            {
                                // All four stat kinds share one map, so a clock and a temperature
                                // with the same name would resolve to the same row.
                                if (cpu.CpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = cpu.CpuStats[index];
                                    var value = sensor.Value;
                                    if (stats.Clock != value)
                                    {
                                        stats.Clock = value;
                                    }
                                }
                                else
                                {
                                    // For Intel-style names the renamed sensor is added only if
                                    // the new name is not listed yet, and a duplicate is skipped
                                    // with continue. AMD clock names are added as they are.
                                    if (!isAmd)
                                    {
                                        sensor.Name = SensorNameAjust(sensor.Name);
                                        if (cpu.CpuStatsMap.ContainsKey(sensor.Name))
                                            continue;
                                    }
                                    cpu.CpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Clock = sensor.Value,
                                    });
                                    cpu.CpuStatsMap.Add(sensor.Name, cpu.CpuStatsMap.Count);
                                }
                            }
                            break;
                        case SensorType.Power:
                            if (hardware.Identifier == cpu.Identifier)
                            {
                                if (cpu.CpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = cpu.CpuStats[index];
                                    var value = sensor.Value;
                                    if (stats.Watt != value)
                                    {
                                        stats.Watt = value;
                                    }
                                }
                                else
                                {
                                    // Power and voltage names are shortened on both vendors: on
                                    // AMD to the bare "Core #n" form, elsewhere by stripping "CPU
                                    // " and shortening TjMax names.
                                    if (isAmd)
                                    {
                                        sensor.Name = AmdCoreBaseName(sensor.Name);
                                    }
                                    else
                                    {
                                        sensor.Name = SensorNameAjust(sensor.Name);
                                    }
                                    // Two sensors that shorten to the same name keep only the
                                    // first row, and the later one is not added.
                                    if (cpu.CpuStatsMap.ContainsKey(sensor.Name))
                                        continue;

                                    cpu.CpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Watt = sensor.Value,
                                    });
                                    cpu.CpuStatsMap.Add(sensor.Name, cpu.CpuStatsMap.Count);
                                }
                            }
                            break;
                        case SensorType.Voltage:
                            if (hardware.Identifier == cpu.Identifier)
                            {
                                if (cpu.CpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = cpu.CpuStats[index];
                                    var value = sensor.Value;
                                    if (stats.Volt != value)
                                    {
                                        stats.Volt = value;
                                    }
                                }
                                else
                                {
                                    if (isAmd)
                                    {
                                        sensor.Name = AmdCoreBaseName(sensor.Name);
                                    }
                                    else
                                    {
                                        sensor.Name = SensorNameAjust(sensor.Name);
                                    }
                                    if (cpu.CpuStatsMap.ContainsKey(sensor.Name))
                                        continue;

                                    cpu.CpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Volt = sensor.Value,
                                    });
                                    cpu.CpuStatsMap.Add(sensor.Name, cpu.CpuStatsMap.Count);
                                }
                            }
                            break;
                        case SensorType.Load:
                            if (hardware.Identifier == cpu.Identifier)
                            {
                                if (cpu.CpuUsageMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = cpu.CpuUsage[index];
                                    var value = sensor.Value;
                                    if (stats.Usage != value)
                                    {
                                        stats.Usage = value;
                                    }
                                }
                                else
                                {
                                    // Load names are shortened with the same rule on every vendor,
                                    // because AMD and Intel load names are handled alike here.
                                    sensor.Name = SensorNameAjust(sensor.Name);
                                    if (cpu.CpuUsageMap.ContainsKey(sensor.Name))
                                        continue;

                                    cpu.CpuUsage.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Usage = sensor.Value,
                                    });
                                    cpu.CpuUsageMap.Add(sensor.Name, cpu.CpuUsageMap.Count);
                                }
                            }
                            break;
                        case SensorType.Temperature:
                            if (hardware.Identifier == cpu.Identifier)
                            {
                                // Updates current, min, max and alert level separately, each only
                                // when changed, with the same alert bands as the other temperature
                                // lists.
                                if (cpu.CpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = cpu.CpuStats[index];
                                    var value = sensor.Value;
                                    var minValue = sensor.Min;
                                    var maxValue = sensor.Max;
                                    var cTemp = TempetureLevel(value);
                                    if (stats.TempCelsius != value)
                                    {
                                        stats.TempCelsius = value;
                                    }
                                    if (stats.TempMinCelsius != minValue)
                                    {
                                        stats.TempMinCelsius = minValue;
                                    }
                                    if (stats.TempMaxCelsius != maxValue)
                                    {
                                        stats.TempMaxCelsius = maxValue;
                                    }
                                    if (stats.ColorTemp != cTemp)
                                    {
                                        stats.ColorTemp = cTemp;
                                    }
                                }
                                else
                                {
                                    // Only non-AMD temperature names are shortened. For example,
                                    // an Intel "Core #2 Distance to TjMax" row is shown as "Core
                                    // #2 TjMax Dist.".
                                    if (!isAmd)
                                    {
                                        sensor.Name = SensorNameAjust(sensor.Name);
                                        if (cpu.CpuStatsMap.ContainsKey(sensor.Name))
                                            continue;
                                    }
                                    // Resetting the sensor's min and max makes the shown range
                                    // start at this first reading, matching the row's initial
                                    // values.
                                    sensor.ResetMin();
                                    sensor.ResetMax();
                                    cpu.CpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        TempCelsius = sensor.Value,
                                        TempMinCelsius = sensor.Value,
                                        TempMaxCelsius = sensor.Value,
                                        ColorTemp = TempetureLevel(sensor.Value),
                                    });
                                    cpu.CpuStatsMap.Add(sensor.Name, cpu.CpuStatsMap.Count);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    private static void SetSelectedGpuOnViewModel(MonitoringTabViewModel monitoringTabViewModel, Gpu selected)
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            monitoringTabViewModel.SelectedGpu = selected;
        }
        else
        {
            Application.Current.Dispatcher.Invoke(() => monitoringTabViewModel.SelectedGpu = selected);
        }
    }

    /// <summary>
    /// Reads sensors from the selected GPU only. Temperatures and clocks share GpuStats, while
    /// fans, load and memory each have their own list and map, and memory values are stored as the
    /// library reports them, in megabytes.
    /// </summary>
    private void GetGpuInfo(MonitoringTabViewModel monitoringTabViewModel)
    {
        var gpu = monitoringTabViewModel.SelectedGpu;
        foreach (var hardware in _computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.GpuAmd || hardware.HardwareType == HardwareType.GpuIntel || hardware.HardwareType == HardwareType.GpuNvidia)
            {
                if (gpu.Identifier != monitoringTabViewModel.SelectedGpu.Identifier)
                {
                    gpu = monitoringTabViewModel.SelectedGpu;
                }
                foreach (var sensor in hardware.Sensors)
                {
                    switch (sensor.SensorType)
                    {
                        // Frequency sensors are never shown: continue moves straight to the next
                        // sensor.
                        case SensorType.Frequency:
                            continue;
                        case SensorType.Temperature:
                            if (hardware.Identifier == gpu.Identifier)
                            {
                                if (gpu.GpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var stats = gpu.GpuStats[index];
                                    var value = sensor.Value;
                                    var minValue = sensor.Min;
                                    var maxValue = sensor.Max;
                                    var cTemp = TempetureLevel(value);
                                    if (stats.TempCelsius != value)
                                    {
                                        stats.TempCelsius = value;
                                    }
                                    if (stats.TempMinCelsius != minValue)
                                    {
                                        stats.TempMinCelsius = minValue;
                                    }
                                    if (stats.TempMaxCelsius != maxValue)
                                    {
                                        stats.TempMaxCelsius = maxValue;
                                    }
                                    if (stats.ColorTemp != cTemp)
                                    {
                                        stats.ColorTemp = cTemp;
                                    }
                                }
                                else
                                {
                                    sensor.ResetMin();
                                    sensor.ResetMax();
                                    var value = sensor.Value;
                                    gpu.GpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        TempCelsius = value,
                                        TempMinCelsius = value,
                                        TempMaxCelsius = value,
                                        ColorTemp = TempetureLevel(value),
                                    });
                                    gpu.GpuStatsMap.Add(sensor.Name, gpu.GpuStatsMap.Count);
                                }
                            }
                            break;
                        case SensorType.Clock:
                            if (hardware.Identifier == gpu.Identifier )
                            {
                                if (gpu.GpuStatsMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var value = sensor.Value;
                                    var stats = gpu.GpuStats[index];
                                    if (stats.Clock != value)
                                    {
                                        stats.Clock = value;
                                    }
                                }
                                else
                                {
                                    gpu.GpuStats.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Clock = sensor.Value,
                                    });
                                    gpu.GpuStatsMap.Add(sensor.Name, gpu.GpuStatsMap.Count);
                                }
                            }
                            break;
                        case SensorType.Fan:
                            if (hardware.Identifier == gpu.Identifier)
                            {
                                if (gpu.GpuFanMap.TryGetValue(sensor.Name, out var index))
                                {
                                    var value = sensor.Value;
                                    var stats = gpu.GpuFan[index];
                                    if (stats.Fan != value)
                                    {
                                        stats.Fan = value;
                                    }
                                }
                                else
                                {
                                    gpu.GpuFan.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Fan = sensor.Value,
                                    });
                                    gpu.GpuFanMap.Add(sensor.Name, gpu.GpuFanMap.Count);
                                }
                            }
                            break;
                        case SensorType.Load:
                            if (hardware.Identifier == gpu.Identifier )
                            {
                                if (gpu.GpuUsageMap.TryGetValue(sensor.Name, out var index))
                                {
                                    // FirstPass is false only until the first full GetGpuInfo call
                                    // ends, so this branch runs only during that first call.
                                    if (!gpu.FirstPass)
                                    {
                                        if (gpu.DoubleNameMap.TryGetValue(sensor.Name, out int order))
                                        {
                                            gpu.DoubleNameMap[sensor.Name] = order + 1;
                                        }
                                        else
                                        {
                                            gpu.DoubleNameMap.Add(sensor.Name, 1);
                                        }
                                        sensor.Name = $"{sensor.Name} ({gpu.DoubleNameMap[sensor.Name]})";
                                    }
                                    var value = sensor.Value;
                                    var stats = gpu.GpuUsage[index];
                                    if (stats.Usage != value)
                                    {
                                        stats.Usage = value;
                                    }
                                }
                                else
                                {
                                    gpu.GpuUsage.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Usage = sensor.Value,
                                    });
                                    gpu.GpuUsageMap.Add(sensor.Name, gpu.GpuUsageMap.Count);
                                }
                            }
                            break;
                        case SensorType.SmallData:
                            if (hardware.Identifier == gpu.Identifier)
                            {
                                if (gpu.GpuMemoryMap.TryGetValue(sensor.Name, out var index))
                                {
                                    // GPU memory SmallData values are MiB and are stored as read.
                                    var value = sensor.Value;
                                    var stats = gpu.GpuMemory[index];
                                    if (stats.Memory != value)
                                    {
                                        stats.Memory = value;
                                    }
                                }
                                else
                                {
                                    gpu.GpuMemory.Add(new SensorData
                                    {
                                        Name = sensor.Name,
                                        Memory = sensor.Value,
                                    });
                                    gpu.GpuMemoryMap.Add(sensor.Name, gpu.GpuMemoryMap.Count);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        // Marks the first full pass as done on the selected GPU, which stops the load-name branch
        // above from running on later calls.
        if (gpu is not null && !gpu.FirstPass)
        {
            gpu.FirstPass = true;
        }
    }

    public void Dispose()
    {

    }
}
