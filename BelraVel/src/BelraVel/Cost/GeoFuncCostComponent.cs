/*
 * Criterion that samples an external geo function at each coordinate and scores the returned value
 * with the base normalization and weight. Failed calls, a missing function or an ineligible value
 * all give a cost of 0. The Id is always 0.
 */
using System;
using Sylarel.GeoFunction;
using Sylarel.Interop;
using Sylarel.Interop.NMath;

namespace BelraVel.Cost
{
    /// <summary>
    /// Criterion whose value comes from an external Sylarel geo function sampled at each point; Min
    /// and Max double as normalisation bounds by default.
    /// </summary>
    public class GeoFuncCostComponent : CostComponent, IDiscreteCostComponent
    {
        #region Private Fields

        private ISylarelGeoFunction _costGeoFunction;

        #endregion Private Fields

        #region Public Properties

        public ISylarelGeoFunction CostGeoFunction
        {
            get { return _costGeoFunction; }
            set { _costGeoFunction = value; }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Leaves the function and all bounds unset. LoadFromXml uses this constructor and then
        /// assigns the bounds and weight; GetCost returns 0 until CostGeoFunction is set.
        /// </summary>
        public GeoFuncCostComponent()
        {
        }

        public GeoFuncCostComponent(double min, double max, ISylarelGeoFunction costGeoFunction)
        {
            Min = min;
            Max = max;
            NormalizationMin = min;
            NormalizationMax = max;
            _costGeoFunction = costGeoFunction;
        }

        #endregion Public Constructors

        #region Public Methods

        public double GetCost(Coor3D coord)
        {
            if (_costGeoFunction != null)
            {
                Coor3DVal coord3DVal = new Coor3DVal();
                coord3DVal.C = coord;
                // The function writes its result into Val of the struct passed by reference, with
                // the coordinate in C.
                SylarelResult opResult = _costGeoFunction.GeoFunction(ref coord3DVal);

                //if function is operated succesfully
                if (opResult == SylarelResult.NC_OK)
                {
                    // A NaN sample is treated as 0 and then checked against Min..Max like any
                    // other value.
                    double value = Double.IsNaN(coord3DVal.Val) ? 0 : coord3DVal.Val;

                    if (!IsEligibleValue(value))
                        return 0;
                    // For bounds 100..300 and weight 20, a value of 250 normalizes to 100 × 150 /
                    // 200 = 75, so the cost is 20 / 100 × 75 = 15.
                    return Weight / 100 * GetNormalizedCost(value);
                }
            }
            return 0;
        }

        #endregion Public Methods

        #region Overriden Properties

        public override int Id
        {
            get { return 0; }
        }

        public override string Name
        {
            get { return "DİĞER"; }
        }

        public override CostComponentSourceType SourceType
        {
            get { return CostComponentSourceType.SylarelLayer; }
        }

        public override CostComponentType Type
        {
            get { return CostComponentType.Discrete; }
        }

        #endregion Overriden Properties

        public override void ChangeWeight(double newWeight, bool changeUnderlyingSource)
        {
            this.weight = newWeight;
            //Nothing to do for the underlying source
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
