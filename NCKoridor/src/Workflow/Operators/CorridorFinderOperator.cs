/*
 * Finds one or more alternative corridor routes between given points and outputs them as rows of
 * an in-memory spatial table, with slope, cost and length for each row. Run copies the operator
 * variables into the parameter filter and collects points through GetStartEndPoints. Depending on
 * whether lines were read and on the solution mode, it passes point pairs or the whole chain to
 * Execute. Execute searches each consecutive leg; a single leg goes straight to Sort, while
 * several legs are first joined alternative by alternative in CombineResult. The terrain model and
 * the cost surface function are initialized before the search and released in a finally block.
 */
using Sylarel.Workflow;
using Sylarel.Interop;
using Sylarel.Interop.NMath;
using NCKoridor.Workflow.DataTypes;
using NCKoridor.Util;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Sylarel.Data;
using Sylarel.Topology.Geometries;
using BelraVel.Com;
using BelraVel.Util;

namespace NCKoridor.Workflow.Operators
{
    internal class CorridorFinderOperator : CorridorAnalysisOperatorBase
    {
        /// <summary>
        /// Input indices must match the order in which the constructor adds the inputs: parameters
        /// first, then the table of A and B geometries.
        /// </summary>
        private const int INPUT_INDEX_CORRIDOR_PARAMS = 0;
        private const int INPUT_INDEX_A_AND_B_POINTS = 1;

        /// <summary>
        /// Each name must equal the SetName call on its variable in the constructor, because Run
        /// looks the values up by these names.
        /// </summary>
        private const string VAR_NAME_ALTERNATIVE_COUNT = "alternativeCount";
        private const string VAR_NAME_MIDDLE_POINT_MODE = "middlePointMode";
        private const string VAR_NAME_UNIQUENESS_OF_ALTERNATIVES = "uniquenessOfAlternatives";
        private const string VAR_NAME_FAVOR_SPECIALS = "favorSpecials";



        /// <summary>
        /// The numeric values are the combo box indices: Run compares the selected index with
        /// FromFirstPointToOtherPoints, so the order here must match PointsSolutionModes.
        /// </summary>
        private enum PointsSolutionMode
        {
            VisitOneByOne,
            FromFirstPointToOtherPoints
        }

        /// <summary>
        /// Cleared and set by GetStartEndPoints as soon as any LineString row is read, so a single
        /// line in the input switches Run to pairwise line mode for the whole table.
        /// </summary>
        bool _A_And_B_Point_Is_Line = false;
        /// <summary>
        /// Captions are listed in the same order as the PointsSolutionMode values, so index 0 is
        /// VisitOneByOne and index 1 is FromFirstPointToOtherPoints.
        /// </summary>
        string[] PointsSolutionModes = {
                                           MultiLang.ml.ml_string(97, "Noktalara Sırayla Uğra"),
                                           MultiLang.ml.ml_string(98, "İlk Noktadan Diğerlerine")
                                       };
        public CorridorFinderOperator()
            : base()
        {
            Style.Caption = MultiLang.ml.ml_string(24, "Koridor Analizi") + "/" + MultiLang.ml.ml_string(99, "Koridor Bul");
            Style.Description = "";
            Style.Comment = "";

            GUID = "BelraVel.CorridorFinderOperator";


            Style.HelpID = (int)NCKoridor.Util.CUtils.GetHelpID("CorridorFinderOperator");
            Style.HelpFileName = NCKoridor.Util.CUtils.HelpFilePath;



            // The parameter input is read in Run as the first item of its data collection and cast
            // to IDorneVoAnalysisParameters, so the data type registered here must deliver that
            // interface.
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(CorridorDataTypes.CorridorParameters.GUID, MultiLang.ml.ml_string(100, "Koridor Analizi Parametreleri"), 1, 1));
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_SPATIAL_TABLE_DATATYPE, MultiLang.ml.ml_string(101, "A ve B noktaları"), 1, 1));

            // The alternative count is read back as an int in Run, and any value below 1 is raised
            // to 1 there before it reaches the filter.
            var varAlternateCount = SylarelWorkflowFactory._Create_ISylarelVariable_Integer(
                    MultiLang.ml.ml_string(30, "Bulunacak Alternatif Yol Sayısı"),
                    MultiLang.ml.ml_string(102, "Bulunacak alternatif yol sayısını belirtin."),
                    1,
                    VariableAttibutes.VisibleInUI);

            varAlternateCount.SetName(VAR_NAME_ALTERNATIVE_COUNT);
            Variables.Add(varAlternateCount);



            // Run reads this track bar as an integer step and turns it into a variation ratio of
            // 1.0 plus one tenth per step.
            var varUniquenessOfAlternatives = SylarelWorkflowFactory._Create_ISylarelVariable_TrackBar(
                MultiLang.ml.ml_string(34, "Alternatiflerin Benzersizliği"),
                "",
                1,
                VariableAttibutes.VisibleInUI,
                10,
                1,
                3,
                1);

            varUniquenessOfAlternatives.SetName(VAR_NAME_UNIQUENESS_OF_ALTERNATIVES);
            Variables.Add(varUniquenessOfAlternatives);

            // Defaults to true; Run copies the flag into the filter, and Execute passes it on to
            // the route finder.
            var varFavorSpecials = SylarelWorkflowFactory._Create_ISylarelVariable_Boolean(
                                MultiLang.ml.ml_string(103, "Özel Yapılardan Geçiş Öncelikli Olsun"),
                                MultiLang.ml.ml_string(104, "En elverişli güzergah bulunurken köprü-tünel-viyadük gibi özel yapılara geçiş önceliği tanınıp tanınmayacağını bu alandan seçin.")+Environment.NewLine+
                                MultiLang.ml.ml_string(105, "Ön tanımlı olarak bu yapılara öncelik tanınmaktadır."),
                                true,
                                VariableAttibutes.VisibleInUI);

            varFavorSpecials.SetName(VAR_NAME_FAVOR_SPECIALS);
            Variables.Add(varFavorSpecials);


            // Only consulted when no line geometry was read; with lines in the input, Run pairs
            // the line ends and ignores this mode.
            var varMiddlePointMode = SylarelWorkflowFactory._Create_ISylarelVariable_ComboBoxSelectedIndex(
                                    MultiLang.ml.ml_string(106, "Çözüm Modu"),
                                    MultiLang.ml.ml_string(107, "2'den fazla nokta seçilirse noktaların çözüm şeklini belirtin."),
                                    PointsSolutionModes.ToList<string>(),
                                    (int)PointsSolutionMode.VisitOneByOne,
                                    VariableAttibutes.None,
                                    "",
                                    true,
                                    false,
                                    true);

            varMiddlePointMode.SetName(VAR_NAME_MIDDLE_POINT_MODE);
            Variables.Add(varMiddlePointMode);

            //OUTPUTS
            Output = SylarelWorkflowFactory._Create_ISylarelOperatorOutput(SYLAREL_SPATIAL_TABLE_DATATYPE, MultiLang.ml.ml_string(108, "Konumsal Veri Koleksiyonu"));
        }

        /// <summary>
        /// The new instance rebuilds its inputs, variables and output in the constructor, and
        /// CloneTo is then applied to carry the configured state onto it.
        /// </summary>
        public override ISylarelOperator Clone()
        {
            var clone = new CorridorFinderOperator();
            CloneTo(clone);
            return clone;
        }


        public override void Done()
        {

        }


        /// <summary>
        /// Returns the first cost component whose source is a cost surface, or null if there is
        /// none; later ones are ignored.
        /// </summary>
        private BelraVel.Cost.GeoFuncCostComponent GetGeoFunctionCostComponent(BelraVel.Util.ICorridorFilter corridorFilter)
        {
            BelraVel.Cost.GeoFuncCostComponent comp = null;

            for (int i = 0; i < corridorFilter.ComponentCount; i++)
            {
                if (corridorFilter.GetComponent(i).SourceType == BelraVel.Cost.CostComponentSourceType.SylarelLayer)
                {
                    // The as cast gives null when a component with this source type is not a
                    // GeoFuncCostComponent, and the loop still stops at it, so a later matching
                    // component is never returned.
                    comp = corridorFilter.GetComponent(i) as BelraVel.Cost.GeoFuncCostComponent;
                    break;
                }
            }

            return comp;
        }

        public override ISylarelRunResult Run()
        {
            var result = SylarelWorkflowFactory._Create_ISylarelRunResult(true, string.Empty);

            // Only the first item of the parameter input is used; a missing item or one of another
            // type both end in the failure below.
            var corridorParams = Inputs.GetItem(INPUT_INDEX_CORRIDOR_PARAMS).DataCollection.GetItem(0) as IDorneVoAnalysisParameters;

            if (corridorParams == null)
            {
                result.Success = false;
                result.Message = MultiLang.ml.ml_string(109, "Koridor analizi parametre nesnesi düzgün oluşturulmamış");
                return result;
            }


            // AraziModeli is not required here; every later use of it is guarded by its own null
            // check.
            if (corridorParams.BorderItems == null ||
             corridorParams.ConstHeightItems == null ||
              corridorParams.FilterCarrier == null ||
               corridorParams.ProhibitedAreas == null ||
                corridorParams.SpecialItems == null)
            {
                result.Success = false;
                result.Message = MultiLang.ml.ml_string(111, "Koridor analizi parametreleri boş değer içeremez.");
                return result;
            }


            // Values of zero or below are raised to 1, so the filter always asks for at least one
            // route; for example, 0 becomes 1.
            int alternativeCount = (int)Variables.GetNamedVariable(VAR_NAME_ALTERNATIVE_COUNT).Value;

            if (alternativeCount < 1)
            {
                alternativeCount = 1;
            }

            corridorParams.FilterCarrier.Filter.AlternativeCount = (uint)alternativeCount;
            // Each track bar step adds 0.1 to a base of 1.0; for example, a value of 3 gives 1.0 +
            // 3 × 0.1 = 1.3.
            corridorParams.FilterCarrier.Filter.UniquenessOfAlternatives = 1.0d + Convert.ToInt32(Variables.GetNamedVariable(VAR_NAME_UNIQUENESS_OF_ALTERNATIVES).Value) * 0.1d;
            corridorParams.FilterCarrier.Filter.FavorSpecials = Convert.ToBoolean(Variables.GetNamedVariable(VAR_NAME_FAVOR_SPECIALS).Value);

            // This call also sets _A_And_B_Point_Is_Line, which picks the branch further down, so
            // it must run before the mode decision.
            var startEndPoints = GetStartEndPoints();
            if (startEndPoints.Count < 2)
            {
                result.Success = false;
                result.Message = MultiLang.ml.ml_string(112, "Başlangıç ve bitiş noktaları bulunamıyor.");
                return result;
            }



            /*
             * FOR CALCULATING COST
             */
            BelraVel.Cost.GeoFuncCostComponent geoFuncComp = null;
            // The try starts before the Init calls so that the finally block releases the terrain
            // model and the cost function even if the search throws; exceptions from Execute are
            // not caught here.
            try
            {
                if (corridorParams.AraziModeli != null)
                {
                    double min, max;
                    // Init is paired with Done in the finally block; the min and max it reports
                    // are not used by this operator.
                    corridorParams.AraziModeli.Init(out min, out max);
                }



                // Only the first cost surface component is initialized; geoFuncComp stays null
                // until this point, so the finally block skips it if an earlier step failed.
                geoFuncComp = GetGeoFunctionCostComponent(corridorParams.FilterCarrier.Filter);
                if (geoFuncComp != null && geoFuncComp.CostGeoFunction != null)
                {
                    double min, max;
                    geoFuncComp.CostGeoFunction.Init(out min, out max);
                }


                // One geo function is built and shared by every Execute call in all three modes
                // and by the per-route cost Calculate calls.
                var corridorGeoFunction = new BelraVel.Com.CorridorGeoFunction(corridorParams.SpecialItems,
                                                                                    corridorParams.ConstHeightItems,
                                                                                    corridorParams.BorderItems,
                                                                                    corridorParams.FilterCarrier.Filter,
                                                                                    corridorParams.FilterCarrier.Filter.DefaultUnitCost,
                                                                                    corridorParams.FilterCarrier.Filter.Resolution,
                                                                                    corridorParams.AraziModeli);




                // If the factory returns null, the whole search is skipped, Output is not set and
                // the result still reports success.
                var spatialTable = SylarelDataProviderFactories.NewMemoryTable("RESULTS");


                if (spatialTable != null)
                {
                    var colID = spatialTable.NewColumn("Id", SylarelDataType.Short);
                    spatialTable.Columns.Add(colID);
                    // Id is the primary key column; rows are numbered from 1 as they are added.
                    spatialTable.Indexes.Add(spatialTable.Indexes.NewIndex<PrimaryIndex>(new string[] { "Id" }));


                    // All metric columns are Real and are filled from the CorridorCost that
                    // Calculate returns for each found route.
                    var colMaxSlope = spatialTable.NewColumn("MaxSlope", SylarelDataType.Real);
                    colMaxSlope.Caption = MultiLang.ml.ml_string(38, "Maksimum Eğim");
                    spatialTable.Columns.Add(colMaxSlope);

                    var colTotCost = spatialTable.NewColumn("TotalCost", SylarelDataType.Real);
                    colTotCost.Caption = MultiLang.ml.ml_string(35, "Toplam Maliyet");
                    spatialTable.Columns.Add(colTotCost);

                    var colLength = spatialTable.NewColumn("Length", SylarelDataType.Real);
                    colLength.Caption = MultiLang.ml.ml_string(39, "Uzunluk");
                    spatialTable.Columns.Add(colLength);


                    var colAvgSlope = spatialTable.NewColumn("AvgSlope", SylarelDataType.Real);
                    colAvgSlope.Caption = MultiLang.ml.ml_string(40, "Ortalama Eğim");
                    spatialTable.Columns.Add(colAvgSlope);

                    var colLine = spatialTable.NewColumn<IGeometryColumn>("POLY", SylarelDataType.Geometry);
                    spatialTable.Columns.Add(colLine);




                    // Line input always wins over the selected solution mode: each line
                    // contributed its two end points, so points are taken two at a time as start
                    // and end.
                    if (_A_And_B_Point_Is_Line)
                    {
                        // An odd count can only arise when point rows are mixed with line rows,
                        // because every line adds exactly two points.
                        if (startEndPoints.Count % 2 == 0)
                        {
                            // Example: two lines give four points, so pairs (0,1) and (2,3) are
                            // each searched separately; a pair with no result adds no rows and
                            // sets no error.
                            for (int i = 0; i < startEndPoints.Count; i += 2)
                            {
                                var pair = new List<Coor>();
                                pair.Add(startEndPoints[i]);
                                pair.Add(startEndPoints[i + 1]);
                                var objCollection = Execute(pair, corridorGeoFunction, corridorParams);
                                if (objCollection != null && objCollection.NumElem > 0)
                                {
                                    for (int r = 0; r < objCollection.NumElem; r++)
                                    {
                                        var objEx = new SylarelObjectEx();
                                        objCollection.Get(r, ref objEx);

                                        // Every returned route is rated again with the shared geo
                                        // function, which is told whether the map coordinates are
                                        // geographic; routes whose cost comes back null get no
                                        // row.
                                        var corridorCost = corridorGeoFunction.Calculate(objEx.P, Sylarel.Interop.SylarelApplication.Current.Sylarel.ObjectDraw.CoorMapper.IsGeo);

                                        if (corridorCost != null)
                                        {
                                            Geometry geometry = objEx.P.ToGeometry();
                                            var row = spatialTable.NewRow();
                                            row.SetValue(colMaxSlope, corridorCost.MaxSlope);
                                            row.SetValue(colTotCost, corridorCost.TotalCost);
                                            row.SetValue(colLength, corridorCost.Length);
                                            row.SetValue(colAvgSlope, corridorCost.AvgSlope);
                                            row.SetValue(colLine, geometry);
                                            // Id is set from the row count before Add, so ids run
                                            // 1, 2, 3 in the order the rows are added.
                                            row.SetValue(colID, spatialTable.Rows.Count + 1);

                                            spatialTable.Rows.Add(row);
                                        }
                                    }

                                    // The route objects are released once their rows have been
                                    // written, because Execute hands back a new collection for
                                    // each call.
                                    objCollection.DestroyAllObjects();
                                }
                            }
                        }
                        else
                        {
                            result.Success = false;
                            result.Message = MultiLang.ml.ml_string(113, "Başlangıç ve bitiş noktaları çözümlenemiyor.");
                            return result;
                        }
                    }
                    else if (Convert.ToInt32(Variables.GetNamedVariable(VAR_NAME_MIDDLE_POINT_MODE).Value) == (int)PointsSolutionMode.FromFirstPointToOtherPoints)
                    {
                        // Example: with points P0, P1 and P2, the routes searched are P1 to P0 and
                        // then P2 to P0; each point after the first is the start, and the first
                        // point is always the target.
                        for (int i = 1; i < startEndPoints.Count; i++)
                        {
                            var pair = new List<Coor>();
                            pair.Add(startEndPoints[i]);
                            pair.Add(startEndPoints[0]);
                            var objCollection = Execute(pair, corridorGeoFunction, corridorParams);
                            // A failed pair does not stop the loop: later pairs still add rows,
                            // Success stays false and each failure overwrites the message, so only
                            // the last failing pair is reported.
                            if (objCollection == null || objCollection.NumElem == 0)
                            {
                                var proj = ISylarelExtensions.Projection(SylarelApplication.Current.Sylarel);

                                var cor1 = pair[0];
                                var cor2 = pair[1];

                                // Both ends are formatted with the application's current
                                // projection; the northing is shown as X and the easting as Y in
                                // the message.
                                string northing = SylarelApplication.Current.Sylarel.US.FormatCoorNP(ref proj, ref cor1);
                                string easting = SylarelApplication.Current.Sylarel.US.FormatCoorEP(ref proj, ref cor1);
                                var source = $"Y: {easting}, X: {northing}";

                                northing = SylarelApplication.Current.Sylarel.US.FormatCoorNP(ref proj, ref cor2);
                                easting = SylarelApplication.Current.Sylarel.US.FormatCoorEP(ref proj, ref cor2);
                                var target = $"Y: {easting}, X: {northing}";

                                result.Success = false;
                                result.Message = string.Format(MultiLang.ml.ml_string(114, "Başlangıç: {0} ve Hedef: {1} için sonuç bulunamadı."), source, target);
                            }
                            else
                            {
                                for (int r = 0; r < objCollection.NumElem; r++)
                                {
                                    var objEx = new SylarelObjectEx();
                                    objCollection.Get(r, ref objEx);

                                    var corridorCost = corridorGeoFunction.Calculate(objEx.P, Sylarel.Interop.SylarelApplication.Current.Sylarel.ObjectDraw.CoorMapper.IsGeo);

                                    if (corridorCost != null)
                                    {
                                        Geometry geometry = objEx.P.ToGeometry();
                                        var row = spatialTable.NewRow();
                                        row.SetValue(colMaxSlope, corridorCost.MaxSlope);
                                        row.SetValue(colTotCost, corridorCost.TotalCost);
                                        row.SetValue(colLength, corridorCost.Length);
                                        row.SetValue(colAvgSlope, corridorCost.AvgSlope);
                                        row.SetValue(colLine, geometry);
                                        row.SetValue(colID, spatialTable.Rows.Count + 1);

                                        spatialTable.Rows.Add(row);
                                    }
                                }

                                objCollection.DestroyAllObjects();
                            }
                        }
                    }
                    else
                    {
                        // The whole list is searched as one chain, such as A to B to C, and joined
                        // into complete routes; any leg without a result makes Execute return
                        // null, handled below.
                        var objCollection = Execute(startEndPoints, corridorGeoFunction, corridorParams);
                        if (objCollection == null || objCollection.NumElem == 0)
                        {
                            result.Success = false;
                            result.Message = MultiLang.ml.ml_string(115, "Sonuç bulunamadı.");
                        }
                        else
                        {
                            for (int r = 0; r < objCollection.NumElem; r++)
                            {
                                var objEx = new SylarelObjectEx();
                                objCollection.Get(r, ref objEx);

                                var corridorCost = corridorGeoFunction.Calculate(objEx.P, Sylarel.Interop.SylarelApplication.Current.Sylarel.ObjectDraw.CoorMapper.IsGeo);

                                if (corridorCost != null)
                                {
                                    Geometry geometry = objEx.P.ToGeometry();
                                    var row = spatialTable.NewRow();
                                    row.SetValue(colMaxSlope, corridorCost.MaxSlope);
                                    row.SetValue(colTotCost, corridorCost.TotalCost);
                                    row.SetValue(colLength, corridorCost.Length);
                                    row.SetValue(colAvgSlope, corridorCost.AvgSlope);
                                    row.SetValue(colLine, geometry);
                                    row.SetValue(colID, spatialTable.Rows.Count + 1);

                                    spatialTable.Rows.Add(row);
                                }
                            }

                            objCollection.DestroyAllObjects();
                        }
                    }



                    // Reset is called before the table is handed out, so readers start from the
                    // first row.
                    spatialTable.Reset();
                    // This assignment comes after every mode, so it replaces the null that Execute
                    // writes when a leg fails; a failing run can therefore still output a table
                    // holding the rows of other pairs.
                    Output.Data = spatialTable;
                }

            }
            finally
            {
                // Done is called for the terrain model whenever it exists, matching the Init at
                // the top of the try.
                if (corridorParams.AraziModeli != null)
                {
                    corridorParams.AraziModeli.Done();
                }

                if (geoFuncComp != null && geoFuncComp.CostGeoFunction != null)
                {
                    geoFuncComp.CostGeoFunction.Done();
                }
            }

            return result;
        }


         /// <summary>
         /// Point or parameter problems throw here instead of setting a failed result, and Run lets
         /// those exceptions pass up after its finally block.
         /// </summary>
         public Sylarel.Interop.NcApi.ISylarelObjectCollection Execute(List<Coor> startEndPoints,
             BelraVel.Com.ICorridorGeoFunction corridorGeoFunction,
             IDorneVoAnalysisParameters corridorParams)
        {

            if (startEndPoints == null || startEndPoints.Count < 2)
            {
                throw new Exception(MultiLang.ml.ml_string(116, "Başlangıç bitiş noktalarına erişilemiyor."));
            }

            if (corridorParams.BorderItems == null)
            {
                throw new Exception(MultiLang.ml.ml_string(117, "Sınır bilgisine erişilemiyor."));
            }

            if (corridorGeoFunction == null)
            {
                throw new Exception(MultiLang.ml.ml_string(118, "GeoFunction nesnesine erişilemiyor"));
            }


            // The finder reads its options from this separate parameter object, so the filter
            // values that Run set are copied across here.
            var corParams = new BelraVel.Com.CorridorParameters();
            corParams.FavorSpecials = corridorParams.FilterCarrier.Filter.FavorSpecials;
            corParams.AlternativeCount = (int)corridorParams.FilterCarrier.Filter.AlternativeCount;
            corParams.VariationRatio = corridorParams.FilterCarrier.Filter.UniquenessOfAlternatives;



            var finder = new BelraVel.Com.CorridorFinder(corridorParams.FilterCarrier.Filter.Resolution);

            // There is one slot per leg: n points give n − 1 legs, so three points A, B and C fill
            // slot 0 with A to B and slot 1 with B to C.
            var resultingSetList = new Sylarel.Interop.NcApi.ISylarelObjectCollection[startEndPoints.Count - 1];
            Coor startPoint = Coor.Empty;
            for (int i = 0; i < startEndPoints.Count; i++)
            {
                var endPoint = startEndPoints[i];
                // startPoint is empty only on the first pass, which just records the first point
                // as the start of the next leg.
                if (!startPoint.IsEmpty)
                {
                    resultingSetList[i - 1] = finder.FindRoute(startPoint,
                                                    endPoint,
                                                    corParams,
                                                    corridorGeoFunction,
                                                    corridorParams.BorderItems,
                                                    corridorParams.AraziModeli,
                                                    corridorParams.SpecialItems,
                                                    corridorParams.ProhibitedAreas,
                                                    corridorParams.ConstHeightItems);


                    // One empty leg breaks the chain, so the output is cleared, the legs found so
                    // far are released and the whole run gives no result.
                    if (resultingSetList[i - 1] == null || resultingSetList[i - 1].NumElem == 0)
                    {
                        // This releases the legs before the failed one, indices 0 to i − 2; the
                        // failed slot itself holds null or an empty collection.
                        for (int leg = 0; leg < i - 1; leg++)
                            resultingSetList[leg].DestroyAllObjects();
                        Output.Data = null;
                        return null;
                    }
                }

                startPoint = endPoint;
            }

            // With exactly two points there is a single leg, so it is only sorted; with more
            // points the legs are first joined by CombineResult.
            if (startEndPoints.Count == 2)
            {
                return Sort(resultingSetList[0]);
            }
            else
            {
                return CombineResult(resultingSetList);
            }
        }


        private Sylarel.Interop.NcApi.ISylarelObjectCollection CombineResult(Sylarel.Interop.NcApi.ISylarelObjectCollection[] resultingSet)
        {
            // The leg with the fewest alternatives sets how many joined routes are built, and
            // every leg is read by the same indices.
            int objCount = resultingSet.Min(set => set.NumElem);
            var arrPolys = new List<Coor>[objCount];
            var arrObjNames = new double[objCount];

            for (int i = 0; i < resultingSet.Length; i++)
            {
                var set = resultingSet[i];
                for (int objIndex = 0; objIndex < objCount; objIndex++)
                {
                    // The coordinate list for each joined route is created while reading the first
                    // leg and extended by every later leg in leg order.
                    if (i == 0)
                    {
                        arrPolys[objIndex] = new List<Coor>();
                    }

                    SylarelObjectEx objEx = new SylarelObjectEx();
                    set.Get(objIndex, ref objEx);

                    double objNumber = 0;
                    // Object names are parsed as numbers in the US culture and summed per joined
                    // route; a name that does not parse adds nothing to the sum.
                    if (double.TryParse(objEx.O.ObjName, NumberStyles.Float, Statics.UsCulture, out objNumber))
                    {
                        arrObjNames[objIndex] += objNumber;
                    }



                    for (int p = 0; p < objEx.P.Num; p++)
                    {
                        var c = objEx.P[p];
                        arrPolys[objIndex].Add(c.C);
                    }
                }

                // Each leg's objects are released right after its coordinates are copied,
                // including alternatives beyond objCount.
                set.DestroyAllObjects();
            }


            var collection = SylarelApplication.Current.Sylarel.NewCollection(0);
            for (int objIndex = 0; objIndex < arrPolys.Length; objIndex++)
            {
                SylarelObjectEx resultObj = new SylarelObjectEx();
                // Each joined route becomes a new ArcPoly object whose polyline holds the
                // coordinates of all its legs in order.
                resultObj.O = SylarelApplication.Current.Sylarel.NewObject(Sylarel.Interop.NMath.Cases.ArcPoly);
                resultObj.P = SylarelApplication.Current.NewPoly();

                foreach (var item in arrPolys[objIndex])
                {
                    resultObj.P.Add(item.X, item.Y);
                }

                // The summed value is written back as the name in the US culture so that Sort can
                // parse it with the same culture.
                resultObj.O.ObjName = arrObjNames[objIndex].ToString(BelraVel.Util.Statics.UsCulture);

                resultObj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                collection.Add(resultObj.O, resultObj.BackRef, resultObj.P, IntPtr.Zero);
            }

            return Sort(collection);
        }


        private Sylarel.Interop.NcApi.ISylarelObjectCollection Sort(Sylarel.Interop.NcApi.ISylarelObjectCollection collection)
        {
            // Each object's name is parsed as a number and passed as the fourth argument of
            // CompoundResult, and the list is ordered by CompoundResult's own comparison.
            var lstResultingResult = new List<NetworkDataStructure.ICompoundResult>();

            for (int r = 0; r < collection.NumElem; r++)
            {
                var objEx = new SylarelObjectEx();
                collection.Get(r, ref objEx);

                double objNumber = 0;
                // Objects whose names do not parse are left out of the list, so they are missing
                // from the returned collection.
                if (double.TryParse(objEx.O.ObjName, NumberStyles.Float, Statics.UsCulture, out objNumber))
                {
                    var crdRes = new NetworkDataStructure.CompoundResult(string.Empty, string.Empty, 0.0d, objNumber, 0.0d, 0.0d, null, null);
                    crdRes.Geometry = objEx.P;
                    crdRes.Obj = objEx.O;
                    lstResultingResult.Add(crdRes);
                }
            }


            collection.DestroyAllObjects();

            lstResultingResult.Sort();

            // The sorted objects are added to a fresh collection, each with a new back reference,
            // in the order left by Sort.
            collection = SylarelApplication.Current.Sylarel.NewCollection(0);

           
            collection.DestroyAllObjects();

            foreach (var item in lstResultingResult)
            {
                var bref = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                collection.Add((SylarelObject)item.Obj, bref, item.Geometry as PPLineType, IntPtr.Zero);

                SylarelApplication.Current.DisposePoly(item.Geometry as PPLineType);
            }

            return collection;
        }



        private List<Coor> GetStartEndPoints()
        {
            var points = new List<Coor>();
            // The flag is cleared at the start of each call, so it reflects only the table read by
            // this call.
            _A_And_B_Point_Is_Line = false;

            // If the input is not a spatial table, the list stays empty and Run reports that no
            // start and end points were found.
            var startEndTable = Inputs.GetItem(INPUT_INDEX_A_AND_B_POINTS).DataCollection.GetItem(0) as ISpatialTable;
            if (startEndTable != null)
            {
                // A closed table is opened here and closed again at the end, so the next call
                // opens it afresh.
                if (startEndTable.IsClosed)
                {
                    startEndTable.Open();
                }

                while (startEndTable.Next())
                {
                    var row = startEndTable.Current;
                    // Rows with no geometry, and geometries that are neither points nor line
                    // strings, add nothing.
                    if (row.Geometry != null)
                    {
                        if (row.Geometry is Point)
                        {
                            var objEx = new SylarelObjectEx();
                            row.Geometry.ToSylarelObject(ref objEx);
                            if (!objEx.IsEmpty)
                            {
                                points.Add(objEx.O.P1);
                            }
                        }
                        else if (row.Geometry is LineString)
                        {
                            _A_And_B_Point_Is_Line = true;
                            var objEx = new SylarelObjectEx();
                            row.Geometry.ToSylarelObject(ref objEx);
                            if (!objEx.IsEmpty)
                            {


                                // A polyline adds only its first and last coordinates, so any
                                // vertices in between are not treated as waypoints.
                                if (objEx.O.Tag == Sylarel.Interop.NMath.Cases.ArcPoly)
                                {
                                    var coors = objEx.P.GetCoordinates();
                                    if (coors != null && coors.Count() > 0)
                                    {
                                        points.Add(coors[0].C);
                                        points.Add(coors[coors.Length - 1].C);
                                    }
                                }
                                else if (objEx.O.Tag == Sylarel.Interop.NMath.Cases.Line)
                                {
                                    // A plain line adds its own two end points, keeping the count
                                    // at two points per line, as the pairing in Run requires.
                                    points.Add(objEx.O.P1);
                                    points.Add(objEx.O.Line.P2);
                                }
                            }
                        }
                    }
                }

                startEndTable.Close();
            }


            return points;
        }
    }
}
