/*
 * Prices a corridor route, either as a whole polyline or as one segment at a time. Linear cost
 * components price the slope and lateral slope of a piece, and discrete components price single
 * points at its ends. Special items are existing pieces with a per-length cost in Thicknes, and
 * they replace normal pricing where the route follows them. SpecialCoordinates indexes those items
 * by the keys of their end points and is rebuilt through the SpecialItems setter. Whole-route
 * pricing cuts each segment where it crosses a square grid counted from the border's lower-left
 * corner. Every special-item lookup fills one shared scratch object and polyline.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Sylarel.Interop;
using Sylarel.Interop.NMath;
using Sylarel.Interop.NcApi;

using Sylarel.GeoFunction;

using BelraVel.Util;
using BelraVel.Cost;
using BelraVel.Cost.CostValue;

namespace BelraVel.Com
{
    public class CorridorGeoFunction : ICorridorGeoFunction, IDisposable
    {
        private ISylarelObjectCollection specialItems;
        private ISylarelObjectCollection borderCollection;
        private ISylarelObjectCollection constHeightItems;
        private Resolution resolution;
        /// <summary>
        /// Number of special items; set to 0 when SpecialItems is set to null.
        /// </summary>
        private int specialCount;
        
        /// <summary>
        /// Height source passed to every calcZOf and GetLateralSlope call; Dispose clears it.
        /// </summary>
        private ISylarelGeoFunction _zetGeoFunction;

        /// <summary>
        /// Filled by the constructor from the filter's components. Linear components price slope
        /// values and discrete components price single points.
        /// </summary>
        private List<ICostComponent> linearCostComponents;
        private List<ICostComponent> discreteCostComponents;

        /// <summary>
        /// Index from end-point key to special item indices; replaced each time SpecialItems is set
        /// to a collection.
        /// </summary>
        private SpecialCoordinates specialCoordinates;
        /// <summary>
        /// Point-cost cache keyed by the hash of a coordinate's string form; only non-negative
        /// results are stored in it.
        /// </summary>
        private Dictionary<int, double> precalculated; 
        private PPLineType dummyPoly; //modified inplace, used to get specials
        /// <summary>
        /// Scratch object filled together with dummyPoly by every special item lookup, so its
        /// values belong to the latest Get call.
        /// </summary>
        private SylarelObject dummyObj;

        private ICorridorMetaData metaDataProducer;

        /// <summary>
        /// Allocates the scratch line object and polyline through the current Sylarel application;
        /// Dispose releases the polyline.
        /// </summary>
        private CorridorGeoFunction()
        {
            dummyObj = SylarelApplication.Current.Sylarel.NewObject(Cases.Line);
            dummyPoly = SylarelApplication.Current.Sylarel.NewPoly();
            precalculated = new Dictionary<int, double>();
            specialCoordinates = new SpecialCoordinates();
            linearCostComponents = new List<ICostComponent>();
            discreteCostComponents = new List<ICostComponent>();
        }

        public CorridorGeoFunction( ISylarelObjectCollection specialItems, 
                ISylarelObjectCollection constHeightItems, 
                ISylarelObjectCollection borderCollection, 
                ICorridorFilter costComponents,
                double defaultUnitCost, 
                Resolution resolution,
                ISylarelGeoFunction zetGeoFunction)
            : this()
        {
            DefaultUnitCost = defaultUnitCost;
            this.borderCollection = borderCollection;
            this.resolution = resolution;
            this.constHeightItems = constHeightItems;
            this.SpecialItems = specialItems;
            this._zetGeoFunction = zetGeoFunction;

            this.metaDataProducer = new CorridorMetaData("GeoFunction");

            // Components whose Type is neither Discrete nor Linear are dropped. Within each list
            // the order follows the filter's indices, and GetCode numbers components in that
            // order.
            for( int i = 0; i < costComponents.ComponentCount; i++ )
            {
                ICostComponent cost = costComponents.GetComponent(i);
                switch (cost.Type)
                {
                    case CostComponentType.Discrete:
                        this.discreteCostComponents.Add(cost);
                        break;
                    case CostComponentType.Linear:
                        this.linearCostComponents.Add(cost);
                        break;
                }
            }
        }

        public double DefaultUnitCost { get; set; }

        /// <summary>
        /// Builds an identifier for the current settings. It records the unit cost, formatted with
        /// the US culture so it does not depend on the local decimal separator. It then records
        /// each component description under component0, component1 and so on, linear ones first.
        /// The result is the hash of the serialized metadata, so equal settings give equal codes,
        /// while different settings can still collide.
        /// </summary>
        public int GetCode()
        {
            // Clearing first keeps entries from an earlier call out of the result.
            metaDataProducer.Clear();
            metaDataProducer.AddString("UnitCost", DefaultUnitCost.ToString(Statics.UsCulture));
            
            int counter = 0;
            foreach (ICostComponent component in this.linearCostComponents)
            {
                metaDataProducer.AddString("component"+counter.ToString(), component.GetDescription());
                counter++;
            }
            foreach(ICostComponent component in this.discreteCostComponents )
            {
                metaDataProducer.AddString( "component" + counter.ToString(), component.GetDescription());
                counter++;
            }

            return metaDataProducer.Serialize().GetHashCode();
        }

        public ISylarelObjectCollection SpecialItems
        {
            get { return specialItems; }
            // Setting a collection rebuilds the end-point index from it. Setting null only empties
            // the index and keeps the same SpecialCoordinates instance.
            set
            {
                specialItems = value;
                if (specialItems == null) 
                {
                    specialCount = 0;
                    this.specialCoordinates.Clear();
                    return;
                }
                specialCount = specialItems.NumElem;
                
                this.specialCoordinates.Dispose();
                this.specialCoordinates = new SpecialCoordinates(specialItems);
            }
        }

        /// <summary>
        /// Prices a whole route. At each vertex it first checks whether a special item starts or
        /// ends there and continues to the next route vertex. Such a piece is charged Thicknes
        /// times its length under the road tag name with weight 100. The segment from the previous
        /// vertex to this one is then cut at grid crossings, and CalculateValues prices each piece.
        /// Returns null when a piece that ends exactly at a vertex is ineligible.
        /// </summary>
        public ICostValues Calculate(PPLineType poly, bool isGeographic)
        {
            ICostValues retVal = new CostValues( DefaultUnitCost );
            Coor lastCoord = Coor.Empty;
            double lastZ = 0;
            bool lastIsConstantHeight = false;

            // Reused for every piece; the cost methods read only these two slope entries.
            Dictionary<CostComponentSourceType, double> values = new Dictionary<CostComponentSourceType, double>();
            values.Add(CostComponentSourceType.LateralSlope, 0);
            values.Add(CostComponentSourceType.Slope, 0);

            ISylarel6BackRef dummy = default(ISylarel6BackRef);
            var coordCount = poly.Num;
            for (int i = 0; i < coordCount; i++)
            {             
                Coor3D startCoor = new Coor3D(poly[i].C.X, poly[i].C.Y, poly[i].Z);
                // Index of the last route vertex of a special piece that starts at this vertex.
                int pieceEnd = i;
                //start and end points of a special item
                if( i < coordCount - 1 )
                {
                    // The key is built the same way as in SpecialCoordinates, so a route vertex
                    // matches an item end point only when their keys agree.
                    int key = CorridorUtil.Instance.BuildKeyOf(startCoor);
                    if(this.specialCoordinates.ContainsKeys(key))
                    {
                        foreach (int index in specialCoordinates.GetIds(key) )
                        {
                            specialItems.Get(index, ref dummyObj, ref dummy, ref dummyPoly, IntPtr.Zero);

                            Coor nextSpecialCoord = Coor.Empty;
                            // The item may be stored in either direction. If it starts at this
                            // vertex, its second point is the next one; otherwise it ends here,
                            // and its second-to-last point is the next one.
                            if (dummyPoly[0].C.SamePoint(startCoor.C))
                            {
                                nextSpecialCoord = dummyPoly[1].C;
                            }
                            else
                            {
                                nextSpecialCoord = dummyPoly[dummyPoly.Num - 2].C;
                            }
                            // Only an item the route actually follows counts; an item that merely
                            // touches this vertex is ignored.
                            if (nextSpecialCoord.SamePoint(poly[i + 1].C))
                            {
                                // Thicknes holds the item's cost per unit length; the length is
                                // geographic or planar to match isGeographic.
                                double val = dummyObj.Thicknes * (isGeographic ? CorridorUtil.Instance.CalculateGeographicLength(dummyPoly) : Sylarel.Topology.Geometries.Geometry.FromPolyLine(dummyPoly).Length);
                                retVal.Add( new CostValue(Statics.GetNameOf((Util.RoadTag)dummyObj.PLine.PBS), 100, val) );
                                // The route vertices covered by the piece are skipped once the
                                // segment up to its start is priced below; this assumes the route
                                // repeats the piece's vertices one for one.
                                pieceEnd = i + dummyPoly.Num - 1;
                                // Only the first matching item is charged.
                                break;
                            }
                        }
                    }
                }

                Coor endCoor = startCoor.C;
                bool endIsConstantHeight = false;
                double endZ = CorridorUtil.Instance.calcZOf(endCoor, _zetGeoFunction, this.constHeightItems, out endIsConstantHeight);

                // The first vertex only seeds lastCoord and lastZ; pricing starts from the second
                // vertex.
                if (!lastCoord.IsEmpty)
                {
                    // Each piece runs from lastCoord to the yielded point. lastCoord advances only
                    // on accepted pieces, so a skipped piece merges into the next one.
                    foreach (Coor currCoord in this.GetGridIntersectingCoordinates(lastCoord, endCoor))
                    {
                        bool currIsConstantHeight = false;
                        double currZ = (CorridorUtil.Instance.calcZOf(currCoord, _zetGeoFunction, this.constHeightItems, out currIsConstantHeight));
                        double currDist = Statics.Distance(lastCoord, currCoord);
                        // Zero-length pieces appear when a segment starts on a grid line and runs
                        // left or down, or when it crosses a grid corner; they are skipped.
                        if (currDist > 0)
                        {
                            if( isGeographic )
                                currDist = CorridorUtil.Instance.CalculateGeographicLength(lastCoord, currCoord);
                            // Pieces shorter than 1e-5 are skipped without moving lastCoord, so
                            // they merge into the next piece.
                            if (currDist < 1e-5)
                                continue;
                            double currLatSlope = 0;
                            double currSlope = 0;
                            // Slopes stay 0 when either end lies in a constant-height item.
                            if (!currIsConstantHeight && !lastIsConstantHeight)
                            {
                                // Example: heights 120 and 126 over a distance of 200 give a slope
                                // of 0.03.
                                currSlope = (currZ - lastZ) / currDist;
                                currLatSlope = CorridorUtil.Instance.GetLateralSlope(lastCoord, currCoord, _zetGeoFunction, currDist);
                            }

                            values[CostComponentSourceType.Slope] = currSlope;
                            values[CostComponentSourceType.LateralSlope] = currLatSlope;
                            
                            ICostValues cv = CalculateValues(lastCoord.ToCoor3D(), currCoord.ToCoor3D(), values, isGeographic);

                            // A rejected interior piece is skipped. If the rejected piece reaches
                            // the route vertex itself, the whole route is unusable and null is
                            // returned.
                            if (cv == null)
                            {
                                if (currCoord.SamePoint(startCoor.C))
                                    return null;
                                continue;
                            }
                            else
                            {
                                // Summed as absolute slope times distance and divided by the total
                                // length at the end, which gives a length-weighted mean.
                                retVal.AvgSlope += Math.Abs(currSlope) * currDist;
                                if (Math.Abs(currSlope) > retVal.MaxSlope)
                                    retVal.MaxSlope = Math.Abs(currSlope);
                                // cv holds costs per unit length, so multiplying by cv.Length
                                // gives the piece's cost; parts with zero weight are dropped.
                                for( int j = 0; j < cv.Count; j++ )
                                {
                                    ICostValue part = cv.GetItem(j);
                                    if (part.Weight > 0)
                                        retVal.Add( new CostValue(part.Name, part.Weight, part.Cost * cv.Length) );
                                }
                                retVal.Length += cv.Length;
                                lastCoord = currCoord;
                                lastZ = currZ;
                                lastIsConstantHeight = currIsConstantHeight;
                            }
                        }
                    }
                }

                // This also covers a grid walk that ended before the vertex, so the next segment
                // starts here.
                lastCoord = endCoor;
                lastZ = endZ;
                // A special piece was charged above, so its route vertices are skipped. The next
                // segment starts at its last vertex, with the height recalculated there.
                if (pieceEnd > i)
                {
                    // The loop increment then moves past the piece's last vertex.
                    i = pieceEnd;
                    lastCoord = poly[i].C;
                    lastZ = CorridorUtil.Instance.calcZOf(lastCoord, _zetGeoFunction, this.constHeightItems, out lastIsConstantHeight);
                }
            }

            // With no accepted piece Length stays zero and the average slope stays zero.
            if (retVal.Length > 0)
                retVal.AvgSlope /= retVal.Length;           
            return retVal;
        }

        /// <summary>
        /// Loaded on first use from the first element of borderCollection; disposed in Dispose.
        /// </summary>
        private PPLineType borderPoly; //the polyline of the border
        private PPLineType BorderPoly
        {
            get
            {
                if( borderPoly == null )
                {
                    SylarelObjectEx obj = SylarelObjectEx.CreateNew();
                    borderCollection.Get(0, ref obj);
                    borderPoly = obj.P;
                }

                return borderPoly;
            }
        }

        private Coor limitLowerLeftCoord = Coor.Empty;
        /// <summary>
        /// Cached lower-left corner of the border's limits; grid lines are counted from it.
        /// </summary>
        private Coor LimitLowerLeftCoord
        {
            get
            {
                if ( limitLowerLeftCoord.IsEmpty ) 
                    limitLowerLeftCoord = BorderPoly.GetLimits().Cll;
                return limitLowerLeftCoord;
            }
        }


        /// <summary>
        /// Yields in order from first every point where the segment crosses a vertical or
        /// horizontal grid line, then second itself. The comparisons are strict, so a line through
        /// second is not yielded as a crossing. Example with step 10, corner (0,0), first (3,4) and
        /// second (25,9): the points are (10, about 5.59), then (20, about 7.86), then (25,9).
        /// </summary>
        private IEnumerable<Coor> GetGridIntersectingCoordinates(Coor first, Coor second)
        {
            // The step comes from the border limits and the resolution and is recomputed on every
            // call.
            double step = CorridorUtil.Instance.ComputeNetworkStep(this.BorderPoly.GetLimits(), this.resolution);
            Coor limitLowerLeftCoord = this.LimitLowerLeftCoord;
            double dx = second.X - first.X;
            double dy = second.Y - first.Y;

            double offsetX = first.X - limitLowerLeftCoord.X;
            double offsetY = first.Y - limitLowerLeftCoord.Y;

            // Casting to int truncates, which gives the grid line at or below first for points
            // right of and above the corner.
            double nextGridX = limitLowerLeftCoord.X + ((int)(offsetX / step)) * step;
            double nextGridY = limitLowerLeftCoord.Y + ((int)(offsetY / step)) * step;

            double stepX = 0, stepY = 0;

            // Moving right, the first candidate is the next line beyond first. Moving left or not
            // at all, it stays at the line at or below first, which can be first itself.
            if (dx > 0)
            {
                nextGridX += step;
                stepX = step;
            }
            else
            {
                stepX = -step;
            }

            if (dy > 0)
            {
                nextGridY += step;
                stepY = step;
            }
            else
            {
                stepY = -step;
            }
            
            Coor coordX = Coor.Empty;
            Coor coordY = Coor.Empty;
            while (true)
            {
                coordX = Coor.Empty;
                coordY = Coor.Empty;
                // A vertical line counts only while it lies strictly before second; when dx is 0,
                // no vertical crossing is produced.
                if ((dx > 0 && nextGridX < second.X || dx < 0 && nextGridX > second.X))
                {
                    double crossY = (nextGridX - first.X) * dy / dx + first.Y;
                    coordX = new Coor(nextGridX, crossY);
                }
                if ((dy > 0 && nextGridY < second.Y || dy < 0 && nextGridY > second.Y))
                {
                    double crossX = (nextGridY - first.Y) * dx / dy + first.X;
                    coordY = new Coor(crossX, nextGridY);
                };

                // The walk ends when neither axis has a crossing left.
                if (coordX.IsEmpty && coordY.IsEmpty) break;
                if (coordX.IsEmpty)
                {
                    nextGridY += stepY;
                    yield return coordY;
                    continue;
                }

                if (coordY.IsEmpty)
                {
                    nextGridX += stepX;
                    yield return coordX;
                    continue;
                }

                // When both crossings are pending, the nearer one is yielded first. On a tie at a
                // grid corner the vertical-line point comes first, and the same point then follows
                // from the horizontal line.
                double distx = Statics.DistanceSquared(first, coordX);
                double disty = Statics.DistanceSquared(first, coordY);

                if(distx > disty)
                {
                    nextGridY += stepY;
                    yield return coordY;
                }
                else
                {
                    nextGridX += stepX;
                    yield return coordX;
                }               
            }
            yield return second;
        }

        /// <summary>
        /// Returns the index of a special item that has both keys among its end points, or -1.
        /// </summary>
        private int GetSpecialIndex(int startKey, int endKey)
        {
            if(this.specialCoordinates.ContainsKeys(startKey, endKey))
            {
                return this.specialCoordinates.GetIntersection(startKey, endKey);
            }
            return -1;
        }

        /// <summary>
        /// Returns the shared scratch polyline, which the next special lookup on this instance
        /// overwrites, so a caller that keeps it must copy it. Returns null when no item joins the
        /// two keys.
        /// </summary>
        public PPLineType GetSpecial(int startKey, int endKey)
        {
            int index = GetSpecialIndex(startKey, endKey);
            ISylarel6BackRef dummy = default(ISylarel6BackRef);
            if( index >= 0 )
            {
                specialItems.Get(index, ref dummyObj, ref dummy, ref dummyPoly, IntPtr.Zero);
                return dummyPoly;
            }

            return null;
        }

        /// <summary>
        /// Prices one segment when the slope values are passed in a dictionary keyed by
        /// CostComponentSourceType. Returns the total cost, or -1 when a component or an end point
        /// rejects the segment. Returns 0 for a zero-length segment or any other parameter type.
        /// </summary>
        public double Calculate(Coor3D start, Coor3D end, object parameters, bool isGeographic)
        {
            ISylarel6BackRef dummy = default(ISylarel6BackRef);
            if( parameters is Dictionary<CostComponentSourceType, double> )
            {
                var data = parameters as Dictionary<CostComponentSourceType, double>;
                double segmentLength = Statics.Distance(start.C, end.C);
                if( segmentLength > 0 )
                {
                    if (isGeographic)
                        segmentLength = CorridorUtil.Instance.CalculateGeographicLength(start.C, end.C);

                    //check if the start or end point is on a special point
                    int startKey = CorridorUtil.Instance.BuildKeyOf(start);                    
                    int endKey = CorridorUtil.Instance.BuildKeyOf(end);

                    // Both ends must be end points of special pieces; a shared piece index means
                    // the segment runs along an existing road. Otherwise it is priced below.
                    if (this.specialCoordinates.ContainsKeys(startKey, endKey))
                    {
                        //if there is a common index in the two lists, a special portion lies between
                        int specialIndex = this.specialCoordinates.GetIntersection(startKey, endKey);
                        if (specialIndex >= 0)
                        {
                            specialItems.Get(specialIndex, ref dummyObj, ref dummy, ref dummyPoly, IntPtr.Zero);

                            // Following a special item costs its per-length Thicknes times the
                            // segment length, with no slope or point costs added.
                            return segmentLength * dummyObj.Thicknes;
                        }
                    }
                    {
                        // Otherwise the cost per unit length starts from DefaultUnitCost and gains
                        // one weighted term per linear component.
                        double cost = this.DefaultUnitCost;
                        foreach (var lcc in this.linearCostComponents)
                        {
                            // Components with another source type are tested with -1.
                            double currVal = -1;
                            switch (lcc.SourceType)
                            {
                                case CostComponentSourceType.Slope:
                                    currVal = data[CostComponentSourceType.Slope];
                                    break;
                                case CostComponentSourceType.LateralSlope:
                                    currVal = data[CostComponentSourceType.LateralSlope];
                                    break;
                            }
                            // Any ineligible value makes the segment unusable, and -1 is returned.
                            if (!lcc.IsEligibleValue(currVal))
                            {
                                return -1;
                            }
                            else
                            {
                                cost += lcc.Weight / 100 * lcc.GetNormalizedCost(currVal);
                            }
                        }
                            
                        // The point costs of both ends are averaged into the cost per unit length.
                        // Example: unit cost 1, component terms 0.2 and point costs 0.2 and 0.4
                        // give (1 + 0.2 + 0.3) times a length of 100, which is 150.
                        double startCost = this.Calculate(start);
                        if (startCost >=0)
                        {
                            double endCost = this.Calculate(end);
                            if (endCost >=0 )
                            {
                                cost += (endCost + startCost) / 2;
                                return cost * segmentLength;
                            }
                        }
                        // An ineligible end point makes the segment unusable too.
                        return -1;
                    }
                }
            }
            // Returned for a zero-length segment, or when no slope values are given.
            return 0;
        }

        /// <summary>
        /// Itemized segment cost used by route pricing. It holds one entry per slope-based linear
        /// component and one per discrete component at each end, halved, all per unit length.
        /// Length is set to the planar or geographic length. DefaultUnitCost is not included.
        /// Returns null for a zero-length segment, another parameter type, or any ineligible value.
        /// </summary>
        private ICostValues CalculateValues(Coor3D start, Coor3D end, object parameters, bool isGeographic)
        {
            var retVal = new CostValues(0);
            if (parameters is Dictionary<CostComponentSourceType, double>)
            {
                var data = parameters as Dictionary<CostComponentSourceType, double>;
                double segmentLength = Statics.Distance(start.C, end.C);
                if (segmentLength > 0)
                {
                    if (isGeographic)
                        retVal.Length = CorridorUtil.Instance.CalculateGeographicLength(start.C, end.C);
                    else
                        retVal.Length = segmentLength;

                    foreach (var lcc in this.linearCostComponents)
                    {
                        switch (lcc.SourceType)
                        {
                            case CostComponentSourceType.Slope:
                                var value = data[CostComponentSourceType.Slope];
                                if (!lcc.IsEligibleValue(value))
                                {
                                    return null;
                                }
                                else
                                {
                                    double cost = lcc.Weight / 100 * lcc.GetNormalizedCost(value);
                                    retVal.Add(new CostValue(lcc.Name, lcc.Weight, cost));
                                }
                                break;
                            case CostComponentSourceType.LateralSlope:
                                value = data[CostComponentSourceType.LateralSlope];
                                if (!lcc.IsEligibleValue(value))
                                {
                                    return null;
                                }
                                else
                                {
                                    double cost = lcc.Weight / 100 * lcc.GetNormalizedCost(value);
                                    retVal.Add(new CostValue(lcc.Name, lcc.Weight, cost));
                                }
                                break;
                        }
                    }

                    ICostValues startCost = this.CalculateValues(start);
                    if (startCost != null)
                    {
                        ICostValues endCost = this.CalculateValues(end);
                        if (endCost != null)
                        {
                            // Each end's point cost is halved, so the two ends together give their
                            // average, as in the summed form.
                            for (int i = 0; i < startCost.Count; i++)
                            {
                                ICostValue cv = startCost.GetItem(i);
                                retVal.Add(new CostValue(cv.Name, cv.Weight, cv.Cost / 2));
                            }

                            for (int i = 0; i < endCost.Count; i++)
                            {
                                ICostValue cv = endCost.GetItem(i);
                                retVal.Add(new CostValue(cv.Name, cv.Weight, cv.Cost / 2));
                            }

                            return retVal;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sums the discrete point costs at a coordinate. A negative cost from any component is
        /// returned at once and not cached; it marks the point as ineligible.
        /// </summary>
        public double Calculate(Coor3D coordinate)
        {
            // The key is the hash of the coordinate's string form, so coordinates with equal
            // strings share one cache entry.
            int key = CorridorUtil.Instance.ConvertToString(coordinate).GetHashCode();
            if( precalculated.ContainsKey(key) )
            {
                return precalculated[key];
            }

            double result = 0;
            foreach( ICostComponent component in this.discreteCostComponents )
            {
                double val = ((IDiscreteCostComponent)component).GetCost(coordinate);
                if (val < 0)
                    return val;
                result += val;
            }

            // The cache is emptied once it reaches Statics.TempDictionaryMaxSize entries, which
            // bounds its size.
            if (precalculated.Count == Statics.TempDictionaryMaxSize)
                precalculated.Clear();

            precalculated.Add(key, result);
            return result;
        }

        /// <summary>
        /// Itemized point cost with one entry per discrete component, or null as soon as one
        /// component returns a negative cost; the result is not cached.
        /// </summary>
        private ICostValues CalculateValues(Coor3D coordinate)
        {
            var retVal = new CostValues(0);
            // The foreach casts each discrete component to IDiscreteCostComponent and throws
            // InvalidCastException for one that does not implement it.
            foreach (IDiscreteCostComponent dcc in this.discreteCostComponents)
            {
                double val = dcc.GetCost(coordinate);
                if (val < 0)
                {
                    return null;
                }
                else
                {
                    retVal.Add(new CostValue(dcc.Name, dcc.Weight, val));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Releases the native scratch and border polylines and empties the cache and component
        /// lists. The height source is cleared too, so pricing needs a new instance afterwards.
        /// </summary>
        public void Dispose()
        {
            if( dummyPoly != null )
            {
                SylarelApplication.Current.Sylarel.DisposePoly(dummyPoly);
                dummyPoly = null;
            }
            if( borderPoly != null )
            {
                SylarelApplication.Current.Sylarel.DisposePoly(borderPoly);
                borderPoly = null;
            }
            this.precalculated.Clear();
            this.linearCostComponents.Clear();
            this.discreteCostComponents.Clear();
            this._zetGeoFunction = null;
        }
    }

    /// <summary>
    /// Maps the key of each special item's first and last vertex to the indices of the items that
    /// end there.
    /// </summary>
    internal class SpecialCoordinates: IDisposable
    {
        private Dictionary<int, IList<int>> items;
        private CorridorUtil util;

        public SpecialCoordinates()
        {
            this.items = new Dictionary<int, IList<int>>();
            this.util = CorridorUtil.Instance;
        }

        /// <summary>
        /// Item i is added under both end keys. An item whose ends coincide gets a single entry,
        /// because Add skips duplicates.
        /// </summary>
        public SpecialCoordinates(ISylarelObjectCollection collection) : this()
        {
            SylarelObjectEx obj = SylarelObjectEx.CreateNew();
            for (int i = 0; i < collection.NumElem; i++)
            {
                collection.Get(i, ref obj);
                Coor3D start = new Coor3D(obj.P[0].C.X, obj.P[0].C.Y, obj.P[0].Z);
                int key = CorridorUtil.Instance.BuildKeyOf(start);
                this.Add(key, i);

                Coor3D end = new Coor3D(obj.P[obj.P.Num - 1].C.X, obj.P[obj.P.Num - 1].C.Y, obj.P[obj.P.Num - 1].Z);
                key = CorridorUtil.Instance.BuildKeyOf(end);
                this.Add(key, i);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key, so callers check ContainsKeys first.
        /// </summary>
        public IEnumerable<int> GetIds(int val)
        {
            return this.items[val];
        }

        /// <summary>
        /// True only when every given key is present; with no keys it returns true.
        /// </summary>
        public bool ContainsKeys(params int[] values)
        {
            foreach(var x in values)
            {
                if (!this.items.ContainsKey(x))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first item index listed under both keys, or -1; both keys must be present.
        /// </summary>
        public int GetIntersection(int first, int second)
        {
            foreach(var x in this.items[first])
            {
                foreach(var y in this.items[second])
                {
                    if (x == y) return x;
                }
            }
            return -1;
        }

        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Appends val to the key's list unless it is already there, and creates the list for a new
        /// key.
        /// </summary>
        public void Add(int key, int val)
        {
            IList<int> list = null;
            if (this.items.ContainsKey(key))
            {
                list = this.items[key];
                if (!list.Contains(val))
                {
                    list.Add(val);
                }
            }
            else
            {
                list = new List<int>();
                list.Add(val);
                this.items.Add(key, list);
            }
        }

        public void Dispose()
        {
            this.items.Clear();
        }
    }
}
