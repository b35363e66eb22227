using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Represents a Lemo socket representation that can be placed onto a target device
    /// </summary>
    public class LemoSocket : Viewbox
    {
        /// <summary>
        /// Every shape is stacked in this single grid cell, so all circles and pins share one
        /// centre, and the Viewbox scales the fixed sizes below to the space it is given.
        /// </summary>
        private readonly Grid grid = new Grid();
        /// <summary>
        /// Diameters are in units before Viewbox scaling: outer border 45, coloured ring and its
        /// black edge 38, pin area 30.
        /// </summary>
        private const double outerBorderCircleSize = 45;
        private const double innerBorderCircleSize = 38;
        private const double innerCircleSize = 30;
        private const double ringSize = 38;
        private const double ringThickness = 4;
        private const double pinSize = 7;
        private const double pinOffset = 8;
        private const double outerCircleThickness = 2;
        private const double circleThickness = 1;
        private const double pinThickness = 1;

        /// <summary>
        /// Initializes a new instance of the LemoSocket class.
        /// </summary>
        public LemoSocket()
        {
            // Property-changed callbacks run only on a change, so the default look (5 pins,
            // transparent ring) must be drawn here.
            Child = grid;
            Draw();
        }
        #region PinCount Property
        /// <summary>
        /// The dependency property for the number of contacts drawn in the center of the LemoSocket.
        /// </summary>
        public static readonly DependencyProperty PinCountProperty =
            DependencyProperty.Register("PinCount",
            typeof(int),
            typeof(LemoSocket),
            new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.None, OnPinCountPropertyChanged));

        /// <summary>
        /// Gets or sets the value indicating the number of pins to be drawn in the middle.
        /// </summary>
        [Category("Layout")]
        [Browsable(true)]
        [Description("Number of connection pins drawn in the centre")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int PinCount
        {
            get { return (int)GetValue(PinCountProperty); }
            set { SetValue(PinCountProperty, value); }
        }

        /// <summary>
        /// PinCountProperty's property changed callback.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnPinCountPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var lemoSocket = dependencyObject as LemoSocket;

            if (lemoSocket == null)
            {
                return;
            }

            // Remove already drawn pins.
            var circlesToRemove = new List<Ellipse>();
            // Pins are found by their "pin" tag, which the circles lack. They are collected first
            // because removing them inside this loop would change the collection being enumerated.
            foreach (var el in lemoSocket.grid.Children
                .Cast<object>()
                .Select(p => p as Ellipse)
                .Where(el => el != null && el.Tag is string && (string)el.Tag == "pin"))
            {
                circlesToRemove.Add(el);
            }

            foreach (var el in circlesToRemove)
            {
                lemoSocket.grid.Children.Remove(el);
            }

            // Draw new pins.
            foreach (var pin in CreatePins((int)e.NewValue))
            {
                // Pins are added after the circles, so they are drawn on top of them.
                lemoSocket.grid.Children.Add(pin);
            }
        }
        #endregion

        #region RingBrush Property
        /// <summary>
        /// The dependency property for color of ring drawn around the middle connection area to distinguish between different signal types.
        /// </summary>
        public static readonly DependencyProperty RingBrushProperty =
        DependencyProperty.Register("RingBrush",
            typeof(Brush),
            typeof(LemoSocket),
            new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.None, OnRingBrushPropertyChanged));

        /// <summary>
        /// Gets or sets the value indicating the <see cref="System.Windows.Media.Brush"/> used to paint the ring drawn around the middle connection area to distinguish between different signal types.
        /// </summary>
        [Category("Brushes")]
        [Browsable(true)]
        [Description("Brush used to paint the colored ring around the inner circle with the pins.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush RingBrush
        {
            get { return (Brush)GetValue(RingBrushProperty); }
            set { SetValue(RingBrushProperty, value); }
        }

        /// <summary>
        /// RingBrushProperty's property changed callback.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRingBrushPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var lemoSocket = dependencyObject as LemoSocket;

            if (lemoSocket == null)
            {
                return;
            }

            // The ring brush is copied into the shape when it is created, so the whole socket is
            // rebuilt; Draw also recreates the pins from the current PinCount.
            lemoSocket.Draw();
        }

        #endregion

        /// <summary>
        /// Draws the socket representation.
        /// </summary>
        private void Draw()
        {
            // This also removes the pins, which are rebuilt at the end of Draw.
            grid.Children.Clear();

            // Draw outer border white circle.
            var outerBorderCircle = new Ellipse()
            {
                Width = outerBorderCircleSize,
                Height = outerBorderCircleSize,
                Stroke = Brushes.Black,
                Fill = Brushes.White,
                StrokeThickness = outerCircleThickness
            };
            // The order of adding sets what is drawn on top: the filled white circle goes first so
            // it does not hide the later shapes.
            grid.Children.Add(outerBorderCircle);

            // Draw colored ring between outer border and the black circle that encircles the pins.
            var coloredRing = new Ellipse()
            {
                Width = ringSize,
                Height = ringSize,
                Stroke = RingBrush,
                StrokeThickness = ringThickness
            };
            // An ellipse's stroke lies inside its Width and Height, so a 4-wide stroke on a 38
            // circle fills the band from diameter 30 to 38, meeting the 30 pin-area circle.
            grid.Children.Add(coloredRing);

            // Draw black circle that encircles the pins.
            var innerBorderCircle = new Ellipse()
            {
                Width = ringSize,
                Height = ringSize,
                Stroke = Brushes.Black,
                StrokeThickness = circleThickness
            };
            // Drawn after the coloured ring so its thin outline stays visible on the ring's outer
            // edge.
            grid.Children.Add(innerBorderCircle);

            // Draw circle where the pins are situated.
            var innerCircle = new Ellipse()
            {
                Width = innerCircleSize,
                Height = innerCircleSize,
                Stroke = Brushes.Black,
                StrokeThickness = circleThickness
            };
            grid.Children.Add(innerCircle);

            // Draw pins.
            foreach (var pin in CreatePins(PinCount))
            {
                grid.Children.Add(pin);
            }
        }

        /// <summary>
        /// Creates the pins.
        /// </summary>
        /// <param name="pinCount">The pin count.</param>
        /// <returns>
        /// A list of ellipses that represent pins
        /// </returns>
        private static IEnumerable<Ellipse> CreatePins(int pinCount)
        {
            // A negative pin count makes this constructor throw; zero yields no pins.
            var ellipses = new List<Ellipse>(pinCount);
            // Draw middle pin.
            if (pinCount == 1 || pinCount == 7)
            {
                // The centre pin appears only for counts 1 and 7. It has no transform, so it sits
                // at the grid centre.
                var centralEllipse = new Ellipse()
                {
                    Width = pinSize,
                    Height = pinSize,
                    Stroke = Brushes.Black,
                    StrokeThickness = pinThickness,
                    Tag = "pin"
                };

                ellipses.Add(centralEllipse);
            }

            // Draw pins around the central one.
            if (pinCount > 1)
            {
                // We have limit of 6 outer pins.
                if (pinCount > 6)
                    pinCount = 6;

                // Outer pins are capped at 6: 7 gives a centre pin plus 6 outer pins, and 8 or
                // more gives 6 outer pins with no centre pin. Example: 5 pins lie 72° apart, the
                // first straight up.
                var angle = 360d / pinCount;
                for (int i = 0; i < pinCount; i++)
                {
                    // The origin at the pin's own centre, which is also the socket centre, makes
                    // the rotation below turn about the middle of the socket.
                    var ellipse = new Ellipse()
                    {
                        Width = pinSize,
                        Height = pinSize,
                        Stroke = Brushes.Black,
                        StrokeThickness = pinThickness,
                        // Sets the default point to rotate around - middle.
                        RenderTransformOrigin = new Point(0.5, 0.5)
                    };
                    // Create first translate from middle, than rotate it by a given angle (offset and rotate).
                    var group = new TransformGroup();
                    // Translate pin away from the ellipse's middle.
                    TranslateTransform ttr = new TranslateTransform(0, -pinOffset);
                    // A TransformGroup applies its children in order: first move up by 8, then
                    // rotate, which puts the pin on a circle of radius 8. The reverse order would
                    // only spin every pin in place at the top.
                    group.Children.Add(ttr);
                    // Rotate ellipse around.
                    RotateTransform rtr = new RotateTransform(i * angle);
                    group.Children.Add(rtr);
                    // Apply translate and rotate transforms.
                    ellipse.RenderTransform = group;

                    // The tag is what lets OnPinCountPropertyChanged find and remove these pins.
                    ellipse.Tag = "pin";

                    ellipses.Add(ellipse);
                }
            }

            return ellipses;
        }
    }
}
