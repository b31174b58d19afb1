/*
 * Contract for named collections and strings serialized as one text.
 */
namespace BelraVel.Com
{
    using Sylarel.Interop.NcApi;

    public interface ICorridorMetaData
    {
        void AddItem(string key, ISylarelObjectCollection val);

        void AddString(string key, string val);

        string Serialize();

        void Clear();
    }
}
