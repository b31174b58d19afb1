/*
 * Tells whether the grid cell at x, y may be used.
 */
using System;

namespace BelraVel.Com
{
    public interface ICorridorBmpIndex:IDisposable
    {
        bool IsAllowed(int x, int y);

    }
}
