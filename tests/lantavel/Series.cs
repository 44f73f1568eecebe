extern alias lv;
using System;
using System.Collections.Generic;
using System.Linq;
using lv::lantavel;

namespace Tests
{
    /// <summary>
    /// One-minute price series from 2024-01-01 00:00 whose bid is the ask less 0.0002.
    /// </summary>
    static class Series
    {
        public static readonly DateTime T0 = new DateTime(2024, 1, 1);

        public static List<BaseDataContainer> Of(Func<int, double> ask, int count)
        {
            return Enumerable.Range(0, count).Select(i => new BaseDataContainer(T0.AddMinutes(i), ask(i), ask(i) - 0.0002) { TickNumber = i }).ToList();
        }

        /// <summary>1.00 rising by 0.01 a bar.</summary>
        public static List<BaseDataContainer> Line(int count)
        {
            return Of(i => 1.0 + i * 0.01, count);
        }

        /// <summary>Zigzag of 100 bars: peaks of 1.020 at bars 0, 40, 80, troughs of 1.000 at 20, 60.</summary>
        public static List<BaseDataContainer> Zigzag()
        {
            return Of(i => 1.0 + 0.001 * Math.Abs(i % 40 - 20), 100);
        }
    }
}
