using System;
using System.Collections.Generic;

namespace GIS
{
    public class Utility
    {
        /// <summary>
        /// Douglas-Peucker line simplification: keeps the first and last points and, between two
        /// kept points, the point farthest from the line through them while that distance is
        /// above Tolerance. The kept points come back in their original order.
        /// </summary>
        public static List<Point> DouglasPeuckerReduction(List<Point> Points, double Tolerance)
        {
            if (Points == null || Points.Count < 3)
                return Points;

            int first = 0;
            int last = Points.Count - 1;
            List<int> keep = new List<int>() { first, last };
            Reduce(Points, first, last, Tolerance, keep);
            keep.Sort();

            List<Point> result = new List<Point>();
            foreach (int index in keep)
                result.Add(Points[index]);
            return result;
        }

        private static void Reduce(List<Point> Points, int first, int last, double Tolerance, List<int> keep)
        {
            double maxDistance = 0;
            int farthest = 0;
            for (int index = first + 1; index < last; index++)
            {
                double distance = PerpendicularDistance(Points[first], Points[last], Points[index]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    farthest = index;
                }
            }

            if (maxDistance > Tolerance && farthest != 0)
            {
                keep.Add(farthest);
                Reduce(Points, first, farthest, Tolerance, keep);
                Reduce(Points, farthest, last, Tolerance, keep);
            }
        }

        /// <summary>
        /// Distance of Point from the line through Point1 and Point2 (from Point1 when the two
        /// coincide).
        /// </summary>
        public static double PerpendicularDistance(Point Point1, Point Point2, Point Point)
        {
            double dx = Point2.X - Point1.X;
            double dy = Point2.Y - Point1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
                return Math.Sqrt((Point.X - Point1.X) * (Point.X - Point1.X) + (Point.Y - Point1.Y) * (Point.Y - Point1.Y));
            return Math.Abs(dy * (Point.X - Point1.X) - dx * (Point.Y - Point1.Y)) / length;
        }
    }
}
