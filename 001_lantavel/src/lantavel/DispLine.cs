/*
 * A time-based line with shared geometry helpers. DistanceToLine extends a line through two (time,
 * value) points and measures a point against it. IsAbove turns the sign of that distance into a
 * position test, which the center-line check uses.
 */
using System;

namespace lantavel
{
    public class DispLine : GrControlObject
    {
        public bool Set;
        public DateTime start;
        public DateTime end;
        public double CenterLineY;
        public double CenterLineY1;

        public static double DistanceToLine(DateTime Point_x, double Point_y, DateTime line_start, double LineY_0, DateTime line_end, double LineY_1)
        {
            TimeSpan ts = line_end - line_start;
            double LineToY = ts.TotalSeconds;
            // Time is counted in seconds from line_start; for example, y rising from 10 to 20 over
            // 10 s gives kx=1, and a point 5 s in at y=12 yields 15-12=3, so it is not above.
            double kx = (LineY_1 - LineY_0) / LineToY;
            ts = Point_x - line_start;
            double PointToX = ts.TotalSeconds;
            double yy = LineY_0 + kx * PointToX;
            return yy - Point_y;
        }

        public static bool IsAbove(DateTime Point_x, double Point_y, DateTime line_start, double LineY, DateTime line_end, double LineY1)
        {
            double dist = DistanceToLine(Point_x, Point_y, line_start, LineY, line_end, LineY1);
            // A point exactly on the line gives 0 and counts as not above.
            return dist < 0;
        }

        public bool IsAboveCenterLine(DateTime Point_x, double Point_y)
        {
            // The center line runs from CenterLineY at start to CenterLineY1 at end.
            return IsAbove(Point_x, Point_y, start, CenterLineY, end, CenterLineY1);
        }

    }
}
