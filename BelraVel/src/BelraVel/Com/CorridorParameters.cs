/*
 * Plain holder for route search options read by FindRoute.
 */
namespace BelraVel.Com
{
    public class CorridorParameters : ICorridorParameters
    {
        public bool FavorSpecials { get; set; }

        public int AlternativeCount { get; set; }

        public double VariationRatio { get; set; }
    }
}
