namespace Melmevo.TestConditions.Mining
{
    using Melmevo.Maths;

    /// <summary>
    /// Interface for a region.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// Gets the identifier for this region. 
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Determines whether X,Y point is inside the region.
        /// </summary>
        /// <param name="point">The point in X and Y coordinates.</param>
        /// <returns>True if the point given is within the region or not.</returns>
        bool IsPointInsideRegion(Point point);
    }
}
