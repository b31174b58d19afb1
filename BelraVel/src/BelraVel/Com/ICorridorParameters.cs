/*
 * Options for a route search: favoring specials, alternatives and variation.
 */
namespace BelraVel.Com
{
    public interface ICorridorParameters
    {
        bool FavorSpecials { get; set; }

        int AlternativeCount { get; set; }

        double VariationRatio { get; set; }
    }
}
