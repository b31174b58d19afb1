using System;
using System.Collections.Generic;
using Sylarel.Topology.Geometries;

namespace LinearRegression
{
    /// <summary>
    /// Fits a least-squares line through the collected points. Where an inner point lies farther
    /// than maxDistance from the fitted line the run is split there and each part is fitted on its
    /// own, so the result keeps the first point, the split points and the last point.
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
        /// Fits the line through the points' centroid along their principal direction (orthogonal
        /// least squares, so steep runs fit as well as flat ones) and returns the inner point
        /// farthest from it beyond maxDistance, or -1.
        /// </summary>
        private int FarthestInnerPoint(int first, int last)
        {
            int n = last - first + 1;
            if (n < 3)
                return -1;

            double mx = 0, my = 0;
            for (int i = first; i <= last; i++)
            {
                mx += points[i].X;
                my += points[i].Y;
            }
            mx /= n;
            my /= n;

            double sxx = 0, syy = 0, sxy = 0;
            for (int i = first; i <= last; i++)
            {
                double dx = points[i].X - mx, dy = points[i].Y - my;
                sxx += dx * dx;
                syy += dy * dy;
                sxy += dx * dy;
            }
            double angle = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
            double cos = Math.Cos(angle), sin = Math.Sin(angle);

            int farthest = -1;
            double farthestDistance = maxDistance;
            for (int i = first + 1; i < last; i++)
            {
                double distance = Math.Abs((points[i].X - mx) * sin - (points[i].Y - my) * cos);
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
