using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace Melmevo.Charts
{
  /// <summary>
  /// Defines a canvas on which <see cref="IGraphOverlay"/> can be displayed.
  /// </summary>
  public class GraphOverlay : Canvas
  {
        /// <summary>
        /// Identifies the <c>AxisNameFontColor</c> attached dependency property.
        /// </summary>
        /// <value>Font color used for drawing axis name on the <see cref="GraphOverlay"/> (default <see cref="SystemColors.ControlTextColor"/>).</value>
        public static readonly DependencyProperty AxisNameFontColorProperty =
            DependencyProperty.RegisterAttached("AxisNameFontColor", typeof(Color), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(SystemColors.ControlTextColor, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontColor attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontColor value</returns>
        public static Color GetAxisNameFontColor(DependencyObject obj)
        {
            // Because the property is registered with Inherits, this returns the value from the
            // nearest ancestor that sets one, or ControlTextColor if none does. A null obj throws
            // NullReferenceException.
            return (Color)obj.GetValue(AxisNameFontColorProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontColor attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontColor">The value to be set.</param>
        public static void SetAxisNameFontColor(DependencyObject obj, Color fontColor)
        {
            // XAML attached-property syntax finds this method by its name, so the Get/Set pair
            // must keep the "AxisNameFontColor" spelling. A value set here overrides whatever the
            // element would inherit from above.
            obj.SetValue(AxisNameFontColorProperty, fontColor);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontColor attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontColor value.</value>
        [Description("Font color used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameFontColor
        {
            // Returns the effective value, which may come from an ancestor of this overlay rather
            // than from the overlay itself.
            get { return (Color)this.GetValue(AxisNameFontColorProperty); }
            // Bindings, styles and XAML write through AxisNameFontColorProperty without calling
            // this setter, so logic added here would be skipped for them.
            set { this.SetValue(AxisNameFontColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameFontSize</c> attached dependency property.
        /// </summary>
        /// <value>Font size used for drawing axis name on the <see cref="GraphOverlay"/> (default 14).</value>
        public static readonly DependencyProperty AxisNameFontSizeProperty =
            DependencyProperty.RegisterAttached("AxisNameFontSize", typeof(double), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontSize attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontSize value</returns>
        public static double GetAxisNameFontSize(DependencyObject obj)
        {
            // The default of 14 is in device-independent units. Descendants without a local value
            // inherit the nearest ancestor's size.
            return (double)obj.GetValue(AxisNameFontSizeProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontSize attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontSize">The value to be set.</param>
        public static void SetAxisNameFontSize(DependencyObject obj, double fontSize)
        {
            // No validation callback is registered, so zero, negative or NaN sizes are stored as
            // given.
            obj.SetValue(AxisNameFontSizeProperty, fontSize);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontSize attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontSize value.</value>
        [Description("Font size used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AxisNameFontSize
        {
            // Gives the same effective value that GetAxisNameFontSize would return for this
            // overlay.
            get { return (double)this.GetValue(AxisNameFontSizeProperty); }
            // A value set on the canvas reaches every child that has no closer setting of its own.
            set { this.SetValue(AxisNameFontSizeProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameFontFamily</c> attached dependency property.
        /// </summary>
        /// <value>Font family used for drawing axis name on the <see cref="GraphOverlay"/> (default "Segoe UI").</value>
        public static readonly DependencyProperty AxisNameFontFamilyProperty =
            DependencyProperty.RegisterAttached("AxisNameFontFamily", typeof(FontFamily), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(new FontFamily("Segoe UI"), FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontFamily attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontFamily value</returns>
        public static FontFamily GetAxisNameFontFamily(DependencyObject obj)
        {
            // The default FontFamily is one instance, created at registration and shared by every
            // element that falls back to it.
            return (FontFamily)obj.GetValue(AxisNameFontFamilyProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontFamily attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontFamily">The value to be set.</param>
        public static void SetAxisNameFontFamily(DependencyObject obj, FontFamily fontFamily)
        {
            // FontFamily is a reference type, so unlike the struct-typed properties this one can
            // hold null, and descendants would inherit that null.
            obj.SetValue(AxisNameFontFamilyProperty, fontFamily);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontFamily attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontFamily value.</value>
        [Description("Font family used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontFamily AxisNameFontFamily
        {
            // This is a reference cast, so unlike the struct-typed getters it does not throw when
            // the stored value is null.
            get { return (FontFamily)this.GetValue(AxisNameFontFamilyProperty); }
            // Writes the same property that SetAxisNameFontFamily writes; the overlay's children
            // inherit the new family.
            set { this.SetValue(AxisNameFontFamilyProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameFontWeight</c> attached dependency property.
        /// </summary>
        /// <value>Font weight used for drawing axis name on the <see cref="GraphOverlay"/> (default <see cref="FontWeights.SemiBold"/>).</value>
        public static readonly DependencyProperty AxisNameFontWeightProperty =
            DependencyProperty.RegisterAttached("AxisNameFontWeight", typeof(FontWeight), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(FontWeights.SemiBold, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontWeight attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontWeight value</returns>
        public static FontWeight GetAxisNameFontWeight(DependencyObject obj)
        {
            // FontWeight is a struct, so the unboxing cast always yields a value. SemiBold applies
            // where no ancestor sets one.
            return (FontWeight)obj.GetValue(AxisNameFontWeightProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontWeight attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontWeight">The value to be set.</param>
        public static void SetAxisNameFontWeight(DependencyObject obj, FontWeight fontWeight)
        {
            // Setting FontWeights.Normal still counts as a local value, so it stops inheritance
            // from above.
            obj.SetValue(AxisNameFontWeightProperty, fontWeight);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontWeight attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontWeight value.</value>
        [Description("Font weight used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontWeight AxisNameFontWeight
        {
            get { return (FontWeight)this.GetValue(AxisNameFontWeightProperty); }
            // Setting this on the overlay changes the weight for every axis name inside it that
            // has no closer setting.
            set { this.SetValue(AxisNameFontWeightProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameFontStyle</c> attached dependency property.
        /// </summary>
        /// <value>Font style used for drawing axis name on the <see cref="GraphOverlay"/> (default <see cref="FontStyles.Normal"/>).</value>
        public static readonly DependencyProperty AxisNameFontStyleProperty =
            DependencyProperty.RegisterAttached("AxisNameFontStyle", typeof(FontStyle), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(FontStyles.Normal, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontStyle attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontStyle value</returns>
        public static FontStyle GetAxisNameFontStyle(DependencyObject obj)
        {
            // The default is Normal. An Italic or Oblique style set on an ancestor carries down to
            // every element below it.
            return (FontStyle)obj.GetValue(AxisNameFontStyleProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontStyle attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontStyle">The value to be set.</param>
        public static void SetAxisNameFontStyle(DependencyObject obj, FontStyle fontStyle)
        {
            // A local value here overrides the inherited style for this element and its
            // descendants.
            obj.SetValue(AxisNameFontStyleProperty, fontStyle);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontStyle attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontStyle value.</value>
        [Description("Font style used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStyle AxisNameFontStyle
        {
            get { return (FontStyle)this.GetValue(AxisNameFontStyleProperty); }
            set { this.SetValue(AxisNameFontStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameFontStretch</c> attached dependency property.
        /// </summary>
        /// <value>Font stretch used for drawing axis name on the <see cref="GraphOverlay"/> (default <see cref="FontStretches.Normal"/>).</value>
        public static readonly DependencyProperty AxisNameFontStretchProperty =
            DependencyProperty.RegisterAttached("AxisNameFontStretch", typeof(FontStretch), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(FontStretches.Normal, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameFontStretch attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameFontStretch value</returns>
        public static FontStretch GetAxisNameFontStretch(DependencyObject obj)
        {
            // The default is Normal. Like the other font settings, the value resolves through the
            // element tree.
            return (FontStretch)obj.GetValue(AxisNameFontStretchProperty);
        }
        /// <summary>
        /// Sets the AxisNameFontStretch attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="fontStretch">The value to be set.</param>
        public static void SetAxisNameFontStretch(DependencyObject obj, FontStretch fontStretch)
        {
            // A local value here overrides the inherited stretch for this element and its
            // descendants.
            obj.SetValue(AxisNameFontStretchProperty, fontStretch);
        }
        /// <summary>
        /// Gets or sets the AxisNameFontStretch attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameFontStretch value.</value>
        [Description("Font stretch used for drawing axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStretch AxisNameFontStretch
        {
            get { return (FontStretch)this.GetValue(AxisNameFontStretchProperty); }
            set { this.SetValue(AxisNameFontStretchProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameOpacity</c> attached dependency property.
        /// </summary>
        /// <value>Font opacity used for drawing axis name on the <see cref="GraphOverlay"/> [0.0-1.0] (default 0.5).</value>
        public static readonly DependencyProperty AxisNameOpacityProperty =
            DependencyProperty.RegisterAttached("AxisNameOpacity", typeof(double), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameOpacity attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameOpacity value</returns>
        public static double GetAxisNameOpacity(DependencyObject obj)
        {
            // No coercion is registered, so values outside 0.0–1.0 come back unchanged. The
            // default 0.5 is half of full opacity.
            return (double)obj.GetValue(AxisNameOpacityProperty);
        }
        /// <summary>
        /// Sets the AxisNameOpacity attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="opacity">The value to be set.</param>
        public static void SetAxisNameOpacity(DependencyObject obj, double opacity)
        {
            // Values such as 1.5 or -1 are not clamped here.
            obj.SetValue(AxisNameOpacityProperty, opacity);
        }
        /// <summary>
        /// Gets or sets the AxisNameOpacity attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameOpacity value.</value>
        [Description("Font opacity used for drawing axis name on the GraphOverlay [0.0-1.0]"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AxisNameOpacity
        {
            // Returns the inherited value when none is set on this overlay.
            get { return (double)this.GetValue(AxisNameOpacityProperty); }
            set { this.SetValue(AxisNameOpacityProperty, value); }
        }

        /// <summary>
        /// Identifies the <c>AxisNameMargin</c> attached dependency property.
        /// </summary>
        /// <value>Margin for axis name on the <see cref="GraphOverlay"/> (default (8, 0, 8, 2)).</value>
        public static readonly DependencyProperty AxisNameMarginProperty =
            DependencyProperty.RegisterAttached("AxisNameMargin", typeof(Thickness), typeof(GraphOverlay),
            new FrameworkPropertyMetadata(new Thickness(8.0, 0.0, 8.0, 2.0), FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Gets the AxisNameMargin attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <returns>AxisNameMargin value</returns>
        public static Thickness GetAxisNameMargin(DependencyObject obj)
        {
            // Thickness is ordered left, top, right, bottom. The default gives 8 on the left and
            // right, nothing above and 2 below.
            return (Thickness)obj.GetValue(AxisNameMarginProperty);
        }
        /// <summary>
        /// Sets the AxisNameMargin attached property value of the specified element.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject" /> to get the values.</param>
        /// <param name="margin">The value to be set.</param>
        public static void SetAxisNameMargin(DependencyObject obj, Thickness margin)
        {
            // Like the other settings, this applies to the element and to descendants that do not
            // set their own margin.
            obj.SetValue(AxisNameMarginProperty, margin);
        }
        /// <summary>
        /// Gets or sets the AxisNameMargin attached property value of the specified element.
        /// </summary>
        /// <value>AxisNameMargin value.</value>
        [Description("Margin for axis name on the GraphOverlay"), Category("Common"),
         Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness AxisNameMargin
        {
            // Thickness is a struct, so changing the returned copy does not change the property.
            // Assign a whole new Thickness instead.
            get { return (Thickness)this.GetValue(AxisNameMarginProperty); }
            // A margin set once on the overlay applies to every axis name inside it.
            set { this.SetValue(AxisNameMarginProperty, value); }
        }
  }
}
