using System;

namespace lantavel
{
    /// <summary>
    /// Channel between a top line (y_top to y1_top) and a bottom line (y_bottom to y1_bottom)
    /// sharing start and end.
    /// </summary>
    public class PriceTunnelObject : DispLine
    {
        public double y_top;
        public double y1_top;

        public double y_bottom;
        public double y1_bottom;

        /// <summary>
        /// Height at the start time only; for slanted lines the height at the end may differ.
        /// </summary>
        public double Amplitude
        {
            get
            {
                return y_top - y_bottom;
            }
        }

        /// <summary>
        /// Anything not inside and not above the top is reported below the bottom, including points
        /// lying exactly on the bottom line.
        /// </summary>
        public Position GetPos(DateTime x, double y)
        {
            bool isTunnel = IsInside(x, y);
            if (isTunnel) { return Position.IsInside; }
            else
            {
                bool isAboveTop = IsAboveTop(x, y);

                if (isAboveTop) { return Position.AboveTopLine; }
                else { return Position.BelowBottomLine; }
            }
        }

        public bool IsAboveTop(DateTime x, double y)
        {
            return IsAbove(x, y, start, y_top, end, y1_top);
        }

        /// <summary>
        /// Shrinks both lines toward the middle by the start-time half-height times (1 -
        /// AmplitudePercent/100). Example: top 110, bottom 90, 50 percent moves them by 5 to 105
        /// and 95; 100 percent leaves the full channel.
        /// </summary>
        public bool IsInside(DateTime x, double y, double AmplitudePercent)
        {
            double dif = (y_top - y_bottom)/2.0;
            dif = dif * (1 - AmplitudePercent / 100.0);
            bool isUp = IsAbove(x, y, start, y_top - dif, end, y1_top - dif);
            bool isDown = IsAbove(x, y, start, y_bottom + dif, end, y1_bottom + dif);
            // Inside means not above the top line and strictly above the bottom line, so a point
            // on the bottom line is excluded.
            return !isUp && isDown;
        }

        public bool IsInside(DateTime x, double y)
        {
            bool isUp = IsAbove(x, y, start, y_top, end, y1_top);
            bool isDown = IsAbove(x, y, start, y_bottom, end, y1_bottom);
            return !isUp && isDown;
        }

        public double distance_to_top(DateTime Point_x, double y)
        {
            double dist = DistanceToLine(Point_x, y, start, y_top, end, y1_top);
            // Absolute value, so the side of the line is lost; use IsAboveTop for that.
            dist = Math.Abs(dist);
            return dist;
        }

        public double distance_to_bottom(DateTime Point_x, double y)
        {
            double dist = DistanceToLine(Point_x, y, start, y_bottom, end, y1_bottom);
            dist = Math.Abs(dist);
            return dist;
        }
    }
}
