/*
 * Feeds path analyzers edges one at a time through AddGridElement, closes the graph with
 * DoneAdding, and only then asks GetKShortestPath for alternatives. Each result is read as a list
 * of points and joined into "x,y" strings for comparison. The tests check how an alternative
 * follows from the path before it, that the in-memory and project-database analyzers agree on the
 * same grid, and that database node ids survive past float precision. They also check what comes
 * back for unreachable or identical ends. Tests using DiscUsingAnalyzer first call Host.Start and
 * give Host.Sylarel a fresh, uniquely named temporary project file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
            // The cheapest route costs 1 + 10 = 11 through this edge. The detour via A costs 1 + 1
            // + 11 = 13. The 0.5 edge to D is cheaper than either but leads nowhere.
            analyzer.AddGridElement(1, 0, 3, 0, 10, false);
            analyzer.DoneAdding();

            var paths = analyzer.GetKShortestPath(0, 0, 3, 0, 3, 2).Cast<IList<Point>>()
                .Select(p => string.Join(" ", p.Select(q => q.X + "," + q.Y))).ToList();

            // Paths leave out the start node. The third alternative is the first path again: once
            // the detour's edges are made dearer, the detour is no longer cheapest, so the first
            // path wins again.
            Assert.Equal(new[] { "1,0 3,0", "1,0 2,1 3,0", "1,0 3,0" }, paths);
        }

        [Fact]
        public void TheProjectDatabaseAnalyzerFindsTheSamePathsAsTheInMemoryOne()
        {
            Host.Start();
            Host.Sylarel.ProjectFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ncz");
            var found = new List<string[]>();
            foreach (AnalyzerBase analyzer in new AnalyzerBase[] { new InMemoryAnalyzer(80), new DiscUsingAnalyzer() })
            {
                // A 5 x 5 grid, each way priced apart; the middle column is dear.
                for (uint x = 0; x < 5; x++)
                    for (uint y = 0; y < 5; y++)
                        foreach (var (u, v) in new[] { (x + 1, y), (x, y + 1) })
                            if (u < 5 && v < 5)
                            {
                                // Each edge costs 1 plus ((x·7 + y·13 + u) mod 11) / 10, plus 4 +
                                // y when it touches column 2. For example, x=1, y=2 to u=2 gives 1
                                // + 0.2 + 6 = 7.2, while x=0, y=0 to u=1 gives 1.1.
                                float cost = 1 + (x * 7 + y * 13 + u) % 11 / 10f + (x == 2 || u == 2 ? 4 + y : 0);
                                analyzer.AddGridElement(x, y, u, v, cost, true);
                                // The reverse edge costs 0.05 more, so the two directions of one
                                // link never tie.
                                analyzer.AddGridElement(u, v, x, y, cost + 0.05f, true);
                            }
                analyzer.DoneAdding();
                // Asks for two alternatives from the middle of the left side (0,2) to the middle
                // of the right side (4,2); each must cross the dear column 2.
                found.Add(analyzer.GetKShortestPath(0, 2, 4, 2, 2, 3).Cast<IList<Point>>()
                    .Select(p => string.Join(" ", p.Select(q => q.X + "," + q.Y))).ToArray());
            }
            // The in-memory analyzer must give two different paths, and the database one must give
            // exactly the same strings in the same order.
            Assert.Equal(2, found[0].Length);
            Assert.NotEqual(found[0][0], found[0][1]);
            Assert.Equal(found[0], found[1]);
        }

        [Fact]
        public void ProjectDatabaseKeepsNodeIdsBeyondFloatPrecision()
        {
            Host.Start();
            Host.Sylarel.ProjectFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ncz");
            // Column 1000 numbers its nodes from 17,000,000 on, where a float steps by two.
            var analyzer = new DiscUsingAnalyzer();
            // A float holds every integer only up to 2^24 = 16,777,216. Past that, neighbouring
            // ids round onto one value.
            for (uint y = 0; y < 3; y++)
                analyzer.AddGridElement(1000, y, 1000, y + 1, 1, false);
            analyzer.DoneAdding();
            var path = Assert.Single(analyzer.GetKShortestPath(1000, 0, 1000, 3, 1, 2).Cast<IList<Point>>());
            // Three edges join four nodes, but the expected list has three points because the
            // start node 1000,0 is left out, as in the other tests.
            Assert.Equal(new[] { "1000,1", "1000,2", "1000,3" }, path.Select(q => q.X + "," + q.Y));
        }

        [Fact]
        public void NoPathEndsTheAlternatives()
        {
            var analyzer = new InMemoryAnalyzer(2);
            analyzer.AddGridElement(0, 0, 1, 0, 1, false);
            analyzer.AddGridElement(5, 0, 6, 0, 1, false);
            analyzer.DoneAdding();
            // The two edges are not connected, so there is no path, and the result is empty rather
            // than holding two empty paths.
            Assert.Empty(analyzer.GetKShortestPath(0, 0, 6, 0, 2, 2).Cast<object>());
            // Start and end on one node: each alternative is the empty path.
            Assert.Equal(new[] { 0, 0 }, analyzer.GetKShortestPath(0, 0, 0, 0, 2, 2).Cast<IList<Point>>().Select(p => p.Count));
        }
    }
}
