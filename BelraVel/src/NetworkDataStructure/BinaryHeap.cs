using System;
using System.Collections.Generic;
using BelraVel.Util;

namespace NetworkDataStructure
{
    /// <summary>
    /// Min-heap of nodes ordered by CompareTo (F-value in Node). indexList holds node ids in heap
    /// order; dataTable maps each id to its node, so an id can be in the heap only once.
    /// </summary>
    [Serializable]
    public class BinaryHeap
    {
        //Keeps the next empty available item index.
        private uint nextItemIndex;
        private uint capacity;
        private uint[] indexList; //Indexlist
        private Dictionary<uint, INode> dataTable;

        public uint Size { get { return this.nextItemIndex; } }
        public bool IsEmpty()
        {
            return this.nextItemIndex == 0;
        }

        public BinaryHeap()
            : this(Statics.HeapCapacity)
        {
        }

        public BinaryHeap(int capacity)
        {
            if (capacity < 1)
                throw new ArgumentException("The capacity of the heap should always be greater than 0", "capacity");
            this.nextItemIndex = 0;
            this.capacity = (uint)capacity;
            indexList = new uint[capacity];
            dataTable = new Dictionary<uint, INode>(capacity);
        }

        public void Clear()
        {
            this.nextItemIndex = 0;
            dataTable.Clear();
        }

        /// <summary>
        /// Lookup by id is a dictionary hit and does not depend on heap position; returns null when
        /// the id is not queued.
        /// </summary>
        public INode Retrieve(uint nodeId)
        {
            if (!dataTable.ContainsKey(nodeId))
                return null;

            return dataTable[nodeId];
        }

        public void Add(INode item)
        {
            uint parentId;
            uint parentIndex;
            uint index;
            INode parentItem;

            // When full, only indexList is doubled (e.g. 512 to 1024). The dictionary grows by
            // itself, so it needs no resizing here.
            if (this.nextItemIndex == this.capacity)
            {
                //expansion of the arrays
                uint[] expandedIndexList = new uint[this.capacity * 2];
                for (int i = 0; i < this.capacity; i++)
                {
                    expandedIndexList[i] = this.indexList[i];
                }

                this.capacity *= 2;
                this.indexList = expandedIndexList;
            }

            // Throws ArgumentException if the same UniqueId is already queued. Use PeekAndChange
            // to lower the cost of an existing entry instead.
            dataTable.Add(item.UniqueId, item);
            indexList[this.nextItemIndex] = item.UniqueId;

            //first entry.
            if (this.nextItemIndex == 0)
            {
                this.nextItemIndex++;
                return;
            }

            //this part is the moving of the newly entered element to its sorted position.

            //sets index to the node to be moved.
            index = this.nextItemIndex;

            // Sift up: parents with a larger value are shifted down one level until the new item's
            // slot is found. Ties stop the climb, so an equal item stays below an older one.
            while (index > 0)
            {
                //puts the index of the parent node
                parentIndex = (index - 1) / 2;

                parentId = this.indexList[parentIndex];
                parentItem = dataTable[parentId];

                if (dataTable[item.UniqueId].CompareTo(parentItem) >= 0)
                {
                    break;
                }

                this.indexList[index] = parentId;

                index = (index - 1) / 2;
            }

            // The new id is written once at its final slot rather than being swapped at every
            // level.
            this.indexList[index] = item.UniqueId;
            this.nextItemIndex++;

        }
        /// <summary>
        /// Takes out the lowest-valued node. The last id moves to the root and sinks until neither
        /// child is smaller.
        /// </summary>
        public INode Remove()
        {
            if (this.nextItemIndex < 1)
            {
                throw new InvalidOperationException("Cannot remove an item from an empty heap");
            }

            INode removedItem;
            removedItem = dataTable[indexList[0]];
            this.nextItemIndex--;

            //last item becomes the first.
            if (this.nextItemIndex > 0)
            {
                // The root's entry leaves the dictionary before its slot is overwritten. The final
                // Remove for the same id then finds nothing and does nothing.
                dataTable.Remove(indexList[0]);
                //just in case the last item is removed.
                this.indexList[0] = this.indexList[this.nextItemIndex];

                uint smallerChildIndex;
                uint swappedId;
                uint index = 0;
                uint lChildInd;
                uint rChildInd;
                INode lChild, rChild, smallerChild;

                //move down along the tree structure until a proper position is found. The new 1st item is always moved
                //to the proper position downwards.
                while (true)
                {
                    // Children of slot k are 2k+1 and 2k+2, e.g. slot 1 has children 3 and 4.
                    lChildInd = 2 * index + 1;
                    rChildInd = lChildInd + 1;

                    //if there is no left child that means there is not a right child either.
                    if (lChildInd >= this.nextItemIndex)
                        break;

                    lChild = dataTable[this.indexList[lChildInd]];

                    if (rChildInd < this.nextItemIndex)
                    {
                        rChild = dataTable[this.indexList[rChildInd]];
                    }
                    else
                    {
                        rChild = null;
                    }

                    if (rChild == null)
                    {
                        smallerChild = lChild;
                        smallerChildIndex = lChildInd;
                    }
                    else if (lChild.CompareTo(rChild) < 0)
                    {
                        smallerChild = lChild;
                        smallerChildIndex = lChildInd;
                    }
                    else
                    {
                        smallerChild = rChild;
                        smallerChildIndex = rChildInd;
                    }

                    //swap the item with one of the children if its F-value is greater.
                    if (dataTable[this.indexList[index]].CompareTo(smallerChild) > 0)
                    {
                        swappedId = this.indexList[smallerChildIndex];

                        this.indexList[smallerChildIndex] = this.indexList[index];
                        this.indexList[index] = swappedId;

                        index = smallerChildIndex;
                    }
                    //break if the items are in their proper places compared to the items below them.
                    else
                    {
                        break;
                    }
                }
            }
            dataTable.Remove(removedItem.UniqueId);
            return removedItem;
        }

        /// <summary>
        /// Lowers a queued node's G-value and parent only when the new cost is smaller, then moves
        /// it up. Returns true whenever the id is queued, even if nothing changed, and false when
        /// it is not.
        /// </summary>
        public bool PeekAndChange(uint id, double newGValue, uint newParentId)
        {
            if (dataTable.ContainsKey(id))
            {
                INode node = dataTable[id]; // retrieved from index
                if (node.GValue > newGValue)
                {
                    node.GValue = newGValue;
                    node.ParentId = newParentId;

                    //bubble up
                    INode parentItem;

                    uint index = 0;
                    uint parentIndex;
                    uint ind, parentId, nodeId;

                    //Getting the location of the Node directly from the heap instead.
                    for (ind = 0; ind < nextItemIndex; ind++)
                        if (indexList[ind] == id)
                            break;
                    index = ind;

                    
                    // Only upward moves are needed, because a lower G can only decrease F.
                    while (index > 0)
                    {
                        //Calculate the index of the parent of this node.
                        parentIndex = (index - 1) / 2;
                        parentId = this.indexList[parentIndex];
                        parentItem = dataTable[parentId];

                        //compare the nodes.
                        if (dataTable[indexList[index]].CompareTo(parentItem) >= 0)
                        {
                            break;
                        }

                        //the node has a lower F-value than its parent. Swap them.
                        nodeId = indexList[index];
                        this.indexList[index] = parentId;
                        this.indexList[parentIndex] = nodeId;

                        index = parentIndex;
                    }
                }
                return true;
            }
            else
                return false; 
        }

        /// <summary>
        /// Returns the minimum without removing it, or null when empty. Remove throws instead.
        /// </summary>
        public INode Peek()
        {
            if (this.nextItemIndex <= 0)
                return null;
            return dataTable[this.indexList[0]];
        }
    }
}
