/*
 * Gives the cost between two 3D points, or a set of cost values for a polyline, and reports its
 * own code.
 */
using System;
using Sylarel.Interop.NMath;
using BelraVel.Cost.CostValue;

namespace BelraVel.Com
{
    public interface ICorridorGeoFunction :IDisposable
    {
        double Calculate(Coor3D start, Coor3D end, Object parameters, bool isGeographic);
        ICostValues Calculate(PPLineType poly, bool isGeographic);
        int GetCode();
    }
}
