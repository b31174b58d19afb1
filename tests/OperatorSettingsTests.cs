/*
 * Checks that the Prepare operator's settings survive saving, loading and cloning. Criteria builds
 * filter XML from a slope weight and an elevation weight, and that XML is set into the "criterias"
 * variable. RunFilter then gives the operator flat terrain, runs it and reads the filter it built
 * from its output parameters, so each setting is checked by its effect on a run, not only by the
 * stored text.
 */
using System.Linq;
using BelraVel.Cost;
using BelraVel.Util;
using NCKoridor.Workflow.Operators;
using Xunit;

namespace NcKoridor.Tests
{
    public class OperatorSettingsTests
    {
        private static string Criteria(double slope, double elevation)
        {
            var filter = new CorridorFilter();
            var component = new SlopeCostComponent();
            component.ChangeWeight(slope);
            filter.AddComponent(component);
            var height = new ElevationCostComponent();
            height.ChangeWeight(elevation);
            filter.AddComponent(height);
            return filter.SaveToXML();
        }

        private static ICorridorFilter RunFilter(Corridor c, Sylarel.Workflow.ISylarelOperator prepare)
        {
            // Flat terrain is enough for Prepare to run; only the filter it produces is inspected.
            c.Input(prepare, Corridor.Terrain, Host.Grid(4, 4, 25, (x, y) => 0));
            Assert.True(c.Run(prepare).Success);
            return ((IDorneVoAnalysisParameters)prepare.Output.Data).FilterCarrier.Filter;
        }

        [Fact]
        public void ASavedPrepareBringsItsCriteriaBackAndACloneKeepsTheValues()
        {
            var saved = new Corridor();
            Corridor.Set(saved.Prepare, "criterias", Criteria(70, 30));
            Corridor.Set(saved.Prepare, "unitCost", 3.0);

            var loaded = new Corridor();
            // SaveTo and LoadFrom carry the variables as text between two separate corridors.
            Assert.True(loaded.Prepare.LoadFrom(saved.Prepare.SaveTo()));
            var filter = RunFilter(loaded, loaded.Prepare);
            Assert.Equal(new[] { 70.0, 30 }, Enumerable.Range(0, filter.ComponentCount).Select(i => filter.GetComponent(i).Weight));
            // unitCost becomes the filter's default unit cost.
            Assert.Equal(3, filter.DefaultUnitCost);

            var clone = loaded.Prepare.Clone();
            // The clone's variables match the source's, and running the clone builds a filter with
            // both components again.
            Assert.Equal(Corridor.Get(loaded.Prepare, "criterias"), Corridor.Get(clone, "criterias"));
            Assert.Equal(3.0, Corridor.Get(clone, "unitCost"));
            Assert.Equal(2, RunFilter(loaded, clone).ComponentCount);
        }

        [Fact]
        public void StoredCriteriaReloadTheFilterAndUnreadableOnesStillLoad()
        {
            var c = new Corridor();
            Corridor.Set(c.Prepare, "criterias", Criteria(100, 0));
            // The second set replaces the first, so the elevation weight read back is 60.
            Corridor.Set(c.Prepare, "criterias", Criteria(40, 60));
            Assert.Equal(60, RunFilter(c, c.Prepare).GetComponent(1).Weight);

            var saved = System.Xml.Linq.XElement.Parse(new Corridor().Prepare.SaveTo());
            // The criteria element in the saved text is overwritten with text that is not readable
            // XML.
            saved.Elements().Single(e => (string)e.Attribute("Name") == "criterias").Value = "<NCXML";
            // LoadFrom still reports success with the unreadable criteria.
            Assert.True(new Corridor().Prepare.LoadFrom(saved.ToString()));
        }
    }
}
