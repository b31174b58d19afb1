using System;

namespace NetworkDataStructure
{
    /// <summary>
    /// This is the OpenSet class written for CorridorLib. Since the defined performance requirements
    /// required the use of binary heap data structure, it is used as a basis for the open set. Apart from
    /// the modifications done on the structure while initializing, values are defined with a certain capacity
    /// and then re-allocated depending on the size of the value grid.
    /// </summary>
    [Serializable]
    public class OpenSet : BinaryHeap
    {
        public OpenSet()
            : base(BelraVel.Util.Statics.InitialSetSize)
        {
        }
        public OpenSet(int capacity)
            : base(capacity)
        {
        }
    }
}
