/*
 * Wraps the library LineString so it can be used through ISylarelLineString, adding an integer
 * GisKey. Geometry work such as length, envelope and exact comparison is done by the base class.
 */
using System;

using Sylarel.Topology.Geometries;

namespace BelraVel.Util
{
    /// <summary>
    /// Implementation of ISylarelLineString interface using gislib LineString object.
    /// </summary>
    public class GisLibLineString : LineString, ISylarelLineString
    {
        int gisKey;
        /// <summary>
        /// Create from gislib LineString.
        /// </summary>
        /// <param name="lstr"></param>
        public GisLibLineString(LineString lstr)
            : this(lstr.GetCoordinates())
        {
        }
        public GisLibLineString(Coordinate[] coordinates)
            : this(coordinates, 0)
        {
        }
        public GisLibLineString(Coordinate[] coordinates, int gisKey)
            : base(coordinates)
        {
            this.gisKey = gisKey;
        }
        /// <summary>
        /// Hides the base Reverse. The result is built through the LineString constructor, so its
        /// GisKey is 0, not this instance's key.
        /// </summary>
        public new ISylarelLineString Reverse()
        {
            return new GisLibLineString(base.Reverse());
        }
        /// <summary>
        /// Matches by key only. EqualsExact below compares coordinates through the base geometry.
        /// </summary>
        public bool EqualExact(ISylarelLineString arg)
        {
            return GisKey == arg.GisKey;
        }
        public int GisKey
        {
            get
            {
                return gisKey;
            }
            set
            {
                gisKey = value;
            }
        }
        public Geometry ToGeometry()
        {
            return this;
        }
        public bool EqualsExact(ISylarelLineString arg)
        {
            return EqualsExact(arg.ToGeometry());
        }
        /// <summary>
        /// Explicit implementations forward to the inherited properties, so the interface members
        /// return the same values as the base.
        /// </summary>
        double ISylarelLineString.Length
        {
            get
            {
                return Length;
            }
        }
        Envelope ISylarelLineString.EnvelopeInternal
        {
            get
            {
                return EnvelopeInternal;
            }
        }
    }
}
