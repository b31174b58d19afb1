/*
 * Stores visited nodes keyed by UniqueId across a growing series of dictionaries, so no single
 * dictionary holds more than 512k entries. Add, Contains and the indexer all scan the active
 * tables in order. For an ID already present, Add keeps whichever node has the lower FValue.
 * Otherwise it appends to the last table, or opens a new table when the last one is full.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace NetworkDataStructure
{
    public class CorridorClosedSet : IClosedSet
    {
        Dictionary<uint, INode>[] tables;
        int activeTableCount;
        /// <summary>
        /// A new table is opened once the last one holds 524,288 entries. With 512 slots in the
        /// array, that allows at most 268,435,456 nodes.
        /// </summary>
        const int limitCount = 1024 * 512; //512k
        public CorridorClosedSet()
        {
            tables = new Dictionary<uint, INode>[512];
            activeTableCount = 0;
            tables[activeTableCount++] = new Dictionary<uint, INode>(1024);
        }
        public bool Contains(uint id)
        {
            for (int i = 0; i < activeTableCount; i++)
            {
                if (tables[i].ContainsKey(id))
                    return true;
            }

            return false;
        }
        public void Add(INode node)
        {
            for (int i = 0; i < activeTableCount; i++)
            {
                if (tables[i].ContainsKey(node.UniqueId))
                {
                    INode n = tables[i][node.UniqueId];
                    // The stored node is replaced only for a strictly lower FValue, so a node of
                    // equal cost leaves the existing entry in place.
                    if (n.FValue > node.FValue)
                        tables[i][node.UniqueId] = node;
                    return;
                }
            }

            // Failures while adding are written to a log file and then rethrown unchanged. This
            // includes the index error raised when all 512 table slots are in use.
            try
            {
                if (tables[activeTableCount - 1].Count < limitCount)
                    tables[activeTableCount - 1].Add(node.UniqueId, node);
                else
                {
                    tables[activeTableCount] = new Dictionary<uint, INode>(1024);
                    tables[activeTableCount].Add(node.UniqueId, node);
                    activeTableCount++;
                }
            }
            catch (OutOfMemoryException)
            {
                using (System.IO.StreamWriter sw = new StreamWriter("c:/memlog.txt"))
                {
                    sw.WriteLine("Exception thrown when activeTableCount : " + activeTableCount);
                }
                throw;
            }
            catch (Exception e)
            {

                using (System.IO.StreamWriter sw = new StreamWriter("c:/memlog.txt"))
                {
                    sw.WriteLine("Another Exception : ");
                    sw.WriteLine(e.StackTrace);
                    sw.WriteLine();
                    sw.WriteLine("Exception thrown when activeTableCount : " + activeTableCount);
                }
                throw;
            }
        }

        public INode this[uint key]
        {
            get
            {
                for (int i = 0; i < activeTableCount; i++)
                {
                    if (tables[i].ContainsKey(key))
                        return tables[i][key];
                }
                return null;
            }
        }
        public void Clear()
        {
            for (int i = 0; i < activeTableCount; i++)
                tables[i].Clear();
            // The count goes back to 1 so the first table, now empty, takes the next adds. A later
            // slot gets a fresh dictionary when it is next needed.
            activeTableCount = 1;
        }
    }
}
