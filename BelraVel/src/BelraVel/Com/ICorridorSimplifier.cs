/*
 * Contract for turning a collection of routes into simplified routes.
 */
namespace BelraVel.Com
{
    using Sylarel.Interop.NcApi;

    public interface ICorridorSimplifier
    {
        ISylarelObjectCollection Simplify(ISylarelObjectCollection elements);
    }
}
