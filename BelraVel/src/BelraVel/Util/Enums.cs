/*
 * Enumerations used by the utility code: shape kinds, two endpoint tags, a sixteen-entry color
 * palette numbered 0 to 15, name-match modes and a nine-step resolution scale.
 */
namespace BelraVel.Util
{   
    public enum Shape
    {
        /// <summary>
        /// Deleted has the value zero, so it is the default for an unset Shape.
        /// </summary>
        Deleted,
        Point,
        Line,
        Circle,
        Arc,
        Text,
        Shape,
        PLine,
        Spiral,
        Izohdr,
        Rectangle,
        StPafta,
        Triang,
        Block,
        Mark
    }

    public enum HeadPoint
    {
        BAS,
        BIT
    }

    public enum NCColor
    {
        Black=0,
        Blue=1,
        Green=2,
        Cyan=3,
        Red=4,
        Magneta=5,
        Brown=6,
        LightGray=7,
        DarkGray=8,
        LightBlue=9,
        LightGreen=10,
        LightCyan=11,
        LightRed=12,
        LightMagneta=13,
        Yellow=14,
        White=15
    }    

    public enum NameCompare
    {
        STARTS_WITH = 0,
        EQUALS = 1
    }

    public enum Resolution
    {
        /// <summary>
        /// Values rise from 0 to 8, so a finer setting has a larger number.
        /// </summary>
        Least = 0,
        Lower = 1,
        Low = 2,
        Less = 3,
        Normal = 4,
        More = 5,
        High = 6,
        Higher = 7,
        Highest = 8
    }

    /// <summary>
    /// Backed by sbyte so OTHER can be -1, while NORMAL is zero and so the default.
    /// </summary>
    public enum RoadTag : sbyte
    {
        OTHER=-1,
        NORMAL = 0,
        BRIDGE = 1,
        TUNNEL = 2,
        VIADUCT =3,
    }
}
