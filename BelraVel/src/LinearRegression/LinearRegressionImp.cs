using System;
using System.Collections.Generic;
using Sylarel.Topology.Geometries;

namespace LinearRegression
{
    /// <summary>
    /// Straightens the collected points: each part becomes the line from its first point to its
    /// last. Where an inner point lies farther than maxDistance from that line the run is split
    /// there and each part is straightened on its own, so the result keeps the first point, the
    /// split points and the last point, and no collected point lies farther than maxDistance from it.
    /// </summary>
    public class LinearRegressionImp : ILinearRegression
    {
        private readonly double maxDistance;
        private readonly List<Coordinate> points = new List<Coordinate>();

        public LinearRegressionImp(double maxDistance)
        {
            this.maxDistance = maxDistance;
        }

        public int Count
        {
            get { return points.Count; }
        }

        public void Add(Coordinate coordinate)
        {
            points.Add(coordinate);
        }

        public void Clear()
        {
            points.Clear();
        }

        public LineString GetResult()
        {
            var result = new List<Coordinate>();
            if (points.Count > 0)
            {
                if (points.Count > 1)
                    Fit(0, points.Count - 1, result);
                result.Add(points[points.Count - 1]);
            }
            return new LineString(result.ToArray());
        }

        /// <summary>
        /// Adds the vertices of points[first..last] to result, leaving out the last one.
        /// </summary>
        private void Fit(int first, int last, List<Coordinate> result)
        {
            int split = FarthestInnerPoint(first, last);
            if (split < 0)
            {
                result.Add(points[first]);
                return;
            }
            Fit(first, split, result);
            Fit(split, last, result);
        }

        /// <summary>
        /// Returns the inner point farthest beyond maxDistance from the line from points[first] to
        /// points[last], or -1.
        /// </summary>
        private int FarthestInnerPoint(int first, int last)
        {
            double mx = points[first].X, my = points[first].Y;
            double dx = points[last].X - mx, dy = points[last].Y - my;
            double length = Math.Sqrt(dx * dx + dy * dy);

            int farthest = -1;
            double farthestDistance = maxDistance;
            for (int i = first + 1; i < last; i++)
            {
                double px = points[i].X - mx, py = points[i].Y - my;
                double distance = length > 0 ? Math.Abs(px * dy - py * dx) / length : Math.Sqrt(px * px + py * py);
                if (distance > farthestDistance)
                {
                    farthestDistance = distance;
                    farthest = i;
                }
            }
            return farthest;
        }
    }
}
