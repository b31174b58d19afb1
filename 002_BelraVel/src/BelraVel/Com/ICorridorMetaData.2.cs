using Sylarel.Interop.NcApi;

namespace BelraVel.Com
{
    /// <summary>
    /// Collects keyed object collections and strings, then writes them out as XML.
    /// </summary>
    public interface ICorridorMetaData
    {
        /// <summary>
        /// Adds the collection of sylarelObject to the meta data
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">collection of sylarel objects</param>
        void AddItem(string key, ISylarelObjectCollection val);

        /// <summary>
        /// Adds a string to the meta data
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">string value</param>
        void AddString(string key, string val);

        /// <summary>
        /// Clears the meta data
        /// </summary>
        void Clear();

        /// <summary>
        /// Serialize the metadata
        /// </summary>
        /// <returns>XML string representation of meta data</returns>
        string Serialize();
    }
}
