/*
 * Rates a price trend by comparing the latest ask with the ask a given number of periods earlier,
 * using either the list an instance holds or a list passed in.
 */
using System;
using System.Collections.Generic;
using lantavel;

namespace CommonObjects
{
    public class TrendObject
    {

        private List<BaseDataContainer> data;

        public TrendObject(List<BaseDataContainer> Data)
        {

            this.data = Data;

        }

        /// <summary>
        /// The list needs at least Periods_Cnt + 1 points, otherwise the result is none with
        /// Strength -1. Strength is the absolute change per period times 1000: asks of 1.1010 then
        /// 1.1050 over 4 periods give 1.0 and buy. A zero change returns sell.
        /// </summary>
        public states GetTrend(int Periods_Cnt, out double Strength)
        {
            Strength = -1;

            if (this.data.Count - 1 < Periods_Cnt)
            {
                return states.none;
            }
            else
            {


                double lastAsk = this.data[this.data.Count - 1].ask;
                double firstAsk = this.data[this.data.Count - 1 - Periods_Cnt].ask;
                double difference = lastAsk - firstAsk;


                Strength = Math.Abs((difference / Periods_Cnt) * 1000);
                return difference > 0 ? states.buy : states.sell;
            }
        }

        public static states GetTrend(List<BaseDataContainer> Arr, int Periods_Cnt, out double Strength)
        {
            Strength = -1;
            int size = Arr.Count;
            if (size - 1 < Periods_Cnt)
            {
                return states.none;
            }
            else
            {


                double lastAsk = Arr[size - 1].ask;
                double firstAsk = Arr[size - 1 - Periods_Cnt].ask;
                double difference = lastAsk - firstAsk;


                Strength = Math.Abs((difference / Periods_Cnt) * 1000);
                return difference > 0 ? states.buy : states.sell;
            }
        }

    }
}
