using System;

namespace NetworkDataStructure
{
    /// <summary>
    /// A search node identified by a grid id, and parents are linked by id rather than by
    /// reference.
    /// </summary>
    public interface INode : IComparable
    {
        /// <summary>
        /// Sum of GValue and HValue
        /// </summary>
        double FValue { get; }

        /// <summary>
        /// Gets or sets the G value for current Node (Movement Cost).
        /// </summary>
        double GValue { get; set; }
        
        /// <summary>
        /// Gets or sets id of parent node.
        /// </summary>
        uint ParentId { get; set; }

        /// <summary>
        /// Gets the unique id of the node (grid nodes).
        /// </summary>
        uint UniqueId { get; }

        /// <summary>
        /// A typed overload alongside IComparable, used to order nodes by FValue.
        /// </summary>
        int CompareTo(INode item);
    }
}
