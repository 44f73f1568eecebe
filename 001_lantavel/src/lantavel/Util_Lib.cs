/*
 * Price-series helpers for the trading code, all static except InterpolateForward. They read ask
 * or bid from BaseDataContainer bars (most pick ask for TradeOpEx.BUY and bid otherwise, some read
 * ask only). They smooth a window of bars with TA-Lib averages, a SimpleMovingAverage or an FFT
 * low-pass, reduce it with the GIS Douglas-Peucker routine, and locate turning points. Backward
 * windows end at StartIndex and are clamped to Data.Count and StartIndex, while the TA-Lib filters
 * and the FFT filter run forward from StartIndex unclamped. The Extremum lists built by
 * GetAllExtremsBack and GetExtrema are the input type of CalcAveragePeriod and
 * CalcAverageAmplitude. No fields are shared, and All_MA_FilterArray is the only method that takes
 * a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GIS;
using TicTacTec.TA.Library;
using System.Runtime.CompilerServices;

namespace lantavel
{
    /// <summary>
    /// Holds no fields; every result comes back through return values, out parameters, or writes
    /// into the caller's bar objects, as in Calc_SAR.
    /// </summary>
    public class Util_Lib
    {
        /// <summary>
        /// Every method here carries NoInlining, so the JIT keeps each one as its own call frame.
        /// This method builds points (bar time in ticks, side price) over a window ending at
        /// StartIndex and returns the Douglas-Peucker-reduced points as time/value pairs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GenerateSequenceDouglasPecker(TradeOpEx tr_op, List<BaseDataContainer> Data, int MaxPointsToProcess,
                                    double Tolerance, int StartIndex, out List<SimpleDataContainer> sdc_trends)
        {

            // sdc_trends is assigned first, so the caller gets an empty list rather than an
            // unassigned out parameter if a later step throws.
            sdc_trends = new List<SimpleDataContainer>();
            // The two clamps keep the window inside the data and stop it reaching before index 0.
            // Example: Data.Count 150, StartIndex 100, MaxPointsToProcess 600 gives 150, then 100,
            // so the window starts at bar 0.
            if (Data.Count < MaxPointsToProcess)
            {
                MaxPointsToProcess = Data.Count;
            }

            if (MaxPointsToProcess > StartIndex)
            {
                MaxPointsToProcess = StartIndex;
            }

            double[] all_vals = new double[MaxPointsToProcess];
            for (int i = 0; i < MaxPointsToProcess; i++)
            {
                // Position i maps to bar StartIndex - MaxPointsToProcess + i, so position 0 is the
                // oldest bar in the window.
                int array_index = StartIndex - MaxPointsToProcess + i;
                all_vals[i] = (tr_op == TradeOpEx.BUY) ? Data[array_index].ask : Data[array_index].bid;
            }


            List<GIS.Point> PointList = new List<GIS.Point>();
            // This loop runs MaxPointsToProcess + 1 times, so the point list includes the bar at
            // StartIndex itself. StartIndex must therefore be a valid index into Data.
            for (int i = 0; i < MaxPointsToProcess + 1; i++)
            {
                int array_index = StartIndex - MaxPointsToProcess + i;
                double vala = (tr_op == TradeOpEx.BUY) ? Data[array_index].ask : Data[array_index].bid;
                // X is the bar time in ticks, so the reduction measures distances in time units
                // and each surviving X can be turned back into a DateTime.
                GIS.Point pt = new GIS.Point(Data[array_index].dt.Ticks, vala);
                PointList.Add(pt);
            }

            List<Point> OutList;
            // The reduced list is taken as returned, in the order GIS.Utility gives it.
            OutList = GIS.Utility.DouglasPeuckerReduction(PointList, Tolerance);

            for (int i = 0; i < OutList.Count; i++)
            {
                SimpleDataContainer sdc = new SimpleDataContainer();
                // The cast back to long restores the original tick count, because each X began as
                // a Ticks value.
                sdc.dt = new DateTime((long)OutList[i].X);
                sdc.value = OutList[i].Y;
                sdc_trends.Add(sdc);
            }

            return;


        }

        /// <summary>
        /// Convenience overload that measures the trend ending at the last bar, Data.Count - 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalcTrendDouglPecker(List<BaseDataContainer> Data, double Tolerance, out TrendObj trObj)
        {
            CalcTrendDouglPecker(Data, Data.Count - 1, Tolerance, out trObj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalcTrendDouglPecker(List<BaseDataContainer> Data, int StartIndex, double Tolerance, out TrendObj trObj)
        {
            // Measures the slope of the last segment of a Douglas-Peucker reduction over up to 600
            // bars ending at StartIndex. It also stores a 20-bar moving average of the ask prices
            // over the same window in trObj.filtered_array.
            trObj = new TrendObj();
            List<SimpleDataContainer> sdc_trends = new List<SimpleDataContainer>();

            // The window is capped at 600 bars, then at Data.Count, then at StartIndex. Example:
            // Data.Count 1000 and StartIndex 999 give the window 399..999.
            int MaxPointsToProcess = 600;
            if (Data.Count < MaxPointsToProcess)
            {
                MaxPointsToProcess = Data.Count;
            }
            // This test is the same as MaxPointsToProcess > StartIndex. It lets StartIndex values
            // below 600 still fit the window from bar 0.
            if (StartIndex - MaxPointsToProcess < 0)
            {
                MaxPointsToProcess = StartIndex;
            }

            int n = 20;
            List<BaseDataContainer> sdc_filtered;
            // MA_FilterArray applies the same clamps again. Because the window is already clamped,
            // its filtered list has exactly MaxPointsToProcess entries, covering bars StartIndex -
            // MaxPointsToProcess through StartIndex - 1.
            MA_FilterArray(TradeOpEx.BUY, Data, MaxPointsToProcess, StartIndex, n, out sdc_filtered);


            // Each filtered entry's dt is rewritten from the source bar at the same window
            // position, starting at StartIndex - MaxPointsToProcess.
            int i2 = StartIndex - MaxPointsToProcess;
            foreach (var v in sdc_filtered)
            {
                v.dt = Data[i2++].dt;

            }

            trObj.filtered_array = sdc_filtered;
            List<GIS.Point> PointList = new List<GIS.Point>();
            for (int i = 0; i < MaxPointsToProcess + 1; i++)
            {
                int array_index = StartIndex - MaxPointsToProcess + i;
                double vala = Data[array_index].ask;


                // X is the position in the window (0 to MaxPointsToProcess), not a time, so the
                // segment Length below is a bar count.
                GIS.Point pt = new GIS.Point(i, vala);
                PointList.Add(pt);
            }

            List<Point> OutList;
            OutList = GIS.Utility.DouglasPeuckerReduction(PointList, Tolerance);
            // Only the last two reduced points are used, so the reduction must return at least two
            // points.
            int count = OutList.Count - 1;
            double length = OutList[count].X - OutList[count - 1].X;
            double s_power = OutList[count].Y - OutList[count - 1].Y;
            trObj.Length = (int)length;
            // Slope in price per bar is scaled by 10000. Example: last points at X 580 and 600
            // with Y 1.1000 and 1.1010 give Length 20 and Strength 0.001 / 20 * 10000 = 0.5.
            trObj.Strength = (s_power / length) * 10000;
            // Any Strength that is not positive, zero included, is reported as faling.
            trObj.State = (trObj.Strength > 0) ? states.rising : states.faling;
            return;
           
        }

        /// <summary>
        /// Any extremum whose type is not max is summed with the minima, so entries typed none
        /// count as minima here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TimeSpan CalcAveragePeriod(List<Extremum> extremums)
        {
            long max_ext_time = 0;
            long min_ext_time = 0;
            foreach (var ext in extremums)
            {
                if (ext._et == ExtremType.max)
                {
                    max_ext_time += ext._dt.Ticks;
                }
                else
                {
                    min_ext_time += ext._dt.Ticks;
                }

            }

            // The max and min tick sums are differenced and divided by the whole count, then
            // doubled. Example: maxima at ticks 10 and 30, minima at 20 and 40 give |40 - 60| / 4
            // * 2 = 10 ticks. An empty list gives a zero period, as CalcAverageAmplitude gives 0.
            if (extremums.Count == 0)
            {
                return new TimeSpan(0);
            }
            return new TimeSpan((Math.Abs(max_ext_time - min_ext_time) / extremums.Count) * 2);
        }

        /// <summary>
        /// Average swing between the maxima and the minima. Example: maxima 1.2 and 1.3 with minima
        /// 1.0 and 1.1 give (2.5 - 2.1) / 2 = 0.2. Entries not typed max count as minima.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double CalcAverageAmplitude(List<Extremum> extremums)
        {
            double max_sum = 0;
            double min_sum = 0;
            // half_size is zero only for an empty list, and that case returns 0 before the loop.
            double half_size = (double)extremums.Count / 2d;
            if (half_size == 0)
            {
                return 0;
            }
            foreach (var ext in extremums)
            {
                if (ext._et == ExtremType.max)
                {
                    max_sum += ext.Val;
                }
                else
                {
                    min_sum += ext.Val;
                }

            }

            return (max_sum - min_sum) / half_size;
        }

        /// <summary>
        /// Copies each bar's dt and ask, in order, into a new list. The bid is not carried over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<SimpleDataContainer> SimpContainerFromDataContainer(List<BaseDataContainer> dc)
        {
            List<SimpleDataContainer> list_out = new List<SimpleDataContainer>();
            foreach (var bar in dc)
            {
                SimpleDataContainer sdc = new SimpleDataContainer();
                sdc.dt = bar.dt;
                sdc.value = bar.ask;
                list_out.Add(sdc);
            }

            return list_out;
        }

        /// <summary>
        /// Collects alternating maxima and minima walking back from the last bar and stopping at
        /// FinishIndex, then trims the list to equal counts of each type. The list is ordered
        /// newest first, and each entry stores the bar's dt and ask.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Extremum> GetAllExtremsBack(List<BaseDataContainer> Data, int FinishIndex, double Tolerance)
        {
            List<Extremum> ext_list = new List<Extremum>();
            int index = Data.Count - 1;
            ExtremType et = ExtremType.none;
            while (true)
            {
                int prev_index = index;
                ExtremType new_et;

                // Each search starts from the index the previous search returned, so the scan
                // keeps moving toward older bars.
                index = GetFirstExtremumBack_EX(Data, index, out new_et, Tolerance);
                // The loop ends when no more extrema are found (-1) or when the found index is at
                // or before FinishIndex. Bars at FinishIndex are excluded.
                if ((index != -1) && (index > FinishIndex))
                {
                    // An extremum is recorded only when its type differs from the last one
                    // recorded, so the list alternates max, min, max and so on.
                    if ((et == ExtremType.none) || (new_et != et))
                    {
                        Extremum ext = new Extremum();
                        ext._et = new_et;
                        ext._dt = Data[index].dt;
                        ext.Val = Data[index].ask;
                        ext_list.Add(ext);
                        et = new_et;
                    }
                }
                else
                    break;

            }

            // Repeats until the maxima and minima counts match. An empty list is already balanced
            // and returns at once.
            while (true)
            {
                int up_count = 0;
                int dw_count = 0;

                for (int i = ext_list.Count - 1; i >= 0; i--)
                {

                    Extremum ext = ext_list[i];
                    if (ext._et == ExtremType.max)
                    {
                        up_count++;
                    }
                    else
                    {
                        dw_count++;
                    }
                }
                bool balanced = up_count == dw_count;
                if (!balanced)
                {
                    // Scanning from the end removes the oldest extremum of the surplus type.
                    // Because the list alternates, the counts differ by at most one, so a single
                    // removal balances it.
                    for (int i = ext_list.Count - 1; i >= 0; i--)
                    {

                        Extremum ext = ext_list[i];
                        if ((ext._et == ExtremType.max) && (up_count > dw_count))
                        {
                            ext_list.RemoveAt(i);
                            break;
                        }
                        if ((ext._et == ExtremType.min) && (up_count < dw_count))
                        {
                            ext_list.RemoveAt(i);
                            break;
                        }

                    }
                    continue;
                }
                else

                    break;

            }

            return ext_list;
        }

        /// <summary>
        /// Runs TA-Lib MACD on the ask series over bars StartIndex - MaxPointsToProcess through
        /// StartIndex. It returns one bar per output, holding the signal line in ask and the side
        /// price in bid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MACD(TradeOpEx tr_op, List<BaseDataContainer> _data, int MaxPointsToProcess, int StartIndex, int Factor, out List<BaseDataContainer> Signals)
        {

            double[] macd;
            int begi;
            int end;
            double[] prices = new double[_data.Count];
            int ii = 0;

            if (_data.Count < MaxPointsToProcess)
            {
                MaxPointsToProcess = _data.Count;
            }

            // Same clamping as the other backward windows, so the computed range never starts
            // before bar 0.
            if (MaxPointsToProcess > StartIndex)
            {
                MaxPointsToProcess = StartIndex;
            }
            foreach (var bar in _data)
            {
                prices[ii++] = bar.ask;
            }

            macd = new double[_data.Count];
            double[] macdSignal = new double[_data.Count];
            double[] macdHist = new double[_data.Count];
            int max_acc_upd_bar_cont = StartIndex;

            // Periods are fast = Factor, slow = 2 * Factor and signal = Factor. Example: Factor 12
            // gives 12, 24, 12. The whole ask history is passed, so TA-Lib can use bars before the
            // range for its lookback.
            TicTacTec.TA.Library.Core.Macd(StartIndex - MaxPointsToProcess,
                max_acc_upd_bar_cont, prices,
                Factor, Factor * 2, Factor, out begi, out end, macd, macdSignal, macdHist);


            Signals = new List<BaseDataContainer>();
            // TA-Lib fills the outputs from index 0 for bar begi on, and end is their count.
            for (int i = 0; i < end; i++)
            {
                double v = (tr_op == TradeOpEx.BUY) ? _data[begi + i].ask : _data[begi + i].bid;
                // ask holds the MACD signal line value, not a price. bid holds the bar's ask or
                // bid depending on tr_op.
                BaseDataContainer dc = new BaseDataContainer() { dt = _data[begi + i].dt, ask = macdSignal[i], bid = v };
                Signals.Add(dc);
            }
        }

        /// <summary>
        /// Runs a TA-Lib moving average of type MaType over bars StartIndex through StartIndex +
        /// MaxPointsToProcess - 1. It returns a list padded so that list position k matches bar k.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void All_MA_FilterArray(TradeOpEx tr_op, List<BaseDataContainer> _data, int StartIndex, int MaxPointsToProcess, int Factor, Core.MAType MaType, out List<BaseDataContainer> sdc_filtered)
        {
            sdc_filtered = null;
            double[] prices;
            // The lock on the Util_Lib type object serializes concurrent calls to this method. No
            // other method in this class locks on it.
            lock (typeof(Util_Lib))
            {
                // Any exception inside is swallowed. sdc_filtered then stays null if the failure
                // comes before the list is created, or holds the entries added so far.
                try
                {
                    prices = new double[_data.Count];
                    int ii = 0;

                    ii = 0;
                    foreach (var bar in _data)
                    {
                        prices[ii++] = bar.ask;
                	}


                    double[] Output;
                    int start_bar = 0;
                    int max_acc_upd_bar_cont = 0;

                    // The window runs forward from StartIndex, unlike MA_FilterArray, which ends
                    // at StartIndex. The caller must keep StartIndex + MaxPointsToProcess - 1
                    // inside the data.
                    TicTacTec.TA.Library.Core.MovingAverage(StartIndex,
                        StartIndex + MaxPointsToProcess - 1, prices,
                        Factor, MaType, out start_bar, out max_acc_upd_bar_cont, Output = new double[_data.Count]);
                    sdc_filtered = new List<BaseDataContainer>();
                    // start_bar null entries are added first, so position start_bar + i in the
                    // list lines up with bar start_bar + i. Readers such as GetExtrema skip these
                    // nulls.
                    for (int i = 0; i < start_bar; i++)
                    {
                        sdc_filtered.Add(null);
                    }
                    for (int i = 0; i < max_acc_upd_bar_cont; i++)
                    {
                        double v = (tr_op == TradeOpEx.BUY) ? _data[start_bar + i].ask : _data[start_bar + i].bid;
                        // Both ask and bid carry the averaged value, and TickNumber is copied from
                        // the source bar. The EMA, DEMA and T3 variants do not copy TickNumber.
                        BaseDataContainer dc = new BaseDataContainer() { dt = _data[start_bar + i].dt, ask = Output[i], bid = Output[i], TickNumber = _data[start_bar + i].TickNumber };
                        sdc_filtered.Add(dc);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Same shape as All_MA_FilterArray but with TA-Lib Ema. There is no lock and no exception
        /// handling, and the entries carry no TickNumber.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EMA_FilterArray(TradeOpEx tr_op, List<BaseDataContainer> _data, int StartIndex, int MaxPointsToProcess, int Factor, out List<BaseDataContainer> sdc_filtered)
        {

            double[] prices = new double[_data.Count];
            int ii = 0;
            foreach (var bar in _data)
            {
                prices[ii++] = bar.ask;
            }


            double[] Output;
            int start_bar = 0;
            int max_acc_upd_bar_cont = 0;

            // The forward range StartIndex..StartIndex + MaxPointsToProcess - 1 must lie within
            // the data. TA-Lib reports the first bar with output in start_bar.
            TicTacTec.TA.Library.Core.Ema(StartIndex,
                StartIndex + MaxPointsToProcess - 1, prices,
                Factor, out start_bar, out max_acc_upd_bar_cont, Output = new double[_data.Count]);
            sdc_filtered = new List<BaseDataContainer>();
            // Nulls pad the list up to start_bar, so list position and bar index match.
            for (int i = 0; i < start_bar; i++)
            {
                sdc_filtered.Add(null);
            }
            for (int i = 0; i < max_acc_upd_bar_cont; i++)
            {
                double v = (tr_op == TradeOpEx.BUY) ? _data[start_bar + i].ask : _data[start_bar + i].bid;
                BaseDataContainer dc = new BaseDataContainer() { dt = _data[start_bar + i].dt, ask = Output[i], bid = Output[i] };
                sdc_filtered.Add(dc);

            }
        }

        /// <summary>
        /// Same shape as EMA_FilterArray, using TA-Lib Dema on the ask series.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DEMA_FilterArray(TradeOpEx tr_op, List<BaseDataContainer> _data, int StartIndex, int MaxPointsToProcess, int Factor, out List<BaseDataContainer> sdc_filtered)
        {

            double[] prices = new double[_data.Count];
            int ii = 0;
            foreach (var bar in _data)
            {
                prices[ii++] = bar.ask;
            }


            double[] Output;
            int start_bar = 0;
            int max_acc_upd_bar_cont = 0;

            TicTacTec.TA.Library.Core.Dema(StartIndex,
                StartIndex + MaxPointsToProcess - 1, prices,
                Factor, out start_bar, out max_acc_upd_bar_cont, Output = new double[_data.Count]);
            sdc_filtered = new List<BaseDataContainer>();
            for (int i = 0; i < start_bar; i++)
            {
                sdc_filtered.Add(null);
            }
            for (int i = 0; i < max_acc_upd_bar_cont; i++)
            {
                double v = (tr_op == TradeOpEx.BUY) ? _data[start_bar + i].ask : _data[start_bar + i].bid;
                BaseDataContainer dc = new BaseDataContainer() { dt = _data[start_bar + i].dt, ask = Output[i], bid = Output[i] };
                sdc_filtered.Add(dc);

            }
        }

        /// <summary>
        /// Same shape as EMA_FilterArray, but the call made is TA-Lib Kama with Factor as its
        /// period.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void T3_FilterArray(TradeOpEx tr_op, List<BaseDataContainer> _data, int StartIndex, int MaxPointsToProcess, int Factor, out List<BaseDataContainer> sdc_filtered)
        {

            double[] prices = new double[_data.Count];
            int ii = 0;
            foreach (var bar in _data)
            {
                prices[ii++] = bar.ask;
            }


            double[] Output;
            int start_bar = 0;
            int max_acc_upd_bar_cont = 0;

            TicTacTec.TA.Library.Core.Kama(StartIndex,
                StartIndex + MaxPointsToProcess - 1, prices,
                Factor, out start_bar, out max_acc_upd_bar_cont, Output = new double[_data.Count]);
            sdc_filtered = new List<BaseDataContainer>();
            for (int i = 0; i < start_bar; i++)
            {
                sdc_filtered.Add(null);
            }
            for (int i = 0; i < max_acc_upd_bar_cont; i++)
            {
                double v = (tr_op == TradeOpEx.BUY) ? _data[start_bar + i].ask : _data[start_bar + i].bid;
                BaseDataContainer dc = new BaseDataContainer() { dt = _data[start_bar + i].dt, ask = Output[i], bid = Output[i] };
                sdc_filtered.Add(dc);

            }
        }


        /// <summary>
        /// Argument order here is (MaxPointsToProcess, StartIndex), the reverse of the EMA, DEMA
        /// and T3 filters. This method returns a SimpleMovingAverage over the window StartIndex -
        /// MaxPointsToProcess through StartIndex - 1, with no null padding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MA_FilterArray(TradeOpEx tr_op, List<BaseDataContainer> _data, int MaxPointsToProcess, int StartIndex, int Factor, out List<BaseDataContainer> sdc_filtered)
        {
            if (_data.Count < MaxPointsToProcess)
            {
                MaxPointsToProcess = _data.Count;
            }

            if (MaxPointsToProcess > StartIndex)
            {
                MaxPointsToProcess = StartIndex;
            }
            sdc_filtered = new List<BaseDataContainer>();

            // A fresh filter per call means the average warms up from the first bar of the window,
            // with no history before it.
            IMovingAverage filter = new SimpleMovingAverage(Factor);

            int stop_index = _data.Count - StartIndex;
            for (int i = 0; i < MaxPointsToProcess; i++)
            {

                // Example: StartIndex 100 and a clamped window of 50 read bars 50..99. List entry
                // 0 is bar 50, and the bar at StartIndex is excluded.
                int index = i + StartIndex - MaxPointsToProcess;
                double v = (tr_op == TradeOpEx.BUY) ? _data[index].ask : _data[index].bid;
                filter.AddSample(v);
                BaseDataContainer sdc = new BaseDataContainer();
                sdc.dt = _data[index].dt;
                // Both ask and bid receive the same running average, whichever side fed it.
                sdc.ask = filter.Average;                
                sdc.bid = filter.Average;

                sdc_filtered.Add(sdc);

            }

            return;
        }

        /// <summary>
        /// Low-pass filters MaxPointsToProcess side prices starting at StartIndex with the fftwlib
        /// filter. Each output value is paired with the dt of bar StartIndex + i.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FilterArrayFFT(TradeOpEx tr_op, List<BaseDataContainer> _data, int StartIndex, int MaxPointsToProcess, int FFT_factor, out List<BaseDataContainer> sdc_filtered)
        {
            sdc_filtered = new List<BaseDataContainer>();
            double[] all_vals = new double[MaxPointsToProcess];
            int array_index = StartIndex;
            int ii = 0;
            // No clamping happens here, so StartIndex + MaxPointsToProcess must not exceed
            // Data.Count.
            for (int i = 0; i < MaxPointsToProcess; i++)
            {

                all_vals[i] = (tr_op == TradeOpEx.BUY) ? _data[array_index].ask : _data[array_index].bid;
                array_index++;
                ii++;
            }

            all_vals = fftwlib.FFT_LowPassFilter.Run(all_vals, FFT_factor);



            int max_acc_upd_bar_cont = MaxPointsToProcess;

            for (int i = 0; i < all_vals.Length; i++)
            {
                BaseDataContainer sdc = new BaseDataContainer();
                // Times are taken from bar StartIndex + i for each element the filter returned, so
                // the output length follows the filter's result.
                sdc.dt = _data[i + StartIndex].dt;
                sdc.ask = all_vals[i];
                sdc.bid = all_vals[i];
                sdc_filtered.Add(sdc);
            }


        }

        /// <summary>
        /// Smooths an ask window ending at StartIndex with two FFT low-pass passes, padding the
        /// future with a projected level so the filter edge sits past the real data. It returns the
        /// smoothed series and its Douglas-Peucker reduction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GenerateSequence(TradeOpEx tr_op, List<BaseDataContainer> _data, int MaxPointsToProcess, double Tolerance,
                                            int StartIndex,
                                            out List<SimpleDataContainer> sdc_filtered, out List<SimpleDataContainer> sdc_trends)
        {

            sdc_filtered = new List<SimpleDataContainer>();
            sdc_trends = new List<SimpleDataContainer>();
            int n = 20;
            int FFT_factor = 20;
            if (_data.Count < MaxPointsToProcess)
            {
                MaxPointsToProcess = _data.Count;
            }

            if (MaxPointsToProcess > StartIndex)
            {
                MaxPointsToProcess = StartIndex;
            }

            // This resolves to the overload with StartIndex: MaxPointsToProcess history values,
            // taken by tr_op, followed by n = 20 copies of Data[StartIndex].ask.
            double[] all_vals = ExtendArray(tr_op, _data, StartIndex, MaxPointsToProcess, n);

            if (all_vals == null)
                return;


            all_vals = fftwlib.FFT_LowPassFilter.Run(all_vals, FFT_factor);
            double y_min, y_max;
            // y_min and y_max come from the middle 90% of the smoothed array, leaving out 5% at
            // each end where the filter output is distorted.
            FindExtrems(all_vals, 90, out y_min, out y_max);
            double diff = y_max - y_min;
            // Both searches start two positions before the padded tail. Their sensitivity is
            // 1/1000 of the middle-90% range, because GetFirstExtremum divides Range by 1000.
            int index_max_val = GetFirstExtremum(ExtremType.max, all_vals, all_vals.Length - n - 2, diff);
            int index_min_val = GetFirstExtremum(ExtremType.min, all_vals, all_vals.Length - n - 2, diff);

            // The later of the two turning points, meaning the one closer to StartIndex, is used
            // as the anchor.
            int index_max = (index_max_val > index_min_val) ? index_max_val : index_min_val;
            // all_vals.Length - n equals MaxPointsToProcess, so index_big is how many bars back
            // from StartIndex the anchor lies. Example: a window of 100 with the anchor at 80
            // gives index_big 20.
            int index_big = all_vals.Length - n - index_max;
            double val_0 = _data[StartIndex - index_big].ask;
            // diff_val is the ask change per bar from the anchor bar to bar StartIndex - 1.
            // Example: asks 1.1000 and 1.1020 over 20 bars give 0.0001.
            double diff_val = (_data[StartIndex - 1].ask - val_0) / (double)index_big;



            // This resolves to the K_alpha overload, so history is read from ask regardless of
            // tr_op. The tail becomes Data[StartIndex].ask * (1 + diff_val).
            all_vals = ExtendArray(tr_op, _data, StartIndex, MaxPointsToProcess, n, diff_val);
            all_vals = fftwlib.FFT_LowPassFilter.Run(all_vals, FFT_factor);
            List<GIS.Point> PointList = new List<GIS.Point>();
            // Only the first MaxPointsToProcess smoothed values are kept, so the projected tail
            // never appears in the outputs.
            int new_Len = all_vals.Length - n;
            for (int i = 0; i < new_Len; i++)
            {
                int array_index = StartIndex - MaxPointsToProcess + i;
                GIS.Point pt = new GIS.Point(_data[array_index].dt.Ticks, all_vals[i]);

                PointList.Add(pt);
                SimpleDataContainer sdc0 = new SimpleDataContainer();
                // ArrayIndex records the source bar of each smoothed value, so callers can map it
                // back into _data.
                sdc0.ArrayIndex = array_index;
                sdc0.dt = _data[array_index].dt;
                sdc0.value = all_vals[i];
                sdc_filtered.Add(sdc0);
            }

            List<Point> OutList;
            // Points use bar ticks as X, so each reduced X converts straight back to a DateTime.
            OutList = GIS.Utility.DouglasPeuckerReduction(PointList, Tolerance);

            for (int i = 0; i < OutList.Count; i++)
            {
                SimpleDataContainer sdc = new SimpleDataContainer();
                sdc.dt = new DateTime((long)OutList[i].X);
                sdc.value = OutList[i].Y;

                sdc_trends.Add(sdc);
            }

            return;
        }


        /// <summary>
        /// Copies the last 200 bars' times and asks into arrays and evaluates Approx.Poly.POLINT at
        /// 30 successive future times spaced by the last bar interval. It needs at least 200 bars.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InterpolateForward(List<DataContainer> Data)
        {

            int len = Data.Count;
            TimeSpan ts_1 = Data[len - 1].dt - Data[len - 2].dt;
            DateTime next_time = Data[len - 1].dt;
            Approx.Poly p = new Approx.Poly();
            double[] times = new double[300];
            double[] prices = new double[300];
            int StartIndex = Data.Count - 200;
            for (int t = 1; t < 201; t++)
            {
                // Values go into positions 1 through 200 of 300-slot arrays, leaving position 0 at
                // zero, and n = 200 is passed to POLINT.
                times[t] = Data[StartIndex + t - 1].dt.Ticks;
                prices[t] = Data[StartIndex + t - 1].ask;

            }
            double y = Data[len - 1].ask;
            double value;
            // Each of the 30 steps moves next_time forward by ts_1, the gap between the last two
            // bars.
            for (int i = 1; i < 31; i++)
            {
                p.POLINT(times, prices, 200, next_time.Ticks, out y, out value);
                next_time += ts_1;
            }
        }

        /// <summary>
        /// Finds the min and max of the middle WidthPercent of arr. Example: length 100 and 90
        /// percent scan indices 5 to 94. Length 10 and 90 percent give start 0 and end 9 after
        /// truncation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindExtrems(double[] arr, int WidthPercent, out double y_min, out double y_max)
        {
            // If the trimmed range is empty, y_min stays double.MaxValue and y_max stays
            // double.MinValue.
            y_min = double.MaxValue;
            y_max = double.MinValue;
            int len = arr.Length;
            int start_mass_val = (int)(((double)len * ((double)(100 - WidthPercent) / 2d)) / 100d);

            int end_mass = (int)((double)len - ((double)len * ((double)(100 - WidthPercent) / 2d) / 100d));

            for (int i = start_mass_val; i < end_mass; i++)
            {
                double val = arr[i];
                if (val > y_max)
                {
                    y_max = val;
                }
                if (val < y_min)
                {
                    y_min = val;
                }

            }
        }



        /// <summary>
        /// Returns index_back asks ending at StartIndex - 1, followed by index_forwrd_in_the_future
        /// copies of Data[StartIndex].ask scaled by (1 + K_alpha). tr_op does not change which
        /// price is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double[] ExtendArray(TradeOpEx tr_op, List<BaseDataContainer> Data, int StartIndex, int index_back, int index_forwrd_in_the_future, double K_alpha)
        {

            double[] all_vals = new double[index_back + index_forwrd_in_the_future];
            double val_fut = Data[StartIndex].ask;


            for (int i = 0; i < index_back; i++)
            {
                all_vals[i] = Data[StartIndex - index_back + i].ask;

            }
            for (int i = index_back; i < index_forwrd_in_the_future + index_back; i++)
            {
                // K_alpha multiplies the price, so it acts as a relative step. Example: val_fut
                // 1.2000 and K_alpha 0.001 give a tail of 1.2012 in every slot.
                all_vals[i] = val_fut + K_alpha * val_fut;

            }

            return all_vals;
        }

        /// <summary>
        /// Anchors the extension at the last bar, so history covers Data.Count - 1 - index_back
        /// through Data.Count - 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double[] ExtendArray(TradeOpEx tr_op, List<BaseDataContainer> Data, int index_back, int index_forwrd_in_the_future)
        {

            return ExtendArray(tr_op, Data, Data.Count - 1, index_back, index_forwrd_in_the_future);
        }


        /// <summary>
        /// History is read by tr_op, but the future tail always repeats Data[StartIndex].ask.
        /// StartIndex - index_back must be at least 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double[] ExtendArray(TradeOpEx tr_op, List<BaseDataContainer> Data, int StartIndex, int index_back, int index_forwrd_in_the_future)
        {
            int len = index_back + index_forwrd_in_the_future;
            double[] all_vals = new double[len];
            double val_fut = Data[StartIndex].ask;

            for (int i = 0; i < index_back; i++)
            {
                all_vals[i] = (tr_op == TradeOpEx.BUY) ? Data[StartIndex - index_back + i].ask : Data[StartIndex - index_back + i].bid;

            }
            for (int i = 0; i < index_forwrd_in_the_future; i++)
            {
                all_vals[index_back + i] = val_fut;

            }

            return all_vals;
        }

        /// <summary>
        /// Converts the time spans into bar counts using the gap between the last two bars, then
        /// extends from the last bar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double[] ExtendArray(TradeOpEx tr_op, List<BaseDataContainer> Data, TimeSpan ts_time_back, TimeSpan ts_time_in_the_future)
        {

            int len = Data.Count;
            TimeSpan ts_1 = Data[len - 1].dt - Data[len - 2].dt;
            // A zero gap would divide by zero in the conversion below, so null is returned
            // instead.
            if (ts_1.Ticks == 0)
            {
                return null;
            }

            // Example: a 1-minute gap with 2 hours back and 30 minutes ahead gives 120 history
            // bars and 30 future slots. Remainders are truncated.
            int index_back = (int)(ts_time_back.Ticks / ts_1.Ticks);
            int index_forwrd_in_the_future = (int)(ts_time_in_the_future.Ticks / ts_1.Ticks);

            return ExtendArray(tr_op, Data, index_back, index_forwrd_in_the_future);
        }

        /// <summary>
        /// Walks a_in backward from startIndex, comparing each value with the one visited just
        /// before it. Steps smaller than |Range| / 1000 count as flat.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremum(ExtremType et, double[] a_in, int startIndex, double Range)
        {
            bool end_is_reached = false;
            int index = startIndex;
            double first_val = a_in[index];
            states l_state = states.none;
            // Example: Range 0.02 gives an allowed_flux of 0.00002 per step.
            double allowed_flux = Math.Abs(Range / 1000d);
            if (et == ExtremType.max)
            {
                while (!end_is_reached)
                {

                    double curr_val = a_in[index];
                    double delta = Math.Abs(curr_val - first_val);
                    switch (l_state)
                    {

                        // The direction is fixed once, by the first step larger than the flux, and
                        // is never changed afterward. A later step in the opposite direction ends
                        // the search.
                        case states.none:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    if (curr_val > first_val)
                                        l_state = states.rising;
                                    else
                                        l_state = states.faling;
                                }
                                break;
                            }

                        case states.faling:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    if (curr_val > first_val)
                                    {
                                        // Trace with a_in {1, 3, 5, 4}, startIndex 3 and a small
                                        // flux: index 2 sets rising (5 > 4), and index 1 sees 3 <
                                        // 5, so the max branch returns 1 + 2 = 3.
                                        return index;
                                    }

                                }
                                break;
                            }

                        case states.rising:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    if (curr_val < first_val)
                                    {
                                        return index + 2;
                                    }

                                }
                                break;
                            }

                    }

                    first_val = curr_val;
                    index--;
                    if (index < 0)
                        return -1;

                    if (end_is_reached)
                        break;

                }

            }
            // Same walk with the index offsets swapped. On {1, 3, 5, 4} the min branch returns
            // index 1 at the same reversal.
            if (et == ExtremType.min)
            {
                while (!end_is_reached)
                {

                    double curr_val = a_in[index];
                    double delta = (curr_val - first_val);
                    switch (l_state)
                    {

                        case states.none:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    if (curr_val > first_val)
                                        l_state = states.rising;
                                    else
                                        l_state = states.faling;
                                }
                                break;
                            }

                        case states.faling:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    // The mirror of a rising run for a maximum: the rise shows
                                    // after the trough, and the result points back toward it.
                                    if (curr_val > first_val)
                                    {
                                        return index + 2;
                                    }

                                }
                                break;
                            }

                        case states.rising:
                            {
                                if (Math.Abs(delta) > allowed_flux)
                                {
                                    if (curr_val < first_val)
                                    {
                                        return index;
                                    }

                                }
                                break;
                            }


                    }

                    first_val = curr_val;

                    index--;
                    if (index < 0)
                        return -1;
                    if (end_is_reached)
                        break;

                }
            }

            // This is reached only when et is neither max nor min, and then it returns startIndex
            // unchanged. Running past index 0 returns -1 inside the loops.
            return index;

        }

        /// <summary>
        /// Searches from the last bar, using ask prices.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumBack(ExtremType et, List<BaseDataContainer> Data, double Tolerance)
        {
            return GetFirstExtremumBack(et, TradeOpEx.BUY, Data, Data.Count - 1, Tolerance);
        }


        /// <summary>
        /// Searches from the last bar and reports the type found through et.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumBack_EX(List<BaseDataContainer> Data, out ExtremType et, double Tolerance)
        {
            return GetFirstExtremumBack_EX(Data, Data.Count - 1, out et, Tolerance);
        }

        /// <summary>
        /// Scans bars startIndex through EndIndex - 1 and records an Extremum at each bar where the
        /// move direction reverses by at least Tolerance. Each entry holds that bar's index, ask,
        /// dt and TickNumber.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Extremum> GetExtrema(List<BaseDataContainer> Data, int startIndex, int EndIndex, double Tolerance)
        {
            List<Extremum> ext_list = new List<Extremum>();
            double first_val = double.MinValue;
            states l_state = states.none, new_state = states.none;
            for (int i = startIndex; i < EndIndex; i++)
            {
                // Null entries, such as the start-bar padding from the *_FilterArray methods, are
                // skipped without touching the reference or the state.
                if (Data[i] == null)
                {
                    continue;
                }

                if (first_val == double.MinValue)
                {
                    first_val = Data[i].ask;
                    continue;
                }
                double curr_val = Data[i].ask;
                double delta = first_val - curr_val;

                // Moves smaller than Tolerance leave the reference unchanged, so slow drift adds
                // up until it crosses Tolerance.
                if (Math.Abs(delta) < Tolerance)
                {
                    continue;
                }

                // delta is reference minus price, so a negative delta (price above reference) is
                // rising: a fall then a rise is a min, a rise then a fall is a max.
                new_state = (delta < 0) ? states.rising : states.faling;

                if (l_state == states.none)
                    l_state = new_state;
                else
                {
                    if ((l_state == states.faling) && (new_state == states.rising))
                    {
                        // The extremum is placed at the bar that confirms the reversal, not at the
                        // turn itself. Example: Tolerance 0.5 and asks 10, 11, 10.8, 10 give
                        // rising at 11, skip 10.8, then a max at index 3 with Val 10.
                        Extremum ext = new Extremum() { Index = i, _et = ExtremType.min, Val = curr_val, _dt = Data[i].dt, TickNumber = Data[i].TickNumber };
                        ext_list.Add(ext);
                    }

                    if ((l_state == states.rising) && (new_state == states.faling))
                    {
                        Extremum ext = new Extremum() { Index = i, _et = ExtremType.max, Val = curr_val, _dt = Data[i].dt, TickNumber = Data[i].TickNumber };
                        ext_list.Add(ext);
                    }

                    first_val = curr_val;
                    l_state = new_state;
                }
            }

            return ext_list;
        }

        /// <summary>
        /// Walks back from startIndex, measuring every ask against the starting ask. It returns the
        /// bar just after the point where the distance from the start stops growing, with et set to
        /// min after a fall or max after a rise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumBack_EX(List<BaseDataContainer> Data, int startIndex, out ExtremType et, double Tolerance)
        {
            // et is min by default, which is its value when -1 is returned.
            et = ExtremType.min;
            double first_val = Data[startIndex].ask;
            states l_state = states.none;
            double prev_delta = 0d;
            for (int i = startIndex; i > -1; i--)
            {

                double curr_val = Data[i].ask;
                // first_val is never updated, so delta is always the distance from the starting
                // bar, not a step-to-step change.
                double delta = curr_val - first_val;
                if (l_state == states.none)
                {
                    if (Math.Abs(delta) > Tolerance)
                    {
                        l_state = (delta < 0) ? states.faling : states.rising;
                        prev_delta = delta;
                        continue;
                    }
                }


                // While no direction is set, prev_delta is 0, so fxd_delta equals |delta|, which
                // is within Tolerance here, and nothing happens.
                double fxd_delta = Math.Abs(Math.Abs(prev_delta) - Math.Abs(delta));
                if (fxd_delta > Tolerance)
                {
                    switch (l_state)
                    {
                        case states.faling:
                            {
                                // Trace with asks 5, 2, 8, 10 (indices 0 to 3), startIndex 3 and
                                // Tolerance 1: i2 gives -2 and sets faling; i1 gives -8, which
                                // moves further down; i0 gives -5, not below -8, so the result is
                                // min at index 1, the ask of 2.
                                if (!(prev_delta > delta))
                                {
                                    et = ExtremType.min;
                                    return i + 1;
                                }
                                prev_delta = delta;
                                break;

                            }
                        case states.rising:
                            {
                                if (!(prev_delta < delta))
                                {
                                    et = ExtremType.max;
                                    return i + 1;
                                }
                                prev_delta = delta;
                                break;
                            }

                    }
                }

            }
            return -1;
        }



        /// <summary>
        /// Searches from the last bar, using the price side chosen by tr_op.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumBack(ExtremType et, TradeOpEx tr_op, List<BaseDataContainer> Data, double Tolerance)
        {
            return GetFirstExtremumBack(et, tr_op, Data, Data.Count - 1, Tolerance);
        }


        /// <summary>
        /// Search ext. back in sequence.
        /// </summary>
        /// <param name="et">Extremum type.</param>
        /// <param name="tr_op">Sequence direction.</param>
        /// <param name="Data">Data.</param>
        /// <param name="Tolerance">Allowed flux.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumBack(ExtremType et, TradeOpEx tr_op, List<BaseDataContainer> Data, int startIndex, double Tolerance)
        {
            // tr_op picks ask for BUY and bid otherwise. startIndex is where the backward walk
            // begins.
            double first_val = (tr_op == TradeOpEx.BUY) ? Data[startIndex].ask : Data[startIndex].bid;
            states l_state = states.none, new_state = states.none;
            for (int i = startIndex; i > -1; i--)
            {

                double curr_val = (tr_op == TradeOpEx.BUY) ? Data[i].ask : Data[i].bid;
                // For positive prices this equals |curr - first|. Steps within Tolerance move the
                // reference along, so only single steps above Tolerance count.
                double delta = Math.Abs(Math.Abs(curr_val) - Math.Abs(first_val));
                if (delta <= Tolerance)
                {
                    first_val = curr_val;
                    continue;
                }

                // Walking backward, rising means the older bar is higher. A max is reported when
                // rising turns to faling, and i + 1 is the bar between the two steps, the local
                // peak.
                new_state = (curr_val > first_val) ? states.rising : states.faling;
                if ((new_state == states.faling) && (l_state == states.rising) && (et == ExtremType.max))
                {
                    return i + 1;
                }
                if ((new_state == states.rising) && (l_state == states.faling) && (et == ExtremType.min))
                {
                    return i + 1;
                }
                l_state = new_state;
                first_val = curr_val;
            }

            return -1;
        }


        /// <summary>
        /// Forward search using ask prices.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumForward(ExtremType et, List<BaseDataContainer> Data, int startIndex, int EndIndex, double Tolerance)
        {
            return GetFirstExtremumForward(et, TradeOpEx.BUY, Data, startIndex, EndIndex, Tolerance);
        }

        /// <summary>
        /// Walks forward from startIndex toward EndIndex - 1, comparing each price with the
        /// previous reference. It returns the bar just before the step that reverses the earlier
        /// direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstExtremumForward(ExtremType et, TradeOpEx tr_op, List<BaseDataContainer> Data, int startIndex, int EndIndex, double Tolerance)
        {
            double first_val = (tr_op == TradeOpEx.BUY) ? Data[startIndex].ask : Data[startIndex].bid;
            states l_state = states.none, new_state = states.none;
            for (int i = startIndex; i < EndIndex; i++)
            {

                double curr_val = (tr_op == TradeOpEx.BUY) ? Data[i].ask : Data[i].bid;
                double delta = Math.Abs(curr_val - first_val);
                // A step exactly equal to Tolerance counts as a move here, whereas the backward
                // search treats it as flat (<=).
                if (delta < Tolerance)
                {
                    first_val = curr_val;
                    continue;
                }

                new_state = (curr_val > first_val) ? states.rising : states.faling;
                if ((new_state == states.faling) && (l_state == states.rising) && (et == ExtremType.max))
                {
                    // i - 1 is the last bar before the opposite move, the turning bar. Example:
                    // Tolerance 0.5 and asks 10, 11, 10 give max at index 1.
                    return i - 1;
                }
                if ((new_state == states.rising) && (l_state == states.faling) && (et == ExtremType.min))
                {
                    return i - 1;
                }
                l_state = new_state;
                first_val = curr_val;
            }

            return -1;
        }


        /// <summary>
        /// Uses the last two trend points, so the list needs at least two entries. y0 and y1 return
        /// their values, and the result is the signed value change scaled by 20000.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double CalcLineStrength(List<SimpleDataContainer> sdc_trends, out double y0, out double y1)
        {
            int last_trend_ind = sdc_trends.Count;
            double x0 = sdc_trends[last_trend_ind - 2].dt.Ticks; y0 = sdc_trends[last_trend_ind - 2].value;
            double x1 = sdc_trends[last_trend_ind - 1].dt.Ticks; y1 = sdc_trends[last_trend_ind - 1].value;
            double value_diff = (y1 - y0); double x_diff = x1 - x0;
            double coef = value_diff / x_diff;
            // coef * x_diff gives back value_diff, so the magnitude depends only on the price
            // change. Example: 1.1000 to 1.1005 gives |0.0005 * 20000| = 10.
            double new_y = (coef * (x_diff));

            new_y = Math.Abs(new_y * 20000d);
            Console.WriteLine("CalcStrengthTrend:" + new_y.ToString("0+E+0"));
            double result;
            // The sign comes from coef. A flat segment, where coef is 0, takes the negative
            // branch.
            if (coef > 0)
            {
                result = new_y;
            }
            else
            {
                result = -new_y;

            }

            return result;

        }




        /// <summary>
        /// Returns the ask range over the middle 90% of the bars, with 5% trimmed from each end by
        /// FindExtrems.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double MeasureAmplitude(List<DataContainer> _data)
        {
            double y_min;
            double y_max;
            double[] prices = new double[_data.Count];
            for (int i = 0; i < _data.Count; i++)
            {

                prices[i] = _data[i].ask;
            }

            FindExtrems(prices, 90, out y_min, out y_max);

            return Math.Abs(y_min - y_max);

        }

        /// <summary>
        /// Pairs each bar indlast with every earlier bar j and measures
        /// GIS.Utility.PerpendicularDistance from the first bar's point against those two points.
        /// Each j whose distance exceeds tolerance is recorded once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DistContainer> FindTrend(List<BaseDataContainer> Data, double tolerance)
        {
            List<DistContainer> dst = new List<DistContainer>();

            Point start = new Point(Data[0].dt.Ticks, Data[0].ask);
            Point end = new Point(0, 0);
            int indlast = 0;
            ArrayList ar = new ArrayList();
            // indlast 0 has no earlier bar, so pairing starts at indlast 1.
            for (; indlast < Data.Count; indlast++)
                for (int j = 0; j < indlast; j++)
                {
                    Point p1 = new Point(Data[indlast].dt.Ticks, Data[indlast].ask);
                    Point p2 = new Point(Data[j].dt.Ticks, Data[j].ask);
                    double previous_distance = GIS.Utility.PerpendicularDistance(start, p1, p2);
                    if (previous_distance <= tolerance)
                        continue;
                    // ArrayList.Contains compares the boxed ints by value, so each index j is
                    // recorded at most once, from the first pair where it passes.
                    if (ar.Contains(j))
                        continue;
                    DistContainer dc = new DistContainer();
                    dc.distance = previous_distance;
                    dc.Index = j;
                    dst.Add(dc);
                    ar.Add(j);
                    // The search ends once more than 200 entries exist, so at most 201 are
                    // returned.
                    if (dst.Count > 200)
                        return dst;

                }
            return dst;
        }

        /// <summary>
        /// Runs TA-Lib parabolic SAR over every bar's high and low and writes each result into that
        /// bar's SarValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Calc_SAR(List<DataContainer> _data)
        {
            int StartIndex = 0;
            int EndIndex = _data.Count - 1;
            double[] high_prices = new double[_data.Count];
            double[] low_prices = new double[_data.Count];
            int counter = 0;
            foreach (var bar in _data)
            {
                high_prices[counter] = bar.high;
                low_prices[counter] = bar.low;
                counter++;

            }

            // These are TA-Lib's acceleration step and its maximum. The small step of 0.001 makes
            // the SAR follow price slowly before it reaches the 0.2 cap.
            double AccelerationFactor = 0.001;
            double MaximumAccelerationFactor = 0.2;
            int outBegIdx;
            int outNBElement;
            double[] dbl_values = new double[_data.Count];
            TicTacTec.TA.Library.Core.RetCode rt = TicTacTec.TA.Library.Core.Sar(StartIndex, EndIndex, high_prices, low_prices, AccelerationFactor, MaximumAccelerationFactor, out outBegIdx, out outNBElement, dbl_values);
            // TA-Lib fills the output array from index 0 starting at bar outBegIdx, so each value
            // goes to that bar and the bars before outBegIdx keep their SarValue.
            for (int i = 0; i < outNBElement; i++)
            {
                _data[outBegIdx + i].SarValue = dbl_values[i];
            }

            return;


        }

    }

}
