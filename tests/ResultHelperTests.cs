/*
 * Tests the result helpers: two-digit formatting of result rows and numbers, Douglas-Peucker point
 * reduction, the mapping between operations and their captions, the parsing of layer names into a
 * name and a weight, and the text round trip and cost ordering of CompoundResult.
 */
using System.Collections.Generic;
using System.Linq;
using NCKoridor.Tuples;
using NCKoridor.Util;
using NetworkDataStructure;
using Sylarel.Topology.Geometries;
using Xunit;

namespace NcKoridor.Tests
{
    public class ResultHelperTests
    {
        [Fact]
        public void ResultRowsAndNumbersAreFormattedToTwoDigits()
        {
            var compound = new CompoundResult("", "", 1234.5678, 150, 0.04567, 0.123456);
            // The length 1234.5678 rounds to 1234.57. The cost 150 out of a total of 200 gives
            // %75. The slopes 0.04567 and 0.123456 become %4.57 and %12.35.
            Assert.Equal(new object[] { 7, 1234.57, "%75", "%4.57", "%12.35" }, Core.GenerateResultRow(7, compound, 200));
            // Always two decimals, so 4 gives "4.00" and 2.346 rounds to "2.35".
            Assert.Equal(new[] { "3.50", "4.00", "2.35" }, new[] { 3.5, 4, 2.346 }.Select(Core.ConvertToFormattedString));
        }

        [Fact]
        public void DouglasPeuckerKeepsOnlyPointsBeyondEpsilon()
        {
            var points = new List<Coordinate>
            {
                new Coordinate(0, 0), new Coordinate(1, 0.1), new Coordinate(2, -0.1), new Coordinate(3, 5),
                new Coordinate(4, 6), new Coordinate(5, 7)
            };
            // The chord (0,0)-(5,7) is farthest from (2,-0.1), at about 1.69, so that point is
            // kept. On (2,-0.1)-(5,7), the point (3,5) lies about 1.06 away and is kept. The
            // points (1,0.1) at about 0.15 and (4,6), which lies on its chord, are dropped.
            Assert.Equal(new[] { "0,0", "2,-0.1", "3,5", "5,7" }, Core.DPReduce(points, 1).Select(c => c.X + "," + c.Y));
            // With only the first three points, the middle one is about 0.15 off its chord, so
            // just the two ends remain.
            Assert.Equal(2, Core.DPReduce(points.Take(3).ToList(), 1).Count);
        }

        [Fact]
        public void OperationNamesConvertBothWays()
        {
            Assert.Equal("İsim Değiştir", ResultOperation.OpToString(Operation.Rename));
            Assert.Equal(Operation.ChangeColor, ResultOperation.StringToOperation("Renk Değiştir"));
            // Any unknown caption maps to Operation.None.
            Assert.Equal(Operation.None, ResultOperation.StringToOperation("?"));
        }

        [Fact]
        public void LayerNamesGiveTheirNameAndWeight()
        {
            // The expected name is the text between the two leading prefix parts and the trailing
            // number, and the weight is that number.
            var tuple = new NameWeightTuple(3, "KRD_KRI_orman_alani_40");
            Assert.Equal("orman_alani", tuple.Name);
            Assert.Equal(40, tuple.Weight);
            Assert.Equal("orman_alani_40", tuple.ToString());
        }

        [Fact]
        public void CompoundResultsRoundTripTheirTextAndSortByCost()
        {
            var text = new CompoundResult("", "", 12.5, 3, 0.1, 0.4).ToString();
            // The four values are joined with hyphens in the order length, cost, average slope and
            // maximum slope.
            Assert.Equal("12.5-3-0.1-0.4", text);
            var parsed = CompoundResult.FromFormattedString(text);
            Assert.Equal(new[] { 12.5, 3, 0.1, 0.4 }, new[] { parsed.ResultLength, parsed.ResultCost, parsed.AvgSlope, parsed.MaxSlope });
            // Negative values and tiny values must survive parsing, even though the minus sign is
            // the same character as the separator.
            parsed = CompoundResult.FromFormattedString(new CompoundResult("", "", 12.5, -3, 0.00001, -0.4).ToString());
            Assert.Equal(new[] { 12.5, -3, 0.00001, -0.4 }, new[] { parsed.ResultLength, parsed.ResultCost, parsed.AvgSlope, parsed.MaxSlope });
            var results = new List<CompoundResult> { new CompoundResult("", "", 1, 9, 0, 0), new CompoundResult("", "", 2, 4, 0, 0) };
            // Sort orders by cost ascending, so the entry with cost 4 comes first despite its
            // greater length.
            results.Sort();
            Assert.Equal(new[] { 4.0, 9 }, results.Select(r => r.ResultCost));
        }
    }
}
