/*
 * Provides the single host application every test runs in, and builders for the tests' inputs:
 * rectangles, collections of host objects and ESRI ASCII grids written to temporary files. The
 * host is one static instance that the static constructor starts, and Start starts it again
 * whenever another host is current. The assembly attribute turns off parallel test runs, so tests
 * run one at a time against this shared host.
 */
using System;
using System.IO;
using System.Linq;
using Sylarel.GeoFunction;
using Sylarel.Interop;
using Sylarel.Interop.NcApi;
using Sylarel.Interop.NMath;
using Sylarel.Topology.Geometries;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NcKoridor.Tests
{
    /// <summary>The host application the tests run in, and the inputs they build.</summary>
    internal static class Host
    {
        public static readonly HostSylarel Sylarel = new HostSylarel();

        static Host()
        {
            SylarelApplication.Start(Sylarel);
        }

        public static void Start()
        {
            // Current may be null or may hold another host; in either case this host is started
            // again.
            if (SylarelApplication.Current?.Sylarel != Sylarel)
                SylarelApplication.Start(Sylarel);
        }

        /// <summary>
        /// Corners run (x1, y1), (x2, y1), (x2, y2), (x1, y2), and the first is repeated to close
        /// the ring.
        /// </summary>
        public static Coordinate[] Ring(double x1, double y1, double x2, double y2) => new[]
        {
            new Coordinate(x1, y1), new Coordinate(x2, y1), new Coordinate(x2, y2), new Coordinate(x1, y2), new Coordinate(x1, y1)
        };

        /// <summary>A collection of host objects made from geometries, as the operators add them.</summary>
        public static ISylarelObjectCollection Collection(params Geometry[] geometries)
        {
            Start();
            var collection = Sylarel.NewCollection(0);
            foreach (var geometry in geometries)
            {
                var obj = new SylarelObjectEx();
                geometry.ToSylarelObject(ref obj);
                collection.Add(obj.O, Sylarel.NewBackRef(-1), obj.P, IntPtr.Zero);
            }
            return collection;
        }

        public static Polygon Area(double x1, double y1, double x2, double y2) => new Polygon(new LinearRing(Ring(x1, y1, x2, y2)), new LinearRing[0]);

        /// <summary>Writes an ESRI ASCII grid of z(x, y) at cell centres and loads it.</summary>
        public static AsciiGridGeoFunction Grid(int cols, int rows, double cellSize, Func<double, double, double> z)
        {
            var path = Path.GetTempFileName();
            // Rows are written top first, so row r holds y = (rows - r - 0.5) · cellSize: with 20
            // rows of 50, row 0 is at y = 975 and row 19 at y = 25. Values are written in the
            // invariant culture, so the decimal separator is always a dot.
            var lines = new[] { "ncols " + cols, "nrows " + rows, "xllcorner 0", "yllcorner 0", "cellsize " + cellSize, "NODATA_value -9999" }
                .Concat(Enumerable.Range(0, rows).Select(r => string.Join(" ", Enumerable.Range(0, cols)
                    .Select(c => z((c + 0.5) * cellSize, (rows - r - 0.5) * cellSize).ToString(System.Globalization.CultureInfo.InvariantCulture)))));
            File.WriteAllLines(path, lines);
            return new AsciiGridGeoFunction(path);
        }
    }
}
