namespace NCKoridor.Forms
{
    partial class CriteriaSettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CriteriaSettingsForm));
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.numberColumn1 = new BelraVel.Cost.Controls.NumberColumn();
            this.numberColumn2 = new BelraVel.Cost.Controls.NumberColumn();
            this.numberColumn3 = new BelraVel.Cost.Controls.NumberColumn();
            this.numberColumn4 = new BelraVel.Cost.Controls.NumberColumn();
            this.numberColumn5 = new BelraVel.Cost.Controls.NumberColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.b_Normalize = new System.Windows.Forms.Button();
            this.lbl_Warning = new System.Windows.Forms.Label();
            this.dgv_CostComponents = new NETUtils.GUI.UsrCtrlDataGrid.csDataGridView();
            this.ComponentName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MinValue = new BelraVel.Cost.Controls.NumberColumn();
            this.MaxValue = new BelraVel.Cost.Controls.NumberColumn();
            this.NormalizationMin = new BelraVel.Cost.Controls.NumberColumn();
            this.NormalizationMax = new BelraVel.Cost.Controls.NumberColumn();
            this.ComponentWeight = new BelraVel.Cost.Controls.NumberColumn();
            this.ComponentType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_CostComponents)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // numberColumn1
            // 
            resources.ApplyResources(this.numberColumn1, "numberColumn1");
            this.numberColumn1.Name = "numberColumn1";
            this.numberColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // numberColumn2
            // 
            resources.ApplyResources(this.numberColumn2, "numberColumn2");
            this.numberColumn2.Name = "numberColumn2";
            this.numberColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // numberColumn3
            // 
            resources.ApplyResources(this.numberColumn3, "numberColumn3");
            this.numberColumn3.Name = "numberColumn3";
            this.numberColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // numberColumn4
            // 
            resources.ApplyResources(this.numberColumn4, "numberColumn4");
            this.numberColumn4.Name = "numberColumn4";
            this.numberColumn4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // numberColumn5
            // 
            resources.ApplyResources(this.numberColumn5, "numberColumn5");
            this.numberColumn5.Name = "numberColumn5";
            this.numberColumn5.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // dataGridViewTextBoxColumn2
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // b_Normalize
            // 
            resources.ApplyResources(this.b_Normalize, "b_Normalize");
            this.b_Normalize.Name = "b_Normalize";
            this.b_Normalize.UseVisualStyleBackColor = true;
            this.b_Normalize.Click += new System.EventHandler(this.b_Normalize_Click);
            // 
            // lbl_Warning
            // 
            resources.ApplyResources(this.lbl_Warning, "lbl_Warning");
            this.lbl_Warning.ForeColor = System.Drawing.Color.Red;
            this.lbl_Warning.Name = "lbl_Warning";
            // 
            // dgv_CostComponents
            // 
            this.dgv_CostComponents.AllowUserToAddRows = false;
            this.dgv_CostComponents.AllowUserToDeleteRows = false;
            this.dgv_CostComponents.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv_CostComponents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv_CostComponents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ComponentName,
            this.MinValue,
            this.MaxValue,
            this.NormalizationMin,
            this.NormalizationMax,
            this.ComponentWeight,
            this.ComponentType});
            resources.ApplyResources(this.dgv_CostComponents, "dgv_CostComponents");
            this.dgv_CostComponents.GridColor = System.Drawing.Color.White;
            this.dgv_CostComponents.Name = "dgv_CostComponents";
            this.dgv_CostComponents.RowHeadersVisible = false;
            this.dgv_CostComponents.RowTemplate.Height = 36;
            this.dgv_CostComponents.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgv_CostComponents_ColumnHeaderMouseClick);
            this.dgv_CostComponents.Paint += new System.Windows.Forms.PaintEventHandler(this.dgv_CostComponents_Paint);
            // 
            // ComponentName
            // 
            this.ComponentName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.ComponentName, "ComponentName");
            this.ComponentName.Name = "ComponentName";
            this.ComponentName.ReadOnly = true;
            // 
            // MinValue
            // 
            resources.ApplyResources(this.MinValue, "MinValue");
            this.MinValue.Name = "MinValue";
            this.MinValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // MaxValue
            // 
            resources.ApplyResources(this.MaxValue, "MaxValue");
            this.MaxValue.Name = "MaxValue";
            this.MaxValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // NormalizationMin
            // 
            resources.ApplyResources(this.NormalizationMin, "NormalizationMin");
            this.NormalizationMin.Name = "NormalizationMin";
            this.NormalizationMin.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // NormalizationMax
            // 
            resources.ApplyResources(this.NormalizationMax, "NormalizationMax");
            this.NormalizationMax.Name = "NormalizationMax";
            this.NormalizationMax.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // ComponentWeight
            // 
            resources.ApplyResources(this.ComponentWeight, "ComponentWeight");
            this.ComponentWeight.Name = "ComponentWeight";
            this.ComponentWeight.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // ComponentType
            // 
            resources.ApplyResources(this.ComponentType, "ComponentType");
            this.ComponentType.Name = "ComponentType";
            this.ComponentType.ReadOnly = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dgv_CostComponents);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.b_Normalize);
            this.panel2.Controls.Add(this.lbl_Warning);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // CriteriaSettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "CriteriaSettingsForm";
            this.ShowIcon = false;
            ((System.ComponentModel.ISupportInitialize)(this.dgv_CostComponents)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lbl_Warning;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private BelraVel.Cost.Controls.NumberColumn numberColumn1;
        private BelraVel.Cost.Controls.NumberColumn numberColumn2;
        private BelraVel.Cost.Controls.NumberColumn numberColumn3;
        private BelraVel.Cost.Controls.NumberColumn numberColumn4;
        private BelraVel.Cost.Controls.NumberColumn numberColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.Button b_Normalize;
        private NETUtils.GUI.UsrCtrlDataGrid.csDataGridView dgv_CostComponents;
        private System.Windows.Forms.DataGridViewTextBoxColumn ComponentName;
        private BelraVel.Cost.Controls.NumberColumn MinValue;
        private BelraVel.Cost.Controls.NumberColumn MaxValue;
        private BelraVel.Cost.Controls.NumberColumn NormalizationMin;
        private BelraVel.Cost.Controls.NumberColumn NormalizationMax;
        private BelraVel.Cost.Controls.NumberColumn ComponentWeight;
        private System.Windows.Forms.DataGridViewTextBoxColumn ComponentType;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
    }
}
