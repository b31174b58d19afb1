/*
 * Elevation criterion that scores each point by its Z coordinate. The range 0..9999 is used as
 * both the eligibility and the normalization bounds, and ChangeWeight only stores the weight.
 */
#region

using System;
using System.Drawing;
using Sylarel.Interop.NMath;
using BelraVel.Properties;

#endregion

namespace BelraVel.Cost
{
    public class ElevationCostComponent : CostComponent, IDiscreteCostComponent
    {
        #region Private Constants

        private const double DefaultMaxElevation = 9999.0;
        private const double DefaultMinElevation = 0.0;

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// The identifier is the hash code of the class-name string.
        /// </summary>
        private static readonly int id = "ElevationCostComponent".GetHashCode();

        #endregion Private Fields

        #region Public Constructors

        public ElevationCostComponent()
        {
            Min = NormalizationMin = DefaultMinElevation;
            Max = NormalizationMax = DefaultMaxElevation;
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
            return Resources.kot;
        }

        #region Overriden Properties

        public override int Id
        {
            get { return id; }
        }

        public override string Name
        {
            get { return "KOT"; }
        }

        public override CostComponentSourceType SourceType
        {
            get { return CostComponentSourceType.Elevation; }
        }

        public override CostComponentType Type
        {
            get { return CostComponentType.Discrete; }
        }

        #endregion Overriden Properties

        public override void ChangeWeight(double newWeight, bool changeUnderlyingSource)
        {
            weight = newWeight;
            //no underlying source to change
        }

        #region IDiscreteCostComponent Members

        public double GetCost(Coor3D coord)
        {
            // Out-of-range heights return -1 rather than a cost. For example, with weight 40, Z
            // 500 gives 40 / 100 × 100 × 500 / 9999 ≈ 2.0.
            if (!IsEligibleValue(coord.Z))
                return -1;
            return Weight / 100 * GetNormalizedCost(coord.Z);
        }

        #endregion IDiscreteCostComponent Members
    }
}
