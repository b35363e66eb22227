using System.Windows;
using System.Windows.Media;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents an axis tick that displays its own line and an optional respresentative value.
    /// </summary>
    public class Tick : FrameworkElement
    {
        #region Public fields

        /// <summary>
        /// Identifies the Length dependency property.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(double), typeof(Tick), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defines and displays the tick line.
        /// </summary>
        public static readonly DependencyProperty LinePenProperty = DependencyProperty.Register("LinePen", typeof(Pen), typeof(Tick), new FrameworkPropertyMetadata(new Pen(SystemColors.ControlDarkDarkBrush, 1), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// True to display the tick value label.
        /// </summary>
        public static readonly DependencyProperty LabelVisibleProperty = DependencyProperty.Register("IsLabelVisible", typeof(bool), typeof(Tick), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Font family of the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelFontFamilyProperty = DependencyProperty.Register("LabelFontFamily", typeof(FontFamily), typeof(Tick), new FrameworkPropertyMetadata(new FontFamily("Arial"), FrameworkPropertyMetadataOptions.AffectsRender));
                
        /// <summary>
        /// Font size of the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize", typeof(double), typeof(Tick), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Font style of the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelFontStyleProperty = DependencyProperty.Register("LabelFontStyle", typeof(FontStyle), typeof(Tick), new FrameworkPropertyMetadata(FontStyles.Normal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Font stretch of the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelFontStretchProperty = DependencyProperty.Register("LabelFontStretch", typeof(FontStretch), typeof(Tick), new FrameworkPropertyMetadata(FontStretches.Normal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Font weight of the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelFontWeightProperty = DependencyProperty.Register("LabelFontWeight", typeof(FontWeight), typeof(Tick), new FrameworkPropertyMetadata(FontWeights.Normal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Brush used for drawing the tick label.
        /// </summary>
        public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(Tick), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Number format string used for drawing the label.
        /// </summary>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(string), typeof(Tick), new FrameworkPropertyMetadata("F", FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the tick length in pixels.
        /// </summary>
        [System.ComponentModel.Description("Tick length in pixels.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double Length
        {
            // Setting this re-renders the tick because the property is registered with
            // AffectsRender, as are all the others here. XAML, styles and bindings call SetValue
            // directly, so logic added to these wrappers would not run for them. The default
            // length is 5.0.
            get { return (double)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tick line <see cref="System.Windows.Media.Pen"/>.
        /// </summary>
        [System.ComponentModel.Description("Pen used for drawing the main line of a tick")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Pen LinePen
        {
            // The default Pen is one instance held in the property metadata and shared by every
            // Tick that keeps the default. Assign a new Pen rather than changing that one, or
            // every such tick changes with it. LinePen must not be null when a TickDefinition is
            // built, since its Thickness is read there.
            get { return (Pen)this.GetValue(LinePenProperty); }
            set { this.SetValue(LinePenProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tick value label is visible.
        /// </summary>
        [System.ComponentModel.Description("True to display a tick value label.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool IsLabelVisible
        {
            // The property is registered under the name "IsLabelVisible" while its field is
            // LabelVisibleProperty, so XAML, styles and bindings must use IsLabelVisible. Labels
            // are hidden by default.
            get { return (bool)this.GetValue(LabelVisibleProperty); }
            set { this.SetValue(LabelVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a font family of the tick label..
        /// </summary>
        [System.ComponentModel.Description("Font family of the tick label")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public FontFamily LabelFontFamily
        {
            // Family, style, weight and stretch are combined into one Typeface when a
            // TickDefinition is built, and an existing TickDefinition does not see later changes.
            // The default family is Arial.
            get { return (FontFamily)this.GetValue(LabelFontFamilyProperty); }
            set { this.SetValue(LabelFontFamilyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a font size of the tick label.
        /// </summary>
        [System.ComponentModel.Description("Font size of the tick label.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double LabelFontSize
        {
            // The default is 10.0. The property accepts any double without a range check.
            get { return (double)this.GetValue(LabelFontSizeProperty); }
            set { this.SetValue(LabelFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a font style of the tick label.
        /// </summary>
        [System.ComponentModel.Description("Font style of the tick label.")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public FontStyle LabelFontStyle
        {
            get { return (FontStyle)this.GetValue(LabelFontStyleProperty); }
            set { this.SetValue(LabelFontStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a font stretch of the tick label.
        /// </summary>
        [System.ComponentModel.Description("Font stretch of the tick label")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public FontStretch LabelFontStretch
        {
            get { return (FontStretch)this.GetValue(LabelFontStretchProperty); }
            set { this.SetValue(LabelFontStretchProperty, value); }
        }

        /// <summary>
        /// Gets or sets a font weight of the tick label.
        /// </summary>
        [System.ComponentModel.Description("Font weight of the tick label")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public FontWeight LabelFontWeight
        {
            get { return (FontWeight)this.GetValue(LabelFontWeightProperty); }
            set { this.SetValue(LabelFontWeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the foreground <see cref="System.Windows.Media.Brush"/> for the tick label.
        /// </summary>
        [System.ComponentModel.Description("Brush used for drawing the tick label")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush LabelForeground
        {
            // The default is the system control-text brush, so it follows the system colors unless
            // replaced.
            get { return (Brush)this.GetValue(LabelForegroundProperty); }
            set { this.SetValue(LabelForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number format string that is used for the tick label.
        /// </summary>
        [System.ComponentModel.Description("Number format string used for drawing the label.  The default format is 'F'")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public string LabelFormat
        {
            // The default "F" is the fixed-point standard format, so 1.5 becomes "1.50" under a
            // culture with two decimal digits. The property accepts any string without a check.
            get { return (string)this.GetValue(LabelFormatProperty); }
            set { this.SetValue(LabelFormatProperty, value); }
        }

        #endregion
    }
}
