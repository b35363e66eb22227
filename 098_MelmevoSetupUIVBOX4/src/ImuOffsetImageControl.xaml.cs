/*
 * Maps the three lever-arm offset objects bound to this control onto coordinates over a car
 * picture, scaling each axis from a default car of 6 by 2 by 1.5 units to the displayed image size
 * and clamping the results to the picture. Setting any of the three offset properties, a property
 * change inside a bound offset object, or an image resize runs UpdatePoints. UpdatePoints
 * recomputes the IMU and translation-point values, then derives the rover values from the IMU
 * ones, and raises PropertyChanged for each so bound markers move. The image sizes stay at 1 until
 * the first SizeChanged with a non-zero top image, so earlier results are scaled very small.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for ImuOffsetImageControl.xaml
    /// </summary>
    public partial class ImuOffsetImageControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// No change callback is registered, so toggling this only affects the translation point at
        /// the next UpdatePoints run.
        /// </summary>
        public static readonly DependencyProperty IsRoofMountEnabledProperty =
            DependencyProperty.Register("IsRoofMountEnabled", typeof(bool), typeof(ImuOffsetImageControl));

        public static readonly DependencyProperty IsVipsExternalProperty =
            DependencyProperty.Register("IsVipsExternal", typeof(bool), typeof(ImuOffsetImageControl));

        /// <summary>
        /// Changing the offset object moves the PropertyChanged subscription from the old instance
        /// to the new one and redraws.
        /// </summary>
        public static readonly DependencyProperty ImuProperty =
            DependencyProperty.Register("Imu", typeof(ImuLeverArmOffsets), typeof(ImuOffsetImageControl),
            new PropertyMetadata(ImuPropertyChanged));

        /// <summary>
        /// These offsets are added to the IMU offsets unless roof mount is enabled; see
        /// UpdatePoints.
        /// </summary>
        public static readonly DependencyProperty TranslationPointProperty =
            DependencyProperty.Register("TranslationPoint", typeof(ImuLeverArmOffsets), typeof(ImuOffsetImageControl),
            new PropertyMetadata(TranslationPointPropertyChanged));

        /// <summary>
        /// The scaled form of these offsets is subtracted from the IMU marker position to place the
        /// rover.
        /// </summary>
        public static readonly DependencyProperty UwbToImuProperty =
            DependencyProperty.Register("UwbToImu", typeof(ImuLeverArmOffsets), typeof(ImuOffsetImageControl),
            new PropertyMetadata(UwbToImuPropertyChanged));

        /// <summary>
        /// Size of the reference car along length, width and height; an offset equal to one of
        /// these maps to the full matching image dimension.
        /// </summary>
        private readonly double CarDefaultLength = 6;
        private readonly double CarDefaultWidth = 2;
        private readonly double CarDefaultHeight = 1.5;

        /// <summary>
        /// Current displayed image dimensions, set by Image_SizeChanged; starting at 1 keeps the
        /// scaling finite before layout.
        /// </summary>
        private double CarImageLength { get; set; } = 1;
        private double CarImageWidth { get; set; } = 1;
        private double CarImageHeight { get; set; } = 1;

        public ImuOffsetImageControl()
        {
            InitializeComponent();
        }

        public bool IsRoofMountEnabled
        {
            get => (bool)GetValue(IsRoofMountEnabledProperty);
            set => SetValue(IsRoofMountEnabledProperty, value);
        }

        public bool IsVipsExternal
        {
            get => (bool)GetValue(IsVipsExternalProperty);
            set => SetValue(IsVipsExternalProperty, value);
        }

        public ImuLeverArmOffsets Imu
        {
            get => (ImuLeverArmOffsets)GetValue(ImuProperty);
            set => SetValue(ImuProperty, value);
        }

        public ImuLeverArmOffsets TranslationPoint
        {
            get => (ImuLeverArmOffsets)GetValue(TranslationPointProperty);
            set => SetValue(TranslationPointProperty, value);
        }

        public ImuLeverArmOffsets UwbToImu
        {
            get => (ImuLeverArmOffsets)GetValue(UwbToImuProperty);
            set => SetValue(UwbToImuProperty, value);
        }

        /// <summary>
        /// These outputs are set only in UpdatePoints, which raises PropertyChanged for each, and
        /// they keep their previous values while the inputs they need are null.
        /// </summary>
        public double ImuAheadBehind { get; private set; }
        public double ImuLeftRight { get; private set; }
        public double ImuAboveBelow { get; private set; }

        public double TranslationPointAheadBehind { get; private set; }
        public double TranslationPointLeftRight { get; private set; }
        public double TranslationPointAboveBelow { get; private set; }

        /// <summary>
        /// The rover values are computed from the already scaled and clamped IMU values, so a
        /// clamped IMU marker also shifts the rover.
        /// </summary>
        public double RoverAheadBehind { get; private set; }
        public double RoverAboveBelow { get; private set; }
        public double RoverLeftRight { get; private set; }

        /// <summary>
        /// All three callbacks share one shape: unhook the handler from the old value, hook it to
        /// the new value so edits inside the object redraw, then recompute; without the unhook a
        /// replaced object would keep triggering redraws.
        /// </summary>
        public static void ImuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ImuOffsetImageControl imuImage)
            {
                if (e.OldValue is ImuLeverArmOffsets oldValue)
                    oldValue.PropertyChanged -= imuImage.ImuLeverArmOffsetPropertyChanged;

                if (e.NewValue is ImuLeverArmOffsets newValue)
                    newValue.PropertyChanged += imuImage.ImuLeverArmOffsetPropertyChanged;

                imuImage.UpdatePoints();
            }
        }

        public static void TranslationPointPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ImuOffsetImageControl imuImage)
            {
                if (e.OldValue is ImuLeverArmOffsets oldValue)
                    oldValue.PropertyChanged -= imuImage.ImuLeverArmOffsetPropertyChanged;

                if (e.NewValue is ImuLeverArmOffsets newValue)
                    newValue.PropertyChanged += imuImage.ImuLeverArmOffsetPropertyChanged;

                imuImage.UpdatePoints();
            }
        }

        public static void UwbToImuPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ImuOffsetImageControl imuImage)
            {
                if (e.OldValue is ImuLeverArmOffsets oldValue)
                    oldValue.PropertyChanged -= imuImage.ImuLeverArmOffsetPropertyChanged;

                if (e.NewValue is ImuLeverArmOffsets newValue)
                    newValue.PropertyChanged += imuImage.ImuLeverArmOffsetPropertyChanged;

                imuImage.UpdatePoints();
            }
        }

        /// <summary>
        /// Any property change on any of the three bound objects recomputes everything, whatever
        /// the property name.
        /// </summary>
        private void ImuLeverArmOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePoints();
        }

        private void UpdatePoints()
        {
            double diffToCarZeroInM = -15; // Small adjustment to center the image correctly.

            // This block runs only when both objects are set; the rover block below runs on its
            // own and reads whatever IMU values were last computed, or 0 if none were.
            if (Imu != null && TranslationPoint != null)
            {


                // Imu
                ImuLeftRight = Imu.SignedRightLeftValue * CarImageWidth / CarDefaultWidth;
                // Left-right is clamped to half the image width either side of centre. Example:
                // offset 0.5 with a 200-wide image gives 0.5 × 200 / 2 = 50, inside ±100; offset 3
                // gives 300 and is cut to 100.
                if (ImuLeftRight < -CarImageWidth / 2)
                    ImuLeftRight = -CarImageWidth / 2;
                if (ImuLeftRight > CarImageWidth / 2)
                    ImuLeftRight = CarImageWidth / 2;

                ImuAheadBehind = Imu.SignedAheadBehindValue * CarImageLength / CarDefaultLength;
                if (ImuAheadBehind < -CarImageLength / 2)
                    ImuAheadBehind = -CarImageLength / 2;
                if (ImuAheadBehind > CarImageLength / 2)
                    ImuAheadBehind = CarImageLength / 2;

                ImuAboveBelow = Imu.SignedAboveBelowValue * CarImageHeight / CarDefaultHeight;
                // Vertical values are clamped between the diffToCarZeroInM floor and the full
                // image height, not symmetrically about zero.
                if (ImuAboveBelow < diffToCarZeroInM)
                    ImuAboveBelow = diffToCarZeroInM;
                if (ImuAboveBelow > CarImageHeight)
                    ImuAboveBelow = CarImageHeight;

                // Translation Point
                TranslationPointLeftRight = (TranslationPoint.SignedRightLeftValue +
                                             (IsRoofMountEnabled ? 0 : Imu.SignedRightLeftValue)) *
                                            CarImageWidth / CarDefaultWidth;
                // With roof mount disabled the IMU offset is added first, so the translation point
                // is placed relative to the IMU; enabled, its own offset is used alone. Example:
                // translation 1 and IMU 0.5 with width 200: disabled gives 1.5 × 100 = 150,
                // clamped to 100; enabled gives 100.
                if (TranslationPointLeftRight < -CarImageWidth / 2)
                    TranslationPointLeftRight = -CarImageWidth / 2;
                if (TranslationPointLeftRight > CarImageWidth / 2)
                    TranslationPointLeftRight = CarImageWidth / 2;

                TranslationPointAheadBehind = (TranslationPoint.SignedAheadBehindValue +
                                               (IsRoofMountEnabled ? 0 : Imu.SignedAheadBehindValue)) *
                                              CarImageLength / CarDefaultLength;
                // The translation point's ahead-behind value uses fixed bounds of 172 and -69
                // instead of half the image length, so these limits do not follow resizing.
                if (TranslationPointAheadBehind > 172)
                    TranslationPointAheadBehind = 172;
                if (TranslationPointAheadBehind < -69)
                    TranslationPointAheadBehind = -69;

                TranslationPointAboveBelow = (TranslationPoint.SignedAboveBelowValue +
                                              (IsRoofMountEnabled ? 0 : Imu.SignedAboveBelowValue)) *
                                             CarImageHeight / CarDefaultHeight;
                if (TranslationPointAboveBelow < diffToCarZeroInM)
                    TranslationPointAboveBelow = diffToCarZeroInM;
                if (TranslationPointAboveBelow > CarImageHeight)
                    TranslationPointAboveBelow = CarImageHeight;

                // Notifications are raised only after all six values are assigned, so each binding
                // reads final values.
                OnNotify(nameof(ImuAheadBehind));
                OnNotify(nameof(ImuLeftRight));
                OnNotify(nameof(ImuAboveBelow));
                OnNotify(nameof(TranslationPointAheadBehind));
                OnNotify(nameof(TranslationPointLeftRight));
                OnNotify(nameof(TranslationPointAboveBelow));
            }

            if (UwbToImu != null)
            {
                // The rover position is the IMU marker minus the scaled UWB-to-IMU offset.
                // Example: ImuAheadBehind 100, UWB ahead-behind 1.5 and length 600 give 100 − 1.5
                // × 600 / 6 = −50, within ±300.
                RoverLeftRight = ImuLeftRight - UwbToImu.SignedRightLeftValue * CarImageWidth / CarDefaultWidth;
                if (RoverLeftRight < -CarImageWidth / 2)
                    RoverLeftRight = -CarImageWidth / 2;
                if (RoverLeftRight > CarImageWidth / 2)
                    RoverLeftRight = CarImageWidth / 2;

                RoverAheadBehind = ImuAheadBehind - UwbToImu.SignedAheadBehindValue * CarImageLength / CarDefaultLength;
                if (RoverAheadBehind < -CarImageLength / 2)
                    RoverAheadBehind = -CarImageLength / 2;
                if (RoverAheadBehind > CarImageLength / 2)
                    RoverAheadBehind = CarImageLength / 2;

                RoverAboveBelow = ImuAboveBelow - UwbToImu.SignedAboveBelowValue * CarImageHeight / CarDefaultHeight;
                if (RoverAboveBelow < diffToCarZeroInM)
                    RoverAboveBelow = diffToCarZeroInM;
                if (RoverAboveBelow > CarImageHeight)
                    RoverAboveBelow = CarImageHeight;

                OnNotify(nameof(RoverAheadBehind));
                OnNotify(nameof(RoverLeftRight));
                OnNotify(nameof(RoverAboveBelow));
            }
        }

        /// <summary>
        /// The ?. operator skips raising the event when nothing has subscribed.
        /// </summary>
        private void OnNotify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Event raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sizes come from the rendered images: length from the top view's width, width from the
        /// top view's height, height from the side view. The update is skipped while the top view
        /// has zero size, which keeps the scale factors from becoming zero.
        /// </summary>
        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (topImage.ActualHeight != 0 && topImage.ActualWidth != 0)
            {
                CarImageHeight = sideImage.ActualHeight;
                CarImageLength = topImage.ActualWidth;
                CarImageWidth = topImage.ActualHeight;

                UpdatePoints();
            }
        }
    }
}
