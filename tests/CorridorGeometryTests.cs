/*
 * Covers the geometric parts of the corridor search: which grid cells CorridorBmpIndex allows, how
 * CorridorGeoFunction prices a whole route and a single network segment, and how
 * CorridorSimplifier thins routes. Poly turns a flat list of x, y pairs into a polyline through
 * Host.Sylarel. GeoFunction builds a geo function over a 1000 by 1000 border on terrain that rises
 * 0.1 in height per unit of x and is flat in y. Slope therefore appears only on routes that move
 * along x.
 */
using System.Linq;
using BelraVel.Com;
using BelraVel.Cost;
using BelraVel.Util;
using Sylarel.Interop.NMath;
using Sylarel.Topology;
using Sylarel.Topology.Geometries;
using Xunit;

namespace NcKoridor.Tests
{
    public class CorridorGeometryTests
    {
        /// <summary>
        /// Values are read in pairs, so an odd count throws at xy[i + 1].
        /// </summary>
        private static PPLineType Poly(params double[] xy)
        {
            var poly = Host.Sylarel.NewPoly();
            for (int i = 0; i < xy.Length; i += 2)
                poly.Add(xy[i], xy[i + 1]);
            return poly;
        }

        [Fact]
        public void BitmapIndexKeepsProhibitedAreasOutAndTheirHolesIn()
        {
            // A square from 400 to 800 with a hole from 500 to 700.
            var area = new Polygon(new LinearRing(Host.Ring(400, 400, 800, 800)), new[] { new LinearRing(Host.Ring(500, 500, 700, 700)) });
            var border = Poly(0, 0, 1000, 0, 1000, 1000, 0, 1000, 0, 0);
            using (var index = new CorridorBmpIndex(border, Host.Collection(area), Resolution.Least))
            {
                double step = CorridorUtil.Instance.ComputeNetworkStep(border.GetLimits(), Resolution.Least);
                // Cell turns a coordinate into a cell index with the network step for Least
                // resolution. The point (200,200) lies outside the area, (450,450) in its solid
                // band and (600,600) in the hole.
                int Cell(double v) => (int)(v / step);
                Assert.True(index.IsAllowed(Cell(200), Cell(200)));
                Assert.False(index.IsAllowed(Cell(450), Cell(450)));
                Assert.True(index.IsAllowed(Cell(600), Cell(600)));
                // Indices below zero or past the border's last cell are reported as not allowed
                // rather than throwing.
                Assert.False(index.IsAllowed(-1, 0));
                Assert.False(index.IsAllowed(Cell(1000) + 1, 0));
            }
        }

        private static CorridorGeoFunction GeoFunction(ICorridorFilter filter, Sylarel.Interop.NcApi.ISylarelObjectCollection specials)
        {
            var terrain = Host.Grid(10, 10, 100, (x, y) => 0.1 * x);
            return new CorridorGeoFunction(specials, Host.Collection(), Host.Collection(Host.Area(0, 0, 1000, 1000)),
                filter, 1, Resolution.Least, terrain);
        }

        [Fact]
        public void RouteCostAddsWeightedSlopeAndSpecialPiecesToTheUnitCost()
        {
            var filter = new CorridorFilter();
            var slope = new SlopeCostComponent();
            slope.ChangeWeight(100);
            filter.AddComponent(slope);
            var bridge = new SylarelObjectEx();
            new LineString(new[] { new Coordinate(300, 100), new Coordinate(300, 200), new Coordinate(300, 300) }).ToSylarelObject(ref bridge);
            bridge.O.Thicknes = 4;
            var specials = Host.Sylarel.NewCollection(0);
            specials.Add(bridge.O, Host.Sylarel.NewBackRef(-1), bridge.P, System.IntPtr.Zero);

            // This 200-unit run along x climbs 0.1 per unit, so both the steepest and the mean
            // slope are 0.1. The expected total of 10,200 is 50 × 200 for the slope part plus 200,
            // one per unit of length.
            var uphill = GeoFunction(filter, specials).Calculate(Poly(100, 100, 300, 100), false);
            Assert.Equal(200, uphill.Length, 6);
            Assert.Equal(0.1, uphill.MaxSlope, 6);
            Assert.Equal(0.1, uphill.AvgSlope, 6);
            Assert.Equal(50 * 200 + 200, uphill.TotalCost, 4);

            // This route runs along y, where the terrain is flat, so it has no slope cost. Of its
            // 300 units, the 200 on the bridge are charged 4 each, matching the bridge's
            // thickness, and only the last 100 count toward Length.
            var alongBridge = GeoFunction(filter, specials).Calculate(Poly(300, 100, 300, 200, 300, 300, 300, 400), false);
            Assert.Equal(100, alongBridge.Length, 6);
            Assert.Equal(4 * 200 + 100, alongBridge.TotalCost, 4);

            // A piece reached from the route, and a second piece ending where it starts.
            specials.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(300, 100, 400, 100), System.IntPtr.Zero);
            // The second piece touches the route only at (300,100) and adds nothing. The cost
            // equals the previous case, with the 100 units before the bridge as the length.
            var ontoBridge = GeoFunction(filter, specials).Calculate(Poly(300, 0, 300, 100, 300, 200, 300, 300), false);
            Assert.Equal(100, ontoBridge.Length, 6);
            Assert.Equal(4 * 200 + 100, ontoBridge.TotalCost, 4);

            // In geographic mode a piece is priced by its length in metres.
            var geographic = GeoFunction(filter, specials).Calculate(Poly(300, 100, 300, 200, 300, 300), true);
            // The route is just the bridge here, so the whole cost is 4 times the bridge's length
            // in metres.
            Assert.Equal(4 * GisHelper.DegreeToMeter(200), geographic.TotalCost, 4);
            // At latitude 60 a degree of longitude spans half the distance it spans at the
            // equator, since cos 60° = 0.5.
            Assert.Equal(GisHelper.DegreeToMeter(1) / 2, CorridorUtil.Instance.CalculateGeographicLength(new Coor(10, 60), new Coor(11, 60)), 4);

            slope.Max = 5;
            // With the slope component's Max lowered to 5, the same uphill route yields null
            // instead of a costed result.
            Assert.Null(GeoFunction(filter, specials).Calculate(Poly(100, 100, 300, 100), false));
        }

        [Fact]
        public void NetworkSegmentsAreFreeOnlyAlongASpecialPiece()
        {
            var filter = new CorridorFilter();
            var elevation = new ElevationCostComponent { Max = 500 };
            elevation.ChangeWeight(40);
            filter.AddComponent(elevation);
            var specials = Host.Sylarel.NewCollection(0);
            specials.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(300, 100, 300, 300), System.IntPtr.Zero);
            specials.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(500, 100, 500, 300), System.IntPtr.Zero);
            var slopes = new System.Collections.Generic.Dictionary<CostComponentSourceType, double>
                { { CostComponentSourceType.Slope, 0 }, { CostComponentSourceType.LateralSlope, 0 } };
            var geo = GeoFunction(filter, specials);

            // Both ends lie on a special piece, but the segment between them follows neither
            // piece, so it is charged its full 200 units of length.
            Assert.Equal(200, geo.Calculate(new Coor3D(300, 100, 0), new Coor3D(500, 100, 0), slopes, false), 6);
            // The start's height of 600 is above the elevation component's Max of 500, and the
            // segment gets -1 instead of a cost.
            Assert.Equal(-1, geo.Calculate(new Coor3D(100, 100, 600), new Coor3D(200, 100, 0), slopes, false));
            // ConvertToString writes y before x, then z.
            Assert.Equal("2,1,3", CorridorUtil.Instance.ConvertToString(new Coor3D(1, 2, 3)));
        }

        [Fact]
        public void SimplifierStraightensRoutesAndKeepsSpecialRunsAsDrawn()
        {
            var specials = Host.Sylarel.NewCollection(0);
            specials.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(1000, 0, 1100, 0), System.IntPtr.Zero);

            // The route zigzags from 0 to 900, then follows the special run from 1000 to 1100,
            // then wiggles slightly up to 1400.
            var route = Poly(0, 0, 100, 20, 200, -20, 300, 20, 400, -20, 500, 20, 600, -20, 700, 20, 800, -20, 900, 0,
                1000, 0, 1100, 0, 1200, 10, 1300, -10, 1400, 0);
            var routes = Host.Sylarel.NewCollection(0);
            routes.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), route, System.IntPtr.Zero);
            // A corner with wiggles of up to 5 units on both legs; it must reduce to its three
            // corner points.
            var corner = Poly(0, 0, 200, 5, 400, -5, 600, 0, 600, 200, 605, 400, 595, 600, 600, 800);
            routes.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), corner, System.IntPtr.Zero);
            // Builds 54 points every 6 units along y 0 up to x 318, then 117 points up x 320 to y
            // 696, then the end at (320, 700). The dense runs must shrink to the corner at (320,
            // 0).
            var ell = Enumerable.Range(0, 54).SelectMany(i => new double[] { i * 6, 0 })
                .Concat(Enumerable.Range(0, 117).SelectMany(i => new double[] { 320, i * 6 })).Concat(new double[] { 320, 700 });
            routes.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(ell.ToArray()), System.IntPtr.Zero);
            routes.Add(Host.Sylarel.NewObject(Cases.PolyCase), Host.Sylarel.NewBackRef(-1), Poly(0, 0, 500, 0, 1000, 0, 1100, 0, 1200, 0), System.IntPtr.Zero);

            var simplified = new CorridorSimplifier(specials).Simplify(routes);

            var result = new SylarelObjectEx();
            simplified.Get(0, ref result);
            var xs = result.P.GetCoordinates().Select(c => c.C.X).ToArray();
            // The zigzag collapses to one leg from 0 to 900. The special run keeps 1000 and 1100
            // with their neighbours 900 and 1200, and 1300 is dropped.
            Assert.Equal(new double[] { 0, 900, 1000, 1100, 1200, 1400 }, xs);
            simplified.Get(1, ref result);
            Assert.Equal(new[] { "0,0", "600,0", "600,800" }, result.P.GetCoordinates().Select(c => c.C.X + "," + c.C.Y));
            simplified.Get(2, ref result);
            Assert.Equal(new[] { "0,0", "320,0", "320,700" }, result.P.GetCoordinates().Select(c => c.C.X + "," + c.C.Y));
            simplified.Get(3, ref result);
            // Every vertex of this straight route comes back, 500 included, though all lie on y =
            // 0.
            Assert.Equal(new double[] { 0, 500, 1000, 1100, 1200 }, result.P.GetCoordinates().Select(c => c.C.X));
        }
    }
}
