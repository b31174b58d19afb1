using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sylarel.Interop.NMath;
using System.Drawing;
using System.ComponentModel;

namespace BelraVel.Cost
{
    public interface IDescribable
    {
        string GetDescription();
    }

    /// <summary>
    /// Shows what are we getting the values from
    /// </summary>
    public enum CostComponentSourceType
    {
        Slope,        
        LateralSlope,
        Elevation,
        SylarelLayer,
        SpatialLayer,
        GeogExposure
    }

    /// <summary>
    /// Eight compass directions counted counterclockwise from North in steps of one.
    /// </summary>
    enum Direction
    {
        North = 0,
        NorthWest = 1,
        West = 2,
        SouthWest = 3,
        South = 4,
        SouthEast = 5,
        East = 6,
        NorthEast = 7
    }
    /// <summary>
    /// Shows what do we want to do with the data from sylarel layer?
    /// use the cost field of objects? calculate as a continuous function?
    /// </summary>
    public enum CostComponentType
    {
        /// <summary>
        /// Discrete takes a cost stored on each object, and Linear works the cost out as a
        /// continuous function of the value.
        /// </summary>
        Discrete,
        Linear        
    }

    /// <summary>
    /// Base interface of all cost component classto Provide
    /// a frdamwork for other cost component interfaces to build upon
    /// </summary>
    [Guid("C6D17387-96AD-42b6-A41B-8FEB999CB96C")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public interface ICostComponent : IDescribable
    {
        [Browsable(false)]
        int Id { get;}

        /// <summary>
        /// The DisplayName values are Turkish captions shown in the property grid.
        /// </summary>
        [DisplayName("Adı")]
        string Name { get; }
        
        [Browsable(false)]
        CostComponentSourceType SourceType { get;}
        
        [Browsable(false)]
        CostComponentType Type { get;}      


        /// <summary>
        /// Min and Max bound the raw source values and are kept apart from the normalization range.
        /// </summary>
        double Min { get; set; }      
        double Max { get; set; }     

        [DisplayName("Normalizasyon Maksimum Değer")]
        double NormalizationMax { get; set; }

        [DisplayName("Normalizasyon Minimum Değer")]
        double NormalizationMin { get; set; }
       
        [Browsable(false)]
        double Weight { get;}      
               
        /// <summary>
        /// Weight is read-only, so it can only change through ChangeWeight.
        /// </summary>
        void ChangeWeight(double newWeight);

        /// <summary>
        /// If the underlying source supports automatic Normalization
        /// (e.g. Discrerete Layers) then change it to indicate correct
        /// Normalization of the Discrete values
        /// </summary>
        /// <param name="newWeight">new weight value</param>
        /// <param name="changeUnderlyingSource">Should also change the underlying cost source Normalization vallues</param>
        void ChangeWeight(double newWeight, bool changeUnderlyingSource);
        
        DataGridViewRow ToDgvRow();      
        
        Bitmap GetIcon();       
        
        /// <summary>
        /// Maps a raw value into the NormalizationMin to NormalizationMax range.
        /// </summary>
        double GetNormalizedCost(double val);

        /// <summary>
        /// Tells whether a raw value may be used by this component.
        /// </summary>
        bool IsEligibleValue(double value);
       
    }     

    /// <summary>
    /// This interface should be implemented by all objects representing
    /// discrete information of an area (no, a point) such as ASM or Layer Information
    /// </summary>
    public interface IDiscreteCostComponent : ICostComponent ,IDescribable
    {
        /// <summary>
        /// Reads the cost at a single point.
        /// </summary>
        double GetCost(Coor3D coord);
    }
}
