/*
 * Coordinate helpers: SamePoint compares X and Y by exact equality without tolerance, and ToCoor3D
 * sets Z to 0.
 */
using Sylarel.Interop.NMath;

namespace BelraVel.Util
{
    public static class MethodExtensions
    {
        public static bool SamePoint(this Coor c1, Coor c2)
        {
            if (c1.X == c2.X &&
                c1.Y == c2.Y)
                return true;

            return false;
        }

        public static Coor3D ToCoor3D(this Coor c)
        {
            return new Coor3D(c.X, c.Y, 0);
        }
    }

}
