// Stand-in for TA-Lib's Core (TicTacTec.TA.Library), which no registry serves: only the members
// that Util_Lib calls, each computing its indicator. A function reads inReal up to endIdx, sets
// outBegIdx to the first bar from startIdx on that has enough history, and writes one value per
// bar from there to endIdx into its output arrays from index 0; outNBElement is that count.
using System;

namespace TicTacTec.TA.Library
{
    public static class Core
    {
        public enum RetCode { Success, BadParam, OutOfRangeStartIndex, OutOfRangeEndIndex }

        public enum MAType { Sma, Ema, Wma, Dema, Tema, Trima, Kama, T3 }

        public static RetCode MovingAverage(int startIdx, int endIdx, double[] inReal, int optInTimePeriod, MAType optInMAType,
            out int outBegIdx, out int outNBElement, double[] outReal)
        {
            outBegIdx = outNBElement = 0;
            RetCode rc = Check(startIdx, endIdx, inReal.Length, optInTimePeriod);
            if (rc != RetCode.Success) return rc;
            double[] x = Head(inReal, endIdx);
            double[] ma;
            switch (optInMAType)
            {
                case MAType.Sma: ma = Sma(x, optInTimePeriod); break;
                case MAType.Ema: ma = Ema(x, optInTimePeriod); break;
                case MAType.Wma: ma = Wma(x, optInTimePeriod); break;
                case MAType.Dema: ma = Dema(x, optInTimePeriod); break;
                case MAType.Tema: ma = Tema(x, optInTimePeriod); break;
                case MAType.Trima: ma = Sma(Sma(x, (optInTimePeriod + 1) / 2), optInTimePeriod / 2 + 1); break;
                case MAType.Kama: ma = Kama(x, optInTimePeriod); break;
                case MAType.T3: ma = T3(x, optInTimePeriod); break;
                default: return RetCode.BadParam;
            }
            Output(ma, startIdx, endIdx, out outBegIdx, out outNBElement, outReal);
            return RetCode.Success;
        }

        public static RetCode Ema(int startIdx, int endIdx, double[] inReal, int optInTimePeriod, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            return MovingAverage(startIdx, endIdx, inReal, optInTimePeriod, MAType.Ema, out outBegIdx, out outNBElement, outReal);
        }

        public static RetCode Dema(int startIdx, int endIdx, double[] inReal, int optInTimePeriod, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            return MovingAverage(startIdx, endIdx, inReal, optInTimePeriod, MAType.Dema, out outBegIdx, out outNBElement, outReal);
        }

        public static RetCode Kama(int startIdx, int endIdx, double[] inReal, int optInTimePeriod, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            return MovingAverage(startIdx, endIdx, inReal, optInTimePeriod, MAType.Kama, out outBegIdx, out outNBElement, outReal);
        }

        /// <summary>
        /// MACD line = fast EMA - slow EMA, signal = EMA of the MACD line, histogram = MACD - signal.
        /// All three start at the first bar that has a signal value.
        /// </summary>
        public static RetCode Macd(int startIdx, int endIdx, double[] inReal, int optInFastPeriod, int optInSlowPeriod, int optInSignalPeriod,
            out int outBegIdx, out int outNBElement, double[] outMACD, double[] outMACDSignal, double[] outMACDHist)
        {
            outBegIdx = outNBElement = 0;
            RetCode rc = Check(startIdx, endIdx, inReal.Length, Math.Min(optInFastPeriod, Math.Min(optInSlowPeriod, optInSignalPeriod)));
            if (rc != RetCode.Success) return rc;
            double[] x = Head(inReal, endIdx);
            double[] macd = Combine(Ema(x, optInFastPeriod), 1, Ema(x, optInSlowPeriod), -1);
            double[] signal = Ema(macd, optInSignalPeriod);
            for (int i = 0; i < macd.Length; i++)
                if (double.IsNaN(signal[i])) macd[i] = double.NaN;
            Output(macd, startIdx, endIdx, out outBegIdx, out outNBElement, outMACD);
            Output(signal, startIdx, endIdx, out outBegIdx, out outNBElement, outMACDSignal);
            Output(Combine(macd, 1, signal, -1), startIdx, endIdx, out outBegIdx, out outNBElement, outMACDHist);
            return RetCode.Success;
        }

        /// <summary>
        /// Parabolic SAR. The first trend is up when the second bar's rise in high is at least its
        /// fall in low; output starts at the second bar.
        /// </summary>
        public static RetCode Sar(int startIdx, int endIdx, double[] inHigh, double[] inLow, double optInAcceleration, double optInMaximum,
            out int outBegIdx, out int outNBElement, double[] outReal)
        {
            outBegIdx = outNBElement = 0;
            RetCode rc = Check(startIdx, endIdx, Math.Min(inHigh.Length, inLow.Length), 2);
            if (rc != RetCode.Success) return rc;
            if (optInAcceleration < 0 || optInMaximum < 0) return RetCode.BadParam;
            double[] sars = Nan(endIdx + 1);
            if (endIdx >= 1)
            {
                bool isLong = inHigh[1] - inHigh[0] >= inLow[0] - inLow[1];
                double sar = isLong ? inLow[0] : inHigh[0];
                double ep = isLong ? inHigh[1] : inLow[1];
                double af = optInAcceleration;
                for (int i = 1; i <= endIdx; i++)
                {
                    if (i > 1)
                    {
                        sar += af * (ep - sar);
                        sar = isLong ? Math.Min(sar, Math.Min(inLow[i - 1], inLow[i - 2])) : Math.Max(sar, Math.Max(inHigh[i - 1], inHigh[i - 2]));
                    }
                    if (isLong ? inLow[i] < sar : inHigh[i] > sar)
                    {
                        sar = ep;
                        isLong = !isLong;
                        ep = isLong ? inHigh[i] : inLow[i];
                        af = optInAcceleration;
                    }
                    else if (isLong ? inHigh[i] > ep : inLow[i] < ep)
                    {
                        ep = isLong ? inHigh[i] : inLow[i];
                        af = Math.Min(af + optInAcceleration, optInMaximum);
                    }
                    sars[i] = sar;
                }
            }
            Output(sars, startIdx, endIdx, out outBegIdx, out outNBElement, outReal);
            return RetCode.Success;
        }

        private static RetCode Check(int startIdx, int endIdx, int length, int period)
        {
            if (startIdx < 0) return RetCode.OutOfRangeStartIndex;
            if (endIdx < startIdx || endIdx >= length) return RetCode.OutOfRangeEndIndex;
            if (period < 2) return RetCode.BadParam;
            return RetCode.Success;
        }

        private static double[] Head(double[] x, int endIdx)
        {
            double[] r = new double[endIdx + 1];
            Array.Copy(x, r, r.Length);
            return r;
        }

        private static double[] Nan(int length)
        {
            double[] r = new double[length];
            for (int i = 0; i < length; i++) r[i] = double.NaN;
            return r;
        }

        private static void Output(double[] series, int startIdx, int endIdx, out int outBegIdx, out int outNBElement, double[] outReal)
        {
            outBegIdx = startIdx;
            while (outBegIdx <= endIdx && double.IsNaN(series[outBegIdx])) outBegIdx++;
            outNBElement = endIdx - outBegIdx + 1;
            if (outNBElement <= 0)
            {
                outBegIdx = outNBElement = 0;
                return;
            }
            Array.Copy(series, outBegIdx, outReal, 0, outNBElement);
        }

        private static int FirstValue(double[] x)
        {
            int f = 0;
            while (f < x.Length && double.IsNaN(x[f])) f++;
            return f;
        }

        private static double[] Combine(double[] a, double ka, double[] b, double kb)
        {
            double[] r = new double[a.Length];
            for (int i = 0; i < r.Length; i++) r[i] = ka * a[i] + kb * b[i];
            return r;
        }

        private static double[] Sma(double[] x, int period)
        {
            double[] r = Nan(x.Length);
            double sum = 0;
            for (int i = FirstValue(x), n = 0; i < x.Length; i++, n++)
            {
                sum += x[i];
                if (n >= period) sum -= x[i - period];
                if (n >= period - 1) r[i] = sum / period;
            }
            return r;
        }

        private static double[] Wma(double[] x, int period)
        {
            double[] r = Nan(x.Length);
            double weights = period * (period + 1) / 2.0;
            for (int i = FirstValue(x) + period - 1; i < x.Length; i++)
            {
                double sum = 0;
                for (int k = 0; k < period; k++) sum += x[i - k] * (period - k);
                r[i] = sum / weights;
            }
            return r;
        }

        /// <summary>
        /// Seeded with the mean of the first period values, then weighted by 2 / (period + 1).
        /// </summary>
        private static double[] Ema(double[] x, int period)
        {
            double[] r = Sma(x, period);
            double k = 2.0 / (period + 1);
            for (int i = FirstValue(r) + 1; i < x.Length; i++)
                r[i] = r[i - 1] + k * (x[i] - r[i - 1]);
            return r;
        }

        private static double[] Dema(double[] x, int period)
        {
            double[] e1 = Ema(x, period);
            return Combine(e1, 2, Ema(e1, period), -1);
        }

        private static double[] Tema(double[] x, int period)
        {
            double[] e1 = Ema(x, period);
            double[] e2 = Ema(e1, period);
            return Combine(Combine(e1, 3, e2, -3), 1, Ema(e2, period), 1);
        }

        /// <summary>
        /// Tillson's T3 with a volume factor of 0.7, from six chained EMAs.
        /// </summary>
        private static double[] T3(double[] x, int period)
        {
            const double a = 0.7;
            double[] e3 = Ema(Ema(Ema(x, period), period), period);
            double[] e4 = Ema(e3, period);
            double[] e5 = Ema(e4, period);
            double[] e6 = Ema(e5, period);
            double c1 = -a * a * a, c2 = 3 * a * a + 3 * a * a * a, c3 = -6 * a * a - 3 * a - 3 * a * a * a, c4 = 1 + 3 * a + a * a * a + 3 * a * a;
            return Combine(Combine(e6, c1, e5, c2), 1, Combine(e4, c3, e3, c4), 1);
        }

        /// <summary>
        /// Kaufman's adaptive average: the efficiency ratio over period bars (net move / sum of
        /// moves) blends the smoothing between 2 and 30 bars.
        /// </summary>
        private static double[] Kama(double[] x, int period)
        {
            double[] r = Nan(x.Length);
            double fast = 2.0 / 3, slow = 2.0 / 31;
            int first = FirstValue(x);
            if (first + period >= x.Length) return r;
            double kama = x[first + period - 1];
            for (int i = first + period; i < x.Length; i++)
            {
                double noise = 0;
                for (int k = i - period + 1; k <= i; k++) noise += Math.Abs(x[k] - x[k - 1]);
                double er = noise == 0 ? 0 : Math.Abs(x[i] - x[i - period]) / noise;
                double sc = er * (fast - slow) + slow;
                kama += sc * sc * (x[i] - kama);
                r[i] = kama;
            }
            return r;
        }
    }
}
