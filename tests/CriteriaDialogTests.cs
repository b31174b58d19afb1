/*
 * Exercises the modal criteria dialog that Prepare's button opens, running test code from a timer
 * while the dialog's own message loop is active. The dialog's grid has one row per cost component
 * plus a total row. Edits to weight and min/max cells update a warning label and whether OK is
 * enabled, and a normalize button rescales the weights. Pressing OK writes the criteria as XML
 * into Prepare's "criterias" variable, which a CorridorFilter reads back; Cancel leaves that
 * variable as it was.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelraVel.Cost;
using BelraVel.Util;
using NCKoridor.Forms;
using Sylarel.Windows.Forms;
using Sylarel.Workflow.Variables;
using Xunit;

namespace NcKoridor.Tests
{
    public class CriteriaDialogTests
    {
        /// <summary>Clicks the Prepare operator's "Kriterler" button and works the dialog it opens.</summary>
        private static void WithDialog(Corridor c, Action<CriteriaSettingsForm, DataGridView> work)
        {
            Exception failure = null;
            // The timer is started before the button click because the click is expected to block
            // while the dialog is open; the tick then arrives through the dialog's message loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Stopping first makes the work run once, even if it pumps messages long enough
                // for another tick.
                timer.Stop();
                // Single throws unless exactly one criteria dialog is open.
                var form = Application.OpenForms.OfType<CriteriaSettingsForm>().Single();
                try
                {
                    work(form, (DataGridView)form.Controls.Find("dgv_CostComponents", true).Single());
                }
                catch (Exception x)
                {
                    // An exception cannot reach the test from inside the tick, so it is kept and
                    // the dialog closed to let the click return; it is rethrown once the click
                    // returns.
                    failure = x;
                    form.Close();
                }
            };
            timer.Start();
            ((ButtonVariable)c.Prepare.Variables.GetNamedVariables().Single(v => v.Name == "criterias")).PerformClick(0);
            if (failure != null)
                throw new Exception("In the dialog: " + failure.Message, failure);
        }

        private static string Text(Form form, string name) => form.Controls.Find(name, true).Single().Text;

        [Fact]
        public void DialogWarnsAboutTotalsAndMinMaxNormalizesAndStoresTheCriteriaOnOk()
        {
            var c = new Corridor();
            // The surface holds z = x at cell centres 12.5, 37.5, 62.5 and 87.5, and the DİĞER
            // row's min and max come out as 12.5 and 87.5.
            c.Input(c.Prepare, Corridor.CostSurface, Host.Grid(4, 4, 25, (x, y) => x));
            string[] names = null, totals = new string[3], warnings = new string[5], normalized = null;
            bool okAfterEdit = true, okAfterOtherEdit = true, okAfterMinMax = true, okAfterWeightEdit = true;

            WithDialog(c, (form, grid) =>
            {
                var ok = form.Footer[FormFooterPanel.ButtonType.OK];
                names = grid.Rows.Cast<DataGridViewRow>().Select(r => ((string)r.Cells["ComponentName"].Value).Trim()).ToArray();
                // Row 4 is the total row, and it starts at 100.
                totals[0] = (string)grid.Rows[4].Cells["ComponentWeight"].Value;
                Assert.Equal("12.5", grid.Rows[3].Cells["MinValue"].Value);
                Assert.Equal("87.5", grid.Rows[3].Cells["MaxValue"].Value);

                grid.Rows[0].Cells["ComponentWeight"].Value = "30";
                grid.Rows[1].Cells["ComponentWeight"].Value = "20";
                grid.Rows[2].Cells["ComponentWeight"].Value = "20";
                // 30 + 20 + 20 with DİĞER at 0 gives 70, which raises the weight warning and
                // disables OK.
                totals[1] = (string)grid.Rows[4].Cells["ComponentWeight"].Value;
                warnings[0] = Text(form, "lbl_Warning");
                okAfterEdit = ok.Enabled;
                // An edit to a max on another row keeps the weight warning unchanged, checked
                // later by warnings[3] matching warnings[0].
                grid.Rows[1].Cells["MaxValue"].Value = "9000";
                warnings[3] = Text(form, "lbl_Warning");
                okAfterOtherEdit = ok.Enabled;

                ((Button)form.Controls.Find("b_Normalize", true).Single()).PerformClick();
                // The normalize click scales 30, 20, 20, 0 to 42.86, 28.57, 28.57, 0, rounds them
                // down to 42, 28, 28 and gives the missing 2 to the KOT row, so the weights become
                // 42, 30, 28, 0 and total 100.
                normalized = grid.Rows.Cast<DataGridViewRow>().Take(4).Select(r => (string)r.Cells["ComponentWeight"].Value).ToArray();
                warnings[1] = Text(form, "lbl_Warning");

                // A min of 20 on the EĞİM row is not below that row's max, so the min/max warning
                // appears in place of the cleared one.
                grid.Rows[0].Cells["MinValue"].Value = "20";
                warnings[2] = Text(form, "lbl_Warning");
                okAfterMinMax = ok.Enabled;
                // Moving the DİĞER weight away from 0 and back re-checks the weights while the
                // min/max problem remains; the label keeps the min/max warning and OK stays
                // disabled.
                grid.Rows[3].Cells["ComponentWeight"].Value = "1";
                grid.Rows[3].Cells["ComponentWeight"].Value = "0";
                warnings[4] = Text(form, "lbl_Warning");
                okAfterWeightEdit = ok.Enabled;
                // Restoring a valid min clears the last problem, so the OK click stores the
                // criteria.
                grid.Rows[0].Cells["MinValue"].Value = "-20";
                ok.PerformClick();
            });

            Assert.Equal(new[] { "EĞİM", "KOT", "YANAL EĞİM", "DİĞER", "TOPLAM" }, names);
            Assert.Equal(new[] { "100", "70" }, totals.Take(2));
            Assert.StartsWith("Ağırlıklar toplamı 100 olmalıdır.", warnings[0]);
            Assert.False(okAfterEdit);
            Assert.Equal(warnings[0], warnings[3]);
            Assert.False(okAfterOtherEdit);
            Assert.Equal("42", normalized[0]);
            Assert.Equal(100, normalized.Sum(w => double.Parse(w, Statics.UsCulture)), 6);
            Assert.Equal("", warnings[1]);
            Assert.Equal("Minimum değer maksimum değerden küçük olmalıdır.", warnings[2]);
            Assert.False(okAfterMinMax);
            Assert.Equal(warnings[2], warnings[4]);
            Assert.False(okAfterWeightEdit);

            var stored = new CorridorFilter();
            stored.LoadFromXML((string)Corridor.Get(c.Prepare, "criterias"));
            // The weights read back from the stored XML come in row order, and DİĞER is stored as
            // the surface component.
            Assert.Equal(new[] { 42.0, 30, 28, 0 }, Enumerable.Range(0, 4).Select(i => stored.GetComponent(i).Weight));
            Assert.IsType<GeoFuncCostComponent>(stored.GetComponent(3));
        }

        [Fact]
        public void NormalizeKeepsTheWarningWhileTheTotalCannotReach100()
        {
            var c = new Corridor();
            var filter = new CorridorFilter();
            // Only the two slope components are stored, so the dialog shows no KOT row.
            filter.AddComponent(new SlopeCostComponent());
            filter.AddComponent(new LateralSlopeCostComponent());
            Corridor.Set(c.Prepare, "criterias", filter.SaveToXML());
            string[] warnings = new string[2], weights = null;
            bool[] ok = new bool[2];

            WithDialog(c, (form, grid) =>
            {
                var normalize = (Button)form.Controls.Find("b_Normalize", true).Single();
                // With no Elevation row the rounding shortfall has nowhere to go.
                grid.Rows[0].Cells["ComponentWeight"].Value = "30";
                grid.Rows[1].Cells["ComponentWeight"].Value = "40";
                // 30 and 40 normalise to 42.86 and 57.14, rounded down to 42 and 57; the total of
                // 99 keeps the warning and OK stays disabled.
                normalize.PerformClick();
                warnings[0] = Text(form, "lbl_Warning");
                ok[0] = form.Footer[FormFooterPanel.ButtonType.OK].Enabled;
                grid.Rows[0].Cells["ComponentWeight"].Value = "0";
                grid.Rows[1].Cells["ComponentWeight"].Value = "0";
                // Normalising leaves all-zero weights at 0, so the total stays 0 and the warning
                // remains.
                normalize.PerformClick();
                warnings[1] = Text(form, "lbl_Warning");
                ok[1] = form.Footer[FormFooterPanel.ButtonType.OK].Enabled;
                weights = grid.Rows.Cast<DataGridViewRow>().Take(2).Select(r => (string)r.Cells["ComponentWeight"].Value).ToArray();
                // Cancel closes the dialog so the blocked click can return.
                form.Footer[FormFooterPanel.ButtonType.Cancel].PerformClick();
            });

            Assert.All(warnings, w => Assert.StartsWith("Ağırlıklar toplamı 100 olmalıdır.", w));
            Assert.Equal(new[] { false, false }, ok);
            Assert.Equal(new[] { "0", "0" }, weights);
        }

        [Fact]
        public void CancelLeavesTheStoredCriteriaAlone()
        {
            var c = new Corridor();
            WithDialog(c, (form, grid) => form.Footer[FormFooterPanel.ButtonType.Cancel].PerformClick());
            // A new corridor's criteria start as an empty string, and Cancel writes nothing into
            // them.
            Assert.Equal("", Corridor.Get(c.Prepare, "criterias"));
        }
    }
}
