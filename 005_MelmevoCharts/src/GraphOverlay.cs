/*
 * Declares eight inheritable attached dependency properties that describe how axis name text
 * looks: color, size, family, weight, style, stretch, opacity and margin. Each one has a static
 * Get/Set pair, so any DependencyObject can carry the value. Each also has an instance property on
 * the overlay that reads and writes the same registered property. Every registration uses the
 * Inherits option, so a value set on the overlay or on an ancestor flows down to descendants that
 * don't set their own. Elements with no value anywhere up the tree get the registration default.
 */
using System.Windows.Media;

namespace Melmevo.Charts
{
    /// <summary>
    /// Deriving from Canvas means children are placed with Canvas offsets; within this class, the
    /// only additions are the styling properties, whose values inherit down to its child elements.
    /// </summary>
    public class GraphOverlay : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// The default is the system control text color, read once when this static field is
        /// initialized; because Color is a struct, the default stays that value for the process and
        /// does not follow later system color changes.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameFontColorProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontColor", typeof(System.Windows.Media.Color), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(System.Windows.SystemColors.ControlTextColor, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Returns the locally set value if there is one, otherwise the value inherited from the
        /// nearest ancestor that has one, otherwise the default; passing null for obj throws
        /// NullReferenceException at the GetValue call.
        /// </summary>
        public static System.Windows.Media.Color GetAxisNameFontColor(System.Windows.DependencyObject obj)
        {
            return (System.Windows.Media.Color)obj.GetValue(AxisNameFontColorProperty);
        }

        /// <summary>
        /// Setting the value on a container makes it the effective value for its whole subtree,
        /// except where a descendant sets its own.
        /// </summary>
        public static void SetAxisNameFontColor(System.Windows.DependencyObject obj, System.Windows.Media.Color fontColor)
        {
            obj.SetValue(AxisNameFontColorProperty, fontColor);
        }

        /// <summary>
        /// These attributes affect only designers and serializers: they show the property in a
        /// property grid under "Common" and keep it when the designer writes the object out.
        /// </summary>
        [System.ComponentModel.Description("Font color used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.Media.Color AxisNameFontColor
        {
            get
            {
                // The cast holds because the property system rejects any value that is not of the
                // registered Color type when it is set.
                return (System.Windows.Media.Color)GetValue(AxisNameFontColorProperty);
            }
            set
            {
                // XAML loading and bindings call SetValue on the registered property directly, so
                // extra logic added to this setter would be skipped on those paths; change
                // notification and inheritance come from the property system, not from this
                // wrapper.
                SetValue(AxisNameFontColorProperty, value);
            }
        }

        /// <summary>
        /// The default literal has to be a double, as in 14.0d; an int such as 14 would make
        /// registration throw, because the default value type would not match the double property
        /// type.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameFontSizeProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontSize", typeof(double), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(14.0d, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static double GetAxisNameFontSize(System.Windows.DependencyObject obj)
        {
            // Unboxes the stored double; the metadata registers no validation callback, so a zero,
            // negative or NaN size comes back unchanged if something set it.
            return (double)obj.GetValue(AxisNameFontSizeProperty);
        }

        public static void SetAxisNameFontSize(System.Windows.DependencyObject obj, double fontSize)
        {
            obj.SetValue(AxisNameFontSizeProperty, fontSize);
        }

        [System.ComponentModel.Description("Font size used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double AxisNameFontSize
        {
            get
            {
                return (double)GetValue(AxisNameFontSizeProperty);
            }
            set
            {
                SetValue(AxisNameFontSizeProperty, value);
            }
        }

        /// <summary>
        /// The default is a single FontFamily instance created at type initialization and shared as
        /// the default value of every object that has no value of its own.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameFontFamilyProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontFamily", typeof(System.Windows.Media.FontFamily), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static System.Windows.Media.FontFamily GetAxisNameFontFamily(System.Windows.DependencyObject obj)
        {
            // This is the only reference-typed property here, so if null was set explicitly, this
            // returns null rather than falling back to the default.
            return (System.Windows.Media.FontFamily)obj.GetValue(AxisNameFontFamilyProperty);
        }

        public static void SetAxisNameFontFamily(System.Windows.DependencyObject obj, System.Windows.Media.FontFamily fontFamily)
        {
            obj.SetValue(AxisNameFontFamilyProperty, fontFamily);
        }

        [System.ComponentModel.Description("Font family used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.Media.FontFamily AxisNameFontFamily
        {
            get
            {
                return (System.Windows.Media.FontFamily)GetValue(AxisNameFontFamilyProperty);
            }
            set
            {
                SetValue(AxisNameFontFamilyProperty, value);
            }
        }

        /// <summary>
        /// The weight defaults to SemiBold rather than Normal, so the effective weight is heavier
        /// than ordinary text unless a weight is set somewhere up the tree.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameFontWeightProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontWeight", typeof(System.Windows.FontWeight), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(System.Windows.FontWeights.SemiBold, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static System.Windows.FontWeight GetAxisNameFontWeight(System.Windows.DependencyObject obj)
        {
            return (System.Windows.FontWeight)obj.GetValue(AxisNameFontWeightProperty);
        }

        public static void SetAxisNameFontWeight(System.Windows.DependencyObject obj, System.Windows.FontWeight fontWeight)
        {
            obj.SetValue(AxisNameFontWeightProperty, fontWeight);
        }

        [System.ComponentModel.Description("Font weight used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.FontWeight AxisNameFontWeight
        {
            get
            {
                return (System.Windows.FontWeight)GetValue(AxisNameFontWeightProperty);
            }
            set
            {
                SetValue(AxisNameFontWeightProperty, value);
            }
        }

        /// <summary>
        /// FontStyle and FontStretch both default to their Normal values and are structs, so
        /// reading either never returns null.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameFontStyleProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontStyle", typeof(System.Windows.FontStyle), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(System.Windows.FontStyles.Normal, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static System.Windows.FontStyle GetAxisNameFontStyle(System.Windows.DependencyObject obj)
        {
            return (System.Windows.FontStyle)obj.GetValue(AxisNameFontStyleProperty);
        }

        public static void SetAxisNameFontStyle(System.Windows.DependencyObject obj, System.Windows.FontStyle fontStyle)
        {
            obj.SetValue(AxisNameFontStyleProperty, fontStyle);
        }

        [System.ComponentModel.Description("Font style used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.FontStyle AxisNameFontStyle
        {
            get
            {
                return (System.Windows.FontStyle)GetValue(AxisNameFontStyleProperty);
            }
            set
            {
                SetValue(AxisNameFontStyleProperty, value);
            }
        }

        public static readonly System.Windows.DependencyProperty AxisNameFontStretchProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameFontStretch", typeof(System.Windows.FontStretch), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(System.Windows.FontStretches.Normal, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static System.Windows.FontStretch GetAxisNameFontStretch(System.Windows.DependencyObject obj)
        {
            return (System.Windows.FontStretch)obj.GetValue(AxisNameFontStretchProperty);
        }

        public static void SetAxisNameFontStretch(System.Windows.DependencyObject obj, System.Windows.FontStretch fontStretch)
        {
            obj.SetValue(AxisNameFontStretchProperty, fontStretch);
        }

        [System.ComponentModel.Description("Font stretch used for drawing axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.FontStretch AxisNameFontStretch
        {
            get
            {
                return (System.Windows.FontStretch)GetValue(AxisNameFontStretchProperty);
            }
            set
            {
                SetValue(AxisNameFontStretchProperty, value);
            }
        }

        /// <summary>
        /// The opacity defaults to half; 0.5 is already a double literal, which keeps the default
        /// type matching the double property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameOpacityProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameOpacity", typeof(double), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(0.5, System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static double GetAxisNameOpacity(System.Windows.DependencyObject obj)
        {
            return (double)obj.GetValue(AxisNameOpacityProperty);
        }

        /// <summary>
        /// The [0.0-1.0] range in the description is not enforced here: no validation or coercion
        /// callback is registered, so any double is stored as given.
        /// </summary>
        public static void SetAxisNameOpacity(System.Windows.DependencyObject obj, double opacity)
        {
            obj.SetValue(AxisNameOpacityProperty, opacity);
        }

        [System.ComponentModel.Description("Font opacity used for drawing axis name on the GraphOverlay [0.0-1.0]")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public double AxisNameOpacity
        {
            get
            {
                return (double)GetValue(AxisNameOpacityProperty);
            }
            set
            {
                SetValue(AxisNameOpacityProperty, value);
            }
        }

        /// <summary>
        /// Thickness(8, 0, 8, 2) is left 8, top 0, right 8, bottom 2, so the default margin leaves
        /// 8 units on each side, nothing above and 2 below.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisNameMarginProperty = System.Windows.DependencyProperty.RegisterAttached("AxisNameMargin", typeof(System.Windows.Thickness), typeof(GraphOverlay), new System.Windows.FrameworkPropertyMetadata(new System.Windows.Thickness(8, 0, 8, 2), System.Windows.FrameworkPropertyMetadataOptions.Inherits));

        public static System.Windows.Thickness GetAxisNameMargin(System.Windows.DependencyObject obj)
        {
            return (System.Windows.Thickness)obj.GetValue(AxisNameMarginProperty);
        }

        /// <summary>
        /// Thickness is a struct, so the stored value is a copy; changing the caller's variable
        /// afterwards does not change the stored margin.
        /// </summary>
        public static void SetAxisNameMargin(System.Windows.DependencyObject obj, System.Windows.Thickness margin)
        {
            obj.SetValue(AxisNameMarginProperty, margin);
        }

        [System.ComponentModel.Description("Margin for axis name on the GraphOverlay")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public System.Windows.Thickness AxisNameMargin
        {
            get
            {
                return (System.Windows.Thickness)GetValue(AxisNameMarginProperty);
            }
            set
            {
                SetValue(AxisNameMarginProperty, value);
            }
        }
    }
}
