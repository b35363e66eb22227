/*
 * Shows a sensor's field of view over a car image. A bound SensorSettings supplies angles,
 * distances and an antenna offset, and the control turns them into margins, line endpoints and a
 * ring-sector Geometry that the markup binds to. All scaling depends on the car image's rendered
 * size, so nothing is computed until the first layout pass in which the image has a width. That
 * handler measures the image, then places the sensor, the antenna and the view in that order.
 * Later changes on the settings object or its Offset recompute only the affected parts, and
 * results are announced through PropertyChanged.
 */
using Melmevo.Utilities;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Melmevo.Core.Maths;
using static System.Math;
using static System.Windows.DependencyProperty;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SensorSettingsControl.xaml
    /// </summary>
    public partial class SensorSettingsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Cap on the drawn outer radius, in screen units. It is also the base radius for the label
        /// and guide-line positions.
        /// </summary>
        private const double DistanceToMaximum = 200d;
        /// <summary>
        /// Cap on the drawn inner radius.
        /// </summary>
        private const double DistanceFromMaximum = 180d;

        /// <summary>
        /// Changing SensorSettings moves this control's PropertyChanged subscriptions from the old
        /// object and its Offset to the new one.
        /// </summary>
        public static DependencyProperty SensorSettingsProperty = Register("SensorSettings", typeof(VBox.Setup.SensorSettings), typeof(SensorSettingsControl), new PropertyMetadata(SensorSettingsChangedCallback));
        /// <summary>
        /// Sensor position in source-bitmap pixels. Once layout is known it is divided by
        /// ScaleFactor to get the on-screen SensorMargin.
        /// </summary>
        public static DependencyProperty SensorPositionProperty = Register("SensorPosition", typeof(Point), typeof(SensorSettingsControl), new PropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Field that stores the <see cref="SensorView"/> property.
        /// </summary>
        private Geometry sensorView = null;

        public SensorSettingsControl()
        {
            InitializeComponent();

            // The handler removes itself after the first pass in which the image has a size, so
            // the setup runs once.
            LayoutUpdated += SensorSettingsControl_LayoutUpdated;
            // Read from the control's XAML resources, so this must come after InitializeComponent.
            AntennaSize = (double)Resources["antennaOuterSize"];
        }

        /// <summary>
        /// Gets or sets the <see cref="SensorPosition"/> property.
        /// </summary>
        public Point SensorPosition
        {
            get => (Point)GetValue(SensorPositionProperty);
            set => SetValue(SensorPositionProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="SensorSettings"/> property.
        /// </summary>
        public VBox.Setup.SensorSettings SensorSettings
        {
            get => (VBox.Setup.SensorSettings)GetValue(SensorSettingsProperty);
            set => SetValue(SensorSettingsProperty, value);
        }

        /// <summary>
        /// Gets the <see cref="AntennaMargin"/> property.
        /// </summary>
        public Thickness AntennaMargin { get; private set; }

        /// <summary>
        /// Gets the <see cref="MainMargin"/> property.
        /// </summary>
        public Thickness MainMargin { get; private set; }

        /// <summary>
        /// Gets the <see cref="SensorMargin"/> property.
        /// </summary>
        public Thickness SensorMargin { get; private set; }

        /// <summary>
        /// Gets the <see cref="NegativeLabelMargin"/> property.
        /// </summary>
        public Thickness NegativeLabelMargin => new Thickness((SensorMargin.Left - (negativeLabel.ActualWidth / 2)) - 75, (SensorMargin.Top - (negativeLabel.ActualHeight / 2)) - DistanceToMaximum, 0, 0);

        /// <summary>
        /// Gets the <see cref="PositiveLabelMargin"/> property.
        /// </summary>
        public Thickness PositiveLabelMargin => new Thickness((SensorMargin.Left - (positiveLabel.ActualWidth / 2)) + 75, (SensorMargin.Top - (positiveLabel.ActualHeight / 2)) - DistanceToMaximum, 0, 0);

        /// <summary>
        /// Gets the <see cref="StartX2"/> property.
        /// </summary>
        public double StartX2 { get; private set; }

        /// <summary>
        /// Gets the <see cref="StartY2"/> property.
        /// </summary>
        public double StartY2 { get; private set; }

        /// <summary>
        /// Gets the <see cref="MidY2"/> property.
        /// </summary>
        public double MidY2 { get; private set; }

        /// <summary>
        /// Gets the <see cref="EndX2"/> property.
        /// </summary>
        public double EndX2 { get; private set; }

        /// <summary>
        /// Gets the <see cref="EndY2"/> property.
        /// </summary>
        public double EndY2 { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="SensorView"/> property.
        /// </summary>
        public Geometry SensorView
        {
            get => sensorView;
            // Raising PropertyChanged lets bindings pick up the new geometry.
            set
            {
                sensorView = value;
                OnNotify("SensorView");
            }
        }

        /// <summary>
        /// Measured image sizes start at 1 until layout sets them.
        /// </summary>
        private double CarImageLength { get; set; } = 1;

        /// <summary>
        /// CarDefaultLength and CarDefaultWidth (6 and 2) are the vehicle size in the units of the
        /// offsets and distances. The image size divided by these converts those values to screen
        /// units.
        /// </summary>
        private double CarDefaultLength { get; } = 6;

        private double CarImageWidth { get; set; } = 1;

        private double CarDefaultWidth { get; } = 2;

        private double AntennaSize { get; }

        /// <summary>
        /// Source-bitmap pixels per on-screen unit; it stays 1 until the image is measured.
        /// </summary>
        private double ScaleFactor { get; set; } = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [notify].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnNotify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Redraws the view from the current settings, and does nothing when no settings are bound.
        /// </summary>
        private static void RadiusPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SensorSettingsControl view && view.SensorSettings != null)
            {
                view.UpdateSensorView(view.SensorSettings.MinimumAngle, view.SensorSettings.MaximumAngle, view.SensorSettings.MinimumDistance, view.SensorSettings.MaximumDistance);
            }
        }

        /// <summary>
        /// The old object is unhooked first so that a replaced settings instance no longer drives
        /// this control.
        /// </summary>
        private static void SensorSettingsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SensorSettingsControl view)
            {
                if (e.OldValue is VBox.Setup.SensorSettings oldSettings)
                {
                    oldSettings.Offset.PropertyChanged -= view.SensorSettings_PropertyChanged;
                    oldSettings.PropertyChanged -= view.SensorSettings_PropertyChanged;
                }

                if (e.NewValue is VBox.Setup.SensorSettings newSettings)
                {
                    newSettings.Offset.PropertyChanged += view.SensorSettings_PropertyChanged;
                    newSettings.PropertyChanged += view.SensorSettings_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// One handler serves both the settings and its Offset. Angle and distance changes redraw
        /// the sector, X and Y changes move only the antenna, and other property names are ignored.
        /// </summary>
        private void SensorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MinimumAngle":
                case "MaximumAngle":
                case "MinimumDistance":
                case "MaximumDistance":
                    UpdateSensorView(SensorSettings.MinimumAngle, SensorSettings.MaximumAngle, SensorSettings.MinimumDistance, SensorSettings.MaximumDistance);
                    break;

                case "X":
                case "Y":
                    UpdateAntennaLocation(SensorMargin, SensorSettings.Offset);
                    break;
            }
        }

        /// <summary>
        /// Waits for a bitmap source with a nonzero rendered width, because every scale factor
        /// comes from the image's rendered size.
        /// </summary>
        private void SensorSettingsControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (sensorImage.Source is BitmapSource bitmapSource)
            {
                if (sensorImage.ActualWidth > 0)
                {
                    // The handler is removed first so this setup runs once, even though the
                    // property changes below cause further layout passes.
                    LayoutUpdated -= SensorSettingsControl_LayoutUpdated;
                    CarImageLength = sensorImage.ActualHeight;
                    CarImageWidth = sensorImage.ActualWidth;
                    // Example: a 600-pixel-wide bitmap shown 300 wide gives 2, so a sensor at
                    // pixel (200,100) lands at margin (100,50).
                    ScaleFactor = bitmapSource.PixelWidth / sensorImage.ActualWidth;
                    UpdateMainMargin(SensorSettings.MaximumDistance, SensorPosition.Y);
                    SensorMargin = new Thickness(SensorPosition.X / ScaleFactor, SensorPosition.Y / ScaleFactor, 0, 0);
                    // The antenna and view need SensorMargin and the measured image sizes, so they
                    // come after both are set.
                    UpdateAntennaLocation(SensorMargin, SensorSettings.Offset);
                    UpdateSensorView(SensorSettings.MinimumAngle, SensorSettings.MaximumAngle, SensorSettings.MinimumDistance, SensorSettings.MaximumDistance);
                    // The label margins are computed from SensorMargin, so they are announced
                    // again here.
                    OnNotify("SensorMargin");
                    OnNotify("PositiveLabelMargin");
                    OnNotify("NegativeLabelMargin");
                }
            }
        }

        /// <summary>
        /// Shifts the centre point by half the marker size to get the marker's top-left. It then
        /// moves the marker by the offset scaled to image units.
        /// </summary>
        private void UpdateAntennaLocation(Thickness margin, VBox.Setup.AdasPoint offset)
        {
            margin = new Thickness(margin.Left - (AntennaSize / 2), margin.Top - (AntennaSize / 2), 0, 0);

            // Offset Y moves the marker sideways, with positive values to the left, and offset X
            // moves it down the image. Example: an image 100 wide with default width 2 shifts left
            // by 25 for offset Y 0.5.
            var newX = margin.Left - (offset.Y * CarImageWidth / CarDefaultWidth);
            var newY = margin.Top + (offset.X * CarImageLength / CarDefaultLength);

            // Each axis is clamped to [0, image size minus marker size], so large offsets pin the
            // marker at an edge.
            newX = Max(0, newX);
            newX = Min(CarImageWidth - AntennaSize, newX);
            newY = Max(0, newY);
            newY = Min(CarImageLength - AntennaSize, newY);

            AntennaMargin = new Thickness(newX, newY, 0, 0);
            OnNotify("AntennaMargin");
        }

        private void UpdateMainMargin(double margin, double sensorPosition)
        {
            // The margin is set to 160 on left and top whatever arguments are passed in.
            margin = 160;
            MainMargin = new Thickness(margin, margin, 0, 0);
            OnNotify("MainMargin");
        }

        /// <summary>
        /// Updates the sensor view.
        /// </summary>
        /// <param name="startAngle">The start angle.</param>
        /// <param name="endAngle">The end angle.</param>
        /// <param name="minimumDistance">The minimum distance.</param>
        /// <param name="maximumDistance">The maximum distance.</param>
        private void UpdateSensorView(double startAngle, double endAngle, double minimumDistance, double maximumDistance)
        {
            // Distances are scaled to image units. The inner one is first limited to 5 vehicle
            // units and then to 180, and the outer one to 200. Example: image length 300 gives
            // factor 50, so a maximum of 3 becomes 150 and 10 is capped at 200.
            minimumDistance = Min(Min(minimumDistance, 5) * (CarImageLength / CarDefaultLength), DistanceFromMaximum);
            maximumDistance = Min(maximumDistance * (CarImageLength / CarDefaultLength), DistanceToMaximum);
            // Angles are measured from straight ahead: sine gives the sideways x and cosine the
            // forward reach. The forward reach is negated in the path because screen y grows
            // downward. Values are rounded to one decimal.
            var startX1 = Round(Sin(DegreeToRadian(startAngle)) * minimumDistance, 1, MidpointRounding.AwayFromZero);
            var startY1 = Round(Cos(DegreeToRadian(startAngle)) * minimumDistance, 1, MidpointRounding.AwayFromZero);
            var endX1 = Round(Sin(DegreeToRadian(startAngle)) * maximumDistance, 1, MidpointRounding.AwayFromZero);
            var endY1 = Round(Cos(DegreeToRadian(startAngle)) * maximumDistance, 1, MidpointRounding.AwayFromZero);
            var startX3 = Round(Sin(DegreeToRadian(endAngle)) * maximumDistance, 1, MidpointRounding.AwayFromZero);
            var startY3 = Round(Cos(DegreeToRadian(endAngle)) * maximumDistance, 1, MidpointRounding.AwayFromZero);
            var endX3 = Round(Sin(DegreeToRadian(endAngle)) * minimumDistance, 1, MidpointRounding.AwayFromZero);
            var endY3 = Round(Cos(DegreeToRadian(endAngle)) * minimumDistance, 1, MidpointRounding.AwayFromZero);
            // Guide-line ends sit 5% past the outer cap, at radius 210, whatever distances are
            // configured. Their y is negated here rather than in the path.
            StartX2 = Round(Sin(DegreeToRadian(startAngle)) * DistanceToMaximum * 1.05, 1, MidpointRounding.AwayFromZero);
            StartY2 = -Round(Cos(DegreeToRadian(startAngle)) * DistanceToMaximum * 1.05, 1, MidpointRounding.AwayFromZero);
            // Straight ahead at the same 210 radius as the guide-line ends.
            MidY2 = -210;
            EndX2 = Round(Sin(DegreeToRadian(endAngle)) * DistanceToMaximum * 1.05, 1, MidpointRounding.AwayFromZero);
            EndY2 = -Round(Cos(DegreeToRadian(endAngle)) * DistanceToMaximum * 1.05, 1, MidpointRounding.AwayFromZero);
            OnNotify("StartX2");
            OnNotify("StartY2");
            OnNotify("MidY2");
            OnNotify("EndX2");
            OnNotify("EndY2");
            // The path moves to the inner start, runs a line out to the outer start, draws a
            // clockwise arc to the outer end, runs a line in to the inner end and arcs back.
            // Invariant formatting keeps a dot as the decimal separator in any culture, as
            // Geometry.Parse needs.
            SensorView = Geometry.Parse(FormattableString.Invariant($"M{startX1},{-startY1} L{endX1},{-endY1} A{maximumDistance},{maximumDistance} 0 0 1 {startX3},{-startY3} L{endX3},{-endY3} A{minimumDistance},{minimumDistance} 0 0 0 {startX1},{-startY1}"));
        }
    }
}
