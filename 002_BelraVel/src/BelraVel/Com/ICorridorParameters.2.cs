using System;
using System.Runtime.InteropServices;

namespace BelraVel.Com
{
    /// <summary>
    /// A fixed Guid keeps the COM identity of this interface stable for COM callers.
    /// </summary>
    [Guid("90356077-4e51-488f-b354-44aec6a301dd")]
    public interface ICorridorParameters
    {                      
        bool FavorSpecials { get; set; }

        int AlternativeCount { get; set; }

        /// <summary>
        /// The variation allowed between alternative routes.
        /// </summary>
        double VariationRatio { get; set; }       
    }
}
