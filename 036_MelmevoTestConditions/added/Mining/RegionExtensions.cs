namespace Melmevo.TestConditions.Mining
{
    /// <summary>The region test for a WPF point, as the site list's own test hands it on.</summary>
    internal static class RegionExtensions
    {
        public static bool IsPointInsideRegion(this IRegion region, System.Windows.Point point) => region.IsPointInsideRegion(new Melmevo.Maths.Point(point.X, point.Y));
    }
}
