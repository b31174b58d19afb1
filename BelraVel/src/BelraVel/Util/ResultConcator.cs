/*
 * Collects line strings in order and joins them into one line. It can also record the list
 * positions of items added as special.
 */
using System.Collections.Generic;
using Sylarel.Topology.Geometries;


namespace BelraVel.Util
{
    /// <summary>
    /// Paths that we try merging with primary one.
    /// </summary>
    internal class ResultConcator : List<ISylarelLineString>
    {
        IList<int> specialIndices;

        public ResultConcator()
        {
            specialIndices = new List<int>();
        }
        public void Add(ISylarelLineString item, bool special)
        {
            if (item != null)
            {
                Add(item);
                if (special)
                {
                    // Count − 1 is the index the item just received.
                    specialIndices.Add(Count - 1);
                }
            }
        }
        public ISylarelLineString GetFinalResult()
        {
            List<Coordinate> coords = new List<Coordinate>();
            Coordinate[] coordsInternal;
            foreach (var item in this)
            {
                if (item != null)
                {
                    coordsInternal = item.GetCoordinates();
                    // Drops the shared join point, so [A,B] followed by [B,C] gives [A,B,C] rather
                    // than repeating B.
                    if (coords.Count > 0 && coords[coords.Count - 1].Equals2D(coordsInternal[0]))
                    {
                        coords.RemoveAt(coords.Count - 1);
                    }
                    coords.AddRange(coordsInternal);
                }
                
            }
            // A line needs two coordinates, so an empty list or a single point yields null.
            if (coords.Count >= 2)
            {
                return new GisLibLineString(coords.ToArray());        
            }
            else
            {
                return null;
            }
        }
    }
}
