// Stand-in for the Sylarel host SDK: coordinates, polys and drawing objects (Sylarel.Interop.NMath),
// written from how NcKoridor calls them. Polys hold their vertices and compute limits, area and
// point-in-polygon themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylarel.Topology.Geometries;

namespace Sylarel.Interop.NMath
{
    public struct Coor
    {
        public double X;
        public double Y;

        public Coor(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static readonly Coor Empty = new Coor(double.NaN, double.NaN);

        public bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
    }

    public struct Coor3D
    {
        public Coor C;
        public double Z;

        public Coor3D(double x, double y, double z)
        {
            C = new Coor(x, y);
            Z = z;
        }
    }

    public struct Coor3DVal
    {
        public Coor3D C;
        public double Val;
    }

    /// <summary>A poly vertex.</summary>
    public struct GCoor
    {
        public Coor C;
        public double Z;
    }

    public struct WorldType
    {
        public Coor Cll;
        public Coor Cur;

        public bool IsNull => Cll.IsEmpty || Cur.IsEmpty;
    }

    /// <summary>Line and NC_DIKDORT_LINE name the two-point line kind; ArcPoly, PolyCase and
    /// NC_DIKDORT_GENIS_POLY the polyline kind.</summary>
    public enum Cases
    {
        Point = 1,
        Line = 2,
        NC_DIKDORT_LINE = Line,
        ArcPoly = 7,
        PolyCase = ArcPoly,
        NC_DIKDORT_GENIS_POLY = ArcPoly
    }

    public enum NMSTRING
    {
        NMSTR_NCZFILENAME
    }

    public interface ISylarelComplexPoly
    {
        PolyList Outs { get; }
        PolyList Ins { get; }
    }

    public class PolyList
    {
        private readonly List<PPLineType> items = new List<PPLineType>();

        public int Num => items.Count;

        public PPLineType this[int index] => items[index];

        public void Add(PPLineType poly)
        {
            items.Add(poly.Copy());
        }
    }

    public class PPLineType : ISylarelComplexPoly
    {
        private readonly List<GCoor> vertices = new List<GCoor>();

        public PolyList Outs { get; private set; } = new PolyList();
        public PolyList Ins { get; private set; } = new PolyList();

        public object Name { get; private set; }

        public int Num => vertices.Count;

        public GCoor this[int index]
        {
            get { return vertices[index]; }
            set { vertices[index] = value; }
        }

        public void SetName(string name)
        {
            Name = name;
        }

        public void Add(double x, double y)
        {
            Add(x, y, 0);
        }

        public void Add(double x, double y, float z)
        {
            vertices.Add(new GCoor { C = new Coor(x, y), Z = z });
        }

        public void Add(GCoor coor)
        {
            vertices.Add(coor);
        }

        public GCoor[] GetCoordinates()
        {
            return vertices.ToArray();
        }

        public bool IsClosed => vertices.Count > 3 && vertices[0].C.X == vertices[vertices.Count - 1].C.X
                                                   && vertices[0].C.Y == vertices[vertices.Count - 1].C.Y;

        public void PolyChangeToClosed()
        {
            if (vertices.Count > 0 && !IsClosed)
                vertices.Add(vertices[0]);
        }

        public void CopyFrom(PPLineType other)
        {
            vertices.Clear();
            vertices.AddRange(other.vertices);
            Name = other.Name;
            Outs = new PolyList();
            Ins = new PolyList();
            for (int i = 0; i < other.Outs.Num; i++)
                Outs.Add(other.Outs[i]);
            for (int i = 0; i < other.Ins.Num; i++)
                Ins.Add(other.Ins[i]);
        }

        public PPLineType Copy()
        {
            var copy = new PPLineType();
            copy.CopyFrom(this);
            return copy;
        }

        public WorldType GetLimits()
        {
            if (vertices.Count == 0)
                return new WorldType { Cll = Coor.Empty, Cur = Coor.Empty };
            return new WorldType
            {
                Cll = new Coor(vertices.Min(v => v.C.X), vertices.Min(v => v.C.Y)),
                Cur = new Coor(vertices.Max(v => v.C.X), vertices.Max(v => v.C.Y))
            };
        }

        /// <summary>Signed shoelace area of the vertex ring.</summary>
        public double GetArea()
        {
            double sum = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                var a = vertices[i].C;
                var b = vertices[(i + 1) % vertices.Count].C;
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2;
        }

        /// <summary>True when the point is inside the vertex ring or on its edge; region is 1 on the
        /// edge and 0 otherwise.</summary>
        public bool _InPolygon(ref Coor point, IntPtr reserved, ref int region)
        {
            region = 0;
            bool inside = false;
            int n = vertices.Count;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                var a = vertices[i].C;
                var b = vertices[j].C;
                double cross = (b.X - a.X) * (point.Y - a.Y) - (b.Y - a.Y) * (point.X - a.X);
                if (Math.Abs(cross) < 1e-9 && point.X >= Math.Min(a.X, b.X) && point.X <= Math.Max(a.X, b.X)
                    && point.Y >= Math.Min(a.Y, b.Y) && point.Y <= Math.Max(a.Y, b.Y))
                {
                    region = 1;
                    return true;
                }
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>A closed poly becomes a Polygon (its Ins as holes), any other a LineString.</summary>
        public Geometry ToGeometry()
        {
            var line = Geometry.FromPolyLine(this);
            if (!IsClosed)
                return line;
            var holes = new LinearRing[Ins.Num];
            for (int i = 0; i < Ins.Num; i++)
                holes[i] = new LinearRing(Geometry.FromPolyLine(Ins[i]).GetCoordinates());
            return new Polygon(new LinearRing(line.GetCoordinates()), holes);
        }
    }

    public struct PLineInfo
    {
        public sbyte PBS;
        public string PolyName;
    }

    public struct PointInfo
    {
        public string PName;
    }

    public struct LineInfo
    {
        public Coor P2;
    }

    /// <summary>A drawing object: kind, first point and the attributes NcKoridor stores results in.</summary>
    public class SylarelObject
    {
        public Cases Tag;
        public Coor P1;
        public LineInfo Line;
        public PointInfo Point;
        public PLineInfo PLine;
        public string ObjName = string.Empty;
        public string Cls = string.Empty;
        public float W;
        public double Thicknes;

        public SylarelObject(Cases tag)
        {
            Tag = tag;
        }

        public SylarelObject Copy()
        {
            return (SylarelObject)MemberwiseClone();
        }
    }

    /// <summary>An object with its poly and back reference.</summary>
    public struct SylarelObjectEx : IDisposable
    {
        public SylarelObject O;
        public PPLineType P;
        public NcApi.ISylarel6BackRef BackRef;

        public PPLineType Poly
        {
            get { return P; }
            set { P = value; }
        }

        public bool IsEmpty => O == null;

        public static SylarelObjectEx CreateNew()
        {
            return new SylarelObjectEx { O = new SylarelObject(Cases.PolyCase) };
        }

        public void Dispose()
        {
            O = null;
            P = null;
            BackRef = null;
        }
    }
}
