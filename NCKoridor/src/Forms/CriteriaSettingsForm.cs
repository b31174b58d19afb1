/*
 * Lets the user edit a corridor filter's cost components in a grid. Each component has one row
 * with min and max values, normalization limits and a weight, and a final total row sums the
 * weights. Every cell edit goes through dgv_CostComponents_CellValueChanged. It checks that the
 * weights total 100 and that the edited row's range is valid, and while a check fails it shows
 * lbl_Warning and disables OK. The normalize button rescales the weights to 100 and then reruns
 * those checks. Only OK writes the grid back to the filter, through UpdateFilter; Cancel leaves
 * the filter as it was.
 */
using BelraVel.Cost;
using BelraVel.Cost.Controls;
using BelraVel.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NCKoridor.Forms
{
    internal partial class CriteriaSettingsForm : Sylarel.Windows.Forms.SylarelForm
    {
        /// <summary>
        /// The filter read at construction to fill the grid, and the filter whose components
        /// UpdateFilter changes on OK.
        /// </summary>
        Tuples.IFilterCarrier _filterCarrier;

        /// <summary>
        /// The column renames must come before InitializeComponentEx, because GetTotalWeights,
        /// which it calls, looks up cells by the new names.
        /// </summary>
        public CriteriaSettingsForm(Tuples.IFilterCarrier filterCarrier)
        {
            InitializeComponent();
            BannerLogo = Properties.Resources.SylarelIcon_24x24;
            PrimaryText = MultiLang.ml.ml_string(37,  "Kriter Ayarları");
            SecondaryText = MultiLang.ml.ml_string(123, "Bulunacak yolların sahip olması gereken eğim, yükseklik gibi özelliklerini belirleyin.");
            StoreSettings = true;

            Footer.Buttons = Sylarel.Windows.Forms.FormFooterPanel.FooterButtons.OK_Cancel;
            Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Click += CriteriaSettingsForm_OKClick;
            Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.Cancel].Click += CriteriaSettingsForm_CancelClick;

            ButtonHelpClick += CriteriaSettingsForm_ButtonHelpClick;

            _filterCarrier = filterCarrier;

            dgv_CostComponents.CellValueChanged += dgv_CostComponents_CellValueChanged;
            // Every name lookup in this class uses the names set here, not the designer field
            // names, so a string changed here must change everywhere it is used.
            dgv_CostComponents.Columns[0].Name = "ComponentName";
            dgv_CostComponents.Columns[1].Name = "MinValue";
            dgv_CostComponents.Columns[2].Name = "MaxValue";
            // Columns 3 and 4 take each other's designer names, so code that reads a cell by one
            // of these names gets the other designer column.
            dgv_CostComponents.Columns[3].Name = "NormalizationMax";
            dgv_CostComponents.Columns[4].Name = "NormalizationMin";
            dgv_CostComponents.Columns[5].Name = "ComponentWeight";
            // The cell in this column holds the ICostComponent object. GetTotalWeights skips rows
            // where it is null, Paint skips them, and the header-click handler treats such a row
            // as the total row.
            dgv_CostComponents.Columns[6].Name = "Component";
             
            InitializeComponentEx(_filterCarrier.Filter);
        }

        void CriteriaSettingsForm_OKClick(object sender, EventArgs e)
        {
            // A second guard beside the disabled OK button: nothing is written back while any
            // warning text is showing.
            if (lbl_Warning.Text == String.Empty)
            {
                UpdateFilter();
                Close();
                this.DialogResult = DialogResult.OK;
            }            
        }

        /// <summary>
        /// Nothing is written to the filter, so grid edits are discarded.
        /// </summary>
        void CriteriaSettingsForm_CancelClick(object sender, EventArgs e)
        {
            this.Close();
            this.DialogResult = DialogResult.Cancel;
        }

        void CriteriaSettingsForm_ButtonHelpClick(object sender, EventArgs e)
        {
            NETUtils.HelpManager.HelpJump(NCKoridor.Util.CUtils.GetHelpID("Criterias"), "NcKoridor");
        }
        /// <summary>
        /// Adds one row per filter component, then the total row, and sets the warning, the
        /// normalize button and OK the same way a weight edit does. GetTotalWeights runs before the
        /// total row exists, and it would skip that row anyway.
        /// </summary>
        void InitializeComponentEx(ICorridorFilter corridorFilter)
        {
            for (int i = 0; i < corridorFilter.ComponentCount; i++)
            {
                ICostComponent component = corridorFilter.GetComponent(i);

                dgv_CostComponents.Rows.Add(component.ToDgvRow());
            }
            
            double totalWeights = GetTotalWeights();
            dgv_CostComponents.Rows.Add(CostComponent.GetTotalRow(CorridorUtil.Instance, totalWeights));

            if (Math.Abs(totalWeights - 100) > 1e-5)
            {
                lbl_Warning.Text = MultiLang.ml.ml_string(124, "Ağırlıklar toplamı 100 olmalıdır.") + " " + MultiLang.ml.ml_string(126, "Yuvarlamak için :") + " ";
                b_Normalize.Visible = true;
                Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = false;                
            }
            else
            {
                lbl_Warning.Text = string.Empty;
                b_Normalize.Visible = false;
                Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = true;
            }
        }

        private void dgv_CostComponents_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Weight edits check the total across all rows; any other column checks only the
            // edited row's range.
            string columnName = dgv_CostComponents.Columns[e.ColumnIndex].Name;
            if (columnName == "ComponentWeight")
            {
                double totalWeights = GetTotalWeights();
                if (Math.Abs(totalWeights - 100) > 1e-5)
                {
                    lbl_Warning.Text = MultiLang.ml.ml_string(124, "Ağırlıklar toplamı 100 olmalıdır.") + " " + MultiLang.ml.ml_string(126, "Yuvarlamak için :") + " ";
                    b_Normalize.Visible = true;
                    Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = false;
                }
                else
                {
                    lbl_Warning.Text = String.Empty;
                    b_Normalize.Visible = false;
                    // The loop calls this handler again for each row as a MinValue edit. It stops
                    // at the first row that sets a warning, so that warning stays on screen.
                    Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = true;
                    // The weights are right, but a row whose range is wrong still holds OK back.
                    for (int i = 0; i < dgv_CostComponents.RowCount && lbl_Warning.Text == String.Empty; i++)
                        dgv_CostComponents_CellValueChanged(sender, new DataGridViewCellEventArgs(dgv_CostComponents.Columns["MinValue"].Index, i));
                }

                // The total row is always last, so it is swapped for a new one that carries the
                // new sum.
                dgv_CostComponents.Rows.RemoveAt(dgv_CostComponents.Rows.Count - 1);
                dgv_CostComponents.Rows.Add(CostComponent.GetTotalRow(CorridorUtil.Instance, totalWeights));
 
            }
            else if (columnName != "ComponentImage")
            {
                // If any of the four cells fails to parse with the US culture, the warning and the
                // OK button are left as they were.
                DataGridViewRow row = dgv_CostComponents.Rows[e.RowIndex];
                double minValue, maxValue, normMin, normMax;
                if (double.TryParse(row.Cells["MinValue"].Value as string, NumberStyles.Float, Statics.UsCulture, out minValue) &&
                    double.TryParse(row.Cells["MaxValue"].Value as string, NumberStyles.Float, Statics.UsCulture, out maxValue) &&
                    double.TryParse(row.Cells["NormalizationMax"].Value as string, NumberStyles.Float, Statics.UsCulture, out normMin) &&
                    double.TryParse(row.Cells["NormalizationMin"].Value as string, NumberStyles.Float, Statics.UsCulture, out normMax)
                    )
                {
                    // Equal bounds also fail. For example, min 10 and max 10 show the warning and
                    // disable OK.
                    if (minValue >= maxValue)
                    {
                        lbl_Warning.Text = MultiLang.ml.ml_string(76, "Minimum değer maksimum değerden küçük olmalıdır.");
                        Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = false;
                        return;
                    }
                    else if (normMax < maxValue || normMin > minValue)
                    {
                        // Normalization limits must enclose the value range, e.g. min 0, max 30
                        // needs normMin <= 0 and normMax >= 30; limits entered the wrong way
                        // round never do.
                        if (normMax > minValue || normMin < maxValue || normMax < normMin)
                        {
                            lbl_Warning.Text = MultiLang.ml.ml_string(77, "Normalizasyon değerleri minimum maksimum değerlerini kapsamalıdır.");
                            Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = false;
                            return;
                        }
                        // A valid range clears the warning only while the weights total 100.
                        else if (Math.Abs(GetTotalWeights() - 100) <= 1e-5)
                        {
                            lbl_Warning.Text = string.Empty;
                            Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = true;
                        }
                    }
                    else if (Math.Abs(GetTotalWeights() - 100) <= 1e-5)
                    {
                        lbl_Warning.Text = string.Empty;
                        Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = true;
                    }                   
                }
            }
        }
      
        /// <summary>
        /// Sums the parsed weights of component rows only. A weight that does not parse counts as
        /// zero, so 40, 30 and "abc" give 70.
        /// </summary>
        double GetTotalWeights()
        {
            double totalWeights = 0;
            foreach (DataGridViewRow row in dgv_CostComponents.Rows)
            {
                if (row.Cells["Component"].Value != null)
                {
                    double weight;
                    if (double.TryParse(row.Cells["ComponentWeight"].Value as string, NumberStyles.Float, Statics.UsCulture, out weight))
                    {
                        totalWeights += weight;
                    }
                }
            }

            return totalWeights;
        }

        /// <summary>
        /// Applies each row whose five cells all parse to the ICostComponent held in that row; a
        /// row that fails to parse leaves its component unchanged.
        /// </summary>
        void UpdateFilter()
        {
            ICorridorFilter corridorFilter = _filterCarrier.Filter;
            double totalWeight = 0;

            foreach (DataGridViewRow row in dgv_CostComponents.Rows)
            {
                ICostComponent component = row.Cells["Component"].Value as ICostComponent;
                double minValue, maxValue, normMax, normMin, weight;
                if (double.TryParse(row.Cells["MinValue"].Value as string, NumberStyles.Float, Statics.UsCulture, out minValue) &&
                   double.TryParse(row.Cells["MaxValue"].Value as string, NumberStyles.Float, Statics.UsCulture, out maxValue) &&
                   double.TryParse(row.Cells["NormalizationMax"].Value as string, NumberStyles.Float, Statics.UsCulture, out normMin) &&
                   double.TryParse(row.Cells["NormalizationMin"].Value as string, NumberStyles.Float, Statics.UsCulture, out normMax) &&
                   double.TryParse(row.Cells["ComponentWeight"].Value as string, NumberStyles.Float, Statics.UsCulture, out weight)
                   )
                {
                    component.Min = minValue;
                    component.Max = maxValue;
                    // Columns 3 and 4 carry each other's names (see the constructor), so the
                    // "NormalizationMax" cell holds the minimum.
                    component.NormalizationMin = normMin;
                    component.NormalizationMax = normMax;

                    weight = Math.Floor(weight); //floor of all weights to eliminate total over 100 cases (elevation was either losing - or winnig + 1 )
                    // For example, 33.4, 33.3 and 33.3 floor to 33 each, which gives a total of
                    // 99.
                    totalWeight += weight;
                    component.ChangeWeight(weight);
                }
            }

            // The shortfall from flooring goes to the first Elevation component. With none, the
            // filter keeps a total below 100.
            if (totalWeight < 100)
            {
                for (int i = 0; i < corridorFilter.ComponentCount; i++)
                {
                    ICostComponent component = corridorFilter.GetComponent(i);
                    if (component.SourceType == CostComponentSourceType.Elevation)
                    {
                        // For example, a floored total of 98 with an Elevation weight of 20 makes
                        // that weight 22.
                        component.ChangeWeight(component.Weight + 100 - totalWeight);
                        break;
                    }
                }               
            }

        }

        /// <summary>
        /// Draws each component's 22x22 icon at the left edge of the ComponentName cell. The total
        /// row has no component and gets no icon.
        /// </summary>
        private void dgv_CostComponents_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rect = dgv_CostComponents.GetColumnDisplayRectangle(dgv_CostComponents.Columns["ComponentName"].Index, true);
            int x = rect.X;

            for (int i = 0; i < dgv_CostComponents.RowCount; i++)
            {
                ICostComponent component = dgv_CostComponents["Component", i].Value as ICostComponent;
                if (component == null)
                {
                    continue;
                }

                rect = dgv_CostComponents.GetRowDisplayRectangle(i, true);
                Rectangle newRectang = new Rectangle(x, rect.Y, 22, 22);

                string rowValue = dgv_CostComponents["ComponentName", i].Value as string;
                // The name is padded with eight spaces only once, so the text clears the icon.
                // Setting the value raises CellValueChanged, which runs the range check for that
                // row.
                if (rowValue[0] != ' ')
                {
                    dgv_CostComponents["ComponentName", i].Value = "        " + rowValue;
                }
                
                e.Graphics.DrawImage(component.GetIcon(), newRectang);
            }
        }

        /// <summary>
        /// After a header click sorts the grid, the first row with no component, the total row, is
        /// removed and added again so it sits last.
        /// </summary>
        private void dgv_CostComponents_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            for (int i = 0; i < dgv_CostComponents.RowCount; i++)
            {
                DataGridViewRow row = dgv_CostComponents.Rows[i];
                if (row.Cells["Component"].Value == null)
                {
                    dgv_CostComponents.Rows.RemoveAt(i);
                    dgv_CostComponents.Rows.Add(row);
                    break;
                }
            }
        }

        private void b_Normalize_Click(object sender, EventArgs e)
        {
            //Regulariation
            double totalWeight = GetTotalWeights();
            // Scales every weight so the sum becomes 100, e.g. total 80 gives multi 1.25 and 40
            // becomes 50. A zero total cannot be scaled, so the weights and the warning stay.
            if (totalWeight == 0)
                return;
            double multi = 100 / totalWeight;
            totalWeight = 0;  
            
            // The last row is taken to be the total row and is skipped. A row whose weight does
            // not parse keeps its value and is not counted in the new total.
            for (int i = 0; i < dgv_CostComponents.RowCount; i++ )
            {
                if (i != dgv_CostComponents.RowCount - 1)
                {
                    DataGridViewRow row = dgv_CostComponents.Rows[i];
                    ICostComponent component = row.Cells["Component"].Value as ICostComponent;
                    double weight;
                    if (double.TryParse(row.Cells["ComponentWeight"].Value as string, NumberStyles.Float, Statics.UsCulture, out weight))
                    {
                        double newWeight = weight * multi;
                        if (component.SourceType == CostComponentSourceType.Slope)
                        {
                            // Only the Slope weight is floored, so the others keep fractions and
                            // any remainder goes to Elevation below.
                            newWeight = Math.Floor(newWeight);
                        }

                        totalWeight += newWeight;
                        row.Cells["ComponentWeight"].Value = newWeight.ToString(Statics.UsCulture);
                    }
                }                
            }

            // For example, Slope 30 and Elevation 50 give a multiplier of 1.25, so Slope becomes
            // 37 and Elevation 62.5. The total is 99.5, so Elevation gets 0.5 more and becomes 63.
            if (Math.Abs(totalWeight - 100) > 1e-5)
            {
      
                for (int i = 0; i < dgv_CostComponents.RowCount; i++)
                {
                    // Skips the total row; without an Elevation row the total stays below 100.
                    if (i != dgv_CostComponents.RowCount - 1)
                    {
                        DataGridViewRow row = dgv_CostComponents.Rows[i];
                        ICostComponent component = row.Cells["Component"].Value as ICostComponent;
                        if (component.SourceType == CostComponentSourceType.Elevation)
                        {
                            double weight;
                            if (double.TryParse(row.Cells["ComponentWeight"].Value as string, NumberStyles.Float, Statics.UsCulture, out weight))
                            {                                
                                // Adds the leftover to the Elevation weight, e.g. a total of 99
                                // after flooring adds 1.
                                double newWeight = weight + (100 - totalWeight);
                                row.Cells["ComponentWeight"].Value = newWeight.ToString(Statics.UsCulture);
                            }
                            break;
                        }
                    }
                }
            }

            // Warnings are cleared, then the new weights and the ranges are checked again as after a
            // weight edit.
            b_Normalize.Visible = false;
            lbl_Warning.Text = String.Empty;
            Footer[Sylarel.Windows.Forms.FormFooterPanel.ButtonType.OK].Enabled = true;
            // The weight branch of the handler recomputes the total, rebuilds the total row and
            // rechecks every row's range.
            dgv_CostComponents_CellValueChanged(sender, new DataGridViewCellEventArgs(dgv_CostComponents.Columns["ComponentWeight"].Index, 0));
        }
    }
}
