using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.Charts
{
    /// \if CHARTS_DOCUMENTATION
    /// \ingroup Charts
    /// \endif
    /// <summary>
    /// A tick or tick mark is a visual feature that indicates a point on the scale, for example a minor tick might mark every minor unit and a major tick every 10 major units.
    /// </summary>
    public class Tick : FrameworkElement
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Length"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Length"/> dependency property.</returns>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(double), typeof(Tick), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender, null, null));


        /// <summary>
        /// Identifies the <see cref="LinePen"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LinePen"/> dependency property.</returns>
        public static readonly DependencyProperty LinePenProperty = DependencyProperty.Register("LinePen", typeof(Pen), typeof(Tick), new FrameworkPropertyMetadata(new Pen(SystemColors.ControlDarkDarkBrush, 1.0), FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="IsLabelVisible"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="IsLabelVisible"/> dependency property.</returns>
        public static readonly DependencyProperty LabelVisibleProperty = DependencyProperty.Register("IsLabelVisible", typeof(bool), typeof(Tick), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFontFamily"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFontFamily"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFontFamilyProperty = DependencyProperty.Register("LabelFontFamily", typeof(FontFamily), typeof(Tick), new FrameworkPropertyMetadata(new FontFamily("Arial"), FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFontSize"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFontSize"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFontSizeProperty = DependencyProperty.Register("LabelFontSize", typeof(double), typeof(Tick), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFontStyle"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFontStyle"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFontStyleProperty = DependencyProperty.Register("LabelFontStyle", typeof(FontStyle), typeof(Tick), new FrameworkPropertyMetadata(FontStyles.Normal, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFontStretch"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFontStretch"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFontStretchProperty = DependencyProperty.Register("LabelFontStretch", typeof(FontStretch), typeof(Tick), new FrameworkPropertyMetadata(FontStretches.Normal, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFontWeight"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFontWeight"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFontWeightProperty = DependencyProperty.Register("LabelFontWeight", typeof(FontWeight), typeof(Tick), new FrameworkPropertyMetadata(FontWeights.Normal, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelForeground"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelForeground"/> dependency property.</returns>
        public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(Tick), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        /// <summary>
        /// Identifies the <see cref="LabelFormat"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="LabelFormat"/> dependency property.</returns>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(string), typeof(Tick), new FrameworkPropertyMetadata("F", FrameworkPropertyMetadataOptions.AffectsRender, null, null));
        #endregion

        #region Properties
        /// <summary>
        /// Tick length in pixels.
        /// </summary>
        [Description("Tick length in pixels."), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double Length
        {
            // Every property in this class writes through a dependency property registered with
            // AffectsRender, so setting a new value schedules a re-render of the tick.
            [DebuggerStepThrough]
            get
            { 
                // The cast cannot fail because LengthProperty is registered as double, with a
                // default of 5.0 pixels.
                return (double)GetValue(LengthProperty);
            }

            [DebuggerStepThrough]
            set
            {
                // The value is not range checked here, so a zero or negative length is stored
                // exactly as given.
                SetValue(LengthProperty, value);
            }
        }

        /// <summary>
        /// Pen used for drawing the main line of a tick
        /// </summary>
        [Description("Pen used for drawing the main line of a tick"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen LinePen
        {
            [DebuggerStepThrough]
            get
            { 
                // Unless a pen is set, this returns the registered default: a 1.0-wide
                // ControlDarkDark pen created once in the metadata, not once per tick.
                return (Pen)GetValue(LinePenProperty);
            }

            [DebuggerStepThrough]
            set
            {
                // Null is accepted, because the property metadata has no validation or coercion
                // callback.
                SetValue(LinePenProperty, value);
            }
        }


        /// <summary>
        /// True to display a tick value label.
        /// </summary>
        [Description("True to display a tick value label."), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsLabelVisible
        {
            // This reads LabelVisibleProperty, whose registered name is "IsLabelVisible". That
            // name is the one bindings and styles must use. The default is false, so labels stay
            // hidden until enabled.
            [DebuggerStepThrough]
            get
            { 
                return (bool)GetValue(LabelVisibleProperty);
            }

            [DebuggerStepThrough]
            set
            {
                // The value is stored through LabelVisibleProperty, not under a property named
                // after the accessor.
                SetValue(LabelVisibleProperty, value);
            }
        }
        
        /// <summary>
        /// Font family of the tick label
        /// </summary>
        [Description("Font family of the tick label"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontFamily LabelFontFamily
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is an Arial FontFamily created once when the metadata is registered.
                return (FontFamily)GetValue(LabelFontFamilyProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelFontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Font size of the tick label.
        /// </summary>
        [Description("Font size of the tick label."), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double LabelFontSize
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is 10.0 and is read as a double. No minimum is enforced, so callers
                // must keep it positive.
                return (double)GetValue(LabelFontSizeProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelFontSizeProperty, value);
            }
        }

        /// <summary>
        /// Font style of the tick label.
        /// </summary>
        [Description("Font style of the tick label."), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStyle LabelFontStyle
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is FontStyles.Normal.
                return (FontStyle)GetValue(LabelFontStyleProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelFontStyleProperty, value);
            }
        }

        /// <summary>
        /// Font stretch of the tick label
        /// </summary>
        [Description("Font stretch of the tick label"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStretch LabelFontStretch
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is FontStretches.Normal.
                return (FontStretch)GetValue(LabelFontStretchProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelFontStretchProperty, value);
            }
        }


        /// <summary>
        /// Font weight of the tick label
        /// </summary>
        [Description("Font weight of the tick label"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontWeight LabelFontWeight
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is FontWeights.Normal.
                return (FontWeight)GetValue(LabelFontWeightProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelFontWeightProperty, value);
            }
        }
        
        
        /// <summary>
        /// Brush used for drawing the tick label
        /// </summary>
        [Description("Brush used for drawing the tick label"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush LabelForeground
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is the system ControlText brush, so unstyled labels follow the
                // system theme.
                return (Brush)GetValue(LabelForegroundProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(LabelForegroundProperty, value);
            }
        }

        
        /// <summary>
        /// Number format string used for drawing the label.  The default format is 'F'
        /// </summary>
        [Description("Number format string used for drawing the label.  The default format is 'F'"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string LabelFormat
        {
            [DebuggerStepThrough]
            get
            { 
                // The default is the standard "F" numeric format string. Any replacement must be a
                // valid numeric format string for the value being labelled.
                return (string)GetValue(LabelFormatProperty);
            }

            [DebuggerStepThrough]
            set
            {
                // A null or empty format is not rejected here.
                SetValue(LabelFormatProperty, value);
            }
        }
        #endregion
    }
}
