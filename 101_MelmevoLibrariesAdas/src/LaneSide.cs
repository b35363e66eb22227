namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Describes the side of a lane.
    /// </summary>
    public enum LaneSide
    {
        /// <summary>
        /// The left side of a lane.
        /// </summary>
        Left,
        /// <summary>
        /// The right side of a lane.
        /// </summary>
        Right
    }
}
