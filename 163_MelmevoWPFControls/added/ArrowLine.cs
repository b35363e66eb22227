using System.Windows;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A straight line from (X1, Y1) to (X2, Y2) with arrowheads.
    /// </summary>
    public class ArrowLine : ArrowLineBase
    {
        public static readonly DependencyProperty X1Property = Register(nameof(X1));
        public static readonly DependencyProperty Y1Property = Register(nameof(Y1));
        public static readonly DependencyProperty X2Property = Register(nameof(X2));
        public static readonly DependencyProperty Y2Property = Register(nameof(Y2));

        public double X1
        {
            get => (double)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public double Y1
        {
            get => (double)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public double X2
        {
            get => (double)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public double Y2
        {
            get => (double)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                pathgeo.Figures.Clear();
                pathfigLine.StartPoint = new Point(X1, Y1);
                polysegLine.Points.Clear();
                polysegLine.Points.Add(new Point(X2, Y2));
                pathgeo.Figures.Add(pathfigLine);
                return base.DefiningGeometry;
            }
        }

        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(ArrowLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }
    }
}
