using System.Windows;

namespace Melmevo.Charts
{
    /// <summary>
    /// The parameter of a chart navigation command: the element it acts on, the gesture's state,
    /// where it started and where it is now, and the values and parameters of the command.
    /// </summary>
    public class NavigationCommandArgs
    {
        public object Target { get; set; }

        public NavigationCommandState State { get; set; }

        public NavigationObjectDetection Detection { get; set; }

        public Point? StartPosition { get; set; }

        public Point? Position { get; set; }

        /// <summary>Movement since the start of the gesture.</summary>
        public Vector? Translation { get; set; }

        /// <summary>Zoom factors in X and Y since the start of the gesture.</summary>
        public Vector? Scale { get; set; }

        public double? Value1 { get; set; }

        public object Parameter1 { get; set; }

        public object Parameter2 { get; set; }
    }
}
