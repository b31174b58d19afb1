using System;
using BelraVel.Util;
using Sylarel.Topology.Geometries;

namespace NetworkDataStructure
{
    /// <summary>
    /// An interface that defines the ability to return the compound result from a search object.
    /// </summary>
    public interface ICompoundResult : IComparable
    {
        /// <summary>
        /// Gets the result in a sting format.
        /// </summary>
        /// <returns>The result text.</returns>
        string FindResult { get; }

        /// <summary>
        /// Gets the geometry for search result.
        /// </summary>
        /// <returns>The geomrtry.</returns>
        ISylarelLineString FoundGeometry { get; }
        /// <summary>
        /// The ResultLength, ResultCost and slope values describe one found route, and results are
        /// ordered through IComparable.
        /// </summary>
        string GuideResult { get; }

        double ResultLength { get; }
        double ResultCost { get; }
        double AvgSlope { get; }
        double MaxSlope { get; }
        /// <summary>
        /// These untyped slots let callers attach their own geometry and object to a result.
        /// </summary>
        object Geometry { get; set; }
        object Obj { get; set; }
    }
}
