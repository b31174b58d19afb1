namespace BelraVel.Com
{
    using System;
    using System.Collections.Generic;
    using LinearRegression;
    using BelraVel.Util;
    using Sylarel.Interop;
    using Sylarel.Interop.NcApi;
    using Sylarel.Interop.NMath;
    using Sylarel.Topology.Geometries;

    /// <summary>
    /// Straightens routes with regression, keeping runs of special-line points as drawn.
    /// </summary>
    public class CorridorSimplifier : ICorridorSimplifier
    {
        /// <summary>
        /// select edilen collection içindeki objelerdeki <see cref="Coordinate"/>'a ekleniyor.
        /// </summary>
        private SpecialCoordinates specialCoordinates;

        public CorridorSimplifier(ISylarelObjectCollection specialItems)
        {
            // Special line keys are collected once and looked up for every vertex.
            this.specialCoordinates = new SpecialCoordinates(specialItems);
        }

        /// <summary>
        /// bulunan doğruların "Düz" halini Poly tipinde döndürür.
        /// </summary>
        /// <param name="elements">aranan doğruyu temsil eden kolleksiyon.</param>
        /// <returns>koordinat itibariyle sadeleştirilmiş Poly tipini döndürür.</returns>
        public ISylarelObjectCollection Simplify(ISylarelObjectCollection elements)
        {
            ISylarelObjectCollection result = SylarelApplication.Current.Sylarel2.NewCollection(0);
            result.DestroyAllObjects();

            SylarelObjectEx obj = SylarelObjectEx.CreateNew();
            for (int i = 0; i < elements.NumElem; i++)
            {
                elements.Get(i, ref obj);
                // Fresh back reference so the copy is added as a new object.
                obj.BackRef = SylarelApplication.Current.Sylarel.NewBackRef(-1);

                obj.P = this.SimplifySingle(obj.P, obj.O);

                result.Add(obj.O, obj.BackRef, obj.P, IntPtr.Zero);
            }

            return result;
        }

        /// <summary>
        /// bulunan doğruların "Düz" halini Poly tipinde döndürür.
        /// </summary>
        /// <param name="poly">aranan doğruyu temsil eden PPLineType.</param>
        /// <param name="obj">input olarak alınan nesnenin referansı.</param>
        /// <returns>koordinat itibariyle sadeleştirilmiş Poly tipini döndürür.</returns>
        private PPLineType SimplifySingle(PPLineType poly, SylarelObject obj)
        {
            ResultConcator resultConcator = new ResultConcator();
            int nodeCount = poly.Num;

            List<Coordinate> specialsTmpRes = new List<Coordinate>();
            // Regression collects non-special vertices between special runs.
            ILinearRegression regressor = new LinearRegressionImp(130d); 
            for (int i = 0; i < nodeCount; ++i)
            {
                Coor3D actualCoordinate = new Coor3D(poly[i].C.X, poly[i].C.Y, poly[i].Z);
                // Same key as in route building, so special vertices on the route match.
                int actualKey = CorridorUtil.Instance.BuildKeyOf(actualCoordinate);
                Coordinate analyzeCoordinate = new Coordinate(actualCoordinate.C.X, actualCoordinate.C.Y, actualCoordinate.Z);
                
                // Consecutive special vertices are buffered until a non-special vertex ends the
                // run.
                if (this.specialCoordinates.ContainsKeys(new[] { actualKey }))
                {
                    specialsTmpRes.Add(analyzeCoordinate);
                }
                else
                {
                    if (specialsTmpRes.Count > 0)
                    {
                        // A single special vertex is not a line, so it joins the regression
                        // instead.
                        if (specialsTmpRes.Count == 1)
                        {
                            // gelen value'yu tekrar eklediğimiz için specialKey'in öncesindeki 
                            // regaression'da ki son değeri kaybetmiş oluyoruz.
                            regressor.Add(specialsTmpRes[0]);
                            specialsTmpRes.Clear();
                        }
                        else
                        {
                            // birden fazla nokta Special olarak belirlenmiş ise
                            // artık bunu çizgi olarak çizmemiz gerekiyor..
                            // regresyonu result'a ekliyoruz...
                            // A route that starts with the run has no part before it; the
                            // concator skips the null.
                            ISylarelLineString realLine = regressor.Count > 0 ? new GisLibLineString(regressor.GetResult().GetCoordinates()) : null;
                            // Straightened part before a special run is added first, keeping route
                            // order.
                            resultConcator.Add(realLine, false);
                            regressor.Clear();
                            // special olan kısmı ekliyoruz...
                            realLine = new GisLibLineString(specialsTmpRes.ToArray());
                            resultConcator.Add(realLine, true);
                            specialsTmpRes.Clear();
                        }
                    }

                    regressor.Add(analyzeCoordinate);
                }
            }

            // Trailing single special vertex is handled as in the loop.
            if (specialsTmpRes.Count == 1)
            {
                regressor.Add(specialsTmpRes[0]);
            }

            // A single point left after a special run still ends the route there.
            if (regressor.Count > 0)
            {
                resultConcator.Add(new GisLibLineString(regressor.GetResult().GetCoordinates()), false);
            }

            // Trailing special run is added after the last regression part.
            if (specialsTmpRes.Count > 1)
            {
                ISylarelLineString realLine = new GisLibLineString(specialsTmpRes.ToArray());
                resultConcator.Add(realLine, true);
            }

            return CorridorUtil.Instance.ConvertToPoly(resultConcator.GetFinalResult());
        }
    }
}
