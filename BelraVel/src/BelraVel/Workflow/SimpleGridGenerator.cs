/*
 * Builds a lattice of candidate road segments over a border polygon and caches it under a hash of
 * its inputs. Execute validates the four input collections and serialises them, with the
 * resolution, into metadata. It reuses the cached list when the hash matches; otherwise
 * GenerateGrid rebuilds it. GenerateGrid rasterises the prohibited and constant-height areas into
 * two CorridorBmpIndex bitmaps, walks every grid node and asks SegmentExists for links in four
 * directions, then appends one segment per special item. SegmentExists fills a shared GridSegment
 * with node indices, heights from GetConstantHeight or the geo function, and slopes.
 */
using Sylarel.GeoFunction;
using Sylarel.Interop;
using Sylarel.Interop.Extensions.BDialog;
using Sylarel.Interop.NcApi;
using Sylarel.Interop.NMath;
using BelraVel.Com;
using BelraVel.Util;
using BelraVel.Util.Cache;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Sylarel.Topology;

namespace BelraVel.Workflow
{
    class SimpleGridGenerator
    {
        #region Cookies

        /// <summary>
        /// Static, so the cookies outlive each generator and let a later Execute remove the entries
        /// an earlier one added; cache.Add returns them and cache.Remove takes them.
        /// </summary>
        static int gridMetaRotCookie;
        static int gridDataRotCookie;
        #endregion

        #region Input Indexes
        private const int borderIndex = 0;
        private const int prohibitedIndex = 1;
        private const int specialsIndex = 2;
        private const int constHeightIndex = 3;
        private const int sylarelIndex = 4;

        #endregion

        #region Exported functions
        #endregion

        #region Input

        PPLineType _input_BorderAsPoly;
        private PPLineType Input_BorderAsPoly
        {
            get
            {
                // Lazily takes the poly of the first border element and keeps it, so
                // SegmentExists, which reads this for every candidate link, fetches it only once
                // per generator.
                if (Input_Border != null && _input_BorderAsPoly == null)
                {
                    SylarelObjectEx borderObj = SylarelObjectEx.CreateNew();
                    Input_Border.Get(0, ref borderObj);
                    _input_BorderAsPoly = borderObj.P;//poly
                }
                return _input_BorderAsPoly;
            }

        }

        //Collections

        ISylarelObjectCollection Input_Border { get; set; }

        ISylarelObjectCollection Input_ProhibitedItems { get; set; }

        ISylarelObjectCollection Input_SpecialItems { get; set; }

        ISylarelObjectCollection Input_ConstHeightItems { get; set; }
        #endregion

        #region Variables
        internal const int VAR_INDEX_TARGET_RES = 0;

        Resolution Variable_Resolution { get; set; }
        #endregion

        #region outputs

        #endregion

        #region Static Objects
        #endregion

        #region Working Object

        ISylarelGeoFunction _zetGeoFunction;
        ISylarelGeoFunction ZetGeoFunction
        {
            get
            {
                return _zetGeoFunction;
            }
            set
            {
                _zetGeoFunction = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the inputs; null collections are detected later by Execute, not here.
        /// </summary>
        public SimpleGridGenerator(ISylarelObjectCollection borderCollection, ISylarelObjectCollection prohibited,
            ISylarelObjectCollection specials, ISylarelObjectCollection constHeightItems, Resolution resolution,
            ISylarelGeoFunction zetGeoFunction)
        {
            this.Input_Border = borderCollection;
            this.Input_ProhibitedItems = prohibited;
            this.Input_SpecialItems = specials;
            this.Input_ConstHeightItems = constHeightItems;
            this.Variable_Resolution = resolution;
            this.ZetGeoFunction = zetGeoFunction;
        }

        #endregion

        #region Methods

        public ExtendingList Execute()
        {
            ISylarelObjectCollection border = Input_Border;
            if (border == null)
            {
                throw new Exception(MultiLang.ml.ml_string(22, "Sınır bilgisine erişilemiyor."));
            }

            ISylarelObjectCollection prohibitedItems = Input_ProhibitedItems;
            if (prohibitedItems == null)
            {
                throw new Exception(MultiLang.ml.ml_string(78, "Yasak alanlar bilgisine erişilemiyor."));
            }

            ISylarelObjectCollection specialItems = Input_SpecialItems;
            if (specialItems == null)
            {
                throw new Exception(MultiLang.ml.ml_string(79, "Özel geçiş bilgilerine erişilemiyor."));
            }

            ISylarelObjectCollection constHeightAreas = Input_ConstHeightItems;
            if (constHeightAreas == null)
            {
                throw new Exception(MultiLang.ml.ml_string(80, "Sabit kotlu alan bilgilerine erişilemiyor."));
            }

            SylarelObjectEx borderObj = SylarelObjectEx.CreateNew();
            // VAR_INDEX_TARGET_RES is 0, so this reads the first element of the border collection,
            // the same element Input_BorderAsPoly uses.
            border.Get(VAR_INDEX_TARGET_RES, ref borderObj);
            PPLineType borderPoly = borderObj.P;

            CorridorMetaData metaData = new CorridorMetaData("GridMeta");
            Resolution roadResolution = Variable_Resolution;

            metaData.AddItem("Border", border);
            metaData.AddItem("SpecialItems", specialItems);
            metaData.AddItem("ProhibitedItems", prohibitedItems);
            metaData.AddItem("ConstHeightItems", constHeightAreas);
            // The resolution goes into the metadata as text so that changing it also changes the
            // hash below.
            metaData.AddString("RoadCount", roadResolution.ToString());

            // The hash covers the four collections and the resolution; when any of them changes,
            // the serialised string and usually its hash differ, and the grid is rebuilt.
            int metaDataHash = metaData.Serialize().GetHashCode();

            ExtendingList roadCorridorModel = null;

            var cache = CacheManager.GetCache();
            var cachedMetaHash = cache.GetActiveObject("gridMetaRotKey");
            // No stored hash means nothing is cached yet. A null result from GenerateGrid, which
            // happens when Escape is pressed, is not cached, so the next call generates again.
            if (cachedMetaHash == null)
            {
                roadCorridorModel =
                    GenerateGrid(prohibitedItems, specialItems, constHeightAreas, borderPoly, roadResolution, this.ZetGeoFunction);
                if (roadCorridorModel != null)
                {
                    gridDataRotCookie = cache.Add(roadCorridorModel, "gridDataRotKey");
                    gridMetaRotCookie = cache.Add(metaDataHash, "gridMetaRotKey");
                }
            }
            else
            {
                // Same inputs as last time: the stored list is returned without regeneration.
                if (metaDataHash == (int)cachedMetaHash)
                {
                    roadCorridorModel = cache.GetActiveObject("gridDataRotKey") as ExtendingList;
                }
                else
                {
                    // Both old entries are dropped and a full collection runs before regeneration,
                    // so the previous grid's memory can be reclaimed before the new one is built.
                    cache.Remove(gridMetaRotCookie);
                    cache.Remove(gridDataRotCookie);

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    roadCorridorModel = GenerateGrid(prohibitedItems, specialItems, constHeightAreas, borderPoly, roadResolution, this.ZetGeoFunction);
                    if (roadCorridorModel != null)
                    {
                        gridDataRotCookie = cache.Add(roadCorridorModel, "gridDataRotKey");
                        gridMetaRotCookie = cache.Add(metaDataHash, "gridMetaRotKey");
                    }
                }
            }

            return roadCorridorModel;
        }

        private ExtendingList GenerateGrid(ISylarelObjectCollection prohibitedItems, 
            ISylarelObjectCollection specialItems, ISylarelObjectCollection constHeightAreas,
            PPLineType border, Resolution resolution, ISylarelGeoFunction zetGeoFunction)
        {
            var borderLimits = border.GetLimits();

            var limMinX = borderLimits.Cll.X;
            var limMinY = borderLimits.Cll.Y;

            Coor3D cll = new Coor3D(); //central coordinate left lower
            cll.C.Y = borderLimits.Cll.Y;
            cll.C.X = borderLimits.Cll.X;

            Coor3D cur = new Coor3D(); //central coordinate right upper
            cur.C.Y = borderLimits.Cur.Y;
            cur.C.X = borderLimits.Cur.X;

            var limitY = cur.C.Y - cll.C.Y;
            var limitX = cur.C.X - cll.C.X;

            double networkStep = CorridorUtil.Instance.ComputeNetworkStep(borderLimits, resolution);

            ExtendingList gridAutoSegments = new ExtendingList();
            // networkStep stays in map units for positions and indices, while linearDistance
            // becomes metres for the slope division when the projection is geographic.
            float linearDistance = (float)networkStep;

            /* Calculate coordinates in m if projection is geographic */
            if (CorridorUtil.Instance.IsGeographicProjection())
            {
                linearDistance = (float)GisHelper.DegreeToMeter(linearDistance);
            }

            ISylarelUtils netUtil = SylarelApplication.Current.Sylarel.GetInterfaceByName<ISylarelUtils>();
            // Without the utilities or a progress bar, an empty list is returned rather than null,
            // so Execute caches it.
            if (netUtil == null)
            {
                return gridAutoSegments;
            }

            ISylarelProgressBar progBar = netUtil.ProgressBar;

            if (progBar == null)
            {
                return gridAutoSegments;
            }

            try
            {
                // Floor gives the number of nodes per axis: a 105 by 42 extent with a step of 10
                // gives 10 columns and 4 rows.
                var xElements = (int)Math.Floor(limitX / networkStep);
                var yElements = (int)Math.Floor(limitY / networkStep);

                progBar._ShowPercent(xElements, 0, 0, MultiLang.ml.ml_string(81, "Hazırlanıyor (ESC - Durdur)"));

                GridSegment segment;
                // Every field is assigned up front because the struct is passed by ref to
                // SegmentExists, which requires it to be definitely assigned.
                segment.slope = segment.lateralSlope = 0;
                segment.startZ = segment.endZ = 0;
                segment.startX = segment.startY = segment.endX = segment.endY = 0;

                try
                {
                    // Both bitmaps are built from the same border and resolution, so their pixel
                    // grids line up with x and y here; they are freed when the loops end or throw.
                    using (ICorridorBmpIndex constHeightIndex = new CorridorBmpIndex(border, constHeightAreas, resolution))
                    using (ICorridorBmpIndex prohibitedIndex = new CorridorBmpIndex(border, prohibitedItems, resolution))
                    {
                        SegmentCalculationParameters segmentParameters = new SegmentCalculationParameters(
                            zetGeoFunction, constHeightAreas, limMinX, limMinY, networkStep, linearDistance, 
                            constHeightIndex, prohibitedIndex);

                        Coor3D otherCoord = new Coor3D();

                        // cll serves as the moving node: its Y advances one step per row and
                        // resets at the end of each column, while its X advances once per column.
                        for (int x = 0; x < xElements; x++)
                        {
                            for (int y = 0; y < yElements; y++)
                            {
                                // Blocked nodes add no segments, but they still advance Y and are
                                // still checked for Escape.
                                if (prohibitedIndex.IsAllowed(x, y))
                                {
                                    // A node whose cell is not white in the constant-height bitmap
                                    // lies inside a constant-height area. Its height is looked up
                                    // once here and may be -1 if no named area contains the node.
                                    bool cllHasConstHeight = !constHeightIndex.IsAllowed(x, y);
                                    if (cllHasConstHeight)
                                    {
                                        cll.Z = this.GetConstantHeight(constHeightAreas, cll);
                                    }

                                    segmentParameters.CentralCoordinateHasConstantHeight = cllHasConstHeight;
                                    segmentParameters.X = x;
                                    segmentParameters.Y = y;

                                    // Only East, NorthEast, North and NorthWest are tried; the
                                    // opposite four directions are the same links seen from a
                                    // neighbour, so each link is produced once.
                                    if (SegmentExists(segmentParameters, cll, otherCoord, ref segment, SegmentDirection.East))
                                        gridAutoSegments.Add(segment);

                                    if (SegmentExists(segmentParameters, cll, otherCoord, ref segment, SegmentDirection.NorthEast))
                                        gridAutoSegments.Add(segment);

                                    if (SegmentExists(segmentParameters, cll, otherCoord, ref segment, SegmentDirection.North))
                                        gridAutoSegments.Add(segment);

                                    if (SegmentExists(segmentParameters, cll, otherCoord, ref segment, SegmentDirection.NorthWest))
                                        gridAutoSegments.Add(segment);
                                }

                                cll.C.Y += networkStep;

                                // Escape is checked once per node; abandoning returns null, and
                                // the finally block still closes the progress bar.
                                if (KeyboardManager.EscapePressed)
                                {
                                    gridAutoSegments = null;
                                    return null;
                                }

                                // Progress counts columns, matching the xElements total passed to
                                // _ShowPercent.
                                progBar._UpdatePercent(x + 1);
                            }

                            cll.C.Y = borderLimits.Cll.Y;
                            cll.C.X += networkStep;
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Reports how many segments were created before memory ran out, then rethrows
                    // to the caller.
                    NETUtils.GUI.MessageBoxNET.Show($"{MultiLang.ml.ml_string(82, "Eleman Sayısı")} : {gridAutoSegments.Count}");
                    throw;
                }

                SylarelObjectEx specialObj = SylarelObjectEx.CreateNew();
                // Each special item becomes one segment from its first to its last vertex,
                // converted to grid indices with GetId, with both heights and the slope set to 0
                // and lateralSlope set to -1. These are added without any prohibited or border
                // check.
                for (int i = 0; i < specialItems.NumElem; i++)
                {
                    specialItems.Get(i, ref specialObj);
                    Coor specialStart = specialObj.P[0].C;
                    Coor specialEnd = specialObj.P[specialObj.P.Num - 1].C;
                    segment.startX = CorridorUtil.Instance.GetId(specialStart.X, limMinX, networkStep);
                    segment.startY = CorridorUtil.Instance.GetId(specialStart.Y, limMinY, networkStep);
                    segment.endX = CorridorUtil.Instance.GetId(specialEnd.X, limMinX, networkStep);
                    segment.endY = CorridorUtil.Instance.GetId(specialEnd.Y, limMinY, networkStep);
                    segment.startZ = segment.endZ = 0;
                    segment.slope = 0;
                    segment.lateralSlope = -1;
                    gridAutoSegments.Add(segment);
                }

                // specialObj is reused for every item, so its poly is disposed once after the
                // loop.
                SylarelApplication.Current.Sylarel.DisposePoly(specialObj.P);
            }
            finally
            {
                progBar._ClosePercent();
            }

            return gridAutoSegments;
        }

        /// <summary>
        /// Tests the link from the current node to its neighbour in the given direction. If both
        /// ends qualify, it fills segment and returns true; otherwise it returns false before
        /// writing any field.
        /// </summary>
        private bool SegmentExists(
            SegmentCalculationParameters parameters,
            Coor3D cll, Coor3D otherCoord,
            ref GridSegment segment,
            SegmentDirection segmentDirection)
        {
            int offsetXFromCll = 0;
            int offsetYFromCll = 0;
            float distance = 1.0f;

            switch (segmentDirection)
            {
                case SegmentDirection.East:
                    offsetXFromCll = 1;
                    offsetYFromCll = 0;
                    distance = parameters.LinearDistance;
                    break;

                case SegmentDirection.NorthEast:
                    offsetXFromCll = 1;
                    offsetYFromCll = 1;
                    distance = parameters.CrossDistance;
                    break;

                case SegmentDirection.North:
                    offsetXFromCll = 0;
                    offsetYFromCll = 1;
                    distance = parameters.LinearDistance;
                    break;

                case SegmentDirection.NorthWest:
                    offsetXFromCll = -1;
                    offsetYFromCll = 1;
                    distance = parameters.CrossDistance;
                    break;
            }

            // The neighbour must be an allowed cell; off-bitmap neighbours, such as x - 1 at the
            // first column or y + 1 at the last row, fail here.
            if (parameters.ProhibitedIndex.IsAllowed(parameters.X + offsetXFromCll, parameters.Y + offsetYFromCll))
            {
                otherCoord.C.Y = cll.C.Y + parameters.NetworkStep * offsetYFromCll;
                otherCoord.C.X = cll.C.X + parameters.NetworkStep * offsetXFromCll;

                int refIndex = 0;
                PPLineType border = this.Input_BorderAsPoly;
                // A link is kept only if both coordinates lie inside the border polygon itself,
                // not just inside its rasterised cells.
                if (!border._InPolygon(ref cll.C, IntPtr.Zero, ref refIndex))
                    return false;

                if (!border._InPolygon(ref otherCoord.C, IntPtr.Zero, ref refIndex))
                    return false;

                segment.startX = CorridorUtil.Instance.GetId(cll.C.X, parameters.LimitMinX, parameters.NetworkStep);
                segment.startY = CorridorUtil.Instance.GetId(cll.C.Y, parameters.LimitMinY, parameters.NetworkStep);
                // End indices are offsets from the start index, so a NorthWest link from column 5,
                // row 2 ends at column 4, row 3.
                segment.endX = (uint)(segment.startX + offsetXFromCll);
                segment.endY = (uint)(segment.startY + offsetYFromCll);

                // The node's height comes from the geo function unless it came from a constant
                // area. A -1 from GetConstantHeight means no area matched, so the height is
                // computed then too, and the flag is cleared so that the slopes below are
                // calculated.
                if (parameters.CentralCoordinateHasConstantHeight == false || cll.Z < 0)
                {
                    GetZetValue(ref cll, parameters.ZetGeoFunction);
                    parameters.CentralCoordinateHasConstantHeight = false;
                }

                // The neighbour follows the same rule: it uses a constant area's height when one
                // matches and otherwise the geo function's value.
                bool otherCoordHasConstHeight = !parameters.ConstHeightIndex.IsAllowed(parameters.X + offsetXFromCll, parameters.Y + offsetYFromCll);
                if (otherCoordHasConstHeight)
                {
                    otherCoord.Z = GetConstantHeight(parameters.ConstantAreas, otherCoord);
                    if (otherCoord.Z < 0)
                    {
                        GetZetValue(ref otherCoord, parameters.ZetGeoFunction);
                        otherCoordHasConstHeight = false;
                    }
                }
                else
                {
                    GetZetValue(ref otherCoord, parameters.ZetGeoFunction);
                }

                segment.startZ = (float)cll.Z;
                segment.endZ = (float)otherCoord.Z;

                // A constant height at either end forces both slopes to 0.
                if (parameters.CentralCoordinateHasConstantHeight | otherCoordHasConstHeight)
                {
                    segment.slope = segment.lateralSlope = 0;
                }
                else
                {
                    // With a 10 m step, a NorthEast link spans about 14.14 m, so a 2 m rise gives
                    // a slope of about 0.141.
                    segment.slope = (float)((otherCoord.Z - cll.Z) / distance);
                    segment.lateralSlope = (float)CorridorUtil.Instance.GetLateralSlope(cll.C, otherCoord.C, 
                        parameters.ZetGeoFunction, distance);
                }

                return true;
            }

            return false;
        }

        private enum SegmentDirection { East, NorthEast, North, NorthWest }
        /// <summary>
        /// One instance is reused for every node: GenerateGrid resets X, Y and the constant-height
        /// flag before each node, and SegmentExists may clear the flag.
        /// </summary>
        class SegmentCalculationParameters
        {
            public int X { get; set; }
            public int Y { get; set; }
            public bool CentralCoordinateHasConstantHeight { get; set; }

            public ISylarelGeoFunction ZetGeoFunction { get; private set; }
            public ISylarelObjectCollection ConstantAreas { get; private set; }

            public double LimitMinX { get; private set; }
            public double LimitMinY { get; private set; }

            public double NetworkStep { get; private set; }
            public float LinearDistance { get; private set; }
            public float CrossDistance { get; private set; }

            public ICorridorBmpIndex ConstHeightIndex { get; private set; }
            public ICorridorBmpIndex ProhibitedIndex { get; private set; }

            public SegmentCalculationParameters(ISylarelGeoFunction zetGeoFunction, ISylarelObjectCollection constAreas,
                double limitMinX, double limitMinY, double networkStep, float linearDistance,
                ICorridorBmpIndex constHeightIndex, ICorridorBmpIndex prohibitedIndex)
            {
                this.ZetGeoFunction = zetGeoFunction;
                this.ConstantAreas = constAreas;
                this.LimitMinX = limitMinX;
                this.LimitMinY = limitMinY;
                this.NetworkStep = networkStep;
                this.LinearDistance = linearDistance;
                // Diagonal links are √2 times the straight length, so 10 m gives about 14.14 m.
                this.CrossDistance = (float)(linearDistance * Math.Sqrt(2));
                this.ConstHeightIndex = constHeightIndex;
                this.ProhibitedIndex = prohibitedIndex;
            }
        }

        /// <summary>
        /// Returns the height of the first constant-height area that contains the coordinate and
        /// has a non-empty point name; areas with empty names are skipped. The name must parse as a
        /// float in US culture, otherwise an exception is thrown. Returns -1 when no area matches
        /// or the collection is empty.
        /// </summary>
        private double GetConstantHeight(ISylarelObjectCollection constHeightAreas, Coor3D coord)
        {
            int colCount = constHeightAreas.NumElem;

            if (colCount > 0)
            {
                SylarelObjectEx constObj = SylarelObjectEx.CreateNew();
                for (int i = 0; i < colCount; i++)
                {
                    constHeightAreas.Get(i, ref constObj);

                    int searchItrIndex = 0;
                    if (constObj.P._InPolygon(ref coord.C, IntPtr.Zero, ref searchItrIndex))
                    {
                        if (!string.IsNullOrEmpty(constObj.O.Point.PName))
                        {
                            double constValue;
                            if (double.TryParse(constObj.O.Point.PName, System.Globalization.NumberStyles.Float,
                                Statics.UsCulture, out constValue))
                            {
                                // The reused object's poly is disposed on every exit path,
                                // including the throw.
                                SylarelApplication.Current.Sylarel.DisposePoly(constObj.P);
                                return constValue;
                            }

                            SylarelApplication.Current.Sylarel.DisposePoly(constObj.P);
                            throw new Exception(MultiLang.ml.ml_string(83, "Sabit kot alanının ismi sayısal bir değer değil."));
                        }
                    }
                }

                SylarelApplication.Current.Sylarel.DisposePoly(constObj.P);
            }

            return -1; // no const area
        }

        /// <summary>
        /// Writes the geo function's height into the coordinate's Z through the ref parameter.
        /// </summary>
        private bool GetZetValue(ref Coor3D coord, ISylarelGeoFunction zetGeoFunction)
        {
            coord.Z = CorridorUtil.Instance.calcZOf(coord.C, zetGeoFunction);
            return false;
        }

        #endregion

        #region Inner Classes
        #endregion
    }
}
