namespace NetworkDataStructure
{
    /// <summary>
    /// An interface wich define a closed set structure
    /// </summary>
    public interface IClosedSet
    {
        void Clear();
        void Add(INode node);
        /// <summary>
        /// Lookup is by node UniqueId.
        /// </summary>
        bool Contains(uint id);
        INode this[uint key] { get; }
    }
}
