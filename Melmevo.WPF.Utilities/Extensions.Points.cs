using System.Windows;

namespace Melmevo.WPF.Utilities
{
    public static partial class Extensions
    {
        /// <summary>The point moved by the other point's coordinates (an offset placed at a position).</summary>
        public static Point Add(this Point point, Point other) => new Point(point.X + other.X, point.Y + other.Y);
    }
}
