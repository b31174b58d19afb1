/*
 * Contract for finding least-cost routes between two points within a border, given cost and height
 * functions, special, prohibited and constant-height collections; the result is a collection of
 * route polylines.
 */
namespace BelraVel.Com
{
    using Sylarel.Interop.NcApi;
    using Sylarel.GeoFunction;
    using Sylarel.Interop.NMath;

    public interface ICorridorFinder
    {
        ISylarelObjectCollection FindRoute(
            Coor start, 
            Coor end, 
            ICorridorParameters parameters,
            ICorridorGeoFunction geoFunction,
            ISylarelObjectCollection borderCollection,
            ISylarelGeoFunction zetGeoFunction,
            ISylarelObjectCollection specials,
            ISylarelObjectCollection prohibited,
            ISylarelObjectCollection constHeightItems);
    }
}
