using System;

namespace NetworkDataStructure
{
    /// <summary>
    /// This class is the basic class defined for gridcells. Each INode defined
    /// could be used for any kind of structure without any modification.
    /// </summary>
    public class Node : INode, IComparable
    {
        protected uint mi_UniqueId;
        protected double md_FValue;

        protected double md_GValue;
        protected double md_HValue;
        protected uint mi_Parent;


        public Node(uint parent, uint id, double gvalue, double hvalue)
        {
            mi_Parent = parent;
            mi_UniqueId = id;
            md_GValue = gvalue;
            md_HValue = hvalue;
            md_FValue = md_GValue + md_HValue;
        }

        #region Properties

        /// <summary>
        /// Contains the value determining the total cost of the node.
        /// F = G + H
        /// </summary>
        public double FValue
        {
            get { return md_FValue; }
        }

        /// <summary>
        /// Contains the value for the smoothness of a node. The cost is directly proportional to the difference between two nodes.
        /// </summary>
        public double GValue
        {
            get { return md_GValue; }
            // Changing G or H while the node is in a BinaryHeap breaks the heap order unless it is
            // re-sifted, as PeekAndChange does after setting G.
            set 
            { 
                md_GValue = value;
                md_FValue = md_GValue + md_HValue;
            }
        }

        /// <summary>
        /// Contains the value for the distance between two neighboring nodes.
        /// </summary>
        public double HValue
        {
            get { return md_HValue; }
            set 
            { 
                md_HValue = value;
                md_FValue = md_GValue + md_HValue;
            }
        }

        /// <summary>
        /// Contains the unique identifier of the node.
        /// </summary>
        public uint UniqueId
        {
            get { return mi_UniqueId; }
        }

        /// <summary>
        /// Contains the ID of the parent node.
        /// </summary>
        public uint ParentId
        {
            get { return mi_Parent; }
            set { mi_Parent = value; }
        }
        #endregion

        /// <summary>
        /// Used to compare two nodes by their total cost
        /// </summary>
        public int CompareTo(INode item)
        {
            return (FValue.CompareTo(item.FValue));
        }

        /// <summary>
        /// Casts to Node, so comparing with any other type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo((Node)obj);
        }
    }
}
