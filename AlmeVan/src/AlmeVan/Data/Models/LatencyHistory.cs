/*
 * Stores per-second samples for every category in one ring buffer, with one array per series. All
 * series share the write cursor and the fill count. Append writes one value per category into the
 * same slot, then advances the cursor modulo Capacity. Value reads backwards from the newest slot.
 * Peak scans the newest samples across all series. Clear zeroes the buffer and resets it. Append
 * and Clear both bump Revision.
 */
using System;
using System.Collections.Generic;

namespace AlmeVan.Data.Models
{
    // 为各指标保留最近 15 分钟的逐秒数值，供详情图表按时间窗口读取。
    public sealed class LatencyHistory
    {
        public const int Capacity = 900;

        // 图表系列顺序。新增指标只改这里，采集与渲染完全按类别数组对齐。
        public static readonly string[] Categories = { "Interrupt", "DPC", "TimerDPC", "ThreadedDPC" };

        /// <summary>
        /// Indexed as [series][slot], so a slot holds one sample for every category.
        /// </summary>
        private readonly double[][] _values;
        private int _next;
        private int _filled;

        public LatencyHistory()
        {
            _values = new double[Categories.Length][];
            for (int series = 0; series < Categories.Length; series++)
                _values[series] = new double[Capacity];
        }

        public int Count => _filled;

        // 每次新增样本或清空后递增，用于跳过图表刷新周期之间重复的静态图像。
        public int Revision { get; private set; }

        public static int IndexOf(string category)
            => Array.IndexOf(Categories, category);

        public void Append(IReadOnlyList<double> sample)
        {
            // A rejected sample leaves the cursor, count and Revision untouched.
            if (sample == null || sample.Count != Categories.Length)
                return;

            for (int series = 0; series < Categories.Length; series++)
                _values[series][_next] = sample[series];

            // Once 900 samples exist, the cursor wraps and overwrites the oldest slot while
            // _filled stays at 900.
            _next = (_next + 1) % Capacity;
            if (_filled < Capacity) _filled++;
            Revision++;
        }

        // age=0 表示最新样本；返回 series 序列在最近第 age 秒时的数值。
        public double Value(int series, int age)
        {
            // Ages not yet recorded and unknown series read as 0 instead of throwing.
            if (series < 0 || series >= Categories.Length || age < 0 || age >= _filled)
                return 0;

            // Example: with _next=2 and age=4, the index is -3, which wraps to 897, the slot
            // written five appends ago.
            int index = _next - 1 - age;
            if (index < 0) index += Capacity;
            return _values[series][index];
        }

        public double Peak(int window)
        {
            int count = Math.Min(window, _filled);
            // Starting at 0 means an empty history or a non-positive window yields 0.
            double peak = 0;
            for (int series = 0; series < Categories.Length; series++)
                for (int age = 0; age < count; age++)
                {
                    double value = Value(series, age);
                    if (value > peak) peak = value;
                }
            return peak;
        }

        public void Clear()
        {
            for (int series = 0; series < Categories.Length; series++)
                Array.Clear(_values[series]);
            _next = 0;
            _filled = 0;
            Revision++;
        }
    }
}
