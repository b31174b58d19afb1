/*
 * Lateral-slope criterion. Values are multiplied by 100 before the base eligibility and
 * normalization checks, so the default range 0..20 is compared in the scaled units. It has no
 * underlying source, so ChangeWeight only stores the weight.
 */
#region

using System;
using System.Drawing;
using BelraVel.Properties;

#endregion

namespace BelraVel.Cost
{
    public class LateralSlopeCostComponent : CostComponent
    {
        #region Private Constants

        private const double DefaultMaxLateralSlope = 20.0;
        private const double DefaultMinLateralSlope = 0.0;

        #endregion Private Constants

        #region Private Fields

        private static readonly int id = "LateralSlopeCostComponent".GetHashCode();

        #endregion Private Fields

        #region Public Constructors

        public LateralSlopeCostComponent()
        {
            Min = NormalizationMin = DefaultMinLateralSlope;
            Max = NormalizationMax = DefaultMaxLateralSlope;
        }

        #endregion Public Constructors

        #region Overriden Methods

        public override string ToString()
        {
            return Name;
        }

        #endregion Overriden Methods

        public override Bitmap GetIcon()
        {
            return Resources.yanal_egim;
        }

        #region Overriden Properties

        public override int Id
        {
            get { return id; }
        }

        public override string Name
        {
            get { return MultiLang.ml.ml_string(59, "YANAL EĞİM"); }
        }

        public override CostComponentSourceType SourceType
        {
            get { return CostComponentSourceType.LateralSlope; }
        }

        public override CostComponentType Type
        {
            get { return CostComponentType.Linear; }
        }

        /// <summary>
        /// Returns the same field as the base getter.
        /// </summary>
        public override double Weight
        {
            get { return weight; }
        }

        #endregion Overriden Properties

        public override void ChangeWeight(double newWeight, bool changeUnderlyingSource)
        {
            weight = newWeight;
            //lateral slope cost comp has no underlying sources
            //so nothing is done here.
        }

        public override double GetNormalizedCost(double val)
        {
            // A lateral slope of 0.1 becomes 10; with bounds 0..20 the product of the bounds is 0,
            // so it scores 100 × 10 / 20 = 50.
            return base.GetNormalizedCost(val*100.0);
        }

        public override bool IsEligibleValue(double value)
        {
            // Scaled the same way as normalization, so Min and Max are compared in the ×100 units.
            return base.IsEligibleValue(value*100.0);
        }
    }
}
