/*
 * Finds up to a requested number of least-cost routes between two points inside a border polygon.
 * FindRoute asks GetAnalyzer for a weighted graph. GetAnalyzer builds a grid through GetGrid, and
 * CreateAnalyzer turns it into that graph, costing each grid segment in both directions with the
 * corridor geo function. FindRoute then requests k shortest paths and turns each path of grid
 * indices back into a world-coordinate polyline that carries its cost figures. The last analyzer
 * is kept in the shared cache with a hash of its inputs, so a repeated search with unchanged
 * inputs reuses it. The Resolution property must be set before FindRoute is called, or it throws.
 */
namespace BelraVel.Com
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using MultiLang;
    using BelraVel.Analysis;
    using BelraVel.Cost;
    using BelraVel.Cost.CostValue;
    using BelraVel.Util;
    using BelraVel.Util.Cache;
    using BelraVel.Workflow;
    using NETUtils;
    using Sylarel.Interop.NcApi;
    using Sylarel.GeoFunction;
    using Sylarel.Interop;
    using Sylarel.Interop.Extensions.BDialog;
    using Sylarel.Interop.NMath;

    public class CorridorFinder : ICorridorFinder
    {
        /// <summary>
        /// Cookies returned by cache.Add for the three analyzer entries; they are static, so every
        /// instance shares them. GetAnalyzer uses them to remove the entries when the inputs
        /// change.
        /// </summary>
        private static int analyzerDataRotCookie;

        private static int analyzerLastUsedGridMetaRotCookie;

        private static int analyzerMetaRotCookie;

        /// <summary>
        /// Key under which the grid metadata value goes into the search metadata, so a new grid
        /// changes the serialized text and its hash.
        /// </summary>
        private const string OldGridMetaKey = "OldGridMetaKey";

        private Resolution resolution;

        /// <summary>
        /// Set only by the Resolution setter; the parameterless constructor leaves it false, and
        /// FindRoute then throws.
        /// </summary>
        private bool resolutionInitialized;

        public Resolution Resolution
        {
            get
            {
                return this.resolution;
            }

            set
            {
                this.resolution = value;
                this.resolutionInitialized = true;
            }
        }

        public CorridorFinder(Resolution resolution)
            : this()
        {
            this.Resolution = resolution;
        }

        public CorridorFinder()
        {
        }

        /// <summary>
        /// Grid üzerinde arama yapılacak objeyi oluşturur.
        /// </summary>
        /// <param name="geoFunction">Segment maliyetlerini hesaplayan GeoFunction nesnesi.</param>
        /// <param name="grid">içerisine arama ile ilgili düğümlerin yerleştiği List nesnesi.</param>
        /// <param name="borderCollection">mevcut cbd arama alanını temsil eden nesne.</param>
        /// <returns>Arama yapmaya yarayan bir nesne döndürür.</returns>
        private IAnalyzer CreateAnalyzer(
            ICorridorGeoFunction geoFunction, 
            ExtendingList grid, 
            ISylarelObjectCollection borderCollection, 
            bool favorSpecials)
        {
            // Grid oluşturulamadıysa boş dön
            if ( grid == null)  return null;
                
            // grid listesindeki segment sayısını alır.
            int segmentCount = grid.Count;
            // Analyzer is sized from the segment count before any element is added.
            IAnalyzer analyzer = AnalyzerFactory.GetAnalyzer(segmentCount);
            // Only the first object of the border collection is read, and only for its bounding
            // limits; its polygon is disposed at once.
            SylarelObjectEx borderEx = SylarelObjectEx.CreateNew();
            borderCollection.Get(0, ref borderEx);
            WorldType border = borderEx.P.GetLimits();
            SylarelApplication.Current.Sylarel.DisposePoly(borderEx.P);

            // Grid spacing in world units. With the border's lower-left corner it is passed to
            // GetVal to give the world coordinates used for costing.
            double step = CorridorUtil.Instance.ComputeNetworkStep(border, this.resolution);
            Coor3D startPoint = new Coor3D { C = { X = border.Cll.X, Y = border.Cll.Y } };
            // One dictionary is reused for every segment; both slope entries are overwritten at
            // the start of each iteration.
            Dictionary<CostComponentSourceType, double> parameters = 
                new Dictionary<CostComponentSourceType, double>();
            parameters.Add(CostComponentSourceType.Slope, 0);
            parameters.Add(CostComponentSourceType.LateralSlope, 0);

            // Without the utils interface or its progress bar, the analyzer is returned as
            // created, with no elements added and DoneAdding not called.
            ISylarelUtils nutils = SylarelApplication.Current.Sylarel.GetInterfaceByName<ISylarelUtils>();
            if (nutils == null)
            {
                return analyzer;
            }

            ISylarelProgressBar progressBar = nutils.ProgressBar;
            if (progressBar == null)
            {
                return analyzer;
            }

            try
            {
                // The progress maximum is the segment count, matching the counter updated below.
                progressBar._ShowPercent(segmentCount, 0, 0, ml.ml_string(54, "Analiz ediliyor (ESC - Durdur)"));

                // Border bound tespit edildi. Şimdi grid elemanları eklenecek.
                bool isGeographic = CorridorUtil.Instance.IsGeographicProjection();
                int counter = 0;
                // Both coordinates are reused across iterations; every field is reassigned for
                // each segment.
                Coor3D startCoor = new Coor3D();
                Coor3D endCoor = new Coor3D();
                double cost = 0;
                foreach (GridSegment segment in grid.GetAll())
                {
                    parameters[CostComponentSourceType.Slope] = segment.slope;
                    parameters[CostComponentSourceType.LateralSlope] = segment.lateralSlope;

                    startCoor.C.X = CorridorUtil.Instance.GetVal(segment.startX, startPoint.C.X, step);
                    startCoor.C.Y = CorridorUtil.Instance.GetVal(segment.startY, startPoint.C.Y, step);
                    startCoor.Z = segment.startZ;
                    endCoor.C.X = CorridorUtil.Instance.GetVal(segment.endX, startPoint.C.X, step);
                    endCoor.C.Y = CorridorUtil.Instance.GetVal(segment.endY, startPoint.C.Y, step);
                    endCoor.Z = segment.endZ;

                    // startCoor -> endCoor segmentinin maliyeti hesaplandi.
                    cost = ((CorridorGeoFunction)geoFunction).Calculate(startCoor, endCoor, parameters, isGeographic);

                    // A negative cost leaves this direction out of the graph; each direction is
                    // judged on its own.
                    if (cost >= 0)
                    {
                        // favor specials seçili ise special çizgi tipine ayırma işlemi gerçekleştirilir.
                        if (segment.lateralSlope < 0 & favorSpecials)
                        {
                            // Segments with negative lateral slope become 1000 times cheaper when
                            // favorSpecials is set; for example, a cost of 250 becomes 0.25. The
                            // non-short-circuit & evaluates both operands.
                            cost /= 1000;
                        }

                        // The graph stores grid indices, not world coordinates; FindRoute converts
                        // them back with the same corner and step.
                        analyzer.AddGridElement(segment.startX, segment.startY, segment.endX, segment.endY, (float) cost, true);
                    }

                    // For the reverse direction the slope sign is flipped and the lateral slope is
                    // kept; the next segment resets the slope, so the flip does not carry over.
                    parameters[CostComponentSourceType.Slope] *= -1;
                    cost = ((CorridorGeoFunction)geoFunction).Calculate(endCoor, startCoor, parameters, isGeographic);
                    if (cost >= 0)
                    {
                        // favor specials seçili ise special çizgi tipine ayırma işlemi gerçekleştirilir.
                        if (segment.lateralSlope < 0 & favorSpecials)
                        {
                            cost /= 1000;
                        }

                        analyzer.AddGridElement(segment.endX, segment.endY, segment.startX, segment.startY, (float)cost, true);
                    }

                    counter++;
                    // Progress and the ESC key are checked once every 1024 segments; on ESC the
                    // partly built analyzer is disposed and null is returned.
                    if ((counter % 1024) == 0)
                    {
                        progressBar._UpdatePercent(counter);
                        if (KeyboardManager.EscapePressed)
                        {
                            analyzer.Dispose();
                            return null;
                        }
                    }
                }

                // Marks the end of adding, after every segment has been processed.
                analyzer.DoneAdding();
            }
            finally
            {
                // Closes the progress bar on every exit from the try, including ESC and
                // exceptions.
                progressBar._ClosePercent();
            }

            return analyzer;
        }

        private ExtendingList GetGrid(
            ISylarelObjectCollection borderCollection, 
            ISylarelGeoFunction zetGeoFunction, 
            ISylarelObjectCollection specials, 
            ISylarelObjectCollection prohibited, 
            ISylarelObjectCollection constHeightItems)
        {
            // Builds the search grid from the border, prohibited, special and constant-height
            // collections, using the same resolution.
            SimpleGridGenerator gridGenerator = new SimpleGridGenerator(
                borderCollection,
                prohibited,
                specials, //Burada special'larin oldugu collection olacak
                constHeightItems,
                this.Resolution,
                zetGeoFunction);

            ExtendingList grid = null;
            try
            {
                grid = gridGenerator.Execute();
            }
            catch (Exception e)
            {
                // Any failure during generation is shown to the user and yields null;
                // CreateAnalyzer then returns null for the null grid.
                NETUtils.GUI.MessageBoxNET.Show(string.Format(ml.ml_string(60, "Hata oluştu {0}{1}"), Environment.NewLine, e.GetDetailedMessageText()));
                return null;
            }

            return grid;
        }

        private IAnalyzer GetAnalyzer(
            ICorridorGeoFunction geoFunction, 
            ISylarelObjectCollection borderCollection, 
            bool favorSpecials,
            ISylarelGeoFunction zetGeoFunction,
            ISylarelObjectCollection specials,
            ISylarelObjectCollection prohibited,
            ISylarelObjectCollection constHeightItems)
        {
            IAnalyzer analyzer = null;
            int metaKey = 0;

            // The grid is generated on every call, even when a cached analyzer is returned below.
            ExtendingList grid = GetGrid(borderCollection, zetGeoFunction, specials, prohibited, constHeightItems);
            ICache cache = CacheManager.GetCache();
            // Null until an analyzer has been cached, so null means the first run.
            object oldGridMeta = cache.GetActiveObject("analyzerLastUsedGridMetaKey");
            ICorridorMetaData currSearchMeta = new CorridorMetaData("AnalyzerMeta");
           
            // Only a CorridorGeoFunction adds its code and the favor flag to the metadata. Any
            // other type forces a rebuild by dropping the old grid meta.
            if (geoFunction is CorridorGeoFunction)
            {
                currSearchMeta.AddString("GeoFunction", geoFunction.GetCode().ToString());
                currSearchMeta.AddString("FavorSpecials", favorSpecials.ToString(Statics.UsCulture));
            }
            else
            {
                // GeoFunction tipi uygun olmadiginda veriyi sifirla.
                oldGridMeta = null;
            }

            // ilk defa çalışıyor. meta datası hazırlanıp işaretlemeler yapılıyor.
            if (oldGridMeta == null)
            {
                analyzer = this.CreateAnalyzer(
                    geoFunction,
                    grid,
                    borderCollection,
                    favorSpecials);

                if (analyzer != null)
                {
                    // Expects an int stored in the cache under gridMetaRotKey; it is recorded as
                    // the grid used for this analyzer.
                    int newGridMeta = (int)cache.GetActiveObject("gridMetaRotKey");
                    analyzerLastUsedGridMetaRotCookie = cache.Add(newGridMeta, "analyzerLastUsedGridMetaKey");

                    currSearchMeta.AddString(OldGridMetaKey, newGridMeta.ToString());
                    // The cache key is the hash of the serialized metadata: geo function code,
                    // favor flag, grid meta and the project path that Serialize adds.
                    metaKey = currSearchMeta.Serialize().GetHashCode();
                    analyzerMetaRotCookie = cache.Add(metaKey, "analyzerMetaRotKey");

                    analyzerDataRotCookie = cache.Add(analyzer, "analyzerDataRotKey");
                }

                return analyzer;
            }

            // A previous analyzer exists: compute the hash for the current inputs and compare it
            // with the stored one.
            int gridMeta = (int)cache.GetActiveObject("gridMetaRotKey");
            currSearchMeta.AddString(OldGridMetaKey, gridMeta.ToString());
            metaKey = currSearchMeta.Serialize().GetHashCode();
            // Same hash means unchanged inputs, so the cached analyzer is returned and the freshly
            // built grid is not used.
            if ((int)cache.GetActiveObject("analyzerMetaRotKey") == metaKey)
            {
                return cache.GetActiveObject("analyzerDataRotKey") as IAnalyzer;
            }

            (cache.GetActiveObject("analyzerDataRotKey") as IAnalyzer).Dispose();
            cache.Remove(analyzerMetaRotCookie);
            cache.Remove(analyzerDataRotCookie);
            cache.Remove(analyzerLastUsedGridMetaRotCookie);

            // Forces collection and finalization after the old analyzer is released, before a new
            // one is built.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            analyzer = this.CreateAnalyzer(
                    geoFunction,
                    grid,
                    borderCollection,
                    favorSpecials);
            if (analyzer != null)
            {
                // Rot üzerine yeni metayı/analyzer'ı kaydediyorum.
                // Yukarıda dispose edildi ama rot üzerindeki gridMeta'yı temizlemeye gerek yok. Çünkü üzerine yazılacak.
                analyzerLastUsedGridMetaRotCookie = cache.Add(gridMeta, "analyzerLastUsedGridMetaKey");
                analyzerMetaRotCookie = cache.Add(metaKey, "analyzerMetaRotKey");
                analyzerDataRotCookie = cache.Add(analyzer, "analyzerDataRotKey");
            }

            return analyzer;
        }

        public ISylarelObjectCollection FindRoute(
            Coor start, 
            Coor end, 
            ICorridorParameters parameters,
            ICorridorGeoFunction geoFunction,
            ISylarelObjectCollection borderCollection,
            ISylarelGeoFunction zetGeoFunction,
            ISylarelObjectCollection specials,
            ISylarelObjectCollection prohibited,
            ISylarelObjectCollection constHeightItems)
        {
            // Starts as an empty collection; it is returned as is when no analyzer or progress bar
            // is available.
            ISylarelObjectCollection result = SylarelApplication.Current.Sylarel2.NewCollection(0);
            result.DestroyAllObjects();

            if (!this.resolutionInitialized)
            {
                throw new Exception("Resolution is not initialized");
            }
            #region Sinir tespiti

            // Recomputes the same border corner and step as CreateAnalyzer, so world points map to
            // the same grid indices.
            SylarelObjectEx borderEx = SylarelObjectEx.CreateNew();
            borderCollection.Get(0, ref borderEx);
            WorldType border = borderEx.P.GetLimits();
            SylarelApplication.Current.Sylarel.DisposePoly(borderEx.P);
            double step = CorridorUtil.Instance.ComputeNetworkStep(border, this.resolution);

            #endregion

            IAnalyzer analyzer = this.GetAnalyzer(
                geoFunction,
                borderCollection,
                parameters.FavorSpecials,
                zetGeoFunction, 
                specials,
                prohibited, 
                constHeightItems);

            // No graph, or a graph with no elements, gives an empty collection rather than null.
            if (analyzer == null || analyzer.ElementCount <= 0)
            {
                return result;
            }

            #region A* algoritması ile elde edilecek yollar

            ISylarelUtils nutils = SylarelApplication.Current.Sylarel.GetInterfaceByName<ISylarelUtils>();
            if (nutils == null)
            {
                return result;
            }

            ISylarelProgressBar progressBar = nutils.ProgressBar;
            if (progressBar == null)
            {
                return result;
            }

            try
            {
                progressBar._ShowPercent(parameters.AlternativeCount, 0, 0,  string.Concat(ml.ml_string(55, "Çözümleniyor "), ml.ml_string(56, "(ESC - Durdur)")));

                int answerCount = 0;
                // World to grid index by rounding; for example, with corner X 1000, step 10 and
                // start X 1234, (234 / 10) = 23.4 gives index 23.
                uint startY = (uint)Math.Round((start.Y - border.Cll.Y)/step);
                uint startX = (uint)Math.Round((start.X - border.Cll.X)/step);
                uint endY = (uint)Math.Round((end.Y - border.Cll.Y)/step);
                uint endX = (uint)Math.Round((end.X - border.Cll.X)/step);
                // Reused for every node of every path; its Z is only overwritten when the height
                // function returns Ok.
                Coor3D keyCoor = new Coor3D();

                bool isGeographic = CorridorUtil.Instance.IsGeographicProjection();

                // Requests AlternativeCount paths, with VariationRatio passed on to the analyzer.
                foreach(IList<Point> path in analyzer.GetKShortestPath(startX, startY, endX, endY, parameters.AlternativeCount, parameters.VariationRatio))
                {
                    // An empty path ends the search with null, unlike the empty collection of
                    // other early returns; routes already collected are discarded.
                    if (path.Count == 0)
                    {
                        result.DestroyAllObjects();
                        return null; // çözümlenemediyse null dön
                    }

                    SylarelObject resultObj = SylarelApplication.Current.Sylarel.NewObject(Cases.PolyCase);
                    PPLineType resultPoly = SylarelApplication.Current.Sylarel.NewPoly();
                    // An empty prevPoint marks the first node, which is always added directly.
                    Coor prevPoint = Coor.Empty;
                    int prevKey = -1;
                    foreach (Point node in path)
                    {
                        // Grid index back to world coordinates: corner + index × step.
                        keyCoor.C.X = border.Cll.X + node.X*step;
                        keyCoor.C.Y = border.Cll.Y + node.Y*step;

                        if (zetGeoFunction != null)
                        {
                            Coor3DVal coor3DVal = new Coor3DVal();
                            coor3DVal.C = keyCoor;
                            // On any result other than Ok, Z keeps the value left by the previous
                            // node.
                            if (zetGeoFunction.GeoFunction(ref coor3DVal) == SylarelResult.Ok)
                            {
                                keyCoor.Z = coor3DVal.Val;
                            }
                        }

                        // The node key, paired with the previous key, looks up a special line that
                        // replaces the straight step between the two nodes.
                        int currKey = CorridorUtil.Instance.BuildKeyOf(keyCoor);
                        if (!prevPoint.IsEmpty)
                        {
                            // For a special line with 4 vertices, the forward case adds vertices
                            // 1, 2, 3 and the reverse case adds 2, 1, 0.
                            PPLineType special = ((CorridorGeoFunction)geoFunction).GetSpecial(prevKey, currKey);
                            if (special != null)
                            {
                                int specialNum = special.Num;
                                Coor specialFirstCoor = special[0].C;

                                // If the line starts at the previous point it is added front to
                                // back, otherwise back to front; the vertex at the previous point
                                // is skipped in both cases.
                                if (Math.Abs(specialFirstCoor.Y - prevPoint.Y) < Statics.Epsilon && Math.Abs(specialFirstCoor.X - prevPoint.X) < Statics.Epsilon)
                                {
                                    for (int i = 1; i < specialNum; i++)
                                    {
                                        resultPoly.Add(special[i]);
                                    }
                                }
                                else
                                {
                                    for (int i = specialNum - 2; i >= 0; i--)
                                    {
                                        resultPoly.Add(special[i]);
                                    }
                                }
                            }
                            else
                            {
                                // With no special line between the two nodes, only the node itself
                                // is added.
                                resultPoly.Add(keyCoor.C.X, keyCoor.C.Y, (float)keyCoor.Z);     
                            }
                        }
                        else
                        {
                            resultPoly.Add(keyCoor.C.X, keyCoor.C.Y, (float)keyCoor.Z);
                        }

                        // Kept so the next node can look up the special line and check its
                        // direction.
                        prevPoint = keyCoor.C;
                        prevKey = currKey;
                    }

                    // The whole polyline is costed once. A null result skips adding the route, but
                    // it is still counted on the progress bar.
                    ICostValues costVals = ((CorridorGeoFunction)geoFunction).Calculate(resultPoly, isGeographic);
                    if (costVals != null)
                    {
                        // The route's figures go into object fields: W holds length, ObjName total
                        // cost, Thicknes average slope and Cls maximum slope, with text in US
                        // culture.
                        resultObj.W = (float) costVals.Length;
                        resultObj.ObjName = costVals.TotalCost.ToString(Statics.UsCulture);
                        resultObj.Thicknes = costVals.AvgSlope;
                        resultObj.Cls = costVals.MaxSlope.ToString(Statics.UsCulture);
                        resultObj.Tag = Cases.PolyCase;
                        ISylarel6BackRef bkref = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                        result.Add(resultObj, bkref, resultPoly, IntPtr.Zero);

                        // ESC is checked after each added route; all collected routes are
                        // destroyed and null is returned.
                        if (KeyboardManager.EscapePressed)
                        {
                            result.DestroyAllObjects();
                            SylarelApplication.Current.Sylarel.DisposePoly(resultPoly);
                            return null;
                        }
                    }

                    answerCount++;
                    progressBar._UpdatePercent(answerCount);

                    // The working polyline is disposed at the end of each path iteration, after it
                    // has been added.
                    SylarelApplication.Current.Sylarel.DisposePoly(resultPoly);
                }
            }
            finally
            {
                progressBar._ClosePercent();
            }
            #endregion

            // Forces collection and finalization before returning the routes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            return result;
        }
    }
}
