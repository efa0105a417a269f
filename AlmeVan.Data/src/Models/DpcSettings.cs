/*
 * Holds warning and critical threshold pairs for three latency categories: DPC, timer DPC and
 * interrupt. Each setter stores the value and raises PropertyChanged, even when the value is
 * unchanged.
 */
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// DPC / ISR latency threshold settings.
    /// </summary>
    public class DpcSettings : ViewModelBase
    {
        /// <summary>
        /// The defaults set every critical threshold at twice its warning: 500/1000, 300/600 and
        /// 500/1000. Nothing keeps a warning below its critical afterwards; any double is stored as
        /// given.
        /// </summary>
        private double _dpcWarning = 500;
        private double _dpcCritical = 1000;
        private double _timerDpcWarning = 300;
        private double _timerDpcCritical = 600;
        private double _interruptWarning = 500;
        private double _interruptCritical = 1000;

        public double DpcWarning { get => _dpcWarning; set { _dpcWarning = value; OnPropertyChanged(nameof(DpcWarning)); } }
        public double DpcCritical { get => _dpcCritical; set { _dpcCritical = value; OnPropertyChanged(nameof(DpcCritical)); } }
        public double TimerDpcWarning { get => _timerDpcWarning; set { _timerDpcWarning = value; OnPropertyChanged(nameof(TimerDpcWarning)); } }
        public double TimerDpcCritical { get => _timerDpcCritical; set { _timerDpcCritical = value; OnPropertyChanged(nameof(TimerDpcCritical)); } }
        public double InterruptWarning { get => _interruptWarning; set { _interruptWarning = value; OnPropertyChanged(nameof(InterruptWarning)); } }
        public double InterruptCritical { get => _interruptCritical; set { _interruptCritical = value; OnPropertyChanged(nameof(InterruptCritical)); } }
    }
}
