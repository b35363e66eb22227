/*
 * Draws the Points list as one connected red line into a bitmap that an Image child of the canvas
 * shows. Each point is scaled so that the data's smallest and largest X and Y span the canvas
 * width and height. A redraw happens when a new list is assigned to Points and when the canvas
 * changes size, and both paths go through DrawChart. DrawChart reuses a single Image, creating it
 * on the first draw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ChartPreview.xaml
    /// </summary>
    public partial class ChartPreview : UserControl
    {
        static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentControl = (ChartPreview)d;
            currentControl.DrawChart();
        }

        /// <summary>
        /// The default is null, so nothing is drawn until a list is set. The callback runs only
        /// when a different list is assigned, so adding points to the same list does not redraw
        /// until the canvas resizes.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(List<Point>), typeof(ChartPreview), new FrameworkPropertyMetadata(null, PropertyChanged));
        public ChartPreview()
        {
            this.InitializeComponent();
            // The bitmap is sized from the canvas, so a resize must redraw at the new pixel size.
            myCanvas.SizeChanged += (s, e) => DrawChart();
        }

        public List<Point> Points
        {
            get { return GetValue(PointsProperty) as List<Point>; }
            set { SetValue(PointsProperty, value); }
        }

        private void DrawChart()
        {
            // Reusing the existing Image means each redraw only swaps its Source instead of
            // stacking new Images on the canvas.
            var myImage = myCanvas.Children.Cast<FrameworkElement>().FirstOrDefault(c => c is Image) as Image;
            if (myImage == null)
            {
                myImage = new Image();
                myCanvas.Children.Add(myImage);
            }
            // Uses the canvas size at draw time; before layout gives a size, nothing is drawn.
            if (Points == null || Points.Count == 0 || myCanvas.ActualWidth < 1 || myCanvas.ActualHeight < 1)
            {
                myImage.Source = null;
                return;
            }
            // The pixel size truncates the actual size, so a width of 200.7 gives 200 columns.
            var writeableBitmap = BitmapFactory.New((int)myCanvas.ActualWidth, (int)myCanvas.ActualHeight);
            double minX = Points.Min((c) => c.X);
            double maxX = Points.Max((c) => c.X);
            double minY = Points.Min((c) => c.Y);
            double maxY = Points.Max((c) => c.Y);
            // Equal X or Y values give a zero range, which is replaced by 1 so the division below
            // stays finite.
            double xRange = maxX - minX;
            double yRange = maxY - minY;
            if (xRange == 0) xRange = 1;
            if (yRange == 0) yRange = 1;
            // Each step joins the previous point to the current one. A single point draws no
            // segment but still shows a blank bitmap.
            for (int i = 1; i < Points.Count; i++)
            {
                Point previousPoint = Points[i - 1];
                Point currentPoint = Points[i];
                // For example, X values from 0 to 10 on a 200-wide canvas put X = 5 at (5 - 0) *
                // 200 / 10 = 100. Pixel y grows downward, so minY lands at the top.
                double x1 = (previousPoint.X - minX) * myCanvas.ActualWidth / xRange;
                double y1 = (previousPoint.Y - minY) * myCanvas.ActualHeight / yRange;
                double x2 = (currentPoint.X - minX) * myCanvas.ActualWidth / xRange;
                double y2 = (currentPoint.Y - minY) * myCanvas.ActualHeight / yRange;
                writeableBitmap.DrawLine(x1, y1, x2, y2, Colors.Red, LineDrawingMode.Bresenham, 1);
            }
            myImage.Source = writeableBitmap;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         
        }
    }
}
