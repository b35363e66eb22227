namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Determines the way to calculate the distance from a line to a point.
    /// </summary>
    public enum LineToPointDistanceCalculationMode
    {
        /// <summary>
        /// The distance perpendicular to the direction along a line.
        /// </summary>
        PerpendicularToLine,

        /// <summary>
        /// The distance perpendicular from a point to a line.
        /// </summary>
        PerpendicularToPoint,

        /// <summary>
        /// The distance along the line in the same direction of the point.
        /// </summary>
        InTheSameDirectionOfPoint,

        /// <summary>
        /// The distance in the shortest direction.
        /// </summary>
        ShortestDistance,
    }
}
