/*
 * Holds a cost and a Z value as a pair that is fixed at construction and read-only afterwards.
 */
namespace NCKoridor.Tuples
{
    internal class CostZetTuple
    {
        public double Cost { get; private set; }
        public double Z { get; private set; }

        public CostZetTuple(double cost, double z)
        {
            Cost = cost;
            Z = z;
        }
    }
}
