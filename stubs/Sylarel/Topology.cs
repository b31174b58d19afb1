// Stand-in for the Sylarel host SDK: the topology library (Sylarel.Topology, .Geometries), written
// from how NcKoridor calls it. Geometries keep their own coordinates and hand the spatial predicates
// to NetTopologySuite; they convert to and from the host's objects and polys.
using System;
using System.Linq;
using Sylarel.Interop.NMath;
using Nts = NetTopologySuite.Geometries;

namespace Sylarel.Topology
{
    public static class GisHelper
    {
        /// <summary>Metres in one degree of a great circle on the mean earth radius.</summary>
        private const double MetersPerDegree = 6371008.8 * Math.PI / 180;

        public static double DegreeToMeter(double degree)
        {
            return degree * MetersPerDegree;
        }
    }
}

namespace Sylarel.Topology.Geometries
{
    public class Coordinate
    {
        public double X;
        public double Y;
        public double Z;

        public Coordinate(double x, double y, double z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Distance(Coordinate other)
        {
            double dx = X - other.X, dy = Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public bool Equals2D(Coordinate other)
        {
            return X == other.X && Y == other.Y;
        }
    }

    public class Envelope
    {
        public Envelope(double x1, double x2, double y1, double y2)
        {
            MinX = Math.Min(x1, x2);
            MaxX = Math.Max(x1, x2);
            MinY = Math.Min(y1, y2);
            MaxY = Math.Max(y1, y2);
        }

        public double MinX { get; }
        public double MaxX { get; }
        public double MinY { get; }
        public double MaxY { get; }
    }

    public abstract class Geometry
    {
        private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        public abstract Coordinate[] GetCoordinates();

        public Coordinate Coordinate => GetCoordinates().FirstOrDefault();

        public virtual double Length => 0;

        public Envelope EnvelopeInternal
        {
            get
            {
                var c = GetCoordinates();
                return new Envelope(c.Min(p => p.X), c.Max(p => p.X), c.Min(p => p.Y), c.Max(p => p.Y));
            }
        }

        public bool Contains(Geometry other) => ToNts().Contains(other.ToNts());

        public bool Crosses(Geometry other) => ToNts().Crosses(other.ToNts());

        public double Distance(Geometry other) => ToNts().Distance(other.ToNts());

        public bool EqualsExact(Geometry other)
        {
            var a = GetCoordinates();
            var b = other.GetCoordinates();
            return GetType() == other.GetType() && a.Length == b.Length
                   && a.Zip(b, (p, q) => p.Equals2D(q)).All(same => same);
        }

        public override string ToString() => ToNts().AsText();

        internal abstract Nts.Geometry ToNts();

        internal static Nts.Coordinate[] ToNts(Coordinate[] coords)
        {
            return coords.Select(c => (Nts.Coordinate)new Nts.CoordinateZ(c.X, c.Y, c.Z)).ToArray();
        }

        internal static Nts.GeometryFactory NtsFactory => Factory;

        /// <summary>Converts a geometry that NetTopologySuite read, e.g. from WKT.</summary>
        public static Geometry FromNts(Nts.Geometry g)
        {
            Coordinate[] Own(Nts.Coordinate[] cs) => cs.Select(c => new Coordinate(c.X, c.Y, double.IsNaN(c.Z) ? 0 : c.Z)).ToArray();
            switch (g)
            {
                case Nts.Point p:
                    return new Point(p.X, p.Y);
                case Nts.LinearRing r:
                    return new LinearRing(Own(r.Coordinates));
                case Nts.LineString l:
                    return new LineString(Own(l.Coordinates));
                case Nts.Polygon p:
                    return new Polygon(new LinearRing(Own(p.Shell.Coordinates)),
                        p.Holes.Select(h => new LinearRing(Own(h.Coordinates))).ToArray());
                default:
                    throw new NotSupportedException(g.GeometryType);
            }
        }

        public static Geometry FromPolyLine(PPLineType poly)
        {
            return new LineString(poly.GetCoordinates().Select(v => new Coordinate(v.C.X, v.C.Y, v.Z)).ToArray());
        }

        /// <summary>Fills obj with a host object: a point, a two-point line, or a polyline or area
        /// with its poly.</summary>
        public abstract void ToSylarelObject(ref SylarelObjectEx obj);

        internal static PPLineType ToPoly(Coordinate[] coords)
        {
            var poly = new PPLineType();
            foreach (var c in coords)
                poly.Add(c.X, c.Y, (float)c.Z);
            return poly;
        }
    }

    public class Point : Geometry
    {
        private readonly Coordinate coordinate;

        public Point(double x, double y)
        {
            coordinate = new Coordinate(x, y);
        }

        public double X => coordinate.X;
        public double Y => coordinate.Y;

        public override Coordinate[] GetCoordinates() => new[] { coordinate };

        internal override Nts.Geometry ToNts() => NtsFactory.CreatePoint(new Nts.Coordinate(X, Y));

        public override void ToSylarelObject(ref SylarelObjectEx obj)
        {
            obj.O = new SylarelObject(Cases.Point) { P1 = new Coor(X, Y) };
            obj.P = null;
        }
    }

    public class LineString : Geometry
    {
        private readonly Coordinate[] coordinates;

        public LineString(Coordinate[] coordinates)
        {
            this.coordinates = coordinates;
        }

        public override Coordinate[] GetCoordinates() => coordinates;

        public int Count => coordinates.Length;

        public Coordinate GetCoordinateN(int index) => coordinates[index];

        public Coordinate StartCoordinate => coordinates[0];

        public Coordinate EndCoordinate => coordinates[coordinates.Length - 1];

        public override double Length
        {
            get
            {
                double length = 0;
                for (int i = 1; i < coordinates.Length; i++)
                    length += coordinates[i - 1].Distance(coordinates[i]);
                return length;
            }
        }

        public LineString Reverse() => new LineString(coordinates.Reverse().ToArray());

        internal override Nts.Geometry ToNts() => NtsFactory.CreateLineString(ToNts(coordinates));

        public override void ToSylarelObject(ref SylarelObjectEx obj)
        {
            var first = new Coor(coordinates[0].X, coordinates[0].Y);
            if (coordinates.Length == 2)
            {
                obj.O = new SylarelObject(Cases.Line) { P1 = first };
                obj.O.Line.P2 = new Coor(coordinates[1].X, coordinates[1].Y);
                obj.P = null;
                return;
            }
            obj.O = new SylarelObject(Cases.ArcPoly) { P1 = first };
            obj.P = ToPoly(coordinates);
        }
    }

    public class LinearRing : LineString
    {
        public LinearRing(Coordinate[] coordinates) : base(coordinates)
        {
        }

        internal override Nts.Geometry ToNts() => NtsFactory.CreateLinearRing(ToNts(GetCoordinates()));

        public override void ToSylarelObject(ref SylarelObjectEx obj)
        {
            new Polygon(this, new LinearRing[0]).ToSylarelObject(ref obj);
        }
    }

    public class Polygon : Geometry
    {
        public Polygon(LinearRing shell, LinearRing[] holes)
        {
            Shell = shell;
            Holes = holes;
        }

        public LinearRing Shell { get; }
        public LinearRing[] Holes { get; }

        public override Coordinate[] GetCoordinates() => Shell.GetCoordinates();

        internal override Nts.Geometry ToNts() =>
            NtsFactory.CreatePolygon((Nts.LinearRing)Shell.ToNts(), Holes.Select(h => (Nts.LinearRing)h.ToNts()).ToArray());

        public override void ToSylarelObject(ref SylarelObjectEx obj)
        {
            var shell = Shell.GetCoordinates();
            obj.O = new SylarelObject(Cases.PolyCase) { P1 = new Coor(shell[0].X, shell[0].Y) };
            obj.P = ToPoly(shell);
            obj.P.Outs.Add(obj.P);
            foreach (var hole in Holes)
                obj.P.Ins.Add(ToPoly(hole.GetCoordinates()));
        }
    }
}
