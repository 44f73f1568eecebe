extern alias lv;
using System;
using System.Collections.Generic;
using System.Linq;
using lv::CommonObjects;
using lv::lantavel;
using Xunit;

namespace Tests
{
    public class ChartAndTimeTests
    {
        [Fact]
        public void TrendObjectRatesTheChangeOverThePeriods()
        {
            var d = Series.Of(i => 1.1010 + i * 0.001, 5);
            double strength;
            Assert.Equal(states.buy, new TrendObject(d).GetTrend(4, out strength));
            Assert.Equal(1.0, strength, 9);
            Assert.Equal(states.sell, TrendObject.GetTrend(Series.Of(i => 1.2 - i * 0.001, 5), 2, out strength));
            Assert.Equal(1.0, strength, 9);
            Assert.Equal(states.sell, TrendObject.GetTrend(Series.Of(i => 1.2, 5), 2, out strength));
            Assert.Equal(0, strength);
            Assert.Equal(states.none, TrendObject.GetTrend(d, 5, out strength));
            Assert.Equal(-1, strength);

            var trend = new TrendObj { State = states.rising, Strength = 12.345, Length = 7, Symbol = "EURUSD", _TFrame = TimeFrameEx.tfi_1hour, JustChanged = true, filtered_array = d };
            var copy = (TrendObj)trend.Clone();
            Assert.Equal(new object[] { states.rising, 12.345, 7, "EURUSD", TimeFrameEx.Hour, true }, new object[] { copy.State, copy.Strength, copy.Length, copy.Symbol, copy._TFrame, copy.JustChanged });
            Assert.Null(copy.filtered_array);
            Assert.Equal("rising " + 12.3.ToString("F1") + "% 7", trend.ToString());
        }

        [Fact]
        public void DispLineAndPriceTunnelPlacePoints()
        {
            DateTime t0 = Series.T0, t100 = t0.AddSeconds(100), t50 = t0.AddSeconds(50);
            Assert.Equal(3, DispLine.DistanceToLine(t50, 12, t0, 10, t100, 20), 9);
            Assert.True(DispLine.IsAbove(t50, 16, t0, 10, t100, 20));
            Assert.False(DispLine.IsAbove(t50, 15, t0, 10, t100, 20));
            var line = new DispLine { start = t0, end = t100, CenterLineY = 10, CenterLineY1 = 20 };
            // the center line is at 15 at 50 s
            Assert.True(line.IsAboveCenterLine(t50, 16));
            Assert.False(line.IsAboveCenterLine(t50, 14));

            // at 50 s the top line is at 115 and the bottom one at 95
            var tunnel = new PriceTunnelObject { start = t0, end = t100, y_top = 110, y1_top = 120, y_bottom = 90, y1_bottom = 100 };
            Assert.Equal(Position.IsInside, tunnel.GetPos(t50, 105));
            Assert.Equal(Position.AboveTopLine, tunnel.GetPos(t50, 116));
            Assert.Equal(Position.BelowBottomLine, tunnel.GetPos(t50, 94));
            Assert.Equal(Position.BelowBottomLine, tunnel.GetPos(t50, 95));
            Assert.True(tunnel.IsInside(t50, 115));
            Assert.True(tunnel.IsInside(t50, 109, 50));
            Assert.False(tunnel.IsInside(t50, 111, 50));
            Assert.False(tunnel.IsInside(t50, 99, 50));
            Assert.Equal(10, tunnel.distance_to_top(t50, 105), 9);
            Assert.Equal(12, tunnel.distance_to_bottom(t50, 83), 9);
            Assert.Equal(20, tunnel.Amplitude);
        }

        [Fact]
        public void ExtremeFinderReportsAMaxThenAMinAsTheSeriesTurns()
        {
            var finder = new ExtremeFinder { Factor = 4 };
            finder.Factor = 2;
            Assert.Equal(4, finder.Factor);
            var seq = Enumerable.Range(1, 10).Concat(Enumerable.Range(1, 9).Reverse()).Concat(Enumerable.Range(2, 9)).ToArray();
            var reports = new List<string>();
            for (int i = 0; i < seq.Length; i++)
            {
                ExtremType et;
                if (finder.IsExReady(seq[i], out et)) reports.Add(et + "@" + i);
            }
            // peak 10 at 9, trough 1 at 18; windows of 4 and 2 see each turn two bars later
            Assert.Equal(new[] { "max@11", "min@20" }, reports);
            Assert.Equal((9 + 10) / 2.0, finder.ShortVal);
        }

        [Fact]
        public void DeviationIsTheFarthestPointAsAPercentOfTheMidPrice()
        {
            // line from V1[0] = 100 to V1[9] = 109, rising 1 a point; lows 1 under the highs,
            // bar 4's low 5 under the line, bar 7's high 3 over it
            var data = Enumerable.Range(0, 10).Select(i => new ProfitDataTempCont { V1 = i == 7 ? 110 : 100 + i, V2 = i == 4 ? 99 : 99 + i }).ToList();
            var above = new List<OutDataCont>();
            var below = new List<OutDataCont>();
            Assert.Equal(5 / 104.5 * 100, new Deviation().CalcDeviation(data, above, below), 9);
            Assert.Equal(new[] { 7 }, above.Select(p => p.Index));
            Assert.Equal(4, below[0].Index);
            Assert.Equal(9, below.Count);
            Assert.Equal(5 / 104.5 * 100, new Deviation().CalcDeviation(data), 9);
            var straight = Enumerable.Range(0, 10).Select(i => new ProfitDataTempCont { V1 = 100 + i, V2 = 100 + i }).ToList();
            Assert.Equal(0, new Deviation().CalcDeviation(straight), 9);
            Assert.Equal(-1, new Deviation().CalcDeviation(data.Take(9).ToList()));
            Assert.Equal(-1, new Deviation().CalcDeviation(null));
        }

        [Fact]
        public void PolyInterpolatesKnownFunctions()
        {
            Func<double, double> cubic = x => x * x * x - 2 * x + 1;
            double[] xa = { 0, 0, 1, 2, 3 };
            double y, dy;
            new lv::Approx.Poly().POLINT(xa, xa.Select(cubic).ToArray(), 4, 1.5, out y, out dy);
            Assert.Equal(1.375, y, 9);

            Func<double, double> rational = x => 1 / (1 + x);
            double[] xs = { 0, 1, 2, 3, 4 };
            new lv::Approx.Poly().Extrapolate(xs, xs.Select(rational).ToArray(), 5, 2.5, out y, out dy);
            Assert.Equal(1 / 3.5, y, 9);
            new lv::Approx.Poly().Extrapolate(xs, xs.Select(rational).ToArray(), 5, 3, out y, out dy);
            Assert.Equal(0.25, y);
            Assert.Equal(0, dy);
        }

        [Fact]
        public void TimeFrameLadderStepsAndLengths()
        {
            var ladder = new[] { TimeFrameEx.tfi_TICK, TimeFrameEx.tfi_1min, TimeFrameEx.tfi_5min, TimeFrameEx.tfi_15min, TimeFrameEx.tfi_30min, TimeFrameEx.tfi_1hour, TimeFrameEx.tfi_4hour, TimeFrameEx.tfi_1day, TimeFrameEx.tfi_1week };
            for (int i = 0; i + 1 < ladder.Length; i++)
            {
                Assert.Equal(ladder[i + 1], Time.GetNextTimeFrame(ladder[i]));
                Assert.Equal(ladder[i], Time.GePreviousTimeFrame(ladder[i + 1]));
            }
            Assert.Null(Time.GetNextTimeFrame(TimeFrameEx.tfi_1week));
            Assert.Null(Time.GePreviousTimeFrame(TimeFrameEx.Ticks));
            Assert.Equal(new[] { 1, 5, 15, 30, 60, 240, 1440 }, ladder.Skip(1).Take(7).Select(tf => (int)Time.ConvertTimeFrameToTimeSpan(tf).TotalMinutes));
            Assert.Equal(TimeSpan.MaxValue, Time.ConvertTimeFrameToTimeSpan(TimeFrameEx.tfi_TICK));
            Assert.Equal(TimeSpan.FromDays(7), Time.ConvertTimeFrameToTimeSpan(TimeFrameEx.Weeks));
        }

        [Fact]
        public void DateSelectorPassesTheFirstDateOfEachPeriod()
        {
            Func<TimeFrameEx, string[], bool[]> run = (tf, times) =>
            {
                var s = new DateSelector(tf);
                return times.Select(t => s.UseThisDate(DateTime.Parse("2024-01-05 " + t))).ToArray();
            };
            Assert.Equal(new[] { false, true, false, false, true }, run(TimeFrameEx.Minutes5, new[] { "10:04", "10:05", "10:05:40", "10:07", "10:10" }));
            Assert.Equal(new[] { true, false, true }, run(TimeFrameEx.Minutes1, new[] { "10:04", "10:04:30", "10:05" }));
            Assert.Equal(new[] { true, false, true }, run(TimeFrameEx.Minutes15, new[] { "10:00", "10:05", "10:15" }));
            Assert.Equal(new[] { true, false, true }, run(TimeFrameEx.Minutes30, new[] { "10:00", "10:15", "10:30" }));
            Assert.Equal(new[] { true, false, true }, run(TimeFrameEx.Hour, new[] { "10:00", "10:59", "11:00" }));
            Assert.Equal(new[] { true, false, false, true }, run(TimeFrameEx.Hour4, new[] { "08:00", "08:30", "09:00", "12:00" }));
            Assert.Equal(new[] { true, true }, run(TimeFrameEx.Ticks, new[] { "10:00", "10:00" }));
            Assert.Equal(new[] { false }, run(TimeFrameEx.tfi_1day, new[] { "00:00" }));

            var weeks = new DateSelector(TimeFrameEx.Weeks);
            // in ru-RU weeks start on Monday: Jan 7 2024 is a Sunday, Jan 8 a Monday
            Assert.True(weeks.UseThisDate(new DateTime(2024, 1, 3)));
            Assert.False(weeks.UseThisDate(new DateTime(2024, 1, 7)));
            Assert.True(weeks.UseThisDate(new DateTime(2024, 1, 8)));
            weeks.Reset();
            Assert.True(weeks.UseThisDate(new DateTime(2024, 1, 9)));
        }
    }
}
