namespace Melmevo.TestConditions.Mining
{
    using System.Collections.Generic;
    using Melmevo.Maths;

    /// <summary>
    /// Region list interface.
    /// </summary>
    public interface IRegionList
    {
        /// <summary>
        /// The determines if point is inside region.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Point is valid or not</returns>
        bool IsPointInsideRegion(Point point);

        /// <summary>
        /// Gets or sets the regions.
        /// </summary>
        IEnumerable<IRegion> Regions { get; set; }

        /// <summary>
        /// Gets the current region that we are in if any.
        /// </summary>
        IRegion CurrentRegion { get; }
    }
}
