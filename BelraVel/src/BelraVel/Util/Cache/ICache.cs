/*
 * Stores objects under string keys; Add returns an int cookie that Remove takes.
 */
namespace BelraVel.Util.Cache
{
    public interface ICache
    {
        object GetActiveObject(string ItemKey);
        int Add(object RegObject, string ItemKey);
        void Remove(int cookie);
    }
}
