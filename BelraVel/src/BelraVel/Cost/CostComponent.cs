/*
 * Abstract base for route-cost criteria. It holds an eligibility range (Min..Max), a normalization
 * range and a weight, and by default maps a raw value to a 0..100 score from the magnitudes of the
 * normalization bounds. Subclasses supply identity, source type and ChangeWeight, and may rescale
 * values before calling the base normalization and eligibility checks. Components are shown as
 * DataGridView rows and round-tripped through a Component XML element. On load the bounds are set
 * before ChangeWeight is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using BelraVel.Cost.Controls;
using BelraVel.Util;
using BelraVel.Properties;

namespace BelraVel.Cost
{
    /// <summary>
    /// Represents a generic cost component.
    /// Every cost component must inherit this class.
    /// </summary>
    public abstract class CostComponent : ICostComponent, IDescribable
    {
        #region Public Constructors

        /// <summary>
        /// Holds whatever CorridorUtil.Instance returns when the component is constructed.
        /// </summary>
        protected CorridorUtil util;
        
        public CostComponent()
        {
            util = CorridorUtil.Instance;
        }

        #endregion Public Constructors

        #region Fields

        /// <summary>
        /// Inclusive eligibility range checked by IsEligibleValue whenever the weight is non-zero.
        /// </summary>
        protected double min;
        protected double max;
        /// <summary>
        /// Bounds used by GetNormalizedCost; they are separate from Min/Max, so the accepted range
        /// and the scoring range can differ.
        /// </summary>
        protected double normalizationMax;
        protected double normalizationMin;
        /// <summary>
        /// Kept equal to normalizationMax - normalizationMin by both normalization setters, so it
        /// stays current whichever bound is set last.
        /// </summary>
        protected double normalizationDiff;
        /// <summary>
        /// Only written through ChangeWeight implementations; GetCost methods scale the normalized
        /// score by weight / 100.
        /// </summary>
        protected double weight;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The minimum value of the cost component.
        /// </summary>
        public virtual double Min
        {
            get { return min; }
            set { min = value; }
        }

        /// <summary>
        /// The maximum value of the cost component.
        /// </summary>
        public virtual double Max
        {
            get { return max; }
            set { max = value; }
        }

        public virtual double NormalizationMax
        {
            get { return normalizationMax; }
            set
            {
                normalizationMax = value;
                // Recomputed here and in the NormalizationMin setter, so setting the two bounds in
                // either order leaves the difference consistent.
                normalizationDiff = normalizationMax - normalizationMin;
            }
        }

        public virtual double NormalizationMin
        {
            get { return normalizationMin; }
            set
            {
                normalizationMin = value;
                normalizationDiff = normalizationMax - normalizationMin;
            }
        }

        /// <summary>
        /// The weight of the given criterion. This is not changed
        /// but could be changed by evaluators.
        /// </summary>
        public virtual double Weight
        {
            // Read-only; the weight can change only through ChangeWeight.
            get { return weight; }
        }

        /// <summary>
        /// A unique identifier within the library.
        /// </summary>
        public abstract int Id { get; }

        /// <summary>
        /// The name of the cost component.
        /// E.g.: Slope
        /// </summary>
        public abstract string Name
        {
            get;
        }

        public abstract CostComponentSourceType SourceType { get; }

        public abstract CostComponentType Type { get; }

        #endregion Properties

        #region Public methods                

        public virtual System.Drawing.Bitmap GetIcon()
        {
            return Resources.SP.ToBitmap();
        }

        /// <summary>
        /// Creates a row of the cost component for presenting within
        /// a data grid view in CorridorOptions dialog.
        /// </summary>
        /// <returns>A DataGridViewRow instance that is created using the member
        /// values of the object</returns>
        public virtual DataGridViewRow ToDgvRow()
        {
            // Builds seven cells in a fixed order: name, Min, Max, normalization min,
            // normalization max, weight and the component itself. GetTotalRow keeps the same
            // column layout.
            DataGridViewRow dgvRow = new DataGridViewRow();

            DataGridViewTextBoxCell tbCell = new DataGridViewTextBoxCell();
            tbCell.Style.BackColor = Statics.DisabledColor;
            tbCell.Value = this.ToString();
            dgvRow.Cells.Add(tbCell);

            NumberCell minCell = new NumberCell();
            minCell.Value = MinString;
            dgvRow.Cells.Add(minCell);

            NumberCell maxCell = new NumberCell();
            maxCell.Value = MaxString;
            dgvRow.Cells.Add(maxCell);

            NumberCell normMinCell = new NumberCell();
            normMinCell.Value = NormalizationMinString;
            dgvRow.Cells.Add(normMinCell);

            NumberCell normMaxCell = new NumberCell();
            normMaxCell.Value = NormalizationMaxString;
            dgvRow.Cells.Add(normMaxCell);

            NumberCell weightCell = new NumberCell();
            weightCell.Value = Weight.ToString(Statics.UsCulture);
            dgvRow.Cells.Add(weightCell);

            // The last cell carries the component object itself, so a grid row can be mapped back
            // to its criterion.
            var comp = new DataGridViewTextBoxCell();
            comp.Value = this;

            dgvRow.Cells.Add(comp);                        
            return dgvRow;
        }

        /// <summary>
        /// Builds a summary row with the same seven columns. Only the weight column has content
        /// (the given total, in US culture), and every cell is greyed out and read-only.
        /// </summary>
        public static DataGridViewRow GetTotalRow(CorridorUtil util, double total)
        {
            DataGridViewRow dgvRow = new DataGridViewRow();

            DataGridViewTextBoxCell tbCell = new DataGridViewTextBoxCell();
            tbCell.Style.BackColor = Statics.DisabledColor;
            tbCell.Value = MultiLang.ml.ml_string(58,"TOPLAM");
            dgvRow.Cells.Add(tbCell);
            
            DataGridViewTextBoxCell minCell = new DataGridViewTextBoxCell();
            minCell.Style.BackColor = Statics.DisabledColor;
            minCell.Value = String.Empty;
            dgvRow.Cells.Add(minCell);
            minCell.ReadOnly = true;

            DataGridViewTextBoxCell maxCell = new DataGridViewTextBoxCell();
            maxCell.Style.BackColor = Statics.DisabledColor;
            maxCell.Value = String.Empty;
            dgvRow.Cells.Add(maxCell);
            maxCell.ReadOnly = true;

            DataGridViewTextBoxCell normMinCell = new DataGridViewTextBoxCell();
            normMinCell.Style.BackColor = Statics.DisabledColor;
            normMinCell.Value = String.Empty;
            dgvRow.Cells.Add(normMinCell);
            normMinCell.ReadOnly = true;

            DataGridViewTextBoxCell normMaxCell = new DataGridViewTextBoxCell();
            normMaxCell.Style.BackColor = Statics.DisabledColor;
            normMaxCell.Value = String.Empty;
            dgvRow.Cells.Add(normMaxCell);
            normMaxCell.ReadOnly = true;

            NumberCell weightCell = new NumberCell();
            weightCell.Style.BackColor = Statics.DisabledColor;
            weightCell.Value = total.ToString(Statics.UsCulture);
            dgvRow.Cells.Add(weightCell);
            weightCell.ReadOnly = true;

            // A null object cell marks this row as the total, unlike component rows, which hold
            // the component itself.
            DataGridViewTextBoxCell comp = new DataGridViewTextBoxCell();
            comp.Value = null;                        
            dgvRow.Cells.Add(comp);
            return dgvRow;
        }

        /// <summary>
        /// The inheritors might override their normalization methodology
        /// i.e. the transformations through their values.
        /// </summary>
        /// <param name="val">The value to be normalized.</param>
        /// <returns>The normalized value of <paramref name="val"/></returns>
        public virtual double GetNormalizedCost(double val)
        {
            // Works on the magnitudes of the bounds, so a range of -30..-10 scores like 10..30.
            // For example, val -20 gives 100 × (20 - 10) / (30 - 10) = 50.
            double max = Math.Max(Math.Abs(NormalizationMin), Math.Abs(NormalizationMax));
            double min = Math.Min(Math.Abs(NormalizationMin), Math.Abs(NormalizationMax));
                
            // If the bounds have opposite signs or one of them is zero, the score is measured from
            // zero to the larger magnitude. For -20..20, min becomes 0 and max 20, so val -5
            // scores 100 × 5 / 20 = 25.
            if (NormalizationMax*NormalizationMin <= 0)
                min = 0;
            // Example for 10..30: min 10, max 30, val 20 gives 100 × 10 / 20 = 50.
            return 100 * (Math.Abs(val) - min) / (max - min);
        }

        public virtual bool IsEligibleValue(double value)
        {
            // A criterion with zero weight accepts every value, so it never excludes a point.
            if (Weight == 0)
                return true;
            return Max >= value && Min <= value;
        }

        public string GetDescription()
        {
            // Joins the name, source type, bounds and weight with no separators. For example, an
            // elevation component with weight 0 gives "KOTElevation09999099990".
            return
                string.Format(@"{0}{1}{2}{3}{4}{5}{6}", Name, SourceType.ToString(), Min.ToString(Statics.UsCulture),
                              Max.ToString(Statics.UsCulture), NormalizationMin.ToString(Statics.UsCulture),
                              NormalizationMax.ToString(Statics.UsCulture),
                              Weight.ToString(Statics.UsCulture));
        }

        public static ICostComponent LoadFromXml(string xml, bool changeUnderlyingSource)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document is parsed without fetching any external resources it
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // The Type attribute holds the full type name written by SaveToXml. Type.GetType must
            // resolve it, and the type needs a public parameterless constructor.
            string type = doc.DocumentElement.Attributes["Type"].Value;
            ICostComponent component =
                System.Reflection.Assembly.GetAssembly(System.Type.GetType(type)).GetType(type).GetConstructor(new Type[0
                    ]).Invoke(new object[] {}) as ICostComponent;


            // Any element missing from the XML leaves its value at -1.
            double min = -1, max = -1, normalizationMin = -1, normalizationMax = -1, weight = -1;
            string name = string.Empty;

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Min":
                        min = Double.Parse(node.InnerText, Statics.UsCulture);
                        break;
                    case "Max":
                        max = Double.Parse(node.InnerText, Statics.UsCulture);
                        break;
                    case "NormalizationMin":
                        normalizationMin = double.Parse(node.InnerText, Statics.UsCulture);
                        break;
                    case "NormalizationMax":
                        normalizationMax = double.Parse(node.InnerText, Statics.UsCulture);
                        break;
                    case "Weight":
                        weight = Double.Parse(node.InnerText, Statics.UsCulture);
                        break;
                    case "Id":
                        Int32.Parse(node.InnerText);
                        break;
                    case "Name":
                        name = node.InnerText;
                        break;
                }
            }

            // Bounds are assigned before ChangeWeight, so a subclass that reacts to a weight
            // change sees the loaded ranges.
            component.Min = min;
            component.Max = max;
            component.NormalizationMin = normalizationMin;
            component.NormalizationMax = normalizationMax;
            component.ChangeWeight(weight, changeUnderlyingSource);
            return component;
        }

        /// <summary>
        /// The single-argument form always asks the subclass to update its underlying source as
        /// well.
        /// </summary>
        public void ChangeWeight(double newWeight)
        {
            ChangeWeight(newWeight, true);
        }

        public abstract void ChangeWeight(double newWeight, bool changeUnderlyingSource);
        
        public void SaveToXml(XmlWriter writer)
        {
            // Element names and US-culture number formatting match what LoadFromXml reads back.
            writer.WriteStartElement("Component");
            writer.WriteAttributeString("Type", GetType().FullName);
            writer.WriteElementString("Min", Min.ToString(Statics.UsCulture));
            writer.WriteElementString("Max", Max.ToString(Statics.UsCulture));
            writer.WriteElementString("NormalizationMin", NormalizationMin.ToString(Statics.UsCulture));
            writer.WriteElementString("NormalizationMax", NormalizationMax.ToString(Statics.UsCulture));
            writer.WriteElementString("Weight", weight.ToString(Statics.UsCulture));
            writer.WriteElementString("Id", this.Id.ToString());
            writer.WriteElementString("Name", this.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// US-culture string forms used for the grid cells; they are virtual so subclasses can
        /// present their bounds differently.
        /// </summary>
        protected virtual string MinString { get { return Min.ToString(Statics.UsCulture); } }

        protected virtual string MaxString { get { return Max.ToString(Statics.UsCulture); } }

        protected virtual string NormalizationMaxString { get { return NormalizationMax.ToString(Statics.UsCulture); } }

        protected virtual string NormalizationMinString { get { return NormalizationMin.ToString(Statics.UsCulture); } }

        #endregion Public methods        
    }
}
