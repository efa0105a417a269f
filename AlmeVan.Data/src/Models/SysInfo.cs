/*
 * Holds system description values as nullable strings for display binding: processor, cores,
 * memory, graphics card and driver, board and operating system. Every value starts as null but the
 * processor and graphics card names, which start empty because the Tools tab and the monitoring
 * test them with Contains before the WMI query answers. Each setter raises PropertyChanged on
 * every assignment, so the view refreshes whenever a value is written, even with the same text.
 * Numeric values such as memory are stored as already formatted text.
 */
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// Getting information on the system
    /// </summary>
    public class SysInfo : ViewModelBase
    {
        /// <summary>
        /// Null, or empty for the two names, marks a value that has not been set yet.
        /// </summary>
        private string? _cpuName = "";
        private string? _core;
        private string? _coreCount;
        private string? _ram;
        private string? _gpuName = "";
        private string? _gpuDriver;
        private string? _boardBrand;
        private string? _boardModel;
        private string? _os;
        private string? _osVersion;
        public string? CpuName { get => _cpuName; set { _cpuName = value; OnPropertyChanged(nameof(CpuName)); } }
        public string? Core { get => _core; set { _core = value; OnPropertyChanged(nameof(Core)); } }
        public string? CoreCount { get => _coreCount; set { _coreCount = value; OnPropertyChanged(nameof(CoreCount)); } }
        public string? Ram { get => _ram; set { _ram = value; OnPropertyChanged(nameof(Ram)); } }
        public string? GpuName { get => _gpuName; set { _gpuName = value; OnPropertyChanged(nameof(GpuName)); } }
        public string? GpuDriver { get => _gpuDriver; set { _gpuDriver = value; OnPropertyChanged(nameof(GpuDriver)); } }
        public string? BoardBrand { get => _boardBrand; set { _boardBrand = value; OnPropertyChanged(nameof(BoardBrand)); } }
        public string? BoardModel { get => _boardModel; set { _boardModel = value; OnPropertyChanged(nameof(BoardModel)); } }
        public string? Os { get => _os; set { _os = value; OnPropertyChanged(nameof(Os)); } }
        /// <summary>
        /// Operation System version display
        /// </summary>
        public string? OsVersion { get => _osVersion; set { _osVersion = value; OnPropertyChanged(nameof(OsVersion)); } }
    }
}
