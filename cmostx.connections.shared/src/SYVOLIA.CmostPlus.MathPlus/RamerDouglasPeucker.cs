using System;
using System.Collections.Generic;
using System.Linq;

namespace SYVOLIA.CmostPlus.MathPlus
{
    /// <summary>
    /// Ramer-Douglas-Peucker line simplification.
    /// </summary>
    public static class RamerDouglasPeucker
    {
        /// <summary>
        /// Distances are measured after scaling X and Y each to the range 0..1, so epsilon is a
        /// share of the plot size. The first and last points are always kept, in order.
        /// </summary>
        public static DoubleFloatXYPoint[] ReducePoints(DoubleFloatXYPoint[] points, float epsilon)
        {
            if (points.Length < 3) return points;

            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            double spanX = points.Max(p => p.X) - minX, spanY = points.Max(p => p.Y) - minY;
            if (spanX <= 0) spanX = 1;
            if (spanY <= 0) spanY = 1;

            var keep = new bool[points.Length];
            keep[0] = keep[points.Length - 1] = true;
            var ranges = new Stack<(int first, int last)>();
            ranges.Push((0, points.Length - 1));
            while (ranges.Count > 0)
            {
                var (first, last) = ranges.Pop();
                double x1 = (points[first].X - minX) / spanX, y1 = (points[first].Y - minY) / spanY;
                double dx = (points[last].X - minX) / spanX - x1, dy = (points[last].Y - minY) / spanY - y1;
                double length = Math.Sqrt(dx * dx + dy * dy);
                double maxDistance = 0;
                int farthest = -1;
                for (int i = first + 1; i < last; i++)
                {
                    double px = (points[i].X - minX) / spanX - x1, py = (points[i].Y - minY) / spanY - y1;
                    // Perpendicular distance to the chord, or plain distance when the chord has no length.
                    double distance = length > 0 ? Math.Abs(dx * py - dy * px) / length : Math.Sqrt(px * px + py * py);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        farthest = i;
                    }
                }

                if (farthest > 0 && maxDistance > epsilon)
                {
                    keep[farthest] = true;
                    ranges.Push((first, farthest));
                    ranges.Push((farthest, last));
                }
            }

            return points.Where((p, i) => keep[i]).ToArray();
        }
    }
}
