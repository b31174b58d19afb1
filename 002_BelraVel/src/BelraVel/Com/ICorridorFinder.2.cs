using System;
using System.Runtime.InteropServices;
using Sylarel.Interop.NMath;
using Sylarel.Interop.NcApi;
using Sylarel.GeoFunction;


namespace BelraVel.Com
{
    [Guid("d95d126b-5651-4872-81b6-ab2cf6a74db5")]
    public interface ICorridorFinder
    {

        /// <summary>
        /// Borders, specials and prohibited collections shape where the route may run. The geo
        /// functions supply costs and heights.
        /// </summary>
        ISylarelObjectCollection FindRoute(Coor start, Coor end, ICorridorParameters parameters,
            ICorridorGeoFunction geoFunction,ISylarelObjectCollection borderCollection,
            ISylarelGeoFunction zetGeoFunction, ISylarelObjectCollection specials,
            ISylarelObjectCollection prohibited, ISylarelObjectCollection constHeighItems);
    }
}
