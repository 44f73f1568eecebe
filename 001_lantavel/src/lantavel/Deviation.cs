/*
 * Measures how far a price series strays from a straight line that starts at its first value.
 * CalcDeviation walks the points and keeps whichever of each point's two values lies farther from
 * the line, filing it as above or below. It sorts both lists largest-first with OutDataComparer
 * and returns the largest distance as a percentage of the mean of the first and last V1. The
 * one-argument overload supplies fresh lists and discards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace lantavel
{
    public class Deviation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double CalcDeviation(List<ProfitDataTempCont> data, List<OutDataCont> list_points_above, List<OutDataCont> list_points_below)
        {
            // A null series or one with fewer than 10 points returns -1 and adds nothing to the
            // lists.
            if (data == null || data.Count < 10)
                return -1;

            double x_first = 0;
            // The run used for the slope is the data.Count - 1 steps from the first point to the
            // last. With 10 points, a first V1 of 100 and a last V1 of 109, ratio = (109 - 100) / 9
            // = 1, so the line gives 100 at i = 0 and 109 at i = 9.
            double x_last = data.Count - 1;

            double y_first = data[0].V1;
            double y_last = data.Last().V1;

            double ratio = (y_last - y_first) / (x_last - x_first);

            for (int i = 0; i < data.Count; i++)
            {
                double v_calc = y_first + ratio * (x_first + i);
                // V1 is read as the point's high and V2 as its low.
                double v_high = data[i].V1;
                double v_low = data[i].V2;

                double dist_calc_high = Math.Abs(v_calc - v_high);
                double dist_calc_low = Math.Abs(v_calc - v_low);

                OutDataCont DD = new OutDataCont() { Index = i };

                // On a tie, the low value is kept.
                if(dist_calc_high > dist_calc_low)
                {
                    DD.Distance = dist_calc_high;
                    DD.Y_value = v_high;
                }
                else
                {
                    DD.Distance = dist_calc_low;
                    DD.Y_value = v_low;
                }

                // A value exactly on the line counts as below.
                DD.PointAbove = (DD.Y_value > v_calc);
                // The caller's lists are only appended to, never cleared, so entries from an
                // earlier call stay and take part in the sort and the maximum.
                if(DD.PointAbove) 
                    list_points_above.Add(DD);
                else
                    list_points_below.Add(DD);
            }

            OutDataComparer cmp = new OutDataComparer();
            list_points_above.Sort(cmp);
            list_points_below.Sort(cmp);

            // Deviation
            double distance = 0;
            if (list_points_above.Count > 0)
                distance = list_points_above[0].Distance;
            // Both lists are sorted largest-first, so distance ends as the larger of their first
            // entries; for example, above 3 and below 5 gives 5.
            if (list_points_below.Count > 0 && list_points_below[0].Distance > distance)
                distance = list_points_below[0].Distance;
            double middlePointDevation = (data.First().V1 + data.Last().V1) / 2;
            // Continuing the example, a distance of 5 over a midpoint of (100 + 109) / 2 = 104.5
            // gives about 4.78. A zero midpoint makes the double division give infinity or NaN
            // instead of throwing.
            return distance / middlePointDevation * 100;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double CalcDeviation(List<ProfitDataTempCont> data) {
            List<OutDataCont> list_points_above = new List<OutDataCont>();
            List<OutDataCont> list_points_below = new List<OutDataCont>();
                        
            return CalcDeviation(data, list_points_above, list_points_below);
        }
    }

    public class ProfitDataTempCont
    {
        public double V1;
        public DateTime dt1;
        public double V2;
        public DateTime dt2;
    }

    public class OutDataCont
    {
        public int Index;
        public double Distance;

        public double Y_value;
        public bool PointAbove;

        public override string ToString()
        {
            return Distance.ToString();
        }
    }
}
namespace lantavel
{
    class OutDataComparer : System.Collections.Generic.IComparer<OutDataCont>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(OutDataCont x, OutDataCont y)
        {
            // Larger distances compare as smaller, so the sort is descending by Distance and index
            // 0 holds the farthest point.
            if (x.Distance > y.Distance)
                return -1;
            else if (x.Distance < y.Distance)
                return 1;
            else
                return 0;
        }
    }
}
