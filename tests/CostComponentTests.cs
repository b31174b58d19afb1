/*
 * Calls the cost components directly, with no operator: normalising a raw value onto a 0 to 100
 * scale, eligibility against Min and Max, weighting through ChangeWeight, the aspect lookup and a
 * grid-backed surface. Each test builds fresh components, so their defaults drive the expected
 * numbers.
 */
using System.Linq;
using BelraVel.Cost;
using Sylarel.Interop.NMath;
using Xunit;

namespace NcKoridor.Tests
{
    public class CostComponentTests
    {
        [Fact]
        public void SlopesNormaliseAsPercentOfTheirRange()
        {
            var slope = new SlopeCostComponent();
            Assert.Equal(50, slope.GetNormalizedCost(0.1), 6);
            // The sign of a slope is dropped, so -0.1 prices the same as 0.1.
            Assert.Equal(50, slope.GetNormalizedCost(-0.1), 6);
            Assert.Equal(50, new LateralSlopeCostComponent().GetNormalizedCost(0.1), 6);

            slope.NormalizationMin = 10;
            slope.NormalizationMax = 30;
            // The 50 fits 0.2 read as 20 percent: (20 - 10) / (30 - 10) × 100 = 50.
            Assert.Equal(50, slope.GetNormalizedCost(0.2), 6);
        }

        [Fact]
        public void ValuesOutsideMinMaxAreIneligibleUnlessTheWeightIsZero()
        {
            var slope = new SlopeCostComponent();
            slope.ChangeWeight(100);
            Assert.True(slope.IsEligibleValue(-0.15));
            Assert.False(slope.IsEligibleValue(0.25));
            slope.ChangeWeight(0);
            // A zero weight makes any value eligible, even one that failed with weight 100.
            Assert.True(slope.IsEligibleValue(0.25));

            var elevation = new ElevationCostComponent { Max = 500, NormalizationMax = 1000 };
            elevation.ChangeWeight(40);
            // Above Max the elevation cost comes back as -1, not as a price of zero.
            Assert.Equal(-1, elevation.GetCost(new Coor3D(0, 0, 600)));
            // The expected value fits 100 on a 0 to 1000 scale normalising to 10, which weight 40
            // scales by 0.4 to 4.
            Assert.Equal(0.4 * 10, elevation.GetCost(new Coor3D(0, 0, 100)), 6);

            var aspect = new GeographicExposureCostComponent { WestCost = 30, NorthEastCost = 5 };
            // Tag 0 costs 0, tag 2 takes WestCost and tag 7 takes NorthEastCost.
            Assert.Equal(new[] { 0.0, 30, 5 }, new[] { 0, 2, 7 }.Select(tag => aspect.GetNormalizedCost(tag)));
        }

        [Fact]
        public void CostSurfaceComponentPricesInsideItsRangeAndNothingOutside()
        {
            var surface = Host.Grid(4, 4, 25, (x, y) => x);
            var component = new GeoFuncCostComponent(0, 200, surface);
            component.ChangeWeight(50);
            Assert.Equal(0.5 * 25, component.GetCost(new Coor3D(50, 50, 0)), 6);
            component.Max = 40;
            // With Max lowered below the surface value at this point the cost is 0, where the
            // elevation component gave -1; a point off the grid also gives 0.
            Assert.Equal(0, component.GetCost(new Coor3D(50, 50, 0)));
            Assert.Equal(0, component.GetCost(new Coor3D(500, 50, 0)));
        }
    }
}
