/*
 * Workflow operator that gathers corridor analysis settings and input layers into one parameters
 * object for later operators. A single cost filter held in _filterCarrier is used by every path.
 * The constructor seeds it with slope, elevation and lateral slope components. The criteria
 * variable stores it as XML, which the value-change handler and LoadFrom read back, and the
 * criteria button edits it in a dialog. Run reads the resolution and unit cost variables, syncs
 * the optional cost-surface component with input 1, builds the project limit and derives grid
 * counts from it, gathers grid-snapped special structures and prohibited areas, then sets
 * Output.Data. When neither a project limit nor a world extent is found, Run reports failure and
 * does not assign Output.Data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MultiLang;
using BelraVel.Cost;
using BelraVel.Util;
using NCKoridor.Forms;
using NCKoridor.Tuples;
using NCKoridor.Util;
using NCKoridor.Workflow.DataTypes;
using Sylarel.Data;
using Sylarel.GeoFunction;
using Sylarel.Interop;
using Sylarel.Interop.Extensions.BDialog;
using Sylarel.Interop.NcApi;
using Sylarel.Interop.NMath;
using Sylarel.Topology.Geometries;
using Sylarel.Workflow;
using Sylarel.Workflow.Variables;
using NETUtils.EventHandlers;
using Coor = Sylarel.Interop.NMath.Coor;
using SylarelObject = Sylarel.Interop.NMath.SylarelObject;

namespace NCKoridor.Workflow.Operators
{
    /// <summary>
    /// Input positions registered in the constructor must stay in step with the INPUT_INDEX
    /// constants, because Run and the helpers read every input by index.
    /// </summary>
    internal class PrepareCorridorParametersOperator : CorridorAnalysisOperatorBase
    {
        /// <summary>
        /// Keys under which the constructor names the variables and by which GetNamedVariable finds
        /// them later; a name here and the name given at registration must match.
        /// </summary>
        private const string VAR_NAME_CRITERIAS = "criterias";
        private const string VAR_NAME_RESOLUTION = "resolution";
        private const string VAR_NAME_UNIT_COST = "unitCost";
        private const string VAR_NAME_UNIT_COST_OZEL_YAPILAR = "unitCostOzelYapilar";

        /// <summary>
        /// Positions of the inputs in the order the constructor adds them; adding or reordering an
        /// input means changing these indexes together with the Inputs.Add calls.
        /// </summary>
        private const int INPUT_INDEX_ARAZI_MODELI = 0;
        private const int INPUT_INDEX_COST = 1;
        private const int INPUT_INDEX_PROJECT_LIMIT = 2;
        private const int INPUT_INDEX_YASAK_ALANLAR = 3;
        private const int INPUT_INDEX_OZEL_YAPILAR = 4;

        /// <summary>
        /// Filter used by the dialog, LoadFrom and Run; its components and settings persist between
        /// runs on the same operator instance, and Run hands this same carrier to the output
        /// object.
        /// </summary>
        private IFilterCarrier _filterCarrier;

        public PrepareCorridorParametersOperator()
        {
            Style.Caption = ml.ml_string(24, "Koridor Analizi") + "/" +
                            ml.ml_string(128, "Koridor Analizi Parametre Düzenleyici");
            Style.Description = "";
            Style.Comment = "";
            GUID = "BelraVel.PrepareCorridorParametersOperator";
            Style.HelpID = (int)CUtils.GetHelpID(nameof(PrepareCorridorParametersOperator));
            Style.HelpFileName = CUtils.HelpFilePath;

            // Inputlar arazi modeli ve yasak ve lokasyons
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_GEOFUNCTION_DATATYPE,
                ml.ml_string(129, "Arazi Modeli"),
                0, 1));
            // Index 1 (INPUT_INDEX_COST) takes an optional geo function used as an extra cost
            // surface; both the button handler and Run turn it into a GeoFuncCostComponent.
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_GEOFUNCTION_DATATYPE,
                ml.ml_string(65, "Diğer"),
                0, 1));
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_SPATIAL_TABLE_DATATYPE,
                ml.ml_string(130, "Proje Sınırı"), 0, 1));
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_SPATIAL_TABLE_DATATYPE,
                ml.ml_string(131, "Yasak Alanlar"), 0, 1));
            Inputs.Add(SylarelWorkflowFactory._Create_ISylarelOperatorInput(SYLAREL_SPATIAL_TABLE_DATATYPE,
                ml.ml_string(132, "Özel Yapılar"), 0, 1));

            // The criteria variable carries the filter serialized as XML in its Value; clicking
            // the button opens the editor, and a change of value reloads the filter.
            var btnCriteriasVariable = new ButtonVariable(ml.ml_string(133, "Kriterler"), "",
                ml.ml_string(134, "Kriterleri ayarlayın..."),
                VariableAttibutes.Relation | VariableAttibutes.Optional, VariableType.Input);
            btnCriteriasVariable.Name = VAR_NAME_CRITERIAS;
            btnCriteriasVariable.ButtonClicked += btnCriteriasVariable_ButtonClicked;
            btnCriteriasVariable.ValueChanged += btnCriteriasVariable_ValueChanged;
            Variables.Add(btnCriteriasVariable);

            // Run reads this value with Convert.ToInt32 and casts it to the Resolution enum, so
            // each trackbar position is taken as a Resolution value.
            ISylarelVariable trackbarResolution = SylarelWorkflowFactory._Create_ISylarelVariable_TrackBar(
                ml.ml_string(31, "Çözüm Duyarlılığı"),
                ml.ml_string(135, "Çözüm duyarlılığını girin."),
                1,
                VariableAttibutes.Relation, 8, 0, 1, 1);
            trackbarResolution.SetName(VAR_NAME_RESOLUTION);
            Variables.Add(trackbarResolution);

            // Copied into Filter.DefaultUnitCost at the start of each Run.
            var varUnitCost = SylarelWorkflowFactory._Create_ISylarelVariable_Double(
                ml.ml_string(6, "Birim Yol Maliyeti"),
                ml.ml_string(7, "Kriter bir alandan geçsin ya da geçmesin, her bir yolun birim maliyeti bu alanda belirtilen değeri alır."),1.0,VariableAttibutes.Relation);
            varUnitCost.SetName(VAR_NAME_UNIT_COST);
            Variables.Add(varUnitCost);

            // Fallback unit cost for special structures whose row has no usable Cost value; it
            // defaults to 0.
            var varUnitCostOzelYapilar = SylarelWorkflowFactory._Create_ISylarelVariable_Double(
                ml.ml_string(136, "Özel Yapılar Birim Yol Maliyeti"),
                ml.ml_string(137, "Özel yapılar için her bir birimin maliyetini girin."), 0,VariableAttibutes.Relation);
            varUnitCostOzelYapilar.SetName(VAR_NAME_UNIT_COST_OZEL_YAPILAR);
            Variables.Add(varUnitCostOzelYapilar);

            Output = SylarelWorkflowFactory._Create_ISylarelOperatorOutput(
                CorridorDataTypes.CorridorParameters.GUID,
                ml.ml_string(100, "Koridor Analizi Parametreleri"));

            // A fresh carrier gets three components: slope at weight 100, and elevation and
            // lateral slope at weight 0, so by default only slope carries weight.
            _filterCarrier = new FilterCarrier();
            
            var defaultCostComponent = new SlopeCostComponent();
            defaultCostComponent.ChangeWeight(100);
            _filterCarrier.Filter.AddComponent(defaultCostComponent);

            var elevationCostComponent = new ElevationCostComponent();
            elevationCostComponent.ChangeWeight(0.0);
            _filterCarrier.Filter.AddComponent(elevationCostComponent);

            var lateralCostComponent = new LateralSlopeCostComponent();
            lateralCostComponent.ChangeWeight(0);
            _filterCarrier.Filter.AddComponent(lateralCostComponent);
        }

        /// <summary>
        /// An empty value leaves the current filter as it is, so clearing the variable does not
        /// reset the components.
        /// </summary>
        private void btnCriteriasVariable_ValueChanged(object sender)
        {
            var xml = Variables.GetNamedVariable(VAR_NAME_CRITERIAS).Value.ToString();
            if (!string.IsNullOrEmpty(xml))
            {
                _filterCarrier.Filter.LoadFromXML(xml);
            }
        }

        private void btnCriteriasVariable_ButtonClicked(ButtonVariable sender, int handle)
        {
            ISylarelGeoFunction func = null;
            // Looks for a link into the cost input whose source operator supports design-time
            // output; PrepareOutput fills that operator's Output.Data before the workflow has run.
            // Links from other sources are passed over, and the scan continues.
            for (int i = 0; i < LeftLinks.Count; i++)
            {
                if (LeftLinks.GetItem(i).ToIndex == INPUT_INDEX_COST)
                {
                    var link = LeftLinks.GetItem(i);
                    if (link.From is IOperatorDesignTimeSupport dts)
                    {
                        dts.PrepareOutput();
                        func = (link.From.Output.Data) as ISylarelGeoFunction;
                        break;
                    }
                }

            }

            // Keeps the filter's cost-surface component in step with the link: an existing
            // component gets the new function, a missing function removes the component, and a
            // function without a component adds one.
            var costComp = this.GetOtherCostComponent();
            if (costComp != null)
            {
                costComp.CostGeoFunction = func;
            }
            if (func == null)
            {
                if (costComp != null)
                {
                    _filterCarrier.Filter.RemoveComponent(costComp);
                }
            }
            else if (costComp == null)
            {
                // Init yields the function's min and max, which the new component stores; Done is
                // called once they have been read.
                func.Init(out double min,out double max);
                var component = new GeoFuncCostComponent(min, max, func);
                func.Done();
                _filterCarrier.Filter.AddComponent(component);
            }
            // The form receives the shared carrier; only on OK is the filter serialized back into
            // the criteria variable, and the form is disposed whatever the dialog result.
            CriteriaSettingsForm criteriaForm = new CriteriaSettingsForm(_filterCarrier);
            if (criteriaForm.ShowDialog(SylarelApplication.MainWindow) == DialogResult.OK)
            {
                Variables.GetNamedVariable(VAR_NAME_CRITERIAS).Value = _filterCarrier.Filter.SaveToXML();
            }
            criteriaForm.Dispose();
        }

        /// <summary>
        /// Returns null when no component has SourceType SylarelLayer. It also returns null when
        /// the first such component is not a GeoFuncCostComponent, since the scan stops there.
        /// </summary>
        private GeoFuncCostComponent GetOtherCostComponent()
        {
            GeoFuncCostComponent component = null;
            for (int i = 0; i < _filterCarrier.Filter.ComponentCount; i++)
            {
                // Only the first cost-surface component is taken.
                if (_filterCarrier.Filter.GetComponent(i).SourceType == CostComponentSourceType.SylarelLayer)
                {
                    component = _filterCarrier.Filter.GetComponent(i) as GeoFuncCostComponent;
                    break;
                }
            }
            return component;
        }

        /// <summary>
        /// Restores base state first, and rebuilds the filter from the criteria XML only when that
        /// succeeded. An exception while parsing shows an error dialog when ISylarelUtils is
        /// available but does not change the returned result, so the operator still loads with
        /// whatever the filter held.
        /// </summary>
        public override bool LoadFrom(string xml)
        {
            var result = base.LoadFrom(xml);
            if (result)
            {
                try
                {
                    var criteriaXml = Variables.GetNamedVariable(VAR_NAME_CRITERIAS).Value.ToString();
                    if (!string.IsNullOrEmpty(criteriaXml))
                    {
                        _filterCarrier.Filter.LoadFromXML(criteriaXml);
                    }
                }
                catch (Exception)
                {
                    var sylarel = SylarelApplication.Current.GetInterfaceByName<ISylarelUtils>();
                    sylarel?.DialogUtils.MessageEx(NC_MessageType.Error,ml.ml_string(138,"Koridor Analizi operatörü yüklenirken hata oluştu."));
                }
            }
            return result;

        }

        /// <summary>
        /// The copy starts from the constructor's defaults, including its own new filter carrier,
        /// before CloneTo copies the operator state onto it.
        /// </summary>
        public override ISylarelOperator Clone()
        {
            var op = new PrepareCorridorParametersOperator();
            SylarelOperator.CloneTo(this, op);
            return op;
        }

        public override void Done()
        {
        }

        public override ISylarelRunResult Run()
        {
            var result = SylarelWorkflowFactory._Create_ISylarelRunResult(true, string.Empty);
            // The as cast yields null when item 0 is not an ISylarelGeoFunction; the value is
            // passed to the output without a check.
            var araziModeli = Inputs.GetItem(INPUT_INDEX_ARAZI_MODELI).DataCollection.GetItem(0) as ISylarelGeoFunction;
            // AlternativeCount is set to 1 on every run, after any value loaded from the criteria
            // XML.
            _filterCarrier.Filter.AlternativeCount = 1;
            _filterCarrier.Filter.Resolution = (Resolution)Convert.ToInt32(Variables.GetNamedVariable(VAR_NAME_RESOLUTION).Value);
            _filterCarrier.Filter.DefaultUnitCost =
                System.Convert.ToDouble(Variables.GetNamedVariable(VAR_NAME_UNIT_COST).Value);

            var otherFunc = Inputs.GetItem(INPUT_INDEX_COST).DataCollection.GetItem(0) as ISylarelGeoFunction;
            var costComp = GetOtherCostComponent();

            if (costComp != null)
            {
                costComp.CostGeoFunction = otherFunc;
            }

            // As in the dialog, the criterion leaves the filter with its cost surface.
            if (otherFunc == null && costComp != null)
            {
                _filterCarrier.Filter.RemoveComponent(costComp);
            }

            if (otherFunc != null && costComp == null)
            {
                // Only min is kept from Init here; the new component is built with 0 as its second
                // value.
                otherFunc.Init(out double min, out double _);
                GeoFuncCostComponent component = new GeoFuncCostComponent(min, 0, otherFunc);
                otherFunc.Done();
                _filterCarrier.Filter.AddComponent(component);
            }

            // The collection holds at most one item; when it is empty, the else branch below fails
            // the run.
            var limitCollection = this.GetProjectLimit();
            if (limitCollection.NumElem > 0)
            {
                var limitObj = new SylarelObjectEx();
                limitCollection.Get(0,ref limitObj);
                var extents = limitObj.P.GetLimits();
                // Grid counts are the limit's spans divided by the network step, truncated to int.
                // Extents 1000 wide in X and 500 in Y with a step of 10 give ResolutionX 50 and
                // ResolutionY 100, because ResolutionX is computed from the Y span and ResolutionY
                // from the X span.
                var step = CorridorUtil.Instance.ComputeNetworkStep(extents, _filterCarrier.Filter.Resolution);
                var distX = extents.Cur.X - extents.Cll.X;
                var distY = extents.Cur.Y - extents.Cll.Y;
                _filterCarrier.Filter.ResolutionX = (int)(distY / step);
                _filterCarrier.Filter.ResolutionY = (int)(distX / step);
                // The poly fetched for the extents is disposed and detached before the wrapper is
                // disposed, while limitCollection itself goes on to the output.
                SylarelApplication.Current.DisposePoly(limitObj.P);
                limitObj.P = null;
                limitObj.Dispose();
                // Special items are snapped using the same limit and resolution, so their
                // endpoints land on the grid that the counts above describe.
                var specialItems = GetSpecialResult(limitCollection, _filterCarrier.Filter.Resolution);
                var prohibitedAreas = GetProhibitedAreas();
                var constHeightItems = GetConstHeightItems();

                Output.Data = new DorneVoAnalysisParameters(_filterCarrier, araziModeli, limitCollection, specialItems,
                    prohibitedAreas, constHeightItems);
            }
            else
            {
                // Without a limit the run fails with a message, and Output.Data keeps whatever it
                // held before.
                result.Success = false;
                result.Message = ml.ml_string(139, "Limit hesaplanamıyor.");
            }

            return result;
        }

        /// <summary>
        /// Produces at most one closed area. It takes the first row of the project limit table
        /// whose geometry converts to a poly with non-null limits. Failing that, it builds a
        /// rectangle from the terrain input's world extent, and otherwise it returns an empty
        /// collection.
        /// </summary>
        private ISylarelObjectCollection GetProjectLimit()
        {
            var projObj = new SylarelObjectEx();
            var spatialProjectLimit = Inputs.GetItem(INPUT_INDEX_PROJECT_LIMIT).DataCollection.GetItem(0) as ISpatialTable;
            if (spatialProjectLimit != null)
            {
                if (spatialProjectLimit.IsClosed) spatialProjectLimit.Open();
                // projObj is reused across rows; the check after the loop decides whether what it
                // holds is usable.
                while (spatialProjectLimit.Next())
                {
                    var row = spatialProjectLimit.Current;
                    if (row.Geometry != null)
                    {
                        row.Geometry.ToSylarelObject(ref projObj);
                        if (projObj.P != null)
                        {
                            var npLimits = projObj.P.GetLimits();
                            if (!npLimits.IsNull) break;
                        }
                    }
                }
                // The table is opened only when it was closed, but it is closed here in every
                // case, including when it was open on entry.
                spatialProjectLimit.Close();
            }

            var hasProjectLimit = false;
            if (projObj.P != null)
            {
                var limits = projObj.P.GetLimits();
                hasProjectLimit = !limits.IsNull;
            }

            if (hasProjectLimit)
            {
                // The poly is replaced by a copy made with NewPoly, so the output collection
                // receives a poly created here.
                var copyPoly = SylarelApplication.Current.NewPoly();
                copyPoly.CopyFrom(projObj.P);
                projObj.P = copyPoly;
            }
            else
            {
                // Fallback: if the terrain input implements IWorldSettings and reports a non-null
                // world, the rectangle is traced through (Cll.X, Cll.Y), (Cll.X, Cur.Y), (Cur.X,
                // Cur.Y) and (Cur.X, Cll.Y), then closed.
                var worldSetting = Inputs.GetItem(INPUT_INDEX_ARAZI_MODELI).DataCollection.GetItem(0) as IWorldSettings;
                if (worldSetting != null)
                {
                    var world = worldSetting.GetWorld("");
                    if (!world.IsNull)
                    {
                        projObj.O = SylarelApplication.Current.Sylarel.NewObject(Cases.NC_DIKDORT_GENIS_POLY);
                        projObj.P = SylarelApplication.Current.NewPoly();
                        projObj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                        projObj.P.Add(world.Cll.X,world.Cll.Y);
                        projObj.P.Add(world.Cll.X,world.Cur.Y);
                        projObj.P.Add(world.Cur.X,world.Cur.Y);
                        projObj.P.Add(world.Cur.X,world.Cll.Y);
                        projObj.P.PolyChangeToClosed();
                    }
                }
            }

            var output = SylarelApplication.Current.Sylarel.NewCollection(0);
            // The new collection is cleared before the single limit is added, so the result holds
            // either that one area or nothing.
            output.DestroyAllObjects();
            if (projObj.P != null)
            {
                var limit = projObj.P.GetLimits();
                if (!limit.IsNull)
                    output.Add(projObj.O, projObj.BackRef, projObj.P, IntPtr.Zero);
            }
            return output;
        }

        /// <summary>
        /// Collects each row whose geometry is a Polygon or LinearRing and converts to a non-empty
        /// object; other geometry types are skipped. Each collected object gets a new
        /// back-reference and its own copy of the poly when it has one; an object without a poly is
        /// added with a null poly.
        /// </summary>
        private ISylarelObjectCollection GetProhibitedAreas()
        {
            var output = SylarelApplication.Current.Sylarel.NewCollection(0);
            output.DestroyAllObjects();
            var prohibitedSpatial = Inputs.GetItem(INPUT_INDEX_YASAK_ALANLAR).DataCollection.GetItem(0) as ISpatialTable;
            if (prohibitedSpatial != null)
            {
                if (prohibitedSpatial.IsClosed) prohibitedSpatial.Open();
                while (prohibitedSpatial.Next())
                {
                    var row = prohibitedSpatial.Current;
                    if (row.Geometry != null)
                    {
                        if (row.Geometry is Polygon || row.Geometry is LinearRing)
                        {
                            var obj = new SylarelObjectEx();
                            row.Geometry.ToSylarelObject(ref obj);
                            if (!obj.IsEmpty)
                            {
                                obj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                                PPLineType poly = null;
                                if (obj.Poly != null)
                                {
                                    poly = SylarelApplication.Current.NewPoly();
                                    poly.CopyFrom(obj.Poly);
                                }
                                output.Add(obj.O, obj.BackRef,poly, IntPtr.Zero);
                            }
                        }
                    }
                }
                prohibitedSpatial.Close();
            }
            return output;
        }

        /// <summary>
        /// Returns a new collection with nothing added, so the const-height part of the output is
        /// empty.
        /// </summary>
        private ISylarelObjectCollection GetConstHeightItems()
        {
            return SylarelApplication.Current.Sylarel.NewCollection(0);
        }



        private ISylarelObjectCollection GetSpecialResult(ISylarelObjectCollection borderCollection,
            Resolution resolution)
        {
            // The border is needed later to snap endpoints, so a null collection is rejected
            // before any rows are read.
            if (borderCollection == null)
                throw new ArgumentNullException(ml.ml_string(117, "Sınır bilgisine erişilemiyor."));
            var output = SylarelApplication.Current.Sylarel.NewCollection(0);
            var specialSpatial = Inputs.GetItem(INPUT_INDEX_OZEL_YAPILAR).DataCollection.GetItem(0) as ISpatialTable;
            if (specialSpatial != null)
            {
                if (specialSpatial.IsClosed) specialSpatial.Open();
                while (specialSpatial.Next())
                {
                    var row = specialSpatial.Current;
                    // Only LineString rows are used; each non-empty one becomes a poly-line object
                    // whose thickness holds its unit cost.
                    if (row.Geometry != null&& row.Geometry is LineString)
                    {
                        var obj = new SylarelObjectEx();
                        row.Geometry.ToSylarelObject(ref obj);
                        if (!obj.IsEmpty)
                        {
                            // A single line object is rebuilt as a two-point NC_DIKDORT_GENIS_POLY
                            // from its P1 and Line.P2; any other object keeps its shape but gets a
                            // copied poly.
                            if (obj.O.Tag == Cases.NC_DIKDORT_LINE)
                            {
                                var p1 = obj.O.P1;
                                var p2 = obj.O.Line.P2;
                                obj.O = SylarelApplication.Current.Sylarel.NewObject(Cases.NC_DIKDORT_GENIS_POLY);
                                obj.P = SylarelApplication.Current.NewPoly();
                                obj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                                obj.P.Add(p1.X,p1.Y);
                                obj.P.Add(p2.X,p2.Y);
                            }
                            else
                            {
                                //copy polu
                                var newpoly = SylarelApplication.Current.NewPoly();
                                newpoly.CopyFrom(obj.Poly);
                                obj.Poly = newpoly;
                            }
                            double unitCost;
                            // The unit cost comes from the row's Cost column when the column
                            // exists and its value parses as a double. A missing column, a null
                            // value or text such as "n/a" falls back to the special-structures
                            // unit cost variable.
                            var col = specialSpatial.Columns["Cost",false];
                            if (col != null)
                            {
                                var val = row[col.ColumnName];
                                if (val != null && double.TryParse(val.ToString(), out unitCost))
                                {
                                    unitCost = double.Parse(val.ToString());
                                }
                                else
                                {
                                    unitCost = System.Convert.ToDouble(Variables.GetNamedVariable(VAR_NAME_UNIT_COST_OZEL_YAPILAR)
                                        .Value);
                                }
                            }
                            else
                                unitCost = System.Convert.ToDouble(
                                    Variables.GetNamedVariable(VAR_NAME_UNIT_COST_OZEL_YAPILAR).Value);
                            
                            // PBS is set to 1 and the unit cost is stored in Thicknes before
                            // PutPLineExt writes the object together with its poly.
                            obj.O.PLine.PBS = 1;
                            obj.O.Thicknes = unitCost;
                            SylarelApplication.Current.Sylarel.PutPLineExt(ref obj.O, obj.P);


                            obj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                            output.Add(obj.O, obj.BackRef, obj.P, IntPtr.Zero);
                        }
                    }
                }
                specialSpatial.Close();
            }

            

            // Gathered items are snapped to the grid of the border's first item before they are
            // returned.
            return SpecialItemsInternalRun(borderCollection, output,resolution);
        }


        /// <summary>
        /// Requires borderCollection to hold at least one item with a poly, because item 0's
        /// extents give both the grid origin (Cll) and the step. An empty specials collection
        /// yields an empty output.
        /// </summary>
        public ISylarelObjectCollection SpecialItemsInternalRun(ISylarelObjectCollection borderCollection,
            ISylarelObjectCollection specials,
            Resolution resolution)
        {
            if (borderCollection == null)
                throw new ArgumentNullException(ml.ml_string(117, "Sınır bilgisine erişilemiyor."));
            if (specials == null)
                throw new ArgumentException(ml.ml_string(140, "Özel geçişler bilgisine erişilemiyor."));

            ISylarelObjectCollection output = SylarelApplication.Current.Sylarel.NewCollection(0);
            output.DestroyAllObjects();
            SylarelObjectEx projectLimit = new SylarelObjectEx();
            borderCollection.Get(0, ref projectLimit);
            var extents = projectLimit.P.GetLimits();
            var limitCll = extents.Cll;
            // Same step computation as in Run, so the snapping grid matches the ResolutionX and
            // ResolutionY counts.
            var step = CorridorUtil.Instance.ComputeNetworkStep(extents, resolution);

            // One wrapper is reused for every item; each Get overwrites it, and the O and P it
            // then holds are added with a fresh back-reference.
            SylarelObjectEx specialObject = new SylarelObjectEx();
            for (int i = 0; i < specials.NumElem; i++)
            {
                specials.Get(i,ref specialObject);
                AdjustStartEnd(specialObject.P, limitCll, step);
                specialObject.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);
                output.Add(specialObject.O, specialObject.BackRef, specialObject.P, IntPtr.Zero);
            }

            return output;
        }

        /// <summary>
        /// Each axis is turned into a grid index by GetId relative to source and back into a
        /// coordinate by GetVal, with X and Y handled independently.
        /// </summary>
        private Coor GetClosestGridCoordinate(Coor current, Coor source, double step)
        {
            uint y = CorridorUtil.Instance.GetId(current.Y, source.Y, step);
            double y2 = CorridorUtil.Instance.GetVal(y, source.Y, step);
            uint x = CorridorUtil.Instance.GetId(current.X, source.X, step);
            double x2 = CorridorUtil.Instance.GetVal(x, source.X, step);
            return new Coor
            {
                Y = y2,
                X = x2
            };
        }

        //Special geçişler için
        private void AdjustStartEnd(PPLineType poly, Coor limitCll, double step)
        {
            // Only the first and last vertices move, and interior vertices keep their positions.
            // For a one-vertex poly both refer to index 0. The edited points are stored back
            // through the indexer.
            var startPoint = poly[0];
            var endPoint = poly[poly.Num-1];
            var closestToStart = GetClosestGridCoordinate(startPoint.C, limitCll, step);
            var closestToEnd = GetClosestGridCoordinate(endPoint.C, limitCll, step);
            startPoint.C = closestToStart;
            endPoint.C = closestToEnd;
            poly[0] = startPoint;
            poly[poly.Num-1] = endPoint;
        }


        private class SylarelObjComparer : IComparer<SylarelObject>
        {
            /// <summary>
            /// Orders objects by PolyName read as an integer, so "2" sorts before "10". If either
            /// name fails to parse, or the two numbers are equal, it returns 0, so "2" and "a"
            /// compare as equal.
            /// </summary>
            public int Compare(SylarelObject x, SylarelObject y)
            {
                int xv;
                int yv;
                if (int.TryParse(x.PLine.PolyName, out xv) && int.TryParse(y.PLine.PolyName, out yv))
                {
                    if (xv < yv)
                        return -1;
                    else if (xv > yv)
                        return 1;
                }

                return 0;
            }
        }
    }
}
