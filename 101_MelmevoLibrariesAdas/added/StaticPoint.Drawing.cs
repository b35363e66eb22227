namespace Melmevo.Libraries.Adas
{
    using System;
    using System.Windows.Media;

    /// <summary>How the point is shown on the intersection plug-in's map.</summary>
    public partial class StaticPoint
    {
        private bool draw = true;

        /// <summary>Raised when the point is shown or hidden.</summary>
        public event Action DrawingChanged;

        public bool Draw
        {
            get => this.draw;
            set
            {
                if (this.draw != value)
                {
                    this.draw = value;
                    this.DrawingChanged?.Invoke();
                }
            }
        }

        public Brush StaticPointBrush => Brushes.Red;

        /// <summary>Marker size on the map.</summary>
        public double Size { get; set; } = 3;
    }
}
