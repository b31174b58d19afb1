/*
 * Builds the test harness for the corridor operators. The constructor takes Prepare, Finder and
 * Cost from a new provider and sets Prepare's resolution to 0. It also links Prepare to input 0 of
 * the other two through one shared workflow manager. Inputs are attached by linking data source
 * operators, and variables are read or written by name. The static helpers build in-memory
 * geometry tables with optional cost strings and read rows back from an output table.
 */
using System.Linq;
using NCKoridor.Workflow;
using Sylarel.Data;
using Sylarel.Topology.Geometries;
using Sylarel.Workflow;

namespace NcKoridor.Tests
{
    /// <summary>The three corridor operators, linked Prepare -> Finder and Prepare -> Cost calculator
    /// as the workflow editor links them.</summary>
    internal class Corridor
    {
        /// <summary>
        /// Terrain through Specials are the input slots that the tests link on Prepare; Points and
        /// Lines both take the value 1.
        /// </summary>
        public const int Terrain = 0, CostSurface = 1, Limit = 2, Prohibited = 3, Specials = 4, Points = 1, Lines = 1;
        /// <summary>
        /// One manager is shared by every Corridor instance, so links and runs all go through it.
        /// </summary>
        private static readonly WorkflowManager Manager = SylarelWorkflowFactory._WorkflowManager;

        public readonly CorridorAnalysisOperatorProvider Provider = new CorridorAnalysisOperatorProvider();
        public readonly ISylarelOperator Prepare, Finder, Cost;

        public Corridor()
        {
            Host.Start();
            Prepare = Provider.Operators.GetItem(0);
            Finder = Provider.Operators.GetItem(1);
            Cost = Provider.Operators.GetItem(2);
            // Resolution is set before any run, and the prepare tests expect it to read back as
            // Resolution.Least.
            Set(Prepare, "resolution", 0);
            Manager.Link(Prepare, Finder, 0);
            Manager.Link(Prepare, Cost, 0);
        }

        public Corridor Input(ISylarelOperator op, int index, object data)
        {
            // The lambda hands the captured object to the source each time it is asked. Linking
            // again to the same index is how the tests replace an input, or remove it by passing
            // null.
            Manager.Link(new DataSourceOperator("", "", () => data), op, index);
            return this;
        }

        public static void Set(ISylarelOperator op, string name, object value)
        {
            // Single throws when no variable, or more than one, has the given name.
            op.Variables.GetNamedVariables().Single(v => v.Name == name).Value = value;
        }

        public static object Get(ISylarelOperator op, string name)
        {
            return op.Variables.GetNamedVariables().Single(v => v.Name == name).Value;
        }

        public ISylarelRunResult Run(ISylarelOperator op) => Manager.Run(op);

        /// <summary>A spatial table of geometries, with a Cost column when costs are given.</summary>
        public static SylarelTable Table(Geometry[] rows, params string[] costs)
        {
            var table = SylarelDataProviderFactories.NewMemoryTable("INPUT");
            var geometry = table.NewColumn<IGeometryColumn>("Geometry", SylarelDataType.Geometry);
            table.Columns.Add(geometry);
            // The Cost column is created every time, but it is only added to the table when costs
            // are given.
            var cost = table.NewColumn("Cost", SylarelDataType.String);
            if (costs.Length > 0)
                table.Columns.Add(cost);
            // Costs are indexed by row, so a non-empty costs array needs at least as many entries
            // as there are rows.
            for (int i = 0; i < rows.Length; i++)
            {
                var row = table.NewRow();
                row.SetValue(geometry, rows[i]);
                if (costs.Length > 0)
                    row.SetValue(cost, costs[i]);
                table.Rows.Add(row);
            }
            return table;
        }

        public static SylarelTable Table(params Geometry[] rows) => Table(rows, new string[0]);

        public static LineString Line(params double[] xy) =>
            new LineString(Enumerable.Range(0, xy.Length / 2).Select(i => new Coordinate(xy[2 * i], xy[2 * i + 1])).ToArray());

        /// <summary>The rows of a RESULTS table, as the host reads an operator's output.</summary>
        public static SylarelRow[] Rows(object output)
        {
            var table = (ISpatialTable)output;
            var rows = new System.Collections.Generic.List<SylarelRow>();
            // The table is opened, walked with Next until it ends and then closed, with each
            // Current cast to SylarelRow.
            table.Open();
            while (table.Next())
                rows.Add((SylarelRow)table.Current);
            table.Close();
            return rows.ToArray();
        }
    }
}
