/*
 * Holds six latency thresholds in microseconds, a warning and a critical level for each of DPC,
 * timer DPC and interrupt. Each setter stores the new value and then raises a property-change
 * notification through ViewModelBase, so bound views pick it up. Setters accept any value without
 * range checks and notify on every assignment, including when the value is unchanged.
 */
using System.Windows;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// DPC 和中断监控设置模型
    /// </summary>
    public class DpcSettings : ViewModelBase
    {
        /// <summary>
        /// Each default warning level is half its critical level: 500/1000 for DPC and interrupt,
        /// 300/600 for timer DPC.
        /// </summary>
        private double _dpcWarning = 500;
        private double _dpcCritical = 1000;
        private double _timerDpcWarning = 300;
        private double _timerDpcCritical = 600;
        private double _interruptWarning = 500;
        private double _interruptCritical = 1000;

        /// <summary>
        /// DPC 警告阈值 (μs)
        /// </summary>
        public double DpcWarning
        {
            get => _dpcWarning;
            // The field is written before the notification, so a handler that reads DpcWarning
            // sees the new value.
            set { _dpcWarning = value; OnPropertyChanged(nameof(DpcWarning)); }
        }

        /// <summary>
        /// DPC 严重阈值 (μs)
        /// </summary>
        public double DpcCritical
        {
            get => _dpcCritical;
            set { _dpcCritical = value; OnPropertyChanged(nameof(DpcCritical)); }
        }

        /// <summary>
        /// Timer DPC 警告阈值 (μs)
        /// </summary>
        public double TimerDpcWarning
        {
            get => _timerDpcWarning;
            set { _timerDpcWarning = value; OnPropertyChanged(nameof(TimerDpcWarning)); }
        }

        /// <summary>
        /// Timer DPC 严重阈值 (μs)
        /// </summary>
        public double TimerDpcCritical
        {
            get => _timerDpcCritical;
            set { _timerDpcCritical = value; OnPropertyChanged(nameof(TimerDpcCritical)); }
        }

        /// <summary>
        /// Interrupt 警告阈值 (μs)
        /// </summary>
        public double InterruptWarning
        {
            get => _interruptWarning;
            set { _interruptWarning = value; OnPropertyChanged(nameof(InterruptWarning)); }
        }

        /// <summary>
        /// Interrupt 严重阈值 (μs)
        /// </summary>
        public double InterruptCritical
        {
            get => _interruptCritical;
            set { _interruptCritical = value; OnPropertyChanged(nameof(InterruptCritical)); }
        }
    }
}
