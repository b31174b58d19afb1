/*
 * A line geometry carrying a GIS key, with coordinate access, reversal, exact comparison,
 * envelope, crossing and distance tests, and conversion to a Geometry.
 */
using Sylarel.Topology.Geometries;

namespace BelraVel.Util
{
    public interface ISylarelLineString
    {
        int GisKey { get; set; }
        double Length { get; }
        int Count { get; }
        Coordinate[] GetCoordinates();
        Coordinate GetCoordinateN(int index);
        ISylarelLineString Reverse();
        bool EqualExact(ISylarelLineString arg);
        bool EqualsExact(ISylarelLineString arg);
        Envelope EnvelopeInternal { get; }
        bool Crosses(Geometry g);
        Coordinate StartCoordinate { get; }
        Coordinate EndCoordinate { get; }
        double Distance(Geometry g);
        Geometry ToGeometry();
    }
}
