/*
 * Places the collision point on a top-down car image. The bound TranslationPoint is in car units,
 * on a reference car 6 long and 2 wide. UpdatePoints scales it to image pixels, clamps it, and
 * raises PropertyChanged for the two pixel offsets. It runs when the point is replaced, when one
 * of the point's properties changes, and when the image is resized. The control unsubscribes from
 * the old point and subscribes to the new one, so it only follows the current point.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.UserControls;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using Melmevo.Maths;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class RobotAbdPedestrianCollisionPointControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The default is null. The change callback still runs on the first assignment, which wires
        /// up the subscription.
        /// </summary>
        public static readonly DependencyProperty TranslationPointProperty =
            DependencyProperty.Register("TranslationPoint", typeof(AdasPoint), typeof(RobotAbdPedestrianCollisionPointControl), new PropertyMetadata(TranslationPointPropertyChanged));

        public RobotAbdPedestrianCollisionPointControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These are the reference car size in the same units as TranslationPoint. They are the
        /// divisors in the scaling.
        /// </summary>
        private readonly double CarDefaultLength = 6;
        private readonly double CarDefaultWidth = 2;
        /// <summary>
        /// Starts at 1 until the image reports a real size. Before that, offsets are computed at a
        /// scale of 1 pixel per reference car.
        /// </summary>
        private double CarImageLength { get; set; } = 1;
        private double CarImageWidth { get; set; } = 1;

        public AdasPoint TranslationPoint
        {
            get { return (AdasPoint)GetValue(TranslationPointProperty); }
            set { SetValue(TranslationPointProperty, value); }
        }

        public double TranslationPointAheadBehind { get; private set; }
        public double TranslationPointLeftRight { get; private set; }

        /// <summary>
        /// Ignores zero sizes, which happen before layout. The image width is used as the car
        /// length and the height as the car width, so the car is drawn lengthwise across the image.
        /// </summary>
        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (topImage.ActualHeight == 0 || topImage.ActualWidth == 0)
                return;
            CarImageLength = topImage.ActualWidth;
            CarImageWidth = topImage.ActualHeight;
            UpdatePoints();
        }

        /// <summary>
        /// Moves the PropertyChanged handler from the old point to the new one, then recomputes
        /// straight away so the marker matches the new point.
        /// </summary>
        public static void TranslationPointPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as RobotAbdPedestrianCollisionPointControl;
            if (control != null)
            {
                var oldValue = e.OldValue as AdasPoint;
                if (oldValue != null)
                {
                    oldValue.PropertyChanged -= control.CollisionPointPropertyChanged;
                }

                var newValue = e.NewValue as AdasPoint;
                if (newValue != null)
                {
                    newValue.PropertyChanged += control.CollisionPointPropertyChanged;
                }
                control.UpdatePoints();
            }
        }


        private void CollisionPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePoints();
        }

        /// <summary>
        /// Does nothing when there is no point, so the previous offsets stay in place.
        /// </summary>
        private void UpdatePoints()
        {
            if (TranslationPoint != null)
            {
                // For example, Y = 0.5 with an image height of 40 gives 0.5 × 40 / 2 = 10 px. The
                // result is clamped to half the image height on either side (±20).
                TranslationPointLeftRight = TranslationPoint.Y * CarImageWidth / CarDefaultWidth;
                if (TranslationPointLeftRight < -CarImageWidth / 2)
                    TranslationPointLeftRight = -CarImageWidth / 2;
                if (TranslationPointLeftRight > CarImageWidth / 2)
                    TranslationPointLeftRight = CarImageWidth / 2;

                // For example, X = 3 with an image width of 120 gives 3 × 120 / 6 = 60 px. The
                // limits below are fixed at -39 and 103, whatever the image size.
                TranslationPointAheadBehind = TranslationPoint.X * CarImageLength / CarDefaultLength;
                if (TranslationPointAheadBehind > 103)
                    TranslationPointAheadBehind = 103;
                if (TranslationPointAheadBehind < -39)
                    TranslationPointAheadBehind = -39;
                OnNotify("TranslationPointAheadBehind");
                OnNotify("TranslationPointLeftRight");
            }
        }

        private void OnNotify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
