using System;

namespace Melmevo.Core
{
    /// <summary>
    /// Marks a module view that the host window may be resized for: the window opens at the minimum
    /// size (as far as the screen allows) and can grow up to the maximum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CanResizeHostApplication : Attribute
    {
        public CanResizeHostApplication(bool canResize, double minimumWidth, double minimumHeight)
        {
            CanResize = canResize;
            MinimumWidth = minimumWidth;
            MinimumHeight = minimumHeight;
        }

        public bool CanResize { get; }

        public double MinimumWidth { get; }

        public double MinimumHeight { get; }

        public double MaximumWidth { get; set; } = double.PositiveInfinity;

        public double MaximumHeight { get; set; } = double.PositiveInfinity;
    }
}
