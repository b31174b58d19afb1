using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sylarel.Data;
using Sylarel.GeoFunction;
using Sylarel.Interop;
using Sylarel.Interop.NcApi;
using Sylarel.Interop.NMath;
using Sylarel.Topology;
using Sylarel.Topology.Geometries;

namespace BelraVel.Util
{
    /// <summary>
    /// Utility class with static members to be used nby various other classes.
    /// </summary>
    public sealed class CorridorUtil
    {
        /// <summary>
        /// Shared scratch points reused by GetLateralSlope. With a singleton, concurrent calls
        /// would overwrite each other's values.
        /// </summary>
        Coor3D lateralStart;
        Coor3D lateralEnd;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static CorridorUtil Instance
        {
            get
            {
                return Nested.instance;
            }
        }
        /// <summary>
        /// Private constructor.
        /// </summary>
        private CorridorUtil()
        {
            lateralStart = new Coor3D();
            lateralEnd = new Coor3D();
        }
        /// <summary>
        /// Get path of current NCZ file.
        /// </summary>
        /// <returns></returns>
        public string GetNczPath()
        {
            return SylarelApplication.Current.Sylarel.GetStringParam(NMSTRING.NMSTR_NCZFILENAME);
        }
        /// <summary>
        /// Convert specified Coor3D into string. The output will be in Y, X, Z format.
        /// </summary>
        /// <param name="coord"></param>
        /// <returns></returns>
        public string ConvertToString(Coor3D coord)
        {
            // Y is written first, then X, then Z.
            return string.Format("{0},{1},{2}", coord.C.Y, coord.C.X, coord.Z);
        }
        /// <summary>
        /// Calculate z value of the specified geographical location. First looks for constant height layers and then looks for parameterized terrain.
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="zetGeoFunction"></param>
        /// <param name="constHeightItems"></param>
        /// <param name="isConstantHeight"></param>
        /// <returns></returns>
        public double calcZOf(Coor coord, ISylarelGeoFunction zetGeoFunction, ISylarelObjectCollection constHeightItems, out bool isConstantHeight)
        {
            int constItemsCount = constHeightItems.NumElem;
            SylarelObjectEx constObj = SylarelObjectEx.CreateNew();
            if (constItemsCount > 0)
            {
                int region = 0;
                for (int i = 0; i < constItemsCount ; i++)
                {
                    constHeightItems.Get(i, ref constObj);
                    // The first polygon containing the point wins. Its point name is parsed as the
                    // constant height.
                    if (constObj.P._InPolygon(ref coord, IntPtr.Zero, ref region))
                    {
                        // The polygon is released before the early return, because the release
                        // after the loop is skipped.
                        SylarelApplication.Current.Sylarel.DisposePoly(constObj.P);
                        isConstantHeight = true;
                        return double.Parse(constObj.O.Point.PName, NumberStyles.Float, Statics.UsCulture);
                    }
                }
            }
            SylarelApplication.Current.Sylarel.DisposePoly(constObj.P);
            isConstantHeight = false;
            // Falls back to the terrain function. The result is 0 if there is none or the lookup
            // fails.
            return calcZOf(coord, zetGeoFunction);

        }
        /// <summary>
        /// Calculate z value of the specified geographica location. Looks for parameterized terrain.
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="zetGeoFunction"></param>
        /// <returns></returns>
        public double calcZOf(Coor coord, ISylarelGeoFunction zetGeoFunction)
        {
            if (zetGeoFunction != null)
            {
                Coor3DVal coor = new Coor3DVal();
                coor.C = new Coor3D(coord.X, coord.Y, 0);
                if (zetGeoFunction.GeoFunction(ref coor) == SylarelResult.SUCCESS)
                {
                    return coor.Val;
                }
            }
            // A zero height also stands for "no height available", so callers cannot tell it apart
            // from a real 0.
            return 0;
        }
        /// <summary>
        /// Check if current drawing work order is in geographic mode or not.
        /// </summary>
        /// <returns></returns>
        public bool IsGeographicProjection()
        {
            return SylarelApplication.Current.Sylarel2.ObjectDraw.CoorMapper.IsGeo;
        }

        /// <summary>
        /// Calculate geographical length of the specified poly assuming it is in geographic data set.
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        public double CalculateGeographicLength(PPLineType poly)
        {
            Coor start = Coor.Empty;
            Coor end;

            double total = 0;
            int count = poly.Num;
            for (int i = 0; i < count; i++)
            {
                end =poly[i].C;
                if (!start.IsEmpty )
                {
                    total += CalculateGeographicLength(start, end);
                }
                start = end;
            }

            return total;
        }

        /// <summary>
        /// Calculate geographical length between the two points assuming the coordinates are in geographic data set.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public double CalculateGeographicLength(Coor start, Coor end)
        {
            double dy = Math.Abs(start.Y - end.Y);
            // A degree of longitude shrinks with the cosine of the latitude.
            double dx = Math.Abs(start.X - end.X) * Math.Cos((start.Y + end.Y) / 2 * Math.PI / 180);
            // Nearly axis-aligned steps skip the square root. Both axes then use the same
            // degree-to-metre factor.
            if (dy <= 0.00001)
            {
                return GisHelper.DegreeToMeter(dx);
            }
            if (dx <= 0.00001)
            {
                return GisHelper.DegreeToMeter(dy);
            }
            dy = GisHelper.DegreeToMeter(dy);
            dx = GisHelper.DegreeToMeter(dx);
            return Math.Sqrt(dy * dy + dx * dx);

        }

        /// <summary>
        /// Build key of the specified coordinate. Only X and Y part is considered.
        /// </summary>
        /// <param name="coor"></param>
        /// <returns></returns>
        public int BuildKeyOf(Coor3D coor)
        {
            // This hashes the text form of the coordinates, so different points can collide, and
            // equal keys mean equal text only.
            return string.Format("{0}:{1}", coor.C.Y, coor.C.X).GetHashCode();
        }
        /// <summary>
        /// Get full path of the MDB file that has the same name and directory as current NCZ file.
        /// </summary>
        /// <returns></returns>
        public string GetProjectDbFilePath()
        {
            var ncz = GetNczPath();
            // Without an extension dot the path is returned unchanged, not with ".mdb" added.
            var idx = ncz.LastIndexOf('.');
            if (idx > 0)
            {
                ncz = ncz.Substring(0, idx) + ".mdb";
            }
            return ncz;
        }
        /// <summary>
        /// Create instance for IDatabase interface using ADO.NET access driver for the specified file path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IDatabase GetDatabase(string path)
        {
            IConnectionString cs = SylarelDataProviderFactories.FindByName("Access File").CreateConnectionString();
            cs.ConnectionString += ";Data Source=" + path;

            // A missing database is first created by copying the template MDB file.
            if (!File.Exists(path))
            {
                File.Copy(Statics.TemplateMDBFilePath, path);
            }

            return cs.CreateDatabase();            
        }
        /// <summary>
        /// Get lateral slope over the specified geographic location.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="zetGeoFunction"></param>
        /// <param name="distance"></param>
        /// <param name="calculated"></param>
        /// <returns></returns>
        public double GetLateralSlope(Coor start, Coor end, ISylarelGeoFunction zetGeoFunction, double distance, Dictionary<int,double> calculated)
        {
            // The midpoint of start-end is rotated 90 degrees, so the sample points lie on the
            // perpendicular bisector. Each is half the segment length from the midpoint, and their
            // spacing equals the segment length.
            double midY = (start.Y + end.Y) / 2;
            double midX = (start.X + end.X) / 2;

            lateralStart.C.X = midX + (midY - start.Y);
            lateralStart.C.Y = midY - (midX - start.X);

            lateralEnd.C.X = midX - (midY - start.Y);
            lateralEnd.C.Y = midY + (midX - start.X);
            if (calculated == null)
            {
                lateralStart.Z = calcZOf(lateralStart.C, zetGeoFunction);
                lateralEnd.Z= calcZOf(lateralEnd.C, zetGeoFunction);
            }
            else
            {
                int startKey = BuildKeyOf(lateralStart);
                int endKey = BuildKeyOf(lateralEnd);
                if (calculated.ContainsKey(startKey))
                {
                    lateralStart.Z = calculated[startKey];
                }
                else
                {
                    lateralStart.Z = calcZOf(lateralStart.C, zetGeoFunction);
                    // The cache is cleared whenever it reaches 1048576 entries, to bound memory.
                    if (calculated.Count == Statics.TempDictionaryMaxSize)
                    {
                        calculated.Clear();
                    }
                    calculated.Add(startKey, lateralStart.Z);
                }
                if (calculated.ContainsKey(endKey))
                {
                    lateralEnd.Z = calculated[endKey];
                }
                else
                {
                    lateralEnd.Z = calcZOf(lateralEnd.C, zetGeoFunction);
                    if (calculated.Count == Statics.TempDictionaryMaxSize)
                    {
                        calculated.Clear();
                    }
                    calculated.Add(endKey, lateralEnd.Z);
                }
            }

            // This gives the absolute height difference over distance, so direction is lost. A
            // distance of 0 yields Infinity or NaN.
            return Math.Abs(lateralStart.Z - lateralEnd.Z) / distance;
        }
        /// <summary>
        /// Get lateral slope over the specified geographic location.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="zetGeoFunction"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public double GetLateralSlope(Coor start, Coor end, ISylarelGeoFunction zetGeoFunction, double distance)
        {
            return GetLateralSlope(start, end, zetGeoFunction, distance, null);
        }
        /// <summary>
        /// Compute network connections between the specified WorldType and the target resolution.
        /// </summary>
        /// <param name="limits"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public double ComputeNetworkStep(WorldType limits, Resolution resolution)
        {
            Coor limitMin = limits.Cll;
            Coor limitMax = limits.Cur;
            double xlen = limitMax.X - limitMin.X;
            double ylen = limitMax.Y - limitMin.Y;
            int targetCount = ConvertToTargetCount(resolution);
            // The step is sized so the area holds roughly targetCount/1.1 cells, then doubled.
            // Example: 1000x1000 at Least gives 2*sqrt(1e6/110000) ≈ 6.03.
            return 2 * Math.Sqrt(ylen * xlen / (targetCount * 1.1));
        }

        private int ConvertToTargetCount(Resolution resolution)
        {
            switch (resolution)
            {
                case Resolution.Least:
                    return 100000;
                case Resolution.Lower:
                    return 250000;
                case Resolution.Low:
                    return 500000;
                case Resolution.Less:
                    return 1000000;
                case Resolution.Normal:
                    return 2500000;
                case Resolution.More:
                    return 5000000;
                case Resolution.High:
                    return 10000000;
                case Resolution.Higher:
                    return 16000000;
                case Resolution.Highest:
                    return 20000000;
                default:
                    // Unknown values fall back to the Least count.
                    return 100000;
            }
        }
        /// <summary>
        /// Convert into poly line type.
        /// </summary>
        /// <param name="lstr"></param>
        /// <returns></returns>
        public PPLineType ConvertToPoly(ISylarelLineString lstr)
        {

            if (lstr != null && lstr.Count > 0)
            {
                // The caller owns the returned poly. Z is narrowed to float.
                var pL = SylarelApplication.Current.Sylarel.NewPoly();
                foreach (var c in lstr.GetCoordinates())
                {
                    pL.Add(c.X, c.Y, (float)c.Z);
                }
                return pL;
            }
            return null;
        }
        /// <summary>
        /// Get id part of value by taking limitmin and step into account.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="limitMin"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public uint GetId(double val, double limitMin, double step)
        {
            // Rounds to the nearest grid index. Values below limitMin give a negative number whose
            // uint cast is not meaningful.
            return (uint)Math.Round((val - limitMin) / step);

        }
        /// <summary>
        /// Construct value by taking limitMin and step into account.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="limitMin"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public double GetVal(uint id, double limitMin, double step)
        {
            return limitMin + (id * step);
        }
        /// <summary>
        /// Static class for singleton implementation.
        /// </summary>
        private class Nested
        {
            internal static readonly CorridorUtil instance;
            /// <summary>
            /// A static constructor gives lazy, thread-safe creation of the singleton.
            /// </summary>
            static Nested()
            {
                instance = new CorridorUtil();
            }
        }
    }


}
