using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// Interaction logic for BitBox.xaml
    /// </summary>
    public partial class BitBox : UserControl
    {
        #region Fields
        /// <summary>
        /// The count is fixed at eight to match the byte Value. Element i shows bit i, so bits[0]
        /// is the least significant bit.
        /// </summary>
        private Rectangle[] bits = new Rectangle[8];

        #endregion

        /// <summary>
        /// The bit width registered dependency property.
        /// </summary>
        public static readonly DependencyProperty BitWidthProperty =
            DependencyProperty.Register(
                "BitWidth",
                typeof(double),
                typeof(BitBox),
                new FrameworkPropertyMetadata(3.0));

        /// <summary>
        /// The separator width registered dependency property.
        /// </summary>
        public static readonly DependencyProperty SeparatorWidthProperty =
            DependencyProperty.Register(
                "SeparatorWidth",
                typeof(double),
                typeof(BitBox),
                new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// The top bottom boder width registered dependency property.
        /// </summary>
        public static readonly DependencyProperty TopBottomBorderWidthProperty =
            DependencyProperty.Register(
                "TopBottomBorderWidth",
                typeof(double),
                typeof(BitBox),
                new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// The active bit brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveBitBrushProperty =
            DependencyProperty.Register(
                "ActiveBitBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(SystemColors.HotTrackBrush));

        /// <summary>
        /// The inactive bit brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty InactiveBitBrushProperty =
            DependencyProperty.Register(
                "InactiveBitBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(SystemColors.WindowBrush));

        /// <summary>
        /// The reserved bit brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty ReservedBitBrushProperty =
            DependencyProperty.Register(
                "ReservedBitBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 204, 0))));

        /// <summary>
        /// The error bit brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorBitBrushProperty =
            DependencyProperty.Register(
                "ErrorBitBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(Brushes.Red));

        /// <summary>
        /// The separator brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty SeparatorBrushProperty =
            DependencyProperty.Register(
                "SeparatorBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(SystemColors.WindowTextBrush));

        /// <summary>
        /// The top bottom border brush registered dependency property.
        /// </summary>
        public static readonly DependencyProperty TopBottomBorderBrushProperty =
            DependencyProperty.Register(
                "TopBottomBorderBrush",
                typeof(Brush),
                typeof(BitBox),
                new FrameworkPropertyMetadata(SystemColors.WindowTextBrush));

        /// <summary>
        /// The value registered dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(byte),
                typeof(BitBox),
                new FrameworkPropertyMetadata((byte)0));

        /// <summary>
        /// The reserved value registered dependency property.
        /// </summary>
        public static readonly DependencyProperty ReservedValueProperty =
            DependencyProperty.Register(
                "ReservedValue",
                typeof(byte),
                typeof(BitBox),
                new FrameworkPropertyMetadata((byte)0));

        /// <summary>
        /// The side separators visible registered dependency property.
        /// </summary>
        public static readonly DependencyProperty SideSeparatorsVisibleProperty =
            DependencyProperty.Register(
                "SideSeparatorsVisible",
                typeof(bool),
                typeof(BitBox),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="BitBox"/> class.
        /// </summary>
        public BitBox()
        {
            // The named parts from the XAML, including BitStackPanel, exist only after this call.
            // All children are added after it.
            InitializeComponent();

            // The side separators are always built; their visibility follows SideSeparatorsVisible,
            // so setting it later, including from XAML attributes, takes effect.
            BitStackPanel.Children.Add(CreateSideSeparator());

            for (int i = 0; i < bits.Length; ++i)
            {
                Rectangle rectBinaryBit = CreateBit(i);
                BitStackPanel.Children.Add(rectBinaryBit);
                bits[i] = rectBinaryBit;
                // Separators go between bits and a side separator goes after the last one. That
                // gives 17 children in total, with 9 separators visible with side separators and 7
                // without.
                if (i < bits.Length - 1)
                {
                    BitStackPanel.Children.Add(CreateSeparator());
                }
                else
                {
                    BitStackPanel.Children.Add(CreateSideSeparator());
                }
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of a single bit (excluding any border).
        /// </summary>
        [System.ComponentModel.Description("Width in pixels of a single bit (excluding any border)")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double BitWidth
        {
            get
            {
                return (double)GetValue(BitWidthProperty);
            }

            set
            {
                SetValue(BitWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of a bit separator.
        /// </summary>
        [System.ComponentModel.Description("Width in pixels of a bit separator")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double SeparatorWidth
        {
            get
            {
                return (double)GetValue(SeparatorWidthProperty);
            }

            set
            {
                SetValue(SeparatorWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the top or bottom border. 
        /// </summary>
        [System.ComponentModel.Description("Width in pixels of the top or bottom border")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double TopBottomBorderWidth
        {
            get
            {
                return (double)GetValue(TopBottomBorderWidthProperty);
            }

            set
            {
                SetValue(TopBottomBorderWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint rectangles representing active bits.
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint rectangles representing active bits")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush ActiveBitBrush
        {
            get
            {
                return (Brush)GetValue(ActiveBitBrushProperty);
            }

            set
            {
                SetValue(ActiveBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint rectangles representing inactive bits.
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint rectangles representing inactive bits")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush InactiveBitBrush
        {
            get
            {
                return (Brush)GetValue(InactiveBitBrushProperty);
            }

            set
            {
                SetValue(InactiveBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint rectangles representing reserved bits. 
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint rectangles representing reserved bits")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush ReservedBitBrush
        {
            get
            {
                return (Brush)GetValue(ReservedBitBrushProperty);
            }

            set
            {
                SetValue(ReservedBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint rectangles representing error bits (when active bits overlap reserved bits).
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint rectangles representing error bits (when active bits overlap reserved bits)")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush ErrorBitBrush
        {
            get
            {
                return (Brush)GetValue(ErrorBitBrushProperty);
            }

            set
            {
                SetValue(ErrorBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint bit separators.
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint bit separators")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush SeparatorBrush
        {
            get
            {
                return (Brush)GetValue(SeparatorBrushProperty);
            }

            set
            {
                SetValue(SeparatorBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush used to paint top and bottom border.
        /// </summary>
        [System.ComponentModel.Description("Brush used to paint top and bottom border")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush TopBottomBorderBrush
        {
            get
            {
                return (Brush)GetValue(TopBottomBorderBrushProperty);
            }

            set
            {
                SetValue(TopBottomBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value whose bits are going to be displayed.
        /// </summary>
        [System.ComponentModel.Description("The value whose bits are going to be displayed")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public byte Value
        {
            get
            {
                return (byte)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value whose bits are going to be displayed as reserved.
        /// </summary>
        [System.ComponentModel.Description("The value whose bits are going to be displayed as reserved")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public byte ReservedValue
        {
            get
            {
                return (byte)GetValue(ReservedValueProperty);
            }

            set
            {
                SetValue(ReservedValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility of two separators: one before the first bit and the other after the last bit.
        /// </summary>
        [System.ComponentModel.Description("Sets the visibility of two separators: one before the first bit and the other after the last bit")]
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool SideSeparatorsVisible
        {
            get
            {
                return (bool)GetValue(SideSeparatorsVisibleProperty);
            }

            set
            {
                SetValue(SideSeparatorsVisibleProperty, value);
            }
        }

        private Rectangle CreateBit(int index)
        {
            Rectangle rectangle = new Rectangle();

            // Converts the bit position to a mask, for example index 5 gives 0x20. This is valid
            // for indexes 0 to 7 only, since 1 << 8 does not fit in a byte.
            byte indexByte = (byte)(1 << index);
            // The mask is also stored on the rectangle so code holding the rectangle can tell
            // which bit it shows.
            rectangle.Tag = indexByte;

            // The mask must be boxed as a byte, because BitBrushConverter rejects any parameter
            // that is not a byte.
            MultiBinding mb1 = new MultiBinding() { Converter = new BitBrushConverter(), ConverterParameter = indexByte };
            // The order of these bindings must match the value indexes BitBrushConverter reads:
            // Value, ReservedValue, then active, inactive, reserved and error brushes, then
            // IsEnabled.
            Binding b1 = new Binding("Value") { Source = this };
            mb1.Bindings.Add(b1);
            Binding b2 = new Binding("ReservedValue") { Source = this };
            mb1.Bindings.Add(b2);
            Binding b3 = new Binding("ActiveBitBrush") { Source = this };
            mb1.Bindings.Add(b3);
            Binding b4 = new Binding("InactiveBitBrush") { Source = this };
            mb1.Bindings.Add(b4);
            Binding b5 = new Binding("ReservedBitBrush") { Source = this };
            mb1.Bindings.Add(b5);
            Binding b6 = new Binding("ErrorBitBrush") { Source = this };
            mb1.Bindings.Add(b6);
            // IsEnabled is bound so that the whole control greys out without any per-bit code.
            Binding b7 = new Binding("IsEnabled") { Source = this };
            mb1.Bindings.Add(b7);
            rectangle.SetBinding(Rectangle.FillProperty, mb1);
            Binding b8 = new Binding("BitWidth") { Source = this };
            // Only the width is bound. The height is left to the StackPanel, which stretches the
            // bits between the top and bottom borders.
            rectangle.SetBinding(Rectangle.WidthProperty, b8);

            return rectangle;
        }

        private Rectangle CreateSideSeparator()
        {
            Rectangle rect = CreateSeparator();
            Binding visible = new Binding("SideSeparatorsVisible") { Source = this, Converter = new BooleanToVisibilityConverter() };
            rect.SetBinding(Rectangle.VisibilityProperty, visible);
            return rect;
        }

        private Rectangle CreateSeparator()
        {
            Rectangle rect = new Rectangle();
            // Separators grey out through the same converter and disabled brush as the XAML
            // borders, so the frame stays one colour when the control is disabled.
            MultiBinding mb1 = new MultiBinding() { Converter = new EnabledBrushConverter(), ConverterParameter = SystemColors.GrayTextBrush };
            Binding b1 = new Binding("SeparatorBrush") { Source = this };
            mb1.Bindings.Add(b1);
            Binding b2 = new Binding("IsEnabled") { Source = this };
            mb1.Bindings.Add(b2);
            rect.SetBinding(Rectangle.FillProperty, mb1);

            Binding b3 = new Binding("SeparatorWidth") { Source = this };
            // Changing SeparatorWidth resizes these rectangles and the border width in the XAML
            // together, which keeps the borders aligned with the bit row.
            rect.SetBinding(Rectangle.WidthProperty, b3);
            return rect;
        }
    }
}
