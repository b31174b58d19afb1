/*
 * Tests the corridor operator provider's catalogue and the prepare operator, which turns linked
 * terrain, limit, prohibited, special and cost-surface inputs into one analysis parameters object.
 * Each test builds its operators through the Corridor helper, links inputs, sets named variables
 * and runs Prepare. It then reads the output's item collections and cost filter. A second run
 * checks that unlinking an input drops what it fed. The last test checks the fallback when the
 * limit is missing and the failure when the terrain is missing too.
 */
using System;
using System.Linq;
using BelraVel.Cost;
using BelraVel.Util;
using NCKoridor.Workflow.Operators;
using Sylarel.Interop.NMath;
using Sylarel.Topology.Geometries;
using Xunit;

namespace NcKoridor.Tests
{
    public class PrepareOperatorTests
    {
        [Fact]
        public void ProviderOffersThreeOperatorsAndTheParametersType()
        {
            var provider = new NCKoridor.Workflow.CorridorAnalysisOperatorProvider();
            Assert.Equal("Koridor Analizi Operatörleri", provider.Caption);
            Assert.Equal("BelraVel.CorridorAnalysisOperatorProvider", provider.GUID);
            // The operator list is read by index from 0 to Count-1, so its order can be compared
            // with the expected GUID order.
            var operators = Enumerable.Range(0, provider.Operators.Count).Select(provider.Operators.GetItem).ToList();
            Assert.Equal(new[] { "BelraVel.PrepareCorridorParametersOperator", "BelraVel.CorridorFinderOperator", "BelraVel.CostCalculatorOperator" },
                operators.Select(o => o.GUID));
            Assert.All(operators, o => Assert.Equal(provider.GUID, o.ProviderGUID));
            // The Finder's caption carries a slash-separated menu path rather than a bare name.
            Assert.Equal("Koridor Analizi/Koridor Bul", operators[1].Style.Caption);
            Assert.Equal(1, provider.DataTypes.Count);
            Assert.Equal("IDorneVoParameters", provider.DataTypes.GetItem(0).GUID);
        }

        /// <summary>
        /// The collection hands items back through a ref parameter, so a fresh object is passed in
        /// to be filled.
        /// </summary>
        private static SylarelObjectEx Item(Sylarel.Interop.NcApi.ISylarelObjectCollection collection, int index)
        {
            var item = new SylarelObjectEx();
            collection.Get(index, ref item);
            return item;
        }

        [Fact]
        public void PrepareBuildsParametersFromTerrainLimitProhibitedAreasSpecialsAndCostSurface()
        {
            var c = new Corridor();
            var terrain = Host.Grid(20, 20, 50, (x, y) => 100);
            var costSurface = Host.Grid(20, 20, 50, (x, y) => x / 10);
            // The prohibited table holds both an area and a line, yet the test below expects only
            // one prohibited area item.
            c.Input(c.Prepare, Corridor.Terrain, terrain)
                .Input(c.Prepare, Corridor.CostSurface, costSurface)
                .Input(c.Prepare, Corridor.Limit, Corridor.Table(Host.Area(0, 0, 1000, 1000)))
                .Input(c.Prepare, Corridor.Prohibited, Corridor.Table(Host.Area(400, 0, 600, 800), Corridor.Line(0, 0, 10, 10)))
                .Input(c.Prepare, Corridor.Specials, Corridor.Table(new Geometry[]
                    { Corridor.Line(101, 102, 301, 104), Corridor.Line(500, 500, 600, 610, 703, 707) }, "250", "-"));
            // The special line costed "-" is expected to come out with this unitCostOzelYapilar
            // value of 7, while the one costed "250" keeps 250.
            Corridor.Set(c.Prepare, "unitCost", 2.0);
            Corridor.Set(c.Prepare, "unitCostOzelYapilar", 7.0);

            Assert.True(c.Run(c.Prepare).Success);
            // Running the same linked operator a second time must succeed as well.
            Assert.True(c.Run(c.Prepare).Success);

            var parameters = (IDorneVoAnalysisParameters)c.Prepare.Output.Data;
            Assert.Same(terrain, parameters.AraziModeli);
            Assert.Equal(1, parameters.BorderItems.NumElem);
            Assert.Equal(1, parameters.ProhibitedAreas.NumElem);
            // No input feeds constant-height items, so that collection stays empty.
            Assert.Equal(0, parameters.ConstHeightItems.NumElem);
            Assert.Equal(2, parameters.SpecialItems.NumElem);
            var bridge = Item(parameters.SpecialItems, 0);
            Assert.Equal(250, bridge.O.Thicknes);
            Assert.Equal(7, Item(parameters.SpecialItems, 1).O.Thicknes);
            // The expected grid step comes from the border's extent and the resolution that
            // Corridor sets to 0, which the filter reports as Resolution.Least.
            double step = CorridorUtil.Instance.ComputeNetworkStep(Item(parameters.BorderItems, 0).P.GetLimits(), Resolution.Least);
            var ends = new[] { bridge.P[0].C, bridge.P[bridge.P.Num - 1].C };
            // Special line ends must be snapped to multiples of the step; with a step of 50, x 301
            // would become 300.
            Assert.All(ends, e => Assert.Equal(Math.Round(e.X / step) * step, e.X, 9));
            Assert.Equal(Math.Round(104 / step) * step, ends[1].Y, 9);

            var filter = parameters.FilterCarrier.Filter;
            // DefaultUnitCost mirrors the unitCost variable set to 2 above.
            Assert.Equal(2, filter.DefaultUnitCost);
            Assert.Equal(Resolution.Least, filter.Resolution);
            // Only GeoFuncCostComponent entries are counted, and the single one must hold the very
            // cost surface object that was linked.
            var surfaces = Enumerable.Range(0, filter.ComponentCount).Select(filter.GetComponent).OfType<GeoFuncCostComponent>().ToList();
            Assert.Single(surfaces);
            Assert.Same(costSurface, surfaces[0].CostGeoFunction);

            // Once the cost surface is unlinked its criterion goes too.
            c.Input(c.Prepare, Corridor.CostSurface, null);
            Assert.True(c.Run(c.Prepare).Success);
            filter = ((IDorneVoAnalysisParameters)c.Prepare.Output.Data).FilterCarrier.Filter;
            Assert.Empty(Enumerable.Range(0, filter.ComponentCount).Select(filter.GetComponent).OfType<GeoFuncCostComponent>());
        }

        [Fact]
        public void WithoutALimitTheTerrainsExtentIsTheLimitAndWithNeitherPrepareFails()
        {
            var c = new Corridor();
            c.Input(c.Prepare, Corridor.Terrain, Host.Grid(8, 4, 50, (x, y) => 0));
            // With no limit linked, the border is expected to match the terrain grid's extent.
            Assert.True(c.Run(c.Prepare).Success);
            var limits = Item(((IDorneVoAnalysisParameters)c.Prepare.Output.Data).BorderItems, 0).P.GetLimits();
            // An 8 by 4 grid with cell size 50 spans 8×50 = 400 by 4×50 = 200 from the origin.
            Assert.Equal(new[] { 0.0, 0, 400, 200 }, new[] { limits.Cll.X, limits.Cll.Y, limits.Cur.X, limits.Cur.Y });

            var bare = new Corridor();
            var result = bare.Run(bare.Prepare);
            Assert.False(result.Success);
            // With neither a terrain nor a limit, Prepare reports this message instead of a
            // result.
            Assert.Equal("Limit hesaplanamıyor.", result.Message);
        }
    }
}
