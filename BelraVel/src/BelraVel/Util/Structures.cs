/*
 * Plain value types: a directed cost record from Src to Dst, a grid segment with end heights and
 * slopes, and a 2D grid point.
 */
namespace BelraVel.Util
{
    public struct CostRecord
    {
        public uint Src;
        public uint Dst;
        public float Cost;
    }

    public struct GridSegment
    {
        public float slope;
        public float lateralSlope;
        public uint startX;
        public uint startY;
        public float startZ;
        public uint endX;
        public uint endY;
        public float endZ;
    }

    public struct Point2d
    {
        public uint X;
        public uint Y;
    }
}
