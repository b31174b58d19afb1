/*
 * A workflow operator that calculates route costs: it reads corridor analysis parameters and a
 * spatial table, gathers the table's line-string geometries into a poly collection, and fills an
 * in-memory result table. Run first rejects a missing parameter object or null parameter lists. It
 * then checks each line against the first border item and the prohibited areas, and runs one
 * CorridorGeoFunction over every line. Each result row holds an Id, slope, cost and length
 * figures, and the line geometry. AraziModeli is initialised before calculating and released in a
 * finally block, which also destroys the poly collection.
 */
using System;
using MultiLang;
using BelraVel.Cost.CostValue;
using BelraVel.Util;
using Sylarel.Data;
using Sylarel.Interop.NMath;
using Sylarel.Topology.Geometries;
using Sylarel.Workflow;

namespace NCKoridor.Workflow.Operators
{
    using BelraVel.Com;
    using NCKoridor.Util;
    using NCKoridor.Workflow.DataTypes;
    using Sylarel.Interop;
    using Sylarel.Interop.NcApi;

    /// <summary>
    /// Maliyet hesabı yapan operator
    /// </summary>
    internal class CostCalculatorOperator : CorridorAnalysisOperatorBase
    {
        /// <summary>
        /// Input slot positions: the constructor adds the inputs in this order, and Run and
        /// GetPolyCollectionForCompare read them back by these indexes.
        /// </summary>
        private const int INPUT_INDEX_CORRIDOR_PARAMS = 0; //koridor tool ayarları
        private const int INPUT_INDEX_YOLLAR = 1;          //maliyet hesabı yapılacak yollar

        public CostCalculatorOperator()
        {
            Style.Caption = ml.ml_string(24, "Koridor Analizi") + "/" + ml.ml_string(119, "Maliyet Hesapla");
            Style.Description = "";
            Style.Comment = "";
            GUID = "BelraVel.CostCalculatorOperator";
            Style.HelpID = (int)CUtils.GetHelpID("CostCalculatorOperator");
            Style.HelpFileName = CUtils.HelpFilePath;

            // The order of these two Add calls must match the index constants above, or the
            // parameter and table inputs would be swapped.
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(CorridorDataTypes.CorridorParameters.GUID, ml.ml_string(100, "Koridor Analizi Parametreleri"), 1, 1));
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_SPATIAL_TABLE_DATATYPE, ml.ml_string(120, "Maliyer Hesabı Yapılacak Nesneler"), 1, 1));

            // Output definition
            Output = SylarelWorkflowFactory._Create_ISylarelOperatorOutput(SYLAREL_SPATIAL_TABLE_DATATYPE, ml.ml_string(121, "Maliyet Hesapları"));
        }

        /// <summary>
        /// A fresh instance re-registers its inputs and output through the constructor before both
        /// operators are passed to SylarelOperator.CloneTo.
        /// </summary>
        public override ISylarelOperator Clone()
        {
            CostCalculatorOperator clone = new CostCalculatorOperator();
            SylarelOperator.CloneTo(this, clone);
            return clone;
        }

        /// <summary>
        /// Nothing to release here, because Run frees the terrain model and the poly collection
        /// itself.
        /// </summary>
        public override void Done()
        {
        }

        public override ISylarelRunResult Run()
        {
            ISylarelRunResult ret = SylarelWorkflowFactory._Create_ISylarelRunResult(true, string.Empty);
            // The `as` cast yields null when the first item is not an IDorneVoAnalysisParameters,
            // and the check below turns that into a failed result.
            IDorneVoAnalysisParameters corridorParameter = Inputs.GetItem(INPUT_INDEX_CORRIDOR_PARAMS).DataCollection.GetItem(0) as IDorneVoAnalysisParameters;

            if (corridorParameter == null)
            {
                ret.Success = false;
                ret.Message = ml.ml_string(109, "Koridor analizi parametre nesnesi düzgün oluşturulmamış");
                return ret;
            }

            // AraziModeli is not required here and may be null; the calculation block checks it
            // separately.
            if (corridorParameter.BorderItems == null || corridorParameter.ConstHeightItems == null ||
                corridorParameter.FilterCarrier == null || corridorParameter.ProhibitedAreas == null ||
                corridorParameter.SpecialItems == null)
            {
                ret.Success = false;
                ret.Message = ml.ml_string(111, "Koridor analizi parametreleri boş değer içeremez.");
                return ret;
            }

            // Poly koleksiyonu alınır.
            ISylarelObjectCollection polyCollection = GetPolyCollectionForCompare();

            if (polyCollection.NumElem <= 0)
            {
                ret.Success = false;
                ret.Message = ml.ml_string(122, "Maliyet hesabı için uygun nesne bulunamadı.");
                return ret;
            }

            // Only the first border item serves as the boundary. With no border items, both the
            // boundary test and the prohibited-area test are skipped for every line.
            if (corridorParameter.BorderItems.NumElem > 0)
            {
                SylarelObjectEx boundaryObj = new SylarelObjectEx();
                corridorParameter.BorderItems.Get(0, ref boundaryObj);

                for (int i = 0; i < polyCollection.NumElem; i++)
                {
                    SylarelObjectEx polyObj = new SylarelObjectEx();
                    polyCollection.Get(i, ref polyObj);

                    // The first line that fails the check stops the whole run with the
                    // improper-geometry message.
                    if (!CheckBoundaryAndProhibitedValidity(polyObj.P, boundaryObj.P, corridorParameter.ProhibitedAreas))
                    {
                        SylarelApplication.Current.DisposePoly(polyObj.P);
                        SylarelApplication.Current.DisposePoly(boundaryObj.P);
                        polyCollection.DestroyAllObjects();
                        ret.Success = false;
                        ret.Message = Statics.ImproperGeometryMessage;
                        return ret;
                    }
                }
            }

            try
            {
                if (corridorParameter.AraziModeli != null)
                {
                    // Both output values of Init are discarded; the call only prepares the model
                    // for the calculations below.
                    corridorParameter.AraziModeli.Init(out double _, out double _);
                }

                // One calculator is built from the parameter lists and the filter's unit cost and
                // resolution, then reused for every line.
                ICorridorGeoFunction calculateModel = new CorridorGeoFunction(corridorParameter.SpecialItems, corridorParameter.ConstHeightItems, corridorParameter.BorderItems,
                    corridorParameter.FilterCarrier.Filter, corridorParameter.FilterCarrier.Filter.DefaultUnitCost,
                    corridorParameter.FilterCarrier.Filter.Resolution, corridorParameter.AraziModeli);

                var outTable = SylarelDataProviderFactories.NewMemoryTable("RESULTS");

                if (outTable != null)
                {
                    ISylarelColumn idColumn = outTable.NewColumn("Id", SylarelDataType.Int);
                    outTable.Columns.Add(idColumn);

                    // The primary index on Id requires unique values; the numbering below produces
                    // them.
                    outTable.Indexes.Add(outTable.Indexes.NewIndex<PrimaryIndex>(new string[] { "Id" }));

                    ISylarelColumn maxSlope = outTable.NewColumn("MaxSlope", SylarelDataType.Double);
                    outTable.Columns.Add(maxSlope);

                    ISylarelColumn totalCost = outTable.NewColumn("TotalCost", SylarelDataType.Double);
                    outTable.Columns.Add(totalCost);

                    ISylarelColumn length = outTable.NewColumn("Length", SylarelDataType.Double);
                    outTable.Columns.Add(length);

                    ISylarelColumn avgSlope = outTable.NewColumn("AvgSlope", SylarelDataType.Double);
                    outTable.Columns.Add(avgSlope);

                    var polyCol = outTable.NewColumn<IGeometryColumn>("POLY", SylarelDataType.Geometry);
                    outTable.Columns.Add(polyCol);

                    bool noRowAdded = true;
                    // A line for which Calculate returns null gets no row and causes no error.
                    for (int i = 0; i < polyCollection.NumElem; i++)
                    {
                        SylarelObjectEx obj = new SylarelObjectEx();
                        polyCollection.Get(i, ref obj);

                        // The map's IsGeo flag is passed along with each line, so the calculation
                        // follows the current coordinate mapping.
                        var costValues = calculateModel.Calculate(obj.P,
                            SylarelApplication.Current.Sylarel.ObjectDraw.CoorMapper.IsGeo);

                        if (costValues != null)
                        {
                            Geometry lineGeometry = obj.P.ToGeometry();

                            var row = outTable.NewRow();
                            row.SetValue(maxSlope, costValues.MaxSlope);
                            row.SetValue(totalCost, costValues.TotalCost);
                            row.SetValue(length, costValues.Length);
                            row.SetValue(avgSlope, costValues.AvgSlope);

                            row.SetValue(polyCol, lineGeometry);

                            // The rows are numbered from 1 in the Id primary-key column.
                            row.SetValue(idColumn, outTable.Rows.Count + 1);
                            // Id is read from Rows.Count before Add, so skipped lines leave no
                            // gaps. For example, if the second of three lines yields null, the
                            // other two get Ids 1 and 2.
                            outTable.Rows.Add(row);
                            noRowAdded = false;
                        }
                    }

                    // Output.Data is set only when at least one row was added. Otherwise the run
                    // fails, and Output.Data is not assigned here.
                    if (!noRowAdded)
                    {
                        outTable.Reset();
                        Output.Data = outTable;
                    }
                    else
                    {
                        ret.Success = false;
                        ret.Message = ml.ml_string(141, "Girilen parametrelere uygun maliyet hesabı yapılamıyor.");
                    }
                }
            }
            finally
            {
                // The finally block runs on success, failure and exceptions alike, pairing Done
                // with the Init above and destroying the collection built by
                // GetPolyCollectionForCompare.
                if (corridorParameter.AraziModeli != null)
                {
                    corridorParameter.AraziModeli.Done();
                }
                polyCollection.DestroyAllObjects();
            }

            return ret;
        }

        /// <summary>
        /// Karşılaştırılacak olan koleksiyon,
        /// girilen tablodaki çizgi nesnelerinden oluşturulur
        /// </summary>
        private ISylarelObjectCollection GetPolyCollectionForCompare()
        {
            // A new LS collection is emptied before filling, so it holds only lines taken from the
            // input table.
            var ls = SylarelApplication.Current.Sylarel.NewCollection((int)NcObjectType.LS);
            ls.DestroyAllObjects();

            var table = Inputs.GetItem(INPUT_INDEX_YOLLAR).DataCollection.GetItem(0) as ISpatialTable;

            if (table != null)
            {
                // The table is opened only if it is closed, but it is closed at the end either
                // way.
                if (table.IsClosed)
                    table.Open();

                // The opened table stands before its first row; each Next moves onto the next one.
                while (table.Next())
                {
                    var row = table.Current;
                    // Rows without geometry, or with any geometry other than LineString, are
                    // skipped.
                    if (row.Geometry != null && row.Geometry is LineString)
                    {
                        SylarelObjectEx obj = new SylarelObjectEx();
                        row.Geometry.ToSylarelObject(ref obj);

                        if (!obj.IsEmpty && obj.Poly != null)
                        {
                            // The converted poly is copied into a new poly from the application,
                            // and that copy is what the collection stores.
                            PPLineType poly = SylarelApplication.Current.NewPoly();
                            poly.CopyFrom(obj.Poly);
                            ls.Add(obj.O, obj.BackRef, poly, IntPtr.Zero);
                        }
                    }

                }

                table.Close();
            }

            return ls;
        }

        /// <summary>
        /// Poly ile araziinin sınırları ve poly ile prohibited alanın coverage durumu kontrol edilir. 
        /// eğer içerisinden çıkarsa false, uygun durumda ise true return edilir.
        /// </summary>
        private bool CheckBoundaryAndProhibitedValidity(PPLineType poly, PPLineType boundary, ISylarelObjectCollection prohibitedCollection)
        {
            // The boundary test comes first; a line not entirely inside the boundary fails without
            // checking prohibited areas.
            Geometry polyGeo = poly.ToGeometry();

            if (!boundary.ToGeometry().Contains(polyGeo))
            {
                return false;
            }

            // A single SylarelObjectEx is reused, with Get refilling it for each prohibited area
            // in turn.
            SylarelObjectEx proObj = new SylarelObjectEx();
            for (int i = 0; i < prohibitedCollection.NumElem; i++)
            {
                prohibitedCollection.Get(i, ref proObj);
                // A line crossing a prohibited zone or lying inside it is invalid; one only touching
                // it passes this check.
                Geometry proGeo = proObj.P.ToGeometry();
                if (proGeo.Crosses(polyGeo) || proGeo.Contains(polyGeo))
                {
                    SylarelApplication.Current.DisposePoly(proObj.P);
                    return false;
                }
            }

            // After every prohibited area passes, the poly from the last Get is disposed before
            // reporting success.
            SylarelApplication.Current.DisposePoly(proObj.P);
            return true;
        }
    }
}
