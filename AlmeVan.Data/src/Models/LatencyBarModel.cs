/*
 * Holds latency display data for four event categories. LatencyBarModel carries one bar's current
 * and maximum values, fill fraction, severity level and last driver, and each of these raises
 * PropertyChanged on assignment. LatencyHistory keeps the last 900 samples per category in
 * parallel ring buffers. Append writes one value per category at a shared write index, Value reads
 * back by age, and Peak scans the newest samples. Revision changes on every write or clear, so a
 * reader can tell the data changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    // ========================================================================
    // ETW Latency Models
    // ========================================================================

    /// <summary>
    /// Bar chart entry for DPC/ISR latency visualization.
    /// </summary>
    public class LatencyBarModel : ViewModelBase
    {
        private double _current;
        private double _max;
        private double _fillFraction;
        private int _level;
        private string? _driver;
        private bool _hasData;

        /// <summary>Event type: Interrupt, Dpc, TimerDpc, ThreadedDpc</summary>
        public string EventType { get; set; }
        /// <summary>Lower-case label (interrupt, dpc, timer dpc, threaded dpc)</summary>
        public string Label { get; set; }
        /// <summary>Current peak latency in µs</summary>
        public double Current { get => _current; set { _current = value; OnPropertyChanged(nameof(Current)); } }
        /// <summary>Maximum latency in µs</summary>
        public double Max { get => _max; set { _max = value; OnPropertyChanged(nameof(Max)); } }
        /// <summary>Bar fill fraction 0-1</summary>
        public double FillFraction { get => _fillFraction; set { _fillFraction = value; OnPropertyChanged(nameof(FillFraction)); } }
        /// <summary>0 = normal, 1 = warning, 2 = critical</summary>
        public int Level { get => _level; set { _level = value; OnPropertyChanged(nameof(Level)); } }
        /// <summary>Driver that last triggered</summary>
        public string? Driver { get => _driver; set { _driver = value; OnPropertyChanged(nameof(Driver)); } }
        /// <summary>Has received any data</summary>
        public bool HasData { get => _hasData; set { _hasData = value; OnPropertyChanged(nameof(HasData)); } }
    }

    /// <summary>
    /// Rolling history of latency peaks for the four DPC/ISR categories,
    /// kept in a fixed-size ring buffer.
    /// </summary>
    public sealed class LatencyHistory
    {
        /// <summary>
        /// Retained samples per series. The buffer is fixed-size, so memory
        /// stays bounded regardless of how long the app runs.
        /// </summary>
        public const int Capacity = 900;
        public static readonly string[] Categories = new[] { "Interrupt", "DPC", "TimerDPC", "ThreadedDPC" };

        /// <summary>
        /// One array of Capacity slots per category, in Categories order; all of them share the
        /// write index _next and the fill count _filled.
        /// </summary>
        private readonly double[][] _values;
        /// <summary>
        /// _next is the slot the next Append writes; _filled counts valid slots and stops growing
        /// at Capacity.
        /// </summary>
        private int _next;
        private int _filled;

        public LatencyHistory()
        {
            _values = new double[Categories.Length][];
            for (int i = 0; i < Categories.Length; i++) _values[i] = new double[Capacity];
        }

        /// <summary>Number of samples currently buffered.</summary>
        public int Count => _filled;

        /// <summary>
        /// Increments on every append or clear. Lets the chart detect new
        /// data even though the distance between now and the oldest sample
        /// stays constant once the ring buffer is full.
        /// </summary>
        public int Revision { get; private set; }

        public static int IndexOf(string category)
        {
            // Uses an exact, case-sensitive match on the Categories strings; any other text
            // returns -1, which Value treats as out of range and answers with 0.
            return Array.IndexOf(Categories, category);
        }

        /// <summary>
        /// Appends one cycle. The array must follow the order of
        /// <see cref="Categories"/> (Interrupt, DPC, Timer DPC, Threaded DPC);
        /// anything else is ignored so a layout mismatch can never corrupt
        /// the history.
        /// </summary>
        public void Append(IReadOnlyList<double> sample)
        {
            if (sample == null || sample.Count != Categories.Length) return;
            for (int i = 0; i < Categories.Length; i++) _values[i][_next] = sample[i];
            // The modulo wraps the write index, so once the buffer is full each Append overwrites
            // the oldest sample: the 901st sample lands in slot 0.
            _next = (_next + 1) % Capacity;
            if (_filled < Capacity) _filled++;
            Revision++;
        }

        /// <summary>
        /// Value of one series at an age: 0 is the most recent sample,
        /// <see cref="Count"/> - 1 the oldest.
        /// </summary>
        public double Value(int series, int age)
        {
            // Any series or age outside the buffered range returns 0 instead of throwing,
            // including every age while the buffer is empty.
            if (series < 0 || series >= Categories.Length || age < 0 || age >= _filled) return 0;
            // Steps back from the last written slot and wraps below zero. After 902 appends, _next
            // is 2. Age 0 then reads slot 1, age 2 gives -1 and wraps to slot 899, and the oldest
            // kept sample, age 899, sits in slot 2.
            int idx = _next - 1 - age;
            if (idx < 0) idx += Capacity;
            return _values[series][idx];
        }

        /// <summary>
        /// Largest buffered value across all series over the newest
        /// <paramref name="window"/> samples.
        /// </summary>
        public double Peak(int window)
        {
            int n = Math.Min(window, _filled);
            // Because max starts at 0, a window of 0 or less, an empty buffer or all-negative
            // values all yield 0.
            double max = 0;
            for (int s = 0; s < Categories.Length; s++)
                for (int a = 0; a < n; a++)
                {
                    double v = Value(s, a);
                    if (v > max) max = v;
                }
            return max;
        }

        /// <summary>
        /// Empties the buffer.
        /// </summary>
        public void Clear()
        {
            // Zeroes the slots and resets both indexes, so Count is 0 and the next Append writes
            // slot 0 again.
            for (int i = 0; i < Categories.Length; i++) Array.Clear(_values[i]);
            _next = 0;
            _filled = 0;
            Revision++;
        }
    }
}
