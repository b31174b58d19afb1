/*
 * Saves a CorridorFilter with SaveToXML and reads it into another filter with LoadFromXML. The
 * tests check that settings and cost components come back, that components already in the
 * receiving filter are replaced, and how weights that fall short of 100 are shared out on load.
 * The last test shows that XML whose NCOwner is another value is ignored as a whole. Component<T>
 * creates a component with new() and then sets its weight through ChangeWeight.
 */
using BelraVel.Cost;
using BelraVel.Util;
using Xunit;

namespace NcKoridor.Tests
{
    public class CorridorFilterTests
    {
        private static T Component<T>(double weight) where T : ICostComponent, new()
        {
            var component = new T();
            component.ChangeWeight(weight);
            return component;
        }

        [Fact]
        public void SavedCriteriaLoadBackWithTheirSettingsAndComponents()
        {
            var filter = new CorridorFilter { DefaultUnitCost = 2.5, FavorSpecials = false, AlternativeCount = 2, UniquenessOfAlternatives = 1.3, Resolution = Resolution.Low };
            var slope = Component<SlopeCostComponent>(60);
            slope.Min = -12.5;
            slope.NormalizationMax = 30;
            filter.AddComponent(slope);
            filter.AddComponent(Component<ElevationCostComponent>(40));
            // Min 5 and Max 90 are given here, as the last assert reads them back; no weight is
            // set on this component.
            filter.AddComponent(new GeoFuncCostComponent(5, 90, null));

            var loaded = new CorridorFilter();
            // This LateralSlope component is gone after loading: the count is 3 and index 0 is the
            // saved slope component, so LoadFromXML replaces components instead of appending.
            loaded.AddComponent(new LateralSlopeCostComponent());
            loaded.LoadFromXML(filter.SaveToXML());

            Assert.Equal(2.5, loaded.DefaultUnitCost);
            Assert.False(loaded.FavorSpecials);
            // AlternativeCount reads back as an unsigned value.
            Assert.Equal(2u, loaded.AlternativeCount);
            Assert.Equal(1.3, loaded.UniquenessOfAlternatives);
            Assert.Equal(Resolution.Low, loaded.Resolution);
            Assert.Equal(3, loaded.ComponentCount);
            var loadedSlope = Assert.IsType<SlopeCostComponent>(loaded.GetComponent(0));
            Assert.Equal(-12.5, loadedSlope.Min);
            Assert.Equal(30, loadedSlope.NormalizationMax);
            Assert.Equal(60, loadedSlope.Weight);
            Assert.Equal(40, Assert.IsType<ElevationCostComponent>(loaded.GetComponent(1)).Weight);
            var geo = Assert.IsType<GeoFuncCostComponent>(loaded.GetComponent(2));
            Assert.Equal(new[] { 5.0, 90.0 }, new[] { geo.Min, geo.Max });
        }

        [Fact]
        public void ShortfallGoesToTerrainComponentsByWeightOrToElevationWhenOnlyLayersWeigh()
        {
            var shared = new CorridorFilter();
            shared.AddComponent(Component<SlopeCostComponent>(30));
            shared.AddComponent(Component<ElevationCostComponent>(10));
            shared.AddComponent(new GeoFuncCostComponent(0, 10, null));
            var loaded = new CorridorFilter();
            loaded.LoadFromXML(shared.SaveToXML());
            // Weights 30 and 10 leave 60 of 100 unassigned. The shortfall is split in their 30:10
            // ratio, giving 30 + 45 = 75 and 10 + 15 = 25, while the geo-function layer keeps 0.
            Assert.Equal(75, loaded.GetComponent(0).Weight, 6);
            Assert.Equal(25, loaded.GetComponent(1).Weight, 6);
            Assert.Equal(0, loaded.GetComponent(2).Weight);

            var layersOnly = new CorridorFilter();
            layersOnly.AddComponent(Component<SlopeCostComponent>(0));
            layersOnly.AddComponent(Component<ElevationCostComponent>(0));
            var layer = new GeoFuncCostComponent(0, 10, null);
            layer.ChangeWeight(70);
            layersOnly.AddComponent(layer);
            // The same filter is loaded again. Slope and elevation are at 0 and the layer at 70,
            // so the whole shortfall of 30 goes to elevation, not to slope and not to the layer.
            loaded.LoadFromXML(layersOnly.SaveToXML());
            Assert.Equal(0, loaded.GetComponent(0).Weight);
            Assert.Equal(30, loaded.GetComponent(1).Weight);
            Assert.Equal(70, loaded.GetComponent(2).Weight);
        }

        [Fact]
        public void CriteriaOfAnotherOwnerLeaveTheFilterAsItIs()
        {
            var filter = new CorridorFilter { DefaultUnitCost = 4 };
            filter.AddComponent(new SlopeCostComponent());
            filter.LoadFromXML("<NCXML NCOwner=\"Other\"><NCData><CorridorConfiguration><UnitCost>9</UnitCost></CorridorConfiguration></NCData></NCXML>");
            // The XML's unit cost of 9 and its empty component list are both ignored: the unit
            // cost stays 4 and the slope component remains.
            Assert.Equal(4, filter.DefaultUnitCost);
            Assert.Equal(1, filter.ComponentCount);
        }
    }
}
