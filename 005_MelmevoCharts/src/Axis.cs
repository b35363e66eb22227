/*
 * Implements a chart axis as a templated WPF control that wraps a Scale part and forwards ranges,
 * offsets, zooming, panning, tick queries and coordinate conversions to it. Appearance and
 * behaviour are dependency properties; the axis-name font settings are inheritable attached
 * properties, so a container can set them once for all axes. The Scale exists only after
 * OnApplyTemplate, so members either return a neutral value without it or must not be called
 * earlier. Sizing flows from Loaded and SizeChanged into a deferred re-zoom, and panning runs
 * StartPanning, repeated Pan calls, then FinishPanning or CancelPanning.
 */
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.WPF.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// The control template must contain an element named PART_Scale of type Scale. OnApplyTemplate
    /// casts it directly, and nearly every member of Axis delegates to that instance. The default
    /// style key set in the static constructor is what normally supplies such a template.
    /// </summary>
    [TemplatePart(Name = "PART_Scale", Type = typeof(Scale))]
    [DebuggerDisplay("Axis Dock = {Dock}, IsActive = {IsActive}, DisplayedRange = ({DisplayedRange.Min}, {DisplayedRange.Max}), AbsoluteRange = ({AbsoluteRange.Min}, {AbsoluteRange.Max})")]
    public class Axis : Control, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The templated Scale part, assigned in OnApplyTemplate and null before then. Members that
        /// guard against null return Empty, 0 or false or do nothing. Members without a guard, such
        /// as AbsoluteRange, ActualRange, PixelValue, SetRanges and SyncWith, require the template
        /// to have been applied first.
        /// </summary>
        private Scale scale;
        /// <summary>
        /// Nearest Chart ancestor, looked up lazily on the first resize after loading and then
        /// cached for raising axis size events.
        /// </summary>
        private Chart parentChart;
        /// <summary>
        /// True while a drag pan is in progress. Pan sets it, and FinishPanning clears it.
        /// SetDefaultCursor leaves the cursor alone while it is set, so the pan cursor is not
        /// replaced mid-drag by a range change.
        /// </summary>
        private bool isPanning;
        /// <summary>
        /// Pointer position that pan offsets are measured from. StartPanning sets it, and Pan moves
        /// it whenever the scale does not accept the requested offset.
        /// </summary>
        private Point panStartLocation;
        /// <summary>
        /// Scale offset in pixels that belongs to panStartLocation. The new offset during a pan is
        /// this value plus the pointer travel since the anchor.
        /// </summary>
        private double panStartScaleOffset;

        private const double mouseZoomRatio = 1.25;
        private const double slowMouseZoomRatio = 1.05;

        private static readonly Cursor grabCursor = CustomCursors.Grab;
        /// <summary>
        /// Backing value for IsDefault. It is only stored and announced through PropertyChanged
        /// here.
        /// </summary>
        private bool isDefault;
        /// <summary>
        /// Data value shown in brackets before the axis name. Null means no value is shown.
        /// </summary>
        private double? cursorValueToDisplay;
        #endregion Fields

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        #region Dependency properties

        #region AxisNameFontColor

        /// <summary>
        /// Registered as attached and inheritable, so the value can be set on any ancestor element
        /// and flows down to every Axis beneath it unless an axis sets its own. The default follows
        /// the system control text color.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontColorProperty = DependencyProperty.RegisterAttached("AxisNameFontColor", typeof(Color), typeof(Axis), new FrameworkPropertyMetadata(SystemColors.ControlTextColor, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Static Get/Set pair in the attached-property pattern, which lets XAML set the value on
        /// elements that are not axes. It reads the same property as the instance AxisNameFontColor
        /// wrapper.
        /// </summary>
        public static Color GetAxisNameFontColor(DependencyObject obj)
        {
            return (Color)obj.GetValue(AxisNameFontColorProperty);
        }

        public static void SetAxisNameFontColor(DependencyObject obj, Color fontColor)
        {
            obj.SetValue(AxisNameFontColorProperty, fontColor);
        }

        #endregion AxisNameFontColor

        /// <summary>
        /// Font color used for drawing axis name on the Axis
        /// </summary>
        [Description("Font color used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Color AxisNameFontColor
        {
            get { return (Color)GetValue(AxisNameFontColorProperty); }
            set { SetValue(AxisNameFontColorProperty, value); }
        }

        #region AxisNameFontSize

        /// <summary>
        /// Inheritable attached property like the font color, with a default of 14
        /// device-independent units.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontSizeProperty = DependencyProperty.RegisterAttached("AxisNameFontSize", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(14d, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetAxisNameFontSize(DependencyObject obj)
        {
            return (double)obj.GetValue(AxisNameFontSizeProperty);
        }

        public static void SetAxisNameFontSize(DependencyObject obj, double fontSize)
        {
            obj.SetValue(AxisNameFontSizeProperty, fontSize);
        }

        #endregion AxisNameFontSize

        /// <summary>
        /// Font size used for drawing axis name on the Axis
        /// </summary>
        [Description("Font size used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AxisNameFontSize
        {
            get { return (double)GetValue(AxisNameFontSizeProperty); }
            set { SetValue(AxisNameFontSizeProperty, value); }
        }

        #region AxisNameFontFontFamily

        /// <summary>
        /// Inheritable attached property. The default FontFamily instance is created once at
        /// registration and shared by every axis that does not override it.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontFontFamilyProperty = DependencyProperty.RegisterAttached("AxisNameFontFontFamily", typeof(FontFamily), typeof(Axis), new FrameworkPropertyMetadata(new FontFamily("Segoe UI"), FrameworkPropertyMetadataOptions.Inherits));

        public static FontFamily GetAxisNameFontFontFamily(DependencyObject obj)
        {
            return (FontFamily)obj.GetValue(AxisNameFontFontFamilyProperty);
        }

        public static void SetAxisNameFontFontFamily(DependencyObject obj, FontFamily fontFontFamily)
        {
            obj.SetValue(AxisNameFontFontFamilyProperty, fontFontFamily);
        }

        #endregion AxisNameFontFontFamily

        /// <summary>
        /// Font family used for drawing axis name on the Axis
        /// </summary>
        [Description("Font family used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontFamily AxisNameFontFontFamily
        {
            get { return (FontFamily)GetValue(AxisNameFontFontFamilyProperty); }
            set { SetValue(AxisNameFontFontFamilyProperty, value); }
        }

        #region AxisNameFontWeight

        /// <summary>
        /// Inheritable attached property whose default weight is SemiBold rather than Normal.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontWeightProperty = DependencyProperty.RegisterAttached("AxisNameFontWeight", typeof(FontWeight), typeof(Axis), new FrameworkPropertyMetadata(FontWeights.SemiBold, FrameworkPropertyMetadataOptions.Inherits));

        public static FontWeight GetAxisNameFontWeight(DependencyObject obj)
        {
            return (FontWeight)obj.GetValue(AxisNameFontWeightProperty);
        }

        public static void SetAxisNameFontWeight(DependencyObject obj, FontWeight fontWeight)
        {
            obj.SetValue(AxisNameFontWeightProperty, fontWeight);
        }

        #endregion AxisNameFontWeight

        /// <summary>
        /// Font weight used for drawing axis name on the Axis
        /// </summary>
        [Description("Font weight used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontWeight AxisNameFontWeight
        {
            get { return (FontWeight)GetValue(AxisNameFontWeightProperty); }
            set { SetValue(AxisNameFontWeightProperty, value); }
        }

        #region AxisNameFontFontStyle

        /// <summary>
        /// Inheritable attached property, defaulting to a normal (upright) style.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontFontStyleProperty = DependencyProperty.RegisterAttached("AxisNameFontFontStyle", typeof(FontStyle), typeof(Axis), new FrameworkPropertyMetadata(FontStyles.Normal, FrameworkPropertyMetadataOptions.Inherits));

        public static FontStyle GetAxisNameFontFontStyle(DependencyObject obj)
        {
            return (FontStyle)obj.GetValue(AxisNameFontFontStyleProperty);
        }

        public static void SetAxisNameFontFontStyle(DependencyObject obj, FontStyle fontFontStyle)
        {
            obj.SetValue(AxisNameFontFontStyleProperty, fontFontStyle);
        }

        #endregion AxisNameFontFontStyle

        /// <summary>
        /// Font style used for drawing axis name on the Axis
        /// </summary>
        [Description("Font style used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStyle AxisNameFontFontStyle
        {
            get { return (FontStyle)GetValue(AxisNameFontFontStyleProperty); }
            set { SetValue(AxisNameFontFontStyleProperty, value); }
        }

        #region AxisNameFontFontStretch

        /// <summary>
        /// Inheritable attached property, defaulting to normal stretch.
        /// </summary>
        public static readonly DependencyProperty AxisNameFontFontStretchProperty = DependencyProperty.RegisterAttached("AxisNameFontFontStretch", typeof(FontStretch), typeof(Axis), new FrameworkPropertyMetadata(FontStretches.Normal, FrameworkPropertyMetadataOptions.Inherits));

        public static FontStretch GetAxisNameFontFontStretch(DependencyObject obj)
        {
            return (FontStretch)obj.GetValue(AxisNameFontFontStretchProperty);
        }

        public static void SetAxisNameFontFontStretch(DependencyObject obj, FontStretch fontFontStretch)
        {
            obj.SetValue(AxisNameFontFontStretchProperty, fontFontStretch);
        }

        #endregion AxisNameFontFontStretch

        /// <summary>
        /// Font stretch used for drawing axis name on the Axis
        /// </summary>
        [Description("Font stretch used for drawing axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStretch AxisNameFontFontStretch
        {
            get { return (FontStretch)GetValue(AxisNameFontFontStretchProperty); }
            set { SetValue(AxisNameFontFontStretchProperty, value); }
        }

        #region AxisNameMargin

        /// <summary>
        /// Inheritable attached margin for the name label. The default is 8 on the left and right
        /// and nothing above or below.
        /// </summary>
        public static readonly DependencyProperty AxisNameMarginProperty = DependencyProperty.RegisterAttached("AxisNameMargin", typeof(Thickness), typeof(Axis), new FrameworkPropertyMetadata(new Thickness(8, 0, 8, 0), FrameworkPropertyMetadataOptions.Inherits));

        public static Thickness GetAxisNameMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(AxisNameMarginProperty);
        }

        public static void SetAxisNameMargin(DependencyObject obj, Thickness fontMargin)
        {
            obj.SetValue(AxisNameMarginProperty, fontMargin);
        }

        #endregion AxisNameMargin

        /// <summary>
        /// Margin for axis name on the Axis
        /// </summary>
        [Description("Margin for axis name on the Axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness AxisNameMargin
        {
            get { return (Thickness)GetValue(AxisNameMarginProperty); }
            set { SetValue(AxisNameMarginProperty, value); }
        }

        #region AxisName

        /// <summary>
        /// Changing the name invalidates rendering and runs AxisNameChanged, which also keeps the
        /// derived AxisNameWithValue binding current.
        /// </summary>
        public static readonly DependencyProperty AxisNameProperty = DependencyProperty.Register("AxisName", typeof(string), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(AxisNameChanged)));

        /// <summary>
        /// The displayed name (and units) of the axis
        /// </summary>
        [Description("The displayed name (and units) of the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string AxisName
        {
            get { return (string)GetValue(AxisNameProperty); }
            set { SetValue(AxisNameProperty, value); }
        }
        
        /// <summary>
        /// Clears any cursor value first, so a value captured under the old name is not shown next
        /// to the new one. The explicit AxisNameWithValue notification is still needed when the
        /// cursor value was already null, because the CursorValueToDisplay setter then raises
        /// nothing.
        /// </summary>
        private static void AxisNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var axis = (Axis)d;
            axis.CursorValueToDisplay = null;
            axis.PropertyChanged.Raise(axis, "AxisNameWithValue");
        }
        /// <summary>
        /// Read-only text for binding, built from AxisName and the cursor value. It is only changed
        /// for an axis docked at the bottom that has both a cursor value and a non-empty name. In
        /// every other case, including a null name, it returns AxisName unchanged.
        /// </summary>
        public string AxisNameWithValue
        {
            get
            {
                if (Dock == Dock.Bottom && cursorValueToDisplay.HasValue && !string.IsNullOrEmpty(AxisName))
                {
                    // The format string depends on the axis mode: time axes use one format and all
                    // others use the other. Both are passed to LabelInfo.ConvertToString together
                    // with Global label mode and the current AxisMode.
                    var format = AxisMode == AxisMode.Time ? "W2" : "g6";
                    // The result is the formatted value in square brackets, a space, and then the
                    // name, for example "[<value>] Voltage" for an axis named Voltage.
                    return "[" + LabelInfo.ConvertToString(cursorValueToDisplay.GetValueOrDefault(), format, LabelMode.Global, AxisMode, 0d) + "] " + AxisName;
                }

                return AxisName;
            }
        }
        
        /// <summary>
        /// Plain CLR property with its own change notification. Both bindings to the raw value and
        /// the composed name text are told when it changes.
        /// </summary>
        public double? CursorValueToDisplay
        {
            get
            {
                return cursorValueToDisplay;
            }
            set
            {
                // Lifted nullable comparison: null to 5 counts as a change, while null to null or
                // 5 to 5 does not. Re-setting the same value therefore raises no duplicate
                // notifications.
                if (cursorValueToDisplay != value)
                {
                    cursorValueToDisplay = value;
                    this.PropertyChanged.Raise(this, "CursorValueToDisplay");
                    this.PropertyChanged.Raise(this, "AxisNameWithValue");
                }
            }
        }

        #endregion AxisName

        #region AxisNameLocation

        /// <summary>
        /// Uses FrameworkPropertyMetadataOptions.None, so changing it does not invalidate layout or
        /// rendering through the metadata. The default places the name at the Axis location.
        /// </summary>
        public static readonly DependencyProperty AxisNameLocationProperty = DependencyProperty.Register("AxisNameLocation", typeof(AxisNameLocations), typeof(Axis), new FrameworkPropertyMetadata(AxisNameLocations.Axis, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Location of the axis name label
        /// </summary>
        [Description("Location of the axis name label")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisNameLocations AxisNameLocation
        {
            get { return (AxisNameLocations)GetValue(AxisNameLocationProperty); }
            set { SetValue(AxisNameLocationProperty, value); }
        }

        #endregion AxisNameLocation

        #region AxisNameAlignment
        /// <summary>
        /// Defaults to Right and, like the location, has no layout or render options.
        /// </summary>
        public static readonly DependencyProperty AxisNameAlignmentProperty = DependencyProperty.Register("AxisNameAlignment", typeof(HorizontalAlignment), typeof(Axis), new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Horizontal alignment of the axis name label
        /// </summary>
        [Description("Horizontal alignment of the axis name label")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HorizontalAlignment AxisNameAlignment
        {
            get { return (HorizontalAlignment)GetValue(AxisNameAlignmentProperty); }
            set { SetValue(AxisNameAlignmentProperty, value); }
        }

        #endregion AxisNameAlignment

        #region AxisNameHeight
        /// <summary>
        /// Defaults to 0 and has no change callback. Anything that depends on it must read it or
        /// bind to it.
        /// </summary>
        public static readonly DependencyProperty AxisNameHeightProperty = DependencyProperty.Register("AxisNameHeight", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Height of the axis name label (text height irrespective of axis orientation).  This property is not intended to be set manually.
        /// </summary>
        [Description("Height of the axis name label (text height irrespective of axis orientation).  This property is not intended to be set manually.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AxisNameHeight
        {
            get { return (double)GetValue(AxisNameHeightProperty); }
            set { SetValue(AxisNameHeightProperty, value); }
        }

        #endregion AxisNameHeight

        #region Dock

        /// <summary>
        /// Drives orientation throughout this class. Top and Bottom count as horizontal, with the X
        /// coordinate and ActualWidth measured along the axis; Left and Right count as vertical,
        /// with Y and ActualHeight along the axis. Only a Bottom axis shows the cursor value in its
        /// name.
        /// </summary>
        public static readonly DependencyProperty DockProperty = DependencyProperty.Register("Dock", typeof(Dock), typeof(Axis), new FrameworkPropertyMetadata(Dock.Bottom, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dock position deciding on which side of the graph control the scale will be drawn. Setting dock to Left draws the scale on the right side of the Axis control.
        /// </summary>
        [Description("Dock position deciding on which side of the graph control the scale will be drawn. Setting dock to Left draws the scale on the right side of the Axis control.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Dock Dock
        {
            [DebuggerStepThrough]
            get { return (Dock)GetValue(DockProperty); }
            [DebuggerStepThrough]
            set { SetValue(DockProperty, value); }
        }

        #endregion Dock

        #region IsRightToLeft

        /// <summary>
        /// Invalidates rendering when changed. Note that Pan reverses its direction from
        /// scale.IsRightToLeft, not from this property.
        /// </summary>
        public static readonly DependencyProperty IsRightToLeftProperty = DependencyProperty.Register("IsRightToLeft", typeof(bool), typeof(Axis), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// True to draw the axis in the opposite direction (right to left, top to bottom)
        /// </summary>
        [Description("True to draw the axis in the opposite direction (right to left, top to bottom)")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsRightToLeft
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsRightToLeftProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsRightToLeftProperty, value); }
        }

        #endregion IsRightToLeft

        #region Locked

        /// <summary>
        /// Within this class, Locked is checked only by the DisplayedRange and ScaleOffset setters,
        /// which silently ignore assignments while it is true. Zoom, SetRanges, Pan and Center
        /// reach the scale by other routes.
        /// </summary>
        public static readonly DependencyProperty LockedProperty = DependencyProperty.Register("Locked", typeof(bool), typeof(Axis), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// True to lock the axis against zooming and panning
        /// </summary>
        [Description("True to lock the axis against zooming and panning")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool Locked
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(LockedProperty); }
            [DebuggerStepThrough]
            set { SetValue(LockedProperty, value); }
        }

        #endregion Locked

        #region GroupIndex

        /// <summary>
        /// Integer defaulting to 0. It has no callback and nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register("GroupIndex", typeof(int), typeof(Axis), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// GroupIndex
        /// </summary>
        [Description("GroupIndex")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int GroupIndex
        {
            [DebuggerStepThrough]
            get { return (int)GetValue(GroupIndexProperty); }
            [DebuggerStepThrough]
            set { SetValue(GroupIndexProperty, value); }
        }

        #endregion GroupIndex

        #region InactiveBackgroundBrush

        public static readonly DependencyProperty InactiveBackgroundBrushProperty = DependencyProperty.Register("InactiveBackgroundBrush", typeof(Brush), typeof(Axis), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// InactiveBackgroundBrush
        /// </summary>
        [Description("InactiveBackgroundBrush")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush InactiveBackgroundBrush
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(InactiveBackgroundBrushProperty); }
            [DebuggerStepThrough]
            set { SetValue(InactiveBackgroundBrushProperty, value); }
        }

        #endregion InactiveBackgroundBrush

        #region IsActive

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(Axis), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// True if the axis is active
        /// </summary>
        [Description("True if the axis is active")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsActive
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsActiveProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsActiveProperty, value); }
        }

        #endregion IsActive

        #region AxisLength

        /// <summary>
        /// The default is 100 pixels. The change callback pushes the new length into the scale and
        /// then re-fits the displayed range.
        /// </summary>
        public static readonly DependencyProperty AxisLengthProperty = DependencyProperty.Register("AxisLength", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.None, OnAxisLengthPropertyChanged));

        /// <summary>
        /// Length in pixels along the axis
        /// </summary>
        [Description("Length in pixels along the axis")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double AxisLength
        {
            get { return (double)GetValue(AxisLengthProperty); }
            set { SetValue(AxisLengthProperty, value); }
        }

        /// <summary>
        /// Does nothing until the scale part exists, so lengths set before templating only take
        /// effect through the later size handling. After setting ScaleLength, PreserveZoomRatio
        /// either re-applies a full zoom-out or restores the previously displayed values.
        /// </summary>
        private static void OnAxisLengthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var axis = dependencyObject as Axis;
            if (axis == null || axis.scale == null)
            {
                return;
            }
            axis.ApplyTemplate();
            axis.scale.ScaleLength = (double)e.NewValue;
            axis.PreserveZoomRatio();
        }

        #endregion AxisLength

        #region RepresentingGraph

        /// <summary>
        /// Graph whose data this axis scales. It is used for double-click auto-scaling and for
        /// clearing automatic Y scaling.
        /// </summary>
        public static readonly DependencyProperty RepresentingGraphProperty = DependencyProperty.Register("RepresentingGraph", typeof(Graph), typeof(Axis), new FrameworkPropertyMetadata(null, OnRepresentingGraphChanged));

        /// <summary>
        /// WPF runs this callback after the new value is in effect, so ClearAutoScaleY acts on the
        /// newly assigned graph, not the previous one, and does nothing when the graph is set to
        /// null.
        /// </summary>
        private static void OnRepresentingGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ax = (Axis)d;
            ax.ClearAutoScaleY();
        }

        public Graph RepresentingGraph
        {
            get { return (Graph)GetValue(RepresentingGraphProperty); }
            set { SetValue(RepresentingGraphProperty, value); }
        }

        #endregion RepresentingGraph

        #region ScalingMode

        /// <summary>
        /// Defaults to Automatic and has no callback.
        /// </summary>
        public static readonly DependencyProperty ScalingModeProperty = DependencyProperty.Register("ScalingMode", typeof(ScalingMode), typeof(Axis), new FrameworkPropertyMetadata(ScalingMode.Automatic, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// ScalingMode
        /// </summary>
        [Description("ScalingMode")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ScalingMode ScalingMode
        {
            [DebuggerStepThrough]
            get { return (ScalingMode)GetValue(ScalingModeProperty); }
            [DebuggerStepThrough]
            set { SetValue(ScalingModeProperty, value); }
        }

        #endregion ScalingMode

        #region AxisMode

        /// <summary>
        /// The default is Decimal. Time mode also changes the value format used in
        /// AxisNameWithValue.
        /// </summary>
        public static readonly DependencyProperty AxisModeProperty = DependencyProperty.Register("AxisMode", typeof(AxisMode), typeof(Axis), new FrameworkPropertyMetadata(AxisMode.Decimal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// AxisMode
        /// </summary>
        [Description("AxisMode")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AxisMode AxisMode
        {
            [DebuggerStepThrough]
            get { return (AxisMode)GetValue(AxisModeProperty); }
            [DebuggerStepThrough]
            set { SetValue(AxisModeProperty, value); }
        }

        #endregion AxisMode

        #region ScaleEdgePen

        /// <summary>
        /// The default pen is created once at registration with the system dark control brush and a
        /// thickness of 2, and it is shared by all axes that do not set their own.
        /// </summary>
        public static readonly DependencyProperty ScaleEdgePenProperty = DependencyProperty.Register("ScaleEdgePen", typeof(Pen), typeof(Axis), new FrameworkPropertyMetadata(new Pen(SystemColors.ControlDarkBrush, 2), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ScaleEdgePen
        /// </summary>
        [Description("ScaleEdgePen")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Pen ScaleEdgePen
        {
            [DebuggerStepThrough]
            get { return (Pen)GetValue(ScaleEdgePenProperty); }
            [DebuggerStepThrough]
            set { SetValue(ScaleEdgePenProperty, value); }
        }

        #endregion ScaleEdgePen

        #region MinTickWidth

        public static readonly DependencyProperty MinTickWidthProperty = DependencyProperty.Register("MinTickWidth", typeof(double), typeof(Axis), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// MinTickWidth
        /// </summary>
        [Description("MinTickWidth")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double MinTickWidth
        {
            [DebuggerStepThrough]
            get { return (double)GetValue(MinTickWidthProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinTickWidthProperty, value); }
        }

        #endregion MinTickWidth

        #region MinorTick

        /// <summary>
        /// All four tick definitions default to null and invalidate rendering when replaced.
        /// </summary>
        public static readonly DependencyProperty MinorTickProperty = DependencyProperty.Register("MinorTick", typeof(Tick), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// MinorTick
        /// </summary>
        [Description("MinorTick")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Tick MinorTick
        {
            [DebuggerStepThrough]
            get { return (Tick)GetValue(MinorTickProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinorTickProperty, value); }
        }

        #endregion MinorTick

        #region MediumTick

        public static readonly DependencyProperty MediumTickProperty = DependencyProperty.Register("MediumTick", typeof(Tick), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// MediumTick
        /// </summary>
        [Description("MediumTick")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Tick MediumTick
        {
            [DebuggerStepThrough]
            get { return (Tick)GetValue(MediumTickProperty); }
            [DebuggerStepThrough]
            set { SetValue(MediumTickProperty, value); }
        }

        #endregion MediumTick

        #region MajorTick

        public static readonly DependencyProperty MajorTickProperty = DependencyProperty.Register("MajorTick", typeof(Tick), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// MajorTick
        /// </summary>
        [Description("MajorTick")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Tick MajorTick
        {
            [DebuggerStepThrough]
            get { return (Tick)GetValue(MajorTickProperty); }
            [DebuggerStepThrough]
            set { SetValue(MajorTickProperty, value); }
        }

        #endregion MajorTick

        #region MilestoneTick

        public static readonly DependencyProperty MilestoneTickProperty = DependencyProperty.Register("MilestoneTick", typeof(Tick), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// MilestoneTick
        /// </summary>
        [Description("MilestoneTick")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Tick MilestoneTick
        {
            [DebuggerStepThrough]
            get { return (Tick)GetValue(MilestoneTickProperty); }
            [DebuggerStepThrough]
            set { SetValue(MilestoneTickProperty, value); }
        }

        #endregion MilestoneTick

        #region TickBrush

        /// <summary>
        /// Null by default. A non-null brush overrides the per-tick pens for every tick on the
        /// scale.
        /// </summary>
        public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register("TickBrush", typeof(Brush), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Brush used for painting all ticks on this scale. If the brush is null, Pens defined for individual tick types are used.  The default value is null.
        /// </summary>
        [Description("Brush used for painting all ticks on this scale. If the brush is null, Pens defined for individual tick types are used.  The default value is null.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush TickBrush
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(TickBrushProperty); }
            [DebuggerStepThrough]
            set { SetValue(TickBrushProperty, value); }
        }

        #endregion TickBrush

        #region LabelAlignment

        public static readonly DependencyProperty LabelAlignmentProperty = DependencyProperty.Register("LabelAlignment", typeof(AlignmentX), typeof(Axis), new FrameworkPropertyMetadata(AlignmentX.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// LabelAlignment
        /// </summary>
        [Description("LabelAlignment")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public AlignmentX LabelAlignment
        {
            [DebuggerStepThrough]
            get { return (AlignmentX)GetValue(LabelAlignmentProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelAlignmentProperty, value); }
        }

        #endregion LabelAlignment

        #region SameLevelLabels

        public static readonly DependencyProperty SameLevelLabelsProperty = DependencyProperty.Register("SameLevelLabels", typeof(bool), typeof(Axis), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// SameLevelLabels
        /// </summary>
        [Description("SameLevelLabels")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool SameLevelLabels
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(SameLevelLabelsProperty); }
            [DebuggerStepThrough]
            set { SetValue(SameLevelLabelsProperty, value); }
        }

        #endregion SameLevelLabels

        #region LabelOrientation

        public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register("LabelOrientation", typeof(LabelOrientationMode), typeof(Axis), new FrameworkPropertyMetadata(LabelOrientationMode.AlwaysHorizontal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// LabelOrientation
        /// </summary>
        [Description("LabelOrientation")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public LabelOrientationMode LabelOrientation
        {
            [DebuggerStepThrough]
            get { return (LabelOrientationMode)GetValue(LabelOrientationProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelOrientationProperty, value); }
        }

        #endregion LabelOrientation

        #region LabelMargin

        public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(Axis), new FrameworkPropertyMetadata(new Thickness(5, 3, 5, 2), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// LabelMargin
        /// </summary>
        [Description("LabelMargin")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Thickness LabelMargin
        {
            [DebuggerStepThrough]
            get { return (Thickness)GetValue(LabelMarginProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelMarginProperty, value); }
        }

        #endregion LabelMargin

        #region LabelMode

        public static readonly DependencyProperty LabelModeProperty = DependencyProperty.Register("LabelMode", typeof(Melmevo.Charts.LabelMode), typeof(Axis), new FrameworkPropertyMetadata(Melmevo.Charts.LabelMode.Global, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// LabelMode
        /// </summary>
        [Description("LabelMode")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Melmevo.Charts.LabelMode LabelMode
        {
            [DebuggerStepThrough]
            get { return (Melmevo.Charts.LabelMode)GetValue(LabelModeProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelModeProperty, value); }
        }

        #endregion LabelMode

        #region LabelFormat

        /// <summary>
        /// Defaults to the general "g" format and invalidates rendering when changed.
        /// </summary>
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(string), typeof(Axis), new FrameworkPropertyMetadata("g", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// LabelFormat
        /// </summary>
        [Description("LabelFormat")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string LabelFormat
        {
            [DebuggerStepThrough]
            get { return (string)GetValue(LabelFormatProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelFormatProperty, value); }
        }

        #endregion LabelFormat

        #region LabelForeground

        public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Brush used for painting tick labels. If the brush is null, label brushes defined for individual tick types are used.  The default value is null.
        /// </summary>
        [Description("Brush used for painting tick labels. If the brush is null, label brushes defined for individual tick types are used.  The default value is null.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Brush LabelForeground
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(LabelForegroundProperty); }
            [DebuggerStepThrough]
            set { SetValue(LabelForegroundProperty, value); }
        }

        #endregion LabelForeground

        #region ThresholdLines

        /// <summary>
        /// Defaults to null, so each axis starts with no list and a caller must assign a
        /// BindingList before adding lines. This also keeps a single list from being shared through
        /// the metadata default.
        /// </summary>
        public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register(
            "ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// List of definitions of threshold lines
        /// </summary>
        [Description("List of definitions of threshold lines")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BindingList<ThresholdLine> ThresholdLines
        {
            get { return (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty); }
            set { SetValue(ThresholdLinesProperty, value); }
        }

        #endregion ThresholdLines

        #region ActiveDataSeriesInfo

        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(Axis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// ActiveDataSeriesInfo
        /// </summary>
        [Description("ActiveDataSeriesInfo")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get
            {
                return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty);
            }
            set
            {
                SetValue(ActiveDataSeriesInfoProperty, value);
            }
        }

        #endregion ActiveDataSeriesInfo

        #endregion Dependency properties

        #region Properties

        /// <summary>
        /// True once OnApplyTemplate has found the scale part. Callers can test it before using
        /// members that do not guard against a missing scale.
        /// </summary>
        public bool IsValid
        {
            [DebuggerStepThrough]
            get { return scale != null; }
        }

        /// <summary>
        /// The part of the value range currently visible. The getter returns
        /// Range&lt;double&gt;.Empty when there is no scale.
        /// </summary>
        public Range<double> DisplayedRange
        {
            [DebuggerStepThrough]
            get { return scale == null ? Range<double>.Empty : scale.DisplayedRange; }
            [DebuggerStepThrough]
            set
            {
                // While Locked, the assignment is dropped without any notification. Otherwise the
                // scale is updated and bindings are told.
                if (!Locked)
                {
                    scale.DisplayedRange = value;
                    this.PropertyChanged.Raise(this, "DisplayedRange");
                }
            }
        }

        /// <summary>
        /// Full value range the axis can show. Both accessors go straight to the scale, so the
        /// template must already be applied.
        /// </summary>
        public Range<double> AbsoluteRange
        {
            [DebuggerStepThrough]
            get { return scale.AbsoluteRange; }
            [DebuggerStepThrough]
            set
            {
                scale.AbsoluteRange = value;
                this.PropertyChanged.Raise(this, "AbsoluteRange");
            }
        }

        /// <summary>
        /// Read-only view of the scale's ActualRange. PreserveZoomRatio captures this value before
        /// the length change takes effect and then reapplies it as the displayed range.
        /// </summary>
        public Range<double> ActualRange
        {
            [DebuggerStepThrough]
            get { return scale.ActualRange; }
        }

        /// <summary>
        /// Pixel offset of the visible window along the scale. Center adjusts it by a computed
        /// pixel amount, and the setter ignores writes while Locked.
        /// </summary>
        public double ScaleOffset
        {
            [DebuggerStepThrough]
            get { return scale.ScaleOffset; }
            [DebuggerStepThrough]
            set
            {
                if (!Locked)
                {
                    scale.ScaleOffset = value;
                    this.PropertyChanged.Raise(this, "ScaleOffset");
                }
            }
        }

        public Orientation Orientation
        {
            [DebuggerStepThrough]
            get { return Dock == Dock.Top || Dock == Dock.Bottom ? Orientation.Horizontal : Orientation.Vertical; }
        }

        /// <summary>
        /// Forwards the scale's PixelValue and requires the template to be applied.
        /// </summary>
        public double PixelValue
        {
            [DebuggerStepThrough]
            get { return scale.PixelValue; }
        }

        /// <summary>
        /// Returns false before templating, so cursor selection and the resize logic treat a
        /// scale-less axis as not zoomed out.
        /// </summary>
        public bool IsZoomedOut
        {
            get
            {
                if (scale == null)
                {
                    return false;
                }
                return scale.IsZoomedOut;
            }
        }

        internal bool IsDefault
        {
            [DebuggerStepThrough]
            get { return isDefault; }
            [DebuggerStepThrough]
            set
            {
                isDefault = value;
                this.PropertyChanged.Raise(this, "IsDefault");
            }
        }

        /// <summary>
        /// Returns 0 until the scale exists.
        /// </summary>
        internal double DesiredWidth
        {
            [DebuggerStepThrough]
            get { return scale == null ? 0 : scale.DesiredWidth; }
        }

        #endregion Properties
        #endregion Properties

        #region Events

        #region ScaleOffsetChanged

        /// <summary>
        /// AddOwner reuses the RoutedEvent defined on Scale, so handlers attached here receive the
        /// event raised by the templated scale when it routes through this Axis. The same applies
        /// to the three events below.
        /// </summary>
        public static readonly RoutedEvent ScaleOffsetChangedEvent = Scale.ScaleOffsetChangedEvent.AddOwner(typeof(Axis));
        public event RoutedEventHandler ScaleOffsetChanged
        {
            add { AddHandler(ScaleOffsetChangedEvent, value); }
            remove { RemoveHandler(ScaleOffsetChangedEvent, value); }
        }

        #endregion ScaleOffsetChanged

        #region ZoomChanged

        public static readonly RoutedEvent ZoomChangedEvent = Scale.ZoomChangedEvent.AddOwner(typeof(Axis));
        public event RoutedEventHandler ZoomChanged
        {
            add { AddHandler(ZoomChangedEvent, value); }
            remove { RemoveHandler(ZoomChangedEvent, value); }
        }

        #endregion ZoomChanged

        #region DisplayedRangeChanged

        public static readonly RoutedEvent DisplayedRangeChangedEvent = Scale.DisplayedRangeChangedEvent.AddOwner(typeof(Axis));
        public event RoutedEventHandler DisplayedRangeChanged
        {
            add { AddHandler(DisplayedRangeChangedEvent, value); }
            remove { RemoveHandler(DisplayedRangeChangedEvent, value); }
        }

        #endregion DisplayedRangeChanged

        #region DesiredWidthChanged

        public static readonly RoutedEvent DesiredWidthChangedEvent = Scale.DesiredWidthChangedEvent.AddOwner(typeof(Axis));
        public event RoutedEventHandler DesiredWidthChanged
        {
            add { AddHandler(DesiredWidthChangedEvent, value); }
            remove { RemoveHandler(DesiredWidthChangedEvent, value); }
        }

        #endregion DesiredWidthChanged
        #endregion Events

        #region Constructors

        /// <summary>
        /// Points the default style key at Axis, so the theme style for Axis supplies the template
        /// that must contain PART_Scale.
        /// </summary>
        static Axis()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Axis), new FrameworkPropertyMetadata(typeof(Axis)));
        }

        public Axis()
        {
            // defaultCursor is already set here because C# runs field initializers before the
            // constructor body. The hand cursor is only applied when the chart mouse navigation
            // mode read for this element is not None.
            if (Chart.GetMouseNavigationMode(this) != MouseNavigationMode.None)
            {
                Cursor = defaultCursor;
            }
            // Pixel snapping and layout rounding keep the thin scale edge and tick lines crisp
            // instead of blurred across two device pixels.
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
            // The axis listens to its own DisplayedRangeChanged routed event, raised through the
            // scale, to switch between the hand and arrow cursors when the zoom state changes.
            DisplayedRangeChanged += OnAxisDisplayedRangeChanged;
            MouseDoubleClick += Axis_MouseDoubleClick;
        }

        #endregion Constructors

        #region Methods

        #region Axis
        private readonly Cursor defaultCursor = Cursors.Hand;
        private readonly Cursor zoomedOutCursor = Cursors.Arrow;

        /// <summary>
        /// A double click asks the parent chart of the represented graph to auto-scale that graph
        /// by its index. Nothing happens when there is no graph or when the graph has no
        /// ParentChart.
        /// </summary>
        private void Axis_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (RepresentingGraph != null)
            {
                RepresentingGraph.ParentChart?.OnAutoScale(RepresentingGraph.GraphIndex);
            }
        }

        /// <summary>
        /// Runs whenever a template is applied. It replaces the scale reference and subscribes the
        /// new scale's DisplayedRangeChanged, so range changes made inside the scale reach bindings
        /// through PropertyChanged as well as through the routed event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            scale = (Scale)Template.FindName("PART_Scale", this);
            scale.DisplayedRangeChanged += (s, e) => this.PropertyChanged.Raise(this, "DisplayedRange");
        }

        /// <summary>
        /// Converts between screen points and data values through the scale. These three helpers
        /// have no null guard and must not be called before templating.
        /// </summary>
        public double PhysicalPointToValue(Point location)
        {
            return scale.PhysicalPointToValue(location);
        }

        public Point ValueToPhysicalPoint(double value)
        {
            return scale.ValueToPhysicalPoint(value);
        }

        public double ValueToLocalPosition(double value)
        {
            return scale.ValueToLocalPosition(value);
        }

        /// <summary>
        /// Guards OnLoaded. Loaded can fire again when the element is removed from the visual tree
        /// and re-added, and the initial dimension transfer should run only the first time.
        /// </summary>
        private bool firstShown = true;
        #endregion Axis

        #region OnLoaded, OnSizeChanged
        /// <summary>
        /// Pushes the control's size into the scale once, on the first load. Later size changes are
        /// handled by OnSizeChanged.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (firstShown)
            {
                AcceptAxisDimensions();
                firstShown = false;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeChanged can fire during the first layout pass before Loaded. Those events are
            // skipped because OnLoaded performs the same transfer.
            if (!IsLoaded)
            {
                return;
            }
            AcceptAxisDimensions();
            // The chart is searched for among the visual ancestors of the logical Parent and then
            // cached. If none is found, the search is repeated on the next resize.
            if (parentChart == null && Parent is UIElement)
            {
                parentChart = ((UIElement)Parent).FindVisualParent<Chart>();
            }
            if (parentChart != null)
            {
                // The event carries whether the axis is horizontal (Top or Bottom) together with
                // the new height and width, so the chart can react to either kind of axis.
                parentChart.RaiseAxisSizeChangedEvent(new AxisSizeChangedEventArgs(Dock == Dock.Top || Dock == Dock.Bottom, e.NewSize.Height, e.NewSize.Width));
            }
        }
        #endregion OnLoaded, OnSizeChanged

        #region AcceptAxisDimensions

        /// <summary>
        /// Does nothing when there is no scale yet. The work is queued at DataBind priority, so it
        /// runs after the current layout pass with the final ActualWidth and ActualHeight.
        /// </summary>
        private void AcceptAxisDimensions()
        {
            if (scale == null)
            {
                return;
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Checked again because the scale can be replaced or remain unset between queuing
                // the work and running it.
                if (scale == null)
                {
                    return;
                }
                // For a vertical axis the control's width becomes the scale's thickness and its
                // height becomes the scale's length. For a horizontal axis the two are swapped;
                // for example, a 600 by 40 bottom axis gives ScaleLength 600 and ScaleWidth 40.
                if (Dock == Dock.Left || Dock == Dock.Right)
                {
                    scale.ScaleWidth = ActualWidth;
                    scale.ScaleLength = ActualHeight;
                }
                else
                {
                    scale.ScaleWidth = ActualHeight;
                    scale.ScaleLength = ActualWidth;
                }
                // the zooming out is done here - if we do it after processing the scale or if the size of the axis changes while it is zoomed out
                // the smaller displayed range will be used for zooming and we would have the glitch when user draws a smaller rectangle to zoom than
                // before it was zoomed out.  If not zoomed out, the displayed range should be kept as it is
                var percentageZoom = IsZoomedOut ? 0 : 1;
                // A ratio of 0 falls below the 1e-10 threshold in Zoom, so a zoomed-out axis also
                // clears the graph's automatic Y scaling. A ratio of 1 anchored at the current
                // minimum keeps the same range on the new length. forceZoomOut is passed as true
                // in both cases.
                Zoom(percentageZoom, DisplayedRange.Min, true);
            }), DispatcherPriority.DataBind);
        }
        #endregion AcceptAxisDimensions

        #region PreserveZoomRatio

        /// <summary>
        /// Called after the scale length changes. It returns early when there is no absolute range,
        /// re-applies the full zoom-out when zoomed out with a visible range, and otherwise
        /// re-applies the captured actual range as the displayed range.
        /// </summary>
        private void PreserveZoomRatio()
        {
            if (AbsoluteRange.IsEmpty)
            {
                return;
            }

            if (IsZoomedOut)
            {
                if (!DisplayedRange.IsEmpty)
                {
                    // Deferred at DataBind priority like AcceptAxisDimensions, so the zoom runs
                    // after the new length has been laid out.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Zoom(0, DisplayedRange.Min, true);
                    }), DispatcherPriority.DataBind);
                    return;
                }
            }

            if (!ActualRange.IsEmpty)
            {
                // ActualRange is captured now, before anything runs. The assignment is then sent
                // back to the UI thread through the dispatcher, because a pool thread must not
                // touch the dependency objects. It goes through the DisplayedRange setter and is
                // therefore dropped if the axis is Locked.
                var myrange = ActualRange;
                _ = Task.Run(async () =>
                {
                    await Dispatcher.BeginInvoke((Action)(() => DisplayedRange = myrange));
                });
            }
        }
        #endregion PreserveZoomRatio

        #region Zoom, ClearAutoScaleY
        /// <summary>
        /// The ratio is passed to the scale together with the value to zoom about. Any ratio below
        /// 1e-10, including 0 and negative values, first clears the represented graph's automatic Y
        /// scaling. With no scale the call does nothing.
        /// </summary>
        public void Zoom(double ratio, double value, bool forceZoomOut = false)
        {
            if (scale == null)
            {
                return;
            }
            if (ratio < 1e-10)
            {
                ClearAutoScaleY();
            }
            scale.Zoom(ratio, value, forceZoomOut);
        }

        private void ClearAutoScaleY()
        {
            if (RepresentingGraph != null)
            {
                RepresentingGraph.ClearAutoScaleY();
            }
        }
        /// <summary>
        /// Sets both ranges on the scale in one call without checking Locked or raising
        /// PropertyChanged. It requires the template to be applied.
        /// </summary>
        public void SetRanges(Range<double> newAbsoluteRange, Range<double> newDisplayedRange)
        {
            scale.SetRanges(newAbsoluteRange, newDisplayedRange);
        }
        #endregion Zoom, ClearAutoScaleY

        #region GetAllTicks
        /// <summary>
        /// Returns the scale's value for the given tick size, or 0 before templating. Callers that
        /// divide by the result should expect that 0.
        /// </summary>
        public double GetTickValue(TickSize tickSize)
        {
            if (scale == null)
            {
                return 0;
            }
            return scale.GetTickValue(tickSize);
        }
        #endregion GetAllTicks

        #region SyncWith
        /// <summary>
        /// Hands the other axis's scale to this scale's SyncWith. Both axes must already have their
        /// templates applied.
        /// </summary>
        public void SyncWith(Axis axis)
        {
            scale.SyncWith(axis.scale);
        }

        #endregion SyncWith
        #endregion Methods

        #region Cursor and Mouse Events
        /// <summary>
        /// During a pan the current cursor is kept. Otherwise a zoomed-out axis shows the arrow
        /// cursor and a zoomed-in one shows the hand, which suggests it can be dragged.
        /// </summary>
        private void SetDefaultCursor()
        {
            if (isPanning)
            {
                return;
            }
            Cursor = IsZoomedOut ? zoomedOutCursor : defaultCursor;
        }

        private void OnAxisDisplayedRangeChanged(object sender, RoutedEventArgs e)
        {
            SetDefaultCursor();
        }
        #endregion Cursor and Mouse Events

        #region Panning Methods

        /// <summary>
        /// Records the anchor point and offset and tells the scale to suppress labelled tick
        /// changes until FinishPanning or CancelPanning turns this off. isPanning itself is only
        /// set by the first Pan call.
        /// </summary>
        public void StartPanning(Point location)
        {
            if (scale == null)
            {
                return;
            }
            panStartLocation = location;
            panStartScaleOffset = scale.ScaleOffset;
            scale.SuppressLabelledTickChange = true;
        }

        public void Pan(Point location, bool snapToLabelledTick, bool forcePan = false)
        {
            if (scale == null)
            {
                return;
            }
            // Marked as panning before the zero-movement check, so even a Pan call that moves
            // nothing keeps SetDefaultCursor from changing the cursor.
            isPanning = true;
            double offsetChange;

            // Horizontal: dragging left increases the offset; for example, from X 100 to X 60
            // gives +40. Vertical: dragging down increases it; for example, from Y 100 to Y 130
            // gives +30. The change is always measured from the anchor, not from the previous
            // call.
            if (Dock == Dock.Top || Dock == Dock.Bottom)
            {
                offsetChange = panStartLocation.X - location.X;
            }
            else
            {
                offsetChange = location.Y - panStartLocation.Y;
            }
            // Zero movement is ignored unless forcePan is set. CancelPanning relies on forcePan to
            // re-apply the anchor offset even though its location gives a change of 0.
            if (offsetChange == 0 && !forcePan)
            {
                return;
            }

            // On a right-to-left scale the same drag moves the offset the opposite way, so the
            // content still follows the pointer.
            if (scale.IsRightToLeft)
            {
                offsetChange = -offsetChange;
            }

            // For example, a start offset of 200 plus a change of 40 requests an offset of 240
            // pixels.
            double newScaleOffset = panStartScaleOffset + offsetChange;

            if (!snapToLabelledTick)
            {
                scale.ScaleOffset = newScaleOffset;
            }
            else
            {
                // Snapping rounds the offset to a whole number of the smallest labelled tick's
                // width. With a width of 25, 240/25 = 9.6 rounds to 10, giving 250. Math.Round
                // rounds midpoints to even, so 237.5 gives 9.5, which becomes 10. Without a
                // labelled tick the spacing is 0, and the offset goes unrounded to SetScaleOffset.
                var smallestLabelledTick = scale.GetSmallestLabelledTick();
                double gridSpacing = smallestLabelledTick != null ? smallestLabelledTick.Width : 0;
                if (gridSpacing != 0)
                {
                    newScaleOffset = Math.Round(newScaleOffset / gridSpacing) * gridSpacing;
                }
                scale.SetScaleOffset(newScaleOffset, gridSpacing);
            }

            // When the scale did not end up at the requested offset, for example because it was
            // capped or snapped, the anchor moves to the current pointer and the actual offset.
            // The next movement then starts from where the scale really is, instead of
            // accumulating travel it cannot show.
            if (scale.ScaleOffset != newScaleOffset)
            {
                panStartLocation = location;
                panStartScaleOffset = scale.ScaleOffset;
            }
        }

        /// <summary>
        /// Ends the drag and lets the scale update its labelled ticks again. The offset reached
        /// during the drag is kept.
        /// </summary>
        public void FinishPanning()
        {
            if (scale == null)
            {
                return;
            }
            isPanning = false;
            scale.SuppressLabelledTickChange = false;
        }

        /// <summary>
        /// Only acts while a pan is in progress and the scale exists.
        /// </summary>
        public void CancelPanning()
        {
            if (!isPanning || scale == null)
            {
                return;
            }
            isPanning = false;

            // force pan to the initial scale offset (when panning started)
            Pan(panStartLocation, false, true);

            // Re-enables labelled tick changes after the offset has been restored, so the restore
            // itself happens with changes still suppressed.
            scale.SuppressLabelledTickChange = false;
        }
        #endregion Panning Methods

        #region MouseWheelZoom
        #region Zoom
        /// <summary>
        /// Zooms about a screen point rather than a data value. Unlike the value overload, it never
        /// forces a zoom-out and never clears automatic Y scaling, whatever the ratio.
        /// </summary>
        public void Zoom(double ratio, Point physicalLocation)
        {
            if (scale == null)
            {
                return;
            }
            scale.Zoom(ratio, physicalLocation, false);
        }
        #endregion Zoom

        #region Center

        /// <summary>
        /// Scrolls so that the value under the given point moves to the middle of the displayed
        /// range. The zoom level stays the same.
        /// </summary>
        public void Center(Point point)
        {
            double value = PhysicalPointToValue(point);
            // A point beyond the data is clamped to the nearest end of AbsoluteRange, so clicking
            // past an edge centres on that edge.
            value = AbsoluteRange.Cap(value);

            // calculate the new scale offset using math
            double currentCenter = 0.5 * (DisplayedRange.Max + DisplayedRange.Min);
            double change = value - currentCenter;
            // The pixel length is the extent minus one, taken along the axis. For example, a
            // displayed range of 0 to 100 has centre 50; a click at 80 gives a change of 30, and
            // with ActualWidth 401 that is 30 × 400 / 100 = 120 pixels.
            double scaleLength = Orientation == Orientation.Horizontal ? ActualWidth - 1.0 : ActualHeight - 1.0;
            double range = DisplayedRange.Width;
            double pixelChange = change * scaleLength / range;

            // Rounded to whole pixels and applied through the ScaleOffset setter, so a Locked axis
            // does not move and bindings are notified of ScaleOffset otherwise.
            ScaleOffset += Math.Round(pixelChange);
        }
        #endregion Center

        #endregion MouseWheelZoom
    }
}
