/*
 * Slope criterion whose values are multiplied by 100 before the base eligibility and normalization
 * checks. Its default range of -20..20 means uphill and downhill slopes of equal size score the
 * same. ChangeWeight only stores the weight.
 */
#region

using System;
using System.Drawing;
using BelraVel.Properties;

#endregion

namespace BelraVel.Cost
{
    public class SlopeCostComponent : CostComponent
    {
        #region Private Constants

        private const double DefaultMinSlope = -20.0;
        private const double DefaultMaxSlope = 20.0;

        #endregion Private Constants

        #region Private Fields

        private static readonly int id = "SlopeCostComponent".GetHashCode();

        #endregion Private Fields

        #region Public Constructors

        public SlopeCostComponent()
        {
            Min = NormalizationMin = DefaultMinSlope;
            Max = NormalizationMax = DefaultMaxSlope;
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
            return Resources.egim;
        }

        #region Overriden Properties

        public override string Name
        {
            get { return MultiLang.ml.ml_string(84, "EĞİM"); }
        }

        public override int Id
        {
            get { return id; }
        }

        public override CostComponentSourceType SourceType
        {
            get { return CostComponentSourceType.Slope; }
        }

        public override CostComponentType Type
        {
            get { return CostComponentType.Linear; }
        }

        public override double Weight
        {
            get
            {
                return weight;
            }
        }

        #endregion Overriden Properties

        public override void ChangeWeight(double newWeight, bool changeUnderlyingSource)
        {
            // The weight is assigned only when it actually differs; otherwise the call does
            // nothing.
            if (weight != newWeight)
            {
                weight = newWeight;
            }
        }

        public override bool IsEligibleValue(double value)
        {
            // For example, 0.15 becomes 15, which passes the default -20..20 range; 0.25 becomes
            // 25, which fails unless the weight is 0.
            return base.IsEligibleValue(value*100.0);
        }

        public override double GetNormalizedCost(double val)
        {
            // A slope of -0.05 becomes -5. The bounds -20..20 have opposite signs, so min is 0 and
            // max 20, and the result is 100 × 5 / 20 = 25, the same as for +0.05.
            return base.GetNormalizedCost(val*100.0);
        }
    }
}
