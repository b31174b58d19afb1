/*
 * Drives the Cost operator over one shared synthetic world: a 1000 by 1000 terrain that rises 0.05
 * per unit of y, a limit covering all of it and a prohibited square in the middle. Each test feeds
 * lines to Cost, runs it, then checks either the per-line rows of the output table or the failure
 * message, so the world fixes which lines count as valid.
 */
using System.Linq;
using BelraVel.Util;
using Sylarel.Topology.Geometries;
using Xunit;

namespace NcKoridor.Tests
{
    public class CostCalculatorTests
    {
        private static Corridor World(params Geometry[] lines)
        {
            var c = new Corridor();
            // Terrain, limit and prohibited area go to Prepare and the lines to Cost; the grid's
            // 20 cells of 50 span exactly the limit square.
            return c.Input(c.Prepare, Corridor.Terrain, Host.Grid(20, 20, 50, (x, y) => 0.05 * y))
                .Input(c.Prepare, Corridor.Limit, Corridor.Table(Host.Area(0, 0, 1000, 1000)))
                .Input(c.Prepare, Corridor.Prohibited, Corridor.Table(Host.Area(400, 400, 600, 600)))
                .Input(c.Cost, Corridor.Lines, Corridor.Table(lines));
        }

        [Fact]
        public void EachLineIsPricedInARow()
        {
            var c = World(Corridor.Line(100, 100, 200, 100, 300, 100), Corridor.Line(100, 200, 100, 300, 100, 500));
            Assert.True(c.Run(c.Cost).Success);
            var rows = Corridor.Rows(c.Cost.Output.Data);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { 200.0, 300.0 }, rows.Select(r => (double)r["Length"]));
            // The first line runs along y = 100, where the terrain is level, so its total cost
            // equals its length of 200.
            Assert.Equal(200, (double)rows[0]["TotalCost"], 6);
            Assert.Equal(0.05, (double)rows[1]["MaxSlope"], 6);
            // The second line climbs the slope for 300 units, and its expected total is 300 +
            // 300·100·5/20 = 300 + 7500 = 7800.
            Assert.Equal(300 + 300 * 100 * 5 / 20.0, (double)rows[1]["TotalCost"], 4);
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => (int)r["Id"]));
        }

        [Fact]
        public void LinesLeavingTheLimitOrCrossingAProhibitedAreaFailTheRun()
        {
            var outside = World(Corridor.Line(100, 100, 500, 100, 1200, 100));
            var result = outside.Run(outside.Cost);
            Assert.False(result.Success);
            Assert.Equal(Statics.ImproperGeometryMessage, result.Message);

            // The valid first line does not save the run: the second crosses x 400 to 600 at y =
            // 500, straight through the prohibited square.
            var crossing = World(Corridor.Line(100, 100, 200, 100, 300, 100), Corridor.Line(300, 500, 500, 500, 700, 500));
            result = crossing.Run(crossing.Cost);
            Assert.False(result.Success);
            Assert.Equal("Kullanılan geometri(ler) verilen kriterlere uygun değil. Sonuç üretilmeyecek.", result.Message);

            // All three vertices lie inside the prohibited square, so a line fails without
            // crossing the square's edge.
            var inside = World(Corridor.Line(450, 450, 500, 520, 550, 450));
            Assert.Equal(Statics.ImproperGeometryMessage, inside.Run(inside.Cost).Message);
        }

        [Fact]
        public void NoLinesFailTheRun()
        {
            // A point is the only geometry given, so Cost has no line it can price.
            var c = World(new Point(100, 100));
            Assert.Equal("Maliyet hesabı için uygun nesne bulunamadı.", c.Run(c.Cost).Message);
        }
    }
}
