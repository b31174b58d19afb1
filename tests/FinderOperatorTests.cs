/*
 * Runs the Finder operator on small synthetic worlds and checks the routes it writes to a table
 * named RESULTS, one row per route with a POLY geometry, Length, MaxSlope and TotalCost. World
 * gives flat terrain at height 100 inside a 1000-unit limit, so slope adds nothing there and only
 * distance and prohibited areas shape a route. Other tests build their own terrain, specials or
 * cost surface. Settings are put into Finder's variables before Run, and Near allows for routes
 * that do not pass exactly through the input points.
 */
using System.Linq;
using Sylarel.Data;
using Sylarel.Topology.Geometries;
using Xunit;

namespace NcKoridor.Tests
{
    public class FinderOperatorTests
    {
        private static Corridor World(Geometry[] points, params Polygon[] prohibited)
        {
            var c = new Corridor();
            return c.Input(c.Prepare, Corridor.Terrain, Host.Grid(20, 20, 50, (x, y) => 100))
                .Input(c.Prepare, Corridor.Limit, Corridor.Table(Host.Area(0, 0, 1000, 1000)))
                .Input(c.Prepare, Corridor.Prohibited, Corridor.Table(prohibited))
                .Input(c.Finder, Corridor.Points, Corridor.Table(points));
        }

        /// <summary>
        /// A route's vertices, in the order stored in the POLY column.
        /// </summary>
        private static Coordinate[] Route(SylarelRow row) => ((Geometry)row["POLY"]).GetCoordinates();

        /// <summary>Within two grid steps: a route starts one step after its start point.</summary>
        private static bool Near(Coordinate c, double x, double y) => c.Distance(new Coordinate(x, y)) < 15;

        [Fact]
        public void PointsAreVisitedInOrderAsOneRoute()
        {
            var c = World(new Geometry[] { new Point(100, 100), new Point(500, 900), new Point(900, 100) });
            Assert.True(c.Run(c.Finder).Success);
            var table = (SylarelTable)c.Finder.Output.Data;
            Assert.Equal("RESULTS", table.TableName);
            var row = Assert.Single(Corridor.Rows(table));
            var route = Route(row);
            // The points form one route in input order: it starts near the first, ends near the
            // last and passes the middle one.
            Assert.True(Near(route.First(), 100, 100) && Near(route.Last(), 900, 100));
            Assert.Contains(route, p => Near(p, 500, 900));
            // Each leg is √(400² + 800²) ≈ 894.4 in a straight line, so the bounds allow up to 10%
            // more than two straight legs.
            Assert.InRange((double)row["Length"], 2 * 894, 2 * 894 * 1.1);
            Assert.Equal(0, (double)row["MaxSlope"]);
            // On flat terrain the total cost equals the length and the steepest slope is 0.
            Assert.Equal((double)row["Length"], (double)row["TotalCost"], 6);
        }

        [Fact]
        public void FromTheFirstPointEachOtherPointGetsItsRoute()
        {
            var c = World(new Geometry[] { new Point(500, 500), new Point(100, 100), new Point(900, 900) });
            // Mode 1 routes from the first point, here the centre, to each later point instead of
            // chaining them.
            Corridor.Set(c.Finder, "middlePointMode", 1);
            Assert.True(c.Run(c.Finder).Success);
            var routes = Corridor.Rows(c.Finder.Output.Data).Select(Route).ToArray();
            Assert.Equal(2, routes.Length);
            Assert.Contains(routes, r => new[] { r.First(), r.Last() }.Any(p => Near(p, 100, 100)));
            Assert.Contains(routes, r => new[] { r.First(), r.Last() }.Any(p => Near(p, 900, 900)));
            // The direction of a route is not asserted, so both ends of every route are checked.
            Assert.All(routes, r => Assert.Contains(new[] { r.First(), r.Last() }, p => Near(p, 500, 500)));
        }

        [Fact]
        public void EachLineGetsARouteBetweenItsEndsUntilTheInputHoldsPoints()
        {
            // Only each line's end vertices are checked; the first line's middle vertex at (300,
            // 50) is not required on its route.
            var c = World(new Geometry[] { Corridor.Line(100, 100, 300, 50, 900, 100), Corridor.Line(100, 900, 900, 900) });
            Assert.True(c.Run(c.Finder).Success);
            var routes = Corridor.Rows(c.Finder.Output.Data).Select(Route).ToArray();
            Assert.Equal(2, routes.Length);
            Assert.True(Near(routes[0].First(), 100, 100) && Near(routes[0].Last(), 900, 100));
            Assert.True(Near(routes[1].First(), 100, 900) && Near(routes[1].Last(), 900, 900));

            // Replacing the input with three points switches Finder to one chained route.
            c.Input(c.Finder, Corridor.Points, Corridor.Table(new Point(100, 100), new Point(500, 500), new Point(900, 100)));
            Assert.True(c.Run(c.Finder).Success);
            Assert.Single(Corridor.Rows(c.Finder.Output.Data));
        }

        [Fact]
        public void AlternativesComeCheapestFirstAndDiffer()
        {
            // The prohibited block covers x 450 to 550 and y 300 to 700, across the direct path at
            // y = 500.
            var c = World(new Geometry[] { new Point(100, 500), new Point(900, 500) }, Host.Area(450, 300, 550, 700));
            Corridor.Set(c.Finder, "alternativeCount", 2);
            Assert.True(c.Run(c.Finder).Success);
            var rows = Corridor.Rows(c.Finder.Output.Data);
            Assert.Equal(2, rows.Length);
            Assert.True((double)rows[0]["TotalCost"] <= (double)rows[1]["TotalCost"]);
            // Routes are compared as lists of "x,y" text, so they differ if any vertex or the
            // vertex count differs.
            Assert.NotEqual(Route(rows[0]).Select(p => p.X + "," + p.Y), Route(rows[1]).Select(p => p.X + "," + p.Y));
            // The bounds are strict, so a vertex on the block's edge passes.
            Assert.All(rows.SelectMany(Route), p => Assert.False(p.X > 450 && p.X < 550 && p.Y > 300 && p.Y < 700));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RouteCrossesAValleyOnlyByItsBridgeFollowingItsVertices(bool drawnEastToWest)
        {
            var c = new Corridor();
            var bridge = drawnEastToWest ? Corridor.Line(600, 500, 500, 520, 400, 500) : Corridor.Line(400, 500, 500, 520, 600, 500);
            // Height is |x - 500| · 100 / 60 capped at 100, so the valley floor lies at x = 500
            // and its sides reach full height at x = 440 and 560; the bridge line goes to Prepare
            // as a special with the value "3".
            c.Input(c.Prepare, Corridor.Terrain, Host.Grid(20, 20, 50, (x, y) => System.Math.Min(100, System.Math.Abs(x - 500) * 100 / 60)))
                .Input(c.Prepare, Corridor.Specials, Corridor.Table(new Geometry[] { bridge }, "3"))
                .Input(c.Finder, Corridor.Points, Corridor.Table(new Point(200, 200), new Point(800, 200)));
            Assert.True(c.Run(c.Finder).Success);
            var route = Route(Assert.Single(Corridor.Rows(c.Finder.Output.Data)));
            // The route must hold the bridge's middle vertex exactly, and its neighbours are the
            // bridge's ends in travel order, west then east, whichever way the line was drawn.
            int middle = System.Array.FindIndex(route, p => p.X == 500 && p.Y == 520);
            Assert.True(Near(route[middle - 1], 400, 500) && Near(route[middle + 1], 600, 500));
            // Between x 420 and 580 only the bridge vertex at y = 520 is allowed, so the route
            // crosses the valley nowhere else.
            Assert.DoesNotContain(route, p => p.X > 420 && p.X < 580 && p.Y != 520);
        }

        [Fact]
        public void ACostSurfaceWeightedInTheCriteriaSendsTheRouteRoundItsDearBand()
        {
            var c = new Corridor();
            // The dear band has the value 90 where y is between 400 and 600 and x is below 300;
            // everywhere else has 10, the component's min.
            var surface = Host.Grid(10, 10, 100, (x, y) => y > 400 && y < 600 && x < 300 ? 90 : 10);
            var filter = new BelraVel.Util.CorridorFilter();
            var slope = new BelraVel.Cost.SlopeCostComponent();
            slope.ChangeWeight(71);
            filter.AddComponent(slope);
            var other = new BelraVel.Cost.GeoFuncCostComponent(10, 90, surface);
            other.ChangeWeight(29);
            filter.AddComponent(other);
            Corridor.Set(c.Prepare, "criterias", filter.SaveToXML());
            // Terrain is flat, and the direct line from (100, 200) to (100, 900) runs through the
            // band.
            c.Input(c.Prepare, Corridor.Terrain, Host.Grid(40, 40, 25, (x, y) => 100))
                .Input(c.Prepare, Corridor.CostSurface, surface)
                .Input(c.Finder, Corridor.Points, Corridor.Table(new Point(100, 200), new Point(100, 900)));
            var result = c.Run(c.Finder);
            Assert.True(result.Success, result.Message);
            var route = Route(Assert.Single(Corridor.Rows(c.Finder.Output.Data)));
            Assert.True(Near(route.Last(), 100, 900));
            Assert.DoesNotContain(route, p => p.X < 300 && p.Y > 400 && p.Y < 600);
        }

        [Fact]
        public void MissingOrUnusableInputsGiveTheirMessages()
        {
            // An operator run straight from the provider, without the corridor's links, gives the
            // parameter-object message.
            var unlinked = new NCKoridor.Workflow.CorridorAnalysisOperatorProvider().Operators.GetItem(1).Run();
            Assert.Equal("Koridor analizi parametre nesnesi düzgün oluşturulmamış", unlinked.Message);

            var one = World(new Geometry[] { new Point(100, 100) });
            // A single point gives no start and end.
            Assert.Equal("Başlangıç ve bitiş noktaları bulunamıyor.", one.Run(one.Finder).Message);

            // A point mixed with a line cannot be resolved into start and end points.
            var odd = World(new Geometry[] { new Point(100, 100), Corridor.Line(100, 900, 900, 900) });
            Assert.Equal("Başlangıç ve bitiş noktaları çözümlenemiyor.", odd.Run(odd.Finder).Message);

            // The wall runs past the limit at both y ends, so no route from west to east exists.
            var walled = World(new Geometry[] { new Point(100, 500), new Point(900, 500) }, Host.Area(450, -10, 550, 1010));
            var result = walled.Run(walled.Finder);
            Assert.False(result.Success);
            Assert.Equal("Sonuç bulunamadı.", result.Message);
            // In mode 1 the failure names the pair of points; the pattern fixes only leading
            // digits because the reported numbers carry decimals.
            Corridor.Set(walled.Finder, "middlePointMode", 1);
            Assert.Matches("^Başlangıç: Y: 9\\d\\d\\.\\d+, X: 500\\.\\d+ ve Hedef: Y: 1\\d\\d\\.\\d+, X: 500\\.\\d+ için sonuç bulunamadı\\.$",
                walled.Run(walled.Finder).Message);
        }
    }
}
