/*
 * Draws one byte as eight filled rectangles, one per bit, with separator rectangles between them,
 * added in sequence to the panel named BitStackPanel. The constructor builds all seventeen
 * rectangles once, and nothing is rebuilt afterwards. Each rectangle's fill, width and visibility
 * is bound with Source set to this control, so a change to Value, a brush, a width,
 * SideSeparatorsVisible or IsEnabled repaints through the bindings alone. Bit cells get their fill
 * from BitBrushConverter and separators from EnabledBrushConverter. Both switch to system brushes
 * while the control is disabled, which ByteBox uses for bytes beyond its DLC.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Data = System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A <see cref="UserControl"/> that displays the 8 bits of its <see cref="Value"/> property.
    /// </summary>
    public partial class BitBox : UserControl
    {
        /// <summary>
        /// The default must be a double literal (3.0, not 3), because WPF checks the default's type
        /// against the registered type and rejects an int at registration. No change callback is
        /// registered here or on the other properties, since the bindings built in CreateBit and
        /// CreateSeparator react to changes themselves.
        /// </summary>
        public static readonly DependencyProperty BitWidthProperty =
            DependencyProperty.Register(
                "BitWidth", typeof(double), typeof(BitBox), new FrameworkPropertyMetadata(
                    3.0, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Bound to the Width of every separator in CreateSeparator, including the two side
        /// separators.
        /// </summary>
        public static readonly DependencyProperty SeparatorWidthProperty =
            DependencyProperty.Register(
                "SeparatorWidth", typeof(double), typeof(BitBox), new FrameworkPropertyMetadata(
                    1.0, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty TopBottomBorderWidthProperty =
            DependencyProperty.Register(
                "TopBottomBorderWidth", typeof(double), typeof(BitBox), new FrameworkPropertyMetadata(
                    1.0, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Used only for set bits while the control is enabled; when disabled, BitBrushConverter
        /// substitutes ControlDarkBrush whatever this value is.
        /// </summary>
        public static readonly DependencyProperty ActiveBitBrushProperty =
            DependencyProperty.Register(
                "ActiveBitBrush", typeof(Brush), typeof(BitBox), new FrameworkPropertyMetadata(
                    SystemColors.HotTrackBrush, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Used for clear bits while enabled; when disabled, clear bits fall back to ControlBrush.
        /// </summary>
        public static readonly DependencyProperty InactiveBitBrushProperty =
            DependencyProperty.Register(
                "InactiveBitBrush", typeof(Brush), typeof(BitBox), new FrameworkPropertyMetadata(
                    SystemColors.WindowBrush, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Separators show this brush only while enabled; when disabled, EnabledBrushConverter
        /// returns GrayTextBrush, which CreateSeparator passes as its parameter.
        /// </summary>
        public static readonly DependencyProperty SeparatorBrushProperty =
            DependencyProperty.Register(
                "SeparatorBrush", typeof(Brush), typeof(BitBox), new FrameworkPropertyMetadata(
                    SystemColors.WindowTextBrush, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty TopBottomBorderBrushProperty =
            DependencyProperty.Register(
                "TopBottomBorderBrush", typeof(Brush), typeof(BitBox), new FrameworkPropertyMetadata(
                    SystemColors.WindowTextBrush, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The default is cast to byte because a boxed int would fail the type check against
        /// typeof(byte). Each bit cell tests this value against its own mask, so one change
        /// repaints all eight cells; for example, 0x0A lights the cells for masks 0x02 and 0x08.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value", typeof(byte), typeof(BitBox), new FrameworkPropertyMetadata(
                    (byte)0x00, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The outer separators are always built; their visibility follows this, so a later change
        /// shows or hides them.
        /// </summary>
        public static readonly DependencyProperty SideSeparatorsVisibleProperty =
            DependencyProperty.Register(
                "SideSeparatorsVisible", typeof(bool), typeof(BitBox), new FrameworkPropertyMetadata(
                    true, /* Default */
                    FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Holds the eight bit cells in mask order: bits[i] is the rectangle whose mask is 1
        /// &lt;&lt; i, so bits[0] is the least significant bit and is the first cell added to the
        /// panel.
        /// </summary>
        private Rectangle[] bits = new Rectangle[8];

        public BitBox()
        {
            // Must run before the panel is filled, since it creates BitStackPanel from the XAML.
            this.InitializeComponent();

            // The panel holds 17 children (9 separators and 8 cells). Without side separators the
            // outer two are collapsed, leaving separators only between cells.
            this.BitStackPanel.Children.Add(this.CreateSideSeparator());

            for (int i = 0; i < this.bits.Length; i++)
            {
                // Cells are added in index order, so the children run: side separator, bit 0,
                // separator, bit 1, and so on up to bit 7, then a side separator.
                Rectangle rect = this.CreateBit(i);
                this.BitStackPanel.Children.Add(rect);
                this.bits[i] = rect;

                // A separator follows every cell except the last. The last one gets a side
                // separator, shown only when side separators are on.
                if (i < this.bits.Length - 1)
                {
                    this.BitStackPanel.Children.Add(this.CreateSeparator());
                }
                else
                {
                    this.BitStackPanel.Children.Add(this.CreateSideSeparator());
                }
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of a single bit (excluding any border).
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Width in pixels of a single bit (excluding any border)")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public double BitWidth
        {
            // These accessors only forward to GetValue and SetValue. Bindings and XAML set the
            // value directly through the dependency property, so logic added to the wrappers would
            // be bypassed.
            get
            {
                return (double)this.GetValue(BitWidthProperty);
            }
            set
            {
                this.SetValue(BitWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of a bit separator.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Width in pixels of a bit separator")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public double SeparatorWidth
        {
            get
            {
                return (double)this.GetValue(SeparatorWidthProperty);
            }
            set
            {
                this.SetValue(SeparatorWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width in pixels of the top or bottom border.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Width in pixels of the top or bottom border")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public double TopBottomBorderWidth
        {
            get
            {
                return (double)this.GetValue(TopBottomBorderWidthProperty);
            }
            set
            {
                this.SetValue(TopBottomBorderWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used to paint <see cref="Rectangle"/>s representing active bits.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Brush used to paint rectangles representing active bits")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public Brush ActiveBitBrush
        {
            get
            {
                return (Brush)this.GetValue(ActiveBitBrushProperty);
            }
            set
            {
                this.SetValue(ActiveBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used to paint <see cref="Rectangle"/>s representing inactive bits.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Brush used to paint rectangles representing inactive bits")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public Brush InactiveBitBrush
        {
            get
            {
                return (Brush)this.GetValue(InactiveBitBrushProperty);
            }
            set
            {
                this.SetValue(InactiveBitBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used to paint lines that separate bits.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Brush used to paint bit separators")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public Brush SeparatorBrush
        {
            get
            {
                return (Brush)this.GetValue(SeparatorBrushProperty);
            }
            set
            {
                this.SetValue(SeparatorBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used to paint the top and bottom rectangles.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Brush used to paint top and bottom border")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public Brush TopBottomBorderBrush
        {
            get
            {
                return (Brush)this.GetValue(TopBottomBorderBrushProperty);
            }
            set
            {
                this.SetValue(TopBottomBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value whose bits are going to be displayed.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("The value whose bits are going to be displayed")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public byte Value
        {
            get
            {
                return (byte)this.GetValue(ValueProperty);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Sets the visibility of two separators: one before the first bit and the other after the last bit.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Sets the visibility of two separators: one before the first bit and the other after the last bit")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public bool SideSeparatorsVisible
        {
            get
            {
                return (bool)this.GetValue(SideSeparatorsVisibleProperty);
            }
            set
            {
                this.SetValue(SideSeparatorsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Builds the cell for one bit. The index must be 0 to 7: the mask is 1 &lt;&lt; index cast
        /// to byte, so an index of 8 would give a mask of 0 and the cell would never show as set.
        /// </summary>
        private Rectangle CreateBit(int index)
        {
            Rectangle rect = new Rectangle();

            // Set the bit mask of the rectangle in the Tag property
            byte bitMask = (byte)(1 << index);
            rect.Tag = bitMask;

            // The four bindings must stay in this order, because BitBrushConverter reads values[0]
            // as the byte, values[1] as the active brush, values[2] as the inactive brush and
            // values[3] as IsEnabled.
            Data.MultiBinding multiBinding = new Data.MultiBinding();
            multiBinding.Converter = new BitBrushConverter();
            // The mask travels as the converter parameter, so one converter type serves all eight
            // cells. For example, index 3 gives 0x08, and Value 0x0A & 0x08 is non-zero, so that
            // cell gets the active brush.
            multiBinding.ConverterParameter = bitMask;
            multiBinding.Bindings.Add(new Data.Binding("Value") { Source = this });
            multiBinding.Bindings.Add(new Data.Binding("ActiveBitBrush") { Source = this });
            multiBinding.Bindings.Add(new Data.Binding("InactiveBitBrush") { Source = this });
            // Binding to IsEnabled lets ByteBox grey out bytes beyond its DLC just by toggling
            // this control's IsEnabled.
            multiBinding.Bindings.Add(new Data.Binding("IsEnabled") { Source = this });

            rect.SetBinding(Shape.FillProperty, multiBinding);
            // Width follows BitWidth; the height is not set here and is left to the panel's
            // layout.
            rect.SetBinding(FrameworkElement.WidthProperty, new Data.Binding("BitWidth") { Source = this });

            return rect;
        }

        /// <summary>
        /// Builds a normal separator and adds a Visibility binding. BooleanToVisibilityConverter
        /// maps false to Collapsed, so a hidden side separator takes up no width.
        /// </summary>
        private Rectangle CreateSideSeparator()
        {
            Rectangle sep = this.CreateSeparator();
            sep.SetBinding(UIElement.VisibilityProperty, new Data.Binding("SideSeparatorsVisible") { Source = this, Converter = new BooleanToVisibilityConverter() });
            return sep;
        }

        /// <summary>
        /// Builds a separator whose fill follows SeparatorBrush while enabled and GrayTextBrush
        /// while disabled. EnabledBrushConverter reads the two bindings as values[0] and values[1],
        /// so their order matters.
        /// </summary>
        private Rectangle CreateSeparator()
        {
            Rectangle sep = new Rectangle();

            Data.MultiBinding multiBinding = new Data.MultiBinding();
            multiBinding.Converter = new EnabledBrushConverter();
            multiBinding.ConverterParameter = SystemColors.GrayTextBrush;
            multiBinding.Bindings.Add(new Data.Binding("SeparatorBrush") { Source = this });
            multiBinding.Bindings.Add(new Data.Binding("IsEnabled") { Source = this });

            sep.SetBinding(Shape.FillProperty, multiBinding);

            sep.SetBinding(FrameworkElement.WidthProperty, new Data.Binding("SeparatorWidth") { Source = this });

            return sep;
        }
    }
}
