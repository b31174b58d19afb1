using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelraVel.Analysis;
using Xunit;

namespace NcKoridor.Tests
{
    public class AnalyzerTests
    {
        [Fact]
        public void NextAlternativeAvoidsTheEdgesOfTheLastPathMadeDearer()
        {
            // S(0,0) - M(1,0) - E(3,0) is cheapest; M - A(2,1) - E is the alternative; D(1,5) a dead end.
            var analyzer = new InMemoryAnalyzer(5);
            analyzer.AddGridElement(0, 0, 1, 0, 1, false);
            analyzer.AddGridElement(1, 0, 1, 5, 0.5f, false);
            analyzer.AddGridElement(1, 0, 2, 1, 1, false);
            analyzer.AddGridElement(2, 1, 3, 0, 11, false);
            analyzer.AddGridElement(1, 0, 3, 0, 10, false);
            analyzer.DoneAdding();

            var paths = analyzer.GetKShortestPath(0, 0, 3, 0, 3, 2).Cast<IList<Point>>()
                .Select(p => string.Join(" ", p.Select(q => q.X + "," + q.Y))).ToList();

            Assert.Equal(new[] { "1,0 3,0", "1,0 2,1 3,0", "1,0 3,0" }, paths);
        }

        [Fact]
        public void NoPathEndsTheAlternatives()
        {
            var analyzer = new InMemoryAnalyzer(2);
            analyzer.AddGridElement(0, 0, 1, 0, 1, false);
            analyzer.AddGridElement(5, 0, 6, 0, 1, false);
            analyzer.DoneAdding();
            Assert.Empty(analyzer.GetKShortestPath(0, 0, 6, 0, 2, 2).Cast<object>());
        }
    }
}
