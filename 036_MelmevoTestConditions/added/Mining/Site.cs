namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// The region test of <see cref="IRegion"/> takes the maths library's point; the site's polygon
    /// works on the same X and Y as a WPF point.
    /// </summary>
    public partial class Site
    {
        bool IRegion.IsPointInsideRegion(Melmevo.Maths.Point point) => IsPointInsideRegion(new System.Windows.Point(point.X, point.Y));
    }

    public partial class SiteList
    {
        bool IRegionList.IsPointInsideRegion(Melmevo.Maths.Point point) => IsPointInsideRegion(new System.Windows.Point(point.X, point.Y));
    }
}
