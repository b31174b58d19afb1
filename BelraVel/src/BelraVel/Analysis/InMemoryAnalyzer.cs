/*
 * Keeps every directed cost record in one array sized at two records per segment, appended through
 * AddItem. DoneAdding sorts the filled part by source id, and both lookups depend on that sort:
 * they binary-search for any record with the wanted source id, walk back to the first such record,
 * then scan forward. DoneAdding must therefore run after the last AddItem and before any lookup.
 * Records that share a source id have no set order, so a destination is found by a linear scan
 * within that group.
 */
using System;
using System.Collections.Generic;
using BelraVel.Util;
using NetworkDataStructure;
using System.Collections;

namespace BelraVel.Analysis
{
    public class InMemoryAnalyzer: AnalyzerBase
    {
        /// <summary>
        /// Compares source ids only, so records with equal Src compare as equal whatever their Dst
        /// or Cost.
        /// </summary>
        private class CostRecordComparer : IComparer<CostRecord>
        {
            public int Compare(CostRecord x, CostRecord y)
            {
                if (x.Src > y.Src)
                {
                    return 1;
                }
                else if (x.Src < y.Src)
                {
                    return -1;
                }
                return 0;
            }
        }

        uint size;
        CostRecord[] arrayOfCosts;
        CostRecordComparer comparer;
        private uint elementCount;
        public override uint ElementCount
        {
            get
            {
                return elementCount;
            }   
        }
        /// <summary>
        /// With 10 segments the array holds 20 records, one per direction of each segment.
        /// </summary>
        public InMemoryAnalyzer(int segmentCount)
        {
            size = (uint)(segmentCount * 2);
            arrayOfCosts = new CostRecord[size];
            this.elementCount = 0;
            comparer = new CostRecordComparer();

            // Minimum bounds start at the largest uint value and maximum bounds at zero.
            minX = minY = uint.MaxValue;
            maxX = maxY = 0;
        }

        public override void DoneAdding()
        {
            // Sorts only the first ElementCount slots, so unused slots at the end take no part in
            // the search.
            Array.Sort(arrayOfCosts, 0, (int) this.ElementCount, comparer);
        }

        protected override double GetCost(uint srcId, uint dstId)
        {
            // Only Src matters to the comparer, so Dst and Cost are set just to fill the probe.
            CostRecord cr;
            cr.Src = srcId;
            cr.Dst = 0;
            cr.Cost = 0;
            int index = Array.BinarySearch(arrayOfCosts, 0, (int)this.ElementCount, cr, comparer);
            // Example: for sources [3,5,5,5,7], a hit at index 2 steps back through 1 to 0, where
            // Src is 3.
            while (index >= 0)
            {
                if (arrayOfCosts[index].Src != srcId)
                {
                    break;
                }
                index--;
            }
            // The walk stops one step before the first match, or at -1; this steps forward again.
            // If srcId is absent the walk below ends at once.
            if (index < 0 || arrayOfCosts[index].Src != srcId)
            {
                index++;
            }
            // Walks the records of srcId on to the one that leads to dstId.
            while (index >= 0 && index < this.ElementCount && arrayOfCosts[index].Src == srcId)
            {
                if (arrayOfCosts[index].Dst == dstId)
                {
                    return arrayOfCosts[index].Cost;
                }
                index++;
            }
            // Reached when no record has this source id, or none of its records leads to dstId.
            throw new Exception(MultiLang.ml.ml_string(25, "Boyle bir kayıt yok: src : ") + srcId + " dsc : " + dstId);
        }

        protected override IEnumerable<CostRecord> GetRecordsWithSrcId(uint srcId)
        {
            CostRecord cr;
            cr.Dst = 0;
            cr.Cost = 0;
            cr.Src = srcId;
            // Only Src matters to the comparer, so Dst and Cost are set just to fill the probe.
            int index = Array.BinarySearch(arrayOfCosts, 0, (int)this.ElementCount, cr, comparer);
            while (index >= 0)
            {
                if (arrayOfCosts[index].Src != srcId)
                {
                    break;
                }
                index--;
            }
            // Steps from the last non-matching index onto the first match; for an absent id the
            // index stays negative or lands on a non-matching record.
            index++;
            while ((index >= 0) && (index < arrayOfCosts.Length) && (arrayOfCosts[index].Src == srcId)) 
            {
                // Built with yield, so the search runs only when the caller starts enumerating.
                yield return arrayOfCosts[index];
                index++;
            }
        }

        protected override void AddItem(CostRecord item)
        {
            // Works only while fewer than size records have been added, since the array never
            // grows.
            arrayOfCosts[elementCount++] = item;
        }

        public override void Dispose()
        {
            ;
        }
    }
}
