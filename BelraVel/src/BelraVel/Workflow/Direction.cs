namespace BelraVel.Workflow
{
    /// <summary>
    /// Separate from the Direction enum in BelraVel.Cost, because the two sit in different
    /// namespaces.
    /// </summary>
    internal enum Direction
    {
        Right,
        Up,
        Upright,
        UpLeft
    }

}
