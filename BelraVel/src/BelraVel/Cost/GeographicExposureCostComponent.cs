/*
 * Exposure criterion. It replaces the base normalization with a lookup: the value is read as a
 * direction tag, and the matching one of eight user-set direction costs is returned. The eight
 * costs are exposed as properties with display names for property editing. ChangeWeight only
 * stores the weight.
 */
using System;
using System.ComponentModel;
using BelraVel.Properties;
using BelraVel.Util;
using Sylarel.Interop.NMath;

namespace BelraVel.Cost
{
    public class GeographicExposureCostComponent : CostComponent
    {
        #region Private Constants

        private static readonly int id = "GeographicExposureCostComponent".GetHashCode();

        #endregion

        #region Private Fields

        /// <summary>
        /// The eight direction costs in the order of the Direction tags, filled from the cost
        /// properties when a tag is normalised.
        /// </summary>
        double[] directionCosts;

        #endregion

        #region Public Fields

        [DisplayName("Kuzey Maliyeti")]
        public double NorthCost
        {
            get;
            set;
        }

        [DisplayName("KuzeyBatı Maliyeti")]
        public double NorthWestCost
        {
            get;
            set;
        }

        [DisplayName("Batı Maliyeti")]
        public double WestCost
        {
            get;
            set;
        }

        [DisplayName("GüneyBatı Maliyeti")]
        public double SouthWestCost
        {
            get;
            set;
        }

        [DisplayName("Güney Maliyeti")]
        public double SouthCost
        {
            get;
            set;
        }

        [DisplayName("GüneyDoğu Maliyeti")]
        public double SouthEastCost
        {
            get;
            set;
        }

        [DisplayName("Doğu Maliyeti")]
        public double EastCost
        {
            get;
            set;
        }

        [DisplayName("KuzeyDoğu Maliyeti")]
        public double NorthEastCost
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public GeographicExposureCostComponent()
        {
            // Starts as eight zeros; GetNormalizedCost replaces it on each call.
            directionCosts = new double[8];
        }

        #endregion

        #region Overriden Properties

        public override int Id
        {
            get { return id; }
        }
        
        [Browsable(true)]
        public override string Name
        {
            get { return MultiLang.ml.ml_string(38, "BAKI"); }
        }

        public override string ToString()
        {
            return Name;
        }

        public override CostComponentSourceType SourceType
        {
            get { return CostComponentSourceType.GeogExposure; }
        }
        
        public override CostComponentType Type
        {
            get { return CostComponentType.Discrete; }
        }

        #endregion
        
        #region overriden methods

        public override void ChangeWeight(double newWeight, bool changeUnderlyingSource)
        {
            this.weight = newWeight;
        }

        /// <summary>
        /// Returns the predefined normalization value for given direction
        /// </summary>
        /// <param name="val">the direction tag.</param>
        /// <returns></returns>
        public override double GetNormalizedCost(double val)
        {
            // Convert.ToInt32 rounds the double to the nearest integer, with halves going to the
            // even number. So 2.4 reads as tag 2 (West), and 2.5 also reads as 2.
            int tag = Convert.ToInt32(val, Statics.UsCulture);
            // The array is rebuilt on every call, so edits to the direction properties take effect
            // immediately. The order is N, NW, W, SW, S, SE, E, NE.
            directionCosts = new[] { NorthCost, NorthWestCost, WestCost, SouthWestCost, SouthCost, SouthEastCost, EastCost, NorthEastCost };
            // Tags must fall in 0..7; any other value throws IndexOutOfRangeException.
            return directionCosts[tag];
        }
        #endregion
    }
}
