/*
 * Represents a straight two-point segment tagged with an integer key and implements
 * ISylarelLineString without holding a geometry object. Length and the reversed segment are
 * computed on first request and then cached in fields. ToGeometry and Crosses build a new
 * LineString from the two coordinates on every call.
 */
using System;
using Sylarel.Topology.Geometries;

namespace BelraVel.Util
{
    /// <summary>
    /// ISylarelLineString implementation mostly used as a cut in line.
    /// </summary>
    [Serializable]
    public class CorridorLineString : ISylarelLineString
    {
        /// <summary>
        /// Always exactly two entries, with the start at index 0 and the end at index 1.
        /// GetCoordinates hands out this array itself, not a copy.
        /// </summary>
        Coordinate[] coords;
        ISylarelLineString reverse;

        /// <summary>
        /// A negative value marks the length as not yet computed. For example, start (0,0) and end
        /// (3,4) give 5 on first access.
        /// </summary>
        double length = -1.0d;

        public CorridorLineString(Coordinate start, Coordinate end, int gisKey)
        {
            GisKey = gisKey;
            coords = new Coordinate[2];
            coords[0] = start;
            coords[1] = end;
        }
        public int GisKey { get; set; }

        public double Length
        {
            get
            {
                if (length < 0)
                {
                    var dx = coords[0].X - coords[1].X;
                    var dy = coords[0].Y - coords[1].Y;
                    length = Math.Sqrt(dx * dx + dy * dy);
                }
                return length;
            }
        }
        public int Count
        {
            get { return 2; }
        }
        public Coordinate[] GetCoordinates()
        {
            return coords;
        }
        public Coordinate GetCoordinateN(int index)
        {
            if (index < 2)
            {
                return coords[index];
            }
            else
            {
                throw new ArgumentOutOfRangeException("Argument index should be less than 2");
            }
        }
        /// <summary>
        /// Built once and reused, so repeated calls return the same instance, and it keeps this
        /// GisKey. Reversing that result again creates a new object rather than returning this one.
        /// </summary>
        public ISylarelLineString Reverse()
        {
            if (reverse == null)
            {
                reverse = new CorridorLineString(coords[1], coords[0], GisKey);
            }
            return reverse;
        }
        /// <summary>
        /// Compares only GisKey, so segments with different coordinates but the same key count as
        /// equal. EqualsExact below compares the actual geometry.
        /// </summary>
        public bool EqualExact(ISylarelLineString arg)
        {
            return GisKey == arg.GisKey;
        }
        public bool EqualsExact(ISylarelLineString arg)
        {
            return arg.ToGeometry().EqualsExact(ToGeometry());
        }
        /// <summary>
        /// Each axis is ordered separately, so the envelope is correct whichever way the segment
        /// points.
        /// </summary>
        public Envelope EnvelopeInternal
        {
            get
            {
                double xMin = 0, yMin = 0, xMax = 0, yMax = 0;
                if (coords[0].X > coords[1].X)
                {
                    xMin = coords[1].X;
                    xMax = coords[0].X;
                }
                else
                {
                    xMin = coords[0].X;
                    xMax = coords[1].X;
                }
                if (coords[0].Y > coords[1].Y)
                {
                    yMin = coords[1].Y;
                    yMax = coords[0].Y;
                }
                else
                {
                    yMin = coords[0].Y;
                    yMax = coords[1].Y;
                }
                return new Envelope(xMin, xMax, yMin, yMax);
            }
        }
        public bool Crosses(Geometry g)
        {
            return new LineString(coords).Crosses(g);
        }
        public Coordinate StartCoordinate
        {
            get { return coords[0]; }
        }
        public Coordinate EndCoordinate
        {
            get { return coords[1]; }
        }
        /// <summary>
        /// Returns the distance from the representative coordinate of g to the nearer endpoint, not
        /// to the segment's interior. For example, endpoint distances of 10 and 4 give 4.
        /// </summary>
        public double Distance(Geometry g)
        {
            var d1 = g.Coordinate.Distance(coords[0]);
            var d2 = g.Coordinate.Distance(coords[1]);
            return d2 < d1 ? d2 : d1;
        }

        public Geometry ToGeometry()
        {
            return new LineString(coords);
        }
    }
}
