using System;
using System.Collections.Generic;

namespace NetworkDataStructure
{
    /// <summary>
    /// This is the closed class written for the CorridorLib. The set is defined as a dictionary
    /// for performance and ease of use.
    /// </summary>
    [Serializable]
    public class ClosedSet : Dictionary<uint, INode>, IClosedSet
    {
        public ClosedSet()
            : base(BelraVel.Util.Statics.InitialSetSize)
        {
        }
        /// <summary>
        /// Adds a node to the ClosedSet. Done by checking if the node existed before.
        /// </summary>
        public void Add(INode node)
        {

            if (this.ContainsKey(node.UniqueId))
            {
                // A node replaces the stored one only when its F is strictly lower. Equal or
                // higher values are ignored.
                if (node.FValue < this[node.UniqueId].FValue)
                {
                    this.Remove(node.UniqueId);
                    this.Add(node.UniqueId, node);
                }
            }
            else
            {
                this.Add(node.UniqueId, node);
            }
        }

        /// <summary>
        /// checks the dictionary whether it contains a specific node.
        /// </summary>
        public bool Contains(uint id)
        {
            return this.ContainsKey(id);
        }
    }
}
