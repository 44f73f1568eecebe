extern alias lv;
using System;
using System.Collections.Generic;
using System.Linq;
using lv::lantavel;
using Xunit;
using Core = lv::TicTacTec.TA.Library.Core;

namespace Tests
{
    public class UtilLibTests
    {
        const double Tol = 0.0005;

        [Fact]
        public void DouglasPeuckerSequenceKeepsTheTurnsAndTrendMeasuresTheLastLeg()
        {
            var z = Series.Zigzag();
            List<SimpleDataContainer> turns;
            Util_Lib.GenerateSequenceDouglasPecker(TradeOpEx.BUY, z, 99, Tol, 99, out turns);
            Assert.Equal(new[] { 0, 20, 40, 60, 80, 99 }, turns.Select(t => (int)(t.dt - Series.T0).TotalMinutes));
            Assert.Equal(new[] { 1.02, 1.0, 1.02, 1.0, 1.02, 1.001 }, turns.Select(t => Math.Round(t.value, 6)));

            TrendObj trend;
            Util_Lib.CalcTrendDouglPecker(z, Tol, out trend);
            // last leg: 1.020 at bar 80 down to 1.001 at bar 99
            Assert.Equal(states.faling, trend.State);
            Assert.Equal(19, trend.Length);
            Assert.Equal(-10, trend.Strength, 6);
            Assert.Equal(99, trend.filtered_array.Count);
            Assert.Equal(Series.T0, trend.filtered_array[0].dt);
            Assert.Equal(Series.T0.AddMinutes(98), trend.filtered_array[98].dt);
        }

        [Fact]
        public void ExtremumSearchFindsTurnsForwardBackAndAll()
        {
            var z = Series.Zigzag();
            Assert.Equal(80, Util_Lib.GetFirstExtremumBack(ExtremType.max, TradeOpEx.BUY, z, Tol));
            Assert.Equal(60, Util_Lib.GetFirstExtremumBack(ExtremType.min, TradeOpEx.SELL, z, 99, Tol));
            Assert.Equal(80, Util_Lib.GetFirstExtremumBack(ExtremType.max, z, Tol));
            Assert.Equal(40, Util_Lib.GetFirstExtremumForward(ExtremType.max, z, 0, 100, Tol));
            Assert.Equal(20, Util_Lib.GetFirstExtremumForward(ExtremType.min, z, 0, 100, Tol));
            ExtremType et;
            Assert.Equal(80, Util_Lib.GetFirstExtremumBack_EX(z, out et, Tol));
            Assert.Equal(ExtremType.max, et);

            var all = Util_Lib.GetAllExtremsBack(z, 0, Tol);
            Assert.Equal(new[] { "max80", "min60", "max40", "min20" }, all.Select(e => e._et.ToString() + (int)(e._dt - Series.T0).TotalMinutes));
            Assert.Equal(1.02, all[0].Val, 9);
            // fewer maxima than minima never comes back: the surplus one is dropped
            var cut = Util_Lib.GetAllExtremsBack(z, 30, Tol);
            Assert.Equal(2, cut.Count);
            Assert.Single(cut, e => e._et == ExtremType.max);

            var ext = Util_Lib.GetExtrema(z, 0, 100, Tol);
            Assert.Equal(new[] { "min21", "max41", "min61", "max81" }, ext.Select(e => e._et.ToString() + e.Index));
            Assert.Equal(41, ext[1].TickNumber);
            // scanning back over a V or a peak, min and max both stop at the turn
            double[] v = Enumerable.Range(0, 21).Select(i => (double)Math.Abs(i - 10)).ToArray();
            Assert.Equal(11, Util_Lib.GetFirstExtremum(ExtremType.min, v, 20, 10));
            Assert.Equal(11, Util_Lib.GetFirstExtremum(ExtremType.max, v.Select(x => 10 - x).ToArray(), 20, 10));
        }

        [Fact]
        public void ExtremumSearchOnAFlatSeriesFindsNothing()
        {
            var flat = Series.Of(i => 1.0, 50);
            Assert.Equal(-1, Util_Lib.GetFirstExtremumBack(ExtremType.max, flat, Tol));
            Assert.Equal(-1, Util_Lib.GetFirstExtremumForward(ExtremType.min, flat, 0, 50, Tol));
            Assert.Empty(Util_Lib.GetAllExtremsBack(flat, 0, Tol));
            Assert.Empty(Util_Lib.GetExtrema(flat, 0, 50, Tol));
            Assert.Equal(-1, Util_Lib.GetFirstExtremum(ExtremType.max, flat.Select(b => b.ask).ToArray(), 49, 1));
        }

        [Fact]
        public void AveragePeriodAndAmplitudeFollowTheirFormulas()
        {
            var t = new Func<long, DateTime>(ticks => new DateTime(ticks));
            var ext = new List<Extremum>
            {
                new Extremum { _et = ExtremType.max, _dt = t(10), Val = 1.3 },
                new Extremum { _et = ExtremType.min, _dt = t(20), Val = 1.1 },
                new Extremum { _et = ExtremType.max, _dt = t(30), Val = 1.5 },
                new Extremum { _et = ExtremType.min, _dt = t(40), Val = 1.2 },
            };
            Assert.Equal(new TimeSpan(10), Util_Lib.CalcAveragePeriod(ext));
            Assert.Equal(0.25, Util_Lib.CalcAverageAmplitude(ext), 9);
            Assert.Equal(0, Util_Lib.CalcAverageAmplitude(new List<Extremum>()));
            Assert.Equal(TimeSpan.Zero, Util_Lib.CalcAveragePeriod(new List<Extremum>()));
        }

        [Fact]
        public void MacdAndMovingAverageFiltersLineUpWithTheirBars()
        {
            var d = Series.Line(30);
            List<BaseDataContainer> o;

            Util_Lib.MA_FilterArray(TradeOpEx.BUY, d, 10, 20, 3, out o);
            Assert.Equal(Enumerable.Range(10, 10).Select(i => Series.T0.AddMinutes(i)), o.Select(b => b.dt));
            Assert.Equal(1.10, o[0].ask, 9);
            Assert.Equal(1.105, o[1].ask, 9);
            Assert.Equal(1.18, o[9].bid, 9);

            Util_Lib.EMA_FilterArray(TradeOpEx.BUY, d, 0, 30, 5, out o);
            Assert.Equal(4, o.Count(b => b == null));
            Assert.Equal(Series.T0.AddMinutes(4), o[4].dt);
            Assert.Equal(1.02, o[4].ask, 9);
            Assert.Equal(1.27, o[29].ask, 9);

            // DEMA has no lag on a straight line
            Util_Lib.DEMA_FilterArray(TradeOpEx.BUY, d, 0, 30, 5, out o);
            Assert.Equal(8, o.Count(b => b == null));
            Assert.Equal(1.08, o[8].ask, 9);
            Assert.Equal(Series.T0.AddMinutes(8), o[8].dt);

            // T3_FilterArray runs KAMA: seeded with bar 4, moved by (2/3)^2 of the gap
            Util_Lib.T3_FilterArray(TradeOpEx.BUY, d, 0, 30, 5, out o);
            Assert.Equal(1.04 + 0.01 * 4 / 9.0, o[5].ask, 9);

            var last = new Dictionary<Core.MAType, double>();
            foreach (Core.MAType type in Enum.GetValues(typeof(Core.MAType)))
            {
                Util_Lib.All_MA_FilterArray(TradeOpEx.BUY, d, 0, 30, 5, type, out o);
                Assert.Equal(30, o.Count);
                Assert.Equal(Series.T0.AddMinutes(29), o[29].dt);
                Assert.Equal(29, o[29].TickNumber);
                last[type] = Math.Round(o[29].ask, 6);
            }
            // lag on a line of slope 0.01 and period 5: SMA, EMA, TRIMA 0.02; WMA 0.04/3;
            // KAMA 0.0125; T3 0.9 * 0.02; DEMA and TEMA none
            Assert.Equal(new[] { 1.27, 1.27, 1.276667, 1.29, 1.29, 1.27, 1.2775, 1.272 }, last.Values);

            Util_Lib.MACD(TradeOpEx.BUY, d, 30, 29, 3, out o);
            // fast EMA(3) lags 0.01, slow EMA(6) 0.025: the MACD line and its signal are 0.015
            Assert.Equal(23, o.Count);
            Assert.Equal(Series.T0.AddMinutes(7), o[0].dt);
            Assert.Equal(1.07, o[0].bid, 9);
            Assert.All(o, b => Assert.Equal(0.015, b.ask, 9));
        }

        [Fact]
        public void FftFilterRemovesHighFrequencies()
        {
            int n = 128;
            var d = Series.Of(i => 1 + 0.01 * Math.Sin(2 * Math.PI * 2 * i / n) + 0.005 * Math.Sin(2 * Math.PI * 30 * i / n), n + 10);
            List<BaseDataContainer> o;
            Util_Lib.FilterArrayFFT(TradeOpEx.BUY, d, 10, n, 5, out o);
            Assert.Equal(n, o.Count);
            Assert.Equal(Series.T0.AddMinutes(10), o[0].dt);
            for (int i = 0; i < n; i++)
                Assert.Equal(1 + 0.01 * Math.Sin(2 * Math.PI * 2 * (i + 10) / n), o[i].ask, 9);
        }

        [Fact]
        public void GenerateSequenceSmoothsTheWindowAndFollowsItsTurns()
        {
            var w = Series.Of(i => 1.0 + 0.01 * Math.Sin(2 * Math.PI * i / 100.0), 300);
            List<SimpleDataContainer> filtered, trends;
            Util_Lib.GenerateSequence(TradeOpEx.BUY, w, 200, 0.001, 299, out filtered, out trends);
            Assert.Equal(Enumerable.Range(99, 200), filtered.Select(f => f.ArrayIndex));
            Assert.All(filtered, f => Assert.InRange(f.value - w[f.ArrayIndex].ask, -0.001, 0.001));
            Assert.Equal(w[99].dt, trends.First().dt);
            Assert.Equal(w[298].dt, trends.Last().dt);
            // the sine's peaks (bars 125, 225) and trough (175) are among the turns
            foreach (int bar in new[] { 125, 175, 225 })
                Assert.Contains(trends, t => Math.Abs((t.dt - w[bar].dt).TotalMinutes) <= 5);
        }

        [Fact]
        public void ArrayHelpersExtendMeasureAndRate()
        {
            var d = Series.Line(20);
            double min, max;
            var values = Enumerable.Range(0, 100).Select(i => i == 0 ? -50.0 : i == 99 ? 50.0 : i / 100.0).ToArray();
            Util_Lib.FindExtrems(values, 90, out min, out max);
            Assert.Equal(0.05, min, 9);
            Assert.Equal(0.94, max, 9);

            Assert.Equal(new[] { 1.07, 1.08, 1.09, 1.10, 1.10 }, Util_Lib.ExtendArray(TradeOpEx.BUY, d, 10, 3, 2).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 1.0698, 1.0798, 1.0898, 1.10, 1.10 }, Util_Lib.ExtendArray(TradeOpEx.SELL, d, 10, 3, 2).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 1.16, 1.17, 1.18, 1.19, 1.19 }, Util_Lib.ExtendArray(TradeOpEx.BUY, d, 3, 2).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 1.16, 1.17, 1.18, 1.19, 1.19 }, Util_Lib.ExtendArray(TradeOpEx.BUY, d, TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(2)).Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 1.08, 1.09, 1.21, 1.21 }, Util_Lib.ExtendArray(TradeOpEx.BUY, d, 10, 2, 2, 0.1).Select(v => Math.Round(v, 9)));
            Assert.Null(Util_Lib.ExtendArray(TradeOpEx.BUY, Series.Of(i => 1, 1).Concat(Series.Of(i => 1, 1)).ToList(), TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(2)));

            double y0, y1;
            var up = new List<SimpleDataContainer> { new SimpleDataContainer { dt = Series.T0, value = 1.0 }, new SimpleDataContainer { dt = Series.T0.AddMinutes(5), value = 1.0005 } };
            Assert.Equal(10, Util_Lib.CalcLineStrength(up, out y0, out y1), 6);
            Assert.Equal(1.0, y0);
            up[1].value = 0.9995;
            Assert.Equal(-10, Util_Lib.CalcLineStrength(up, out y0, out y1), 6);

            var dc = Enumerable.Range(0, 20).Select(i => new DataContainer { ask = i == 0 ? 100 : i == 19 ? -100 : 1 + i * 0.1 }).ToList();
            Assert.Equal(1.7, Util_Lib.MeasureAmplitude(dc), 9);

            var simple = Util_Lib.SimpContainerFromDataContainer(d);
            Assert.Equal(d.Select(b => b.ask), simple.Select(s => s.value));
            Assert.Equal(d.Select(b => b.dt), simple.Select(s => s.dt));
        }

        [Fact]
        public void FindTrendListsPointsOffTheLineFromTheFirst()
        {
            var d = Series.Of(i => 1.0 + i * 0.001 + (i == 5 ? 0.01 : 0), 10);
            var far = Util_Lib.FindTrend(d, 0.009);
            Assert.Single(far);
            Assert.Equal(5, far[0].Index);
            Assert.Equal(0.01, far[0].distance, 6);
            Assert.Empty(Util_Lib.FindTrend(Series.Line(3), 0.001));
        }

        [Fact]
        public void SarIsWrittenToTheBarItBelongsTo()
        {
            var d = Enumerable.Range(0, 10).Select(i => new DataContainer { high = 1.005 + i * 0.01, low = 0.995 + i * 0.01 }).ToList();
            Util_Lib.Calc_SAR(d);
            // rising from bar 1: SAR starts at bar 0's low and moves by 0.001, then 0.002, of the
            // gap to the highest high, never above the two previous lows
            Assert.Equal(0, d[0].SarValue);
            Assert.Equal(0.995, d[1].SarValue, 9);
            Assert.Equal(0.995, d[2].SarValue, 9);
            Assert.Equal(0.995 + 0.002 * 0.03, d[3].SarValue, 9);
            Assert.All(d.Skip(1), b => Assert.True(b.SarValue < b.low));
        }
    }
}
