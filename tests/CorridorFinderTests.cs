/*
 * Builds a 1000 by 1000 border, a prohibited strip from x 400 to 600 reaching up to y 800,
 * constant-height terrain and a filter priced only by slope. It then asks CorridorFinder for one
 * route from left to right across the strip. With level ground, slope gives no reason to bend, so
 * the route's shape comes from the prohibited area alone and it must pass above y 800.
 */
using System.Linq;
using BelraVel.Com;
using BelraVel.Cost;
using BelraVel.Util;
using Sylarel.Interop.NMath;
using Xunit;

namespace NcKoridor.Tests
{
    public class CorridorFinderTests
    {
        private static CorridorFilter SlopeFilter()
        {
            var filter = new CorridorFilter();
            var slope = new SlopeCostComponent();
            slope.ChangeWeight(100);
            filter.AddComponent(slope);
            return filter;
        }

        [Fact]
        public void FindRouteGoesRoundAProhibitedArea()
        {
            var border = Host.Collection(Host.Area(0, 0, 1000, 1000));
            var prohibited = Host.Collection(Host.Area(400, 0, 600, 800));
            var specials = Host.Collection();
            var constHeights = Host.Collection();
            var terrain = Host.Grid(20, 20, 50, (x, y) => 100);
            var geoFunction = new CorridorGeoFunction(specials, constHeights, border, SlopeFilter(), 1, Resolution.Least, terrain);
            var parameters = new CorridorParameters { AlternativeCount = 1, VariationRatio = 1.1, FavorSpecials = true };

            var routes = new CorridorFinder(Resolution.Least).FindRoute(new Coor(100, 500), new Coor(900, 500), parameters,
                geoFunction, border, terrain, specials, prohibited, constHeights);

            Assert.Equal(1, routes.NumElem);
            var route = new SylarelObjectEx();
            routes.Get(0, ref route);
            var vertices = route.P.GetCoordinates().Select(v => v.C).ToList();
            // Only the vertices are checked: at least one must lie above the strip and none inside
            // it.
            Assert.Contains(vertices, c => c.Y > 800);
            Assert.DoesNotContain(vertices, c => c.X > 400 && c.X < 600 && c.Y < 800);
            // The ends may lie up to 5 units off the requested x of 100 and 900.
            Assert.InRange(vertices.First().X, 95, 105);
            Assert.InRange(vertices.Last().X, 895, 905);
        }
    }
}
