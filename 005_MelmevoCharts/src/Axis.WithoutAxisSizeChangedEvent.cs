/*
 * Wraps a templated Scale part in a chart axis control that holds the axis name, dock side, tick
 * and label settings, and the range and offset state that zooming and panning change. The Scale is
 * found in OnApplyTemplate and stored in a private field, and nearly every range, offset and
 * coordinate member passes straight through to it. Because the field is null until the template is
 * applied, some members return empty or zero before then while others need the template in place.
 * Size changes and the first Loaded event queue a dispatcher callback that copies the control's
 * actual size into the scale and zooms again. Mouse panning is a call sequence: StartPanning sets
 * the anchor, Pan is called for each pointer move, and FinishPanning or CancelPanning ends it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using System.Windows.Input;
using Melmevo.WPF.Controls;
using System.ComponentModel;

namespace Melmevo.Charts
{
	/// <summary>
	/// The template must supply a Scale named PART_Scale. INotifyPropertyChanged covers the plain
	/// CLR properties (DisplayedRange, AbsoluteRange, ScaleOffset, IsDefault, CursorValueToDisplay,
	/// AxisNameWithValue), which dependency-property change tracking does not see.
	/// </summary>
	[TemplatePart(Name = "PART_Scale", Type = typeof(Scale))]
	[DebuggerDisplay("Axis Dock = {Dock}, IsActive = {IsActive}, DisplayedRange = ({DisplayedRange.Min}, {DisplayedRange.Max}), AbsoluteRange = ({AbsoluteRange.Min}, {AbsoluteRange.Max})")]
	public class Axis : Control, INotifyPropertyChanged
	{
		#region Public Dependency Properties

		#region AxisName
		#region AxisNameFontColor
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontColor"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontColorProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontColor),
			typeof(Color),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				SystemColors.ControlTextColor,
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontColor"/> property.
		/// </summary>
		public static Color GetAxisNameFontColor(DependencyObject obj)
		{
			// Reads from whatever element is passed, not only an Axis. The property is registered
			// with Inherits, so an element with no local value gets the value set on its nearest
			// ancestor, or ControlTextColor if no ancestor sets one.
			return (Color)obj.GetValue(AxisNameFontColorProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontColor"/> property.
		/// </summary>
		public static void SetAxisNameFontColor(DependencyObject obj, Color fontColor)
		{
			// Setting the value on a container lets every axis below it inherit the color unless
			// an axis sets its own value.
			obj.SetValue(AxisNameFontColorProperty, fontColor);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontColor"/> property. This dependency property
		/// indicates the font color used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font color used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Color AxisNameFontColor
		{
			// Instance wrapper over the same attached property, so a value set directly on this
			// axis overrides any value inherited from an ancestor.
			get { return (Color)GetValue(AxisNameFontColorProperty); }
			set { SetValue(AxisNameFontColorProperty, value); }
		}
		#endregion
		#region AxisNameFontSize
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontSize"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontSizeProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontSize),
			typeof(double),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				14d,
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontSize"/> property.
		/// </summary>
		public static double GetAxisNameFontSize(DependencyObject obj)
		{
			// Defaults to 14 and is inherited down the tree in the same way as the name color.
			return (double)obj.GetValue(AxisNameFontSizeProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontSize"/> property.
		/// </summary>
		public static void SetAxisNameFontSize(DependencyObject obj, double fontSize)
		{
			obj.SetValue(AxisNameFontSizeProperty, fontSize);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontSize"/> property. This dependency property
		/// indicates the font size used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font size used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double AxisNameFontSize
		{
			get { return (double)GetValue(AxisNameFontSizeProperty); }
			set { SetValue(AxisNameFontSizeProperty, value); }
		}
		#endregion
		#region AxisNameFontFontFamily
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontFontFamily"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontFontFamilyProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontFontFamily),
			typeof(FontFamily),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				new FontFamily("Segoe UI"),
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontFontFamily"/> property.
		/// </summary>
		public static FontFamily GetAxisNameFontFontFamily(DependencyObject obj)
		{
			// The default FontFamily is built once in the metadata and is shared by every axis
			// that doesn't set its own family.
			return (FontFamily)obj.GetValue(AxisNameFontFontFamilyProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontFontFamily"/> property.
		/// </summary>
		public static void SetAxisNameFontFontFamily(DependencyObject obj, FontFamily fontFontFamily)
		{
			obj.SetValue(AxisNameFontFontFamilyProperty, fontFontFamily);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontFontFamily"/> property. This dependency property
		/// indicates the font family used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font family used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public FontFamily AxisNameFontFontFamily
		{
			get { return (FontFamily)GetValue(AxisNameFontFontFamilyProperty); }
			set { SetValue(AxisNameFontFontFamilyProperty, value); }
		}
		#endregion
		#region AxisNameFontWeight
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontWeight"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontWeightProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontWeight),
			typeof(FontWeight),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				FontWeights.SemiBold,
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontWeight"/> property.
		/// </summary>
		public static FontWeight GetAxisNameFontWeight(DependencyObject obj)
		{
			// Defaults to SemiBold and is inherited like the other name font settings.
			return (FontWeight)obj.GetValue(AxisNameFontWeightProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontWeight"/> property.
		/// </summary>
		public static void SetAxisNameFontWeight(DependencyObject obj, FontWeight fontWeight)
		{
			obj.SetValue(AxisNameFontWeightProperty, fontWeight);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontWeight"/> property. This dependency property
		/// indicates the font weight used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font weight used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public FontWeight AxisNameFontWeight
		{
			get { return (FontWeight)GetValue(AxisNameFontWeightProperty); }
			set { SetValue(AxisNameFontWeightProperty, value); }
		}
		#endregion
		#region AxisNameFontFontStyle
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontFontStyle"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontFontStyleProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontFontStyle),
			typeof(FontStyle),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				FontStyles.Normal,
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontFontStyle"/> property.
		/// </summary>
		public static FontStyle GetAxisNameFontFontStyle(DependencyObject obj)
		{
			// Defaults to FontStyles.Normal.
			return (FontStyle)obj.GetValue(AxisNameFontFontStyleProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontFontStyle"/> property.
		/// </summary>
		public static void SetAxisNameFontFontStyle(DependencyObject obj, FontStyle fontFontStyle)
		{
			obj.SetValue(AxisNameFontFontStyleProperty, fontFontStyle);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontFontStyle"/> property. This dependency property
		/// indicates the font style used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font style used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public FontStyle AxisNameFontFontStyle
		{
			get { return (FontStyle)GetValue(AxisNameFontFontStyleProperty); }
			set { SetValue(AxisNameFontFontStyleProperty, value); }
		}
		#endregion
		#region AxisNameFontFontStretch
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameFontFontStretch"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameFontFontStretchProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameFontFontStretch),
			typeof(FontStretch),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				FontStretches.Normal,
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameFontFontStretch"/> property.
		/// </summary>
		public static FontStretch GetAxisNameFontFontStretch(DependencyObject obj)
		{
			// Defaults to FontStretches.Normal.
			return (FontStretch)obj.GetValue(AxisNameFontFontStretchProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameFontFontStretch"/> property.
		/// </summary>
		public static void SetAxisNameFontFontStretch(DependencyObject obj, FontStretch fontFontStretch)
		{
			obj.SetValue(AxisNameFontFontStretchProperty, fontFontStretch);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameFontFontStretch"/> property. This dependency property
		/// indicates the font stretch used for drawing axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Font stretch used for drawing axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public FontStretch AxisNameFontFontStretch
		{
			get { return (FontStretch)GetValue(AxisNameFontFontStretchProperty); }
			set { SetValue(AxisNameFontFontStretchProperty, value); }
		}
		#endregion
		#region AxisNameMargin
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameMargin"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameMarginProperty = DependencyProperty.RegisterAttached(
			nameof(AxisNameMargin),
			typeof(Thickness),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				new Thickness(8, 0, 8, 0),
				FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Helper for reading <see cref="AxisNameMargin"/> property.
		/// </summary>
		public static Thickness GetAxisNameMargin(DependencyObject obj)
		{
			// The default Thickness leaves 8 units on the left and right and none above or below
			// the name.
			return (Thickness)obj.GetValue(AxisNameMarginProperty);
		}

		/// <summary>
		/// Helper for setting <see cref="AxisNameMargin"/> property.
		/// </summary>
		public static void SetAxisNameMargin(DependencyObject obj, Thickness fontMargin)
		{
			obj.SetValue(AxisNameMarginProperty, fontMargin);
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisNameMargin"/> property. This dependency property
		/// indicates the margin for axis name on the <see cref="Axis"/>.
		/// </summary>
		[Description("Margin for axis name on the Axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Thickness AxisNameMargin
		{
			get { return (Thickness)GetValue(AxisNameMarginProperty); }
			set { SetValue(AxisNameMarginProperty, value); }
		}
		#endregion
		#region AxisName
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisName"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameProperty = DependencyProperty.Register(
			nameof(AxisName),
			typeof(string),
			typeof(Axis),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, AxisNameChanged));

		/// <summary>
		/// Changing the name clears any cursor value, so the next AxisNameWithValue read returns
		/// just the name until a new cursor value is set.
		/// </summary>
		private static void AxisNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The property is registered with Axis as owner, so d is an Axis or a subclass and the
			// unchecked cast holds.
			Axis axis = (Axis)d;
			axis.CursorValueToDisplay = null;
			// Raised explicitly because clearing the cursor value notifies only when it was
			// non-null, but the combined text changes whenever the name changes.
			axis.PropertyChanged.Raise(axis, nameof(AxisNameWithValue));
		}

		/// <summary>
		/// Gets or sets the <see cref="AxisName"/> property. This dependency property
		/// indicates the displayed name (and units) of the axis.
		/// </summary>
		[Description("The displayed name (and units) of the axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string AxisName
		{
			get { return (string)GetValue(AxisNameProperty); }
			set { SetValue(AxisNameProperty, value); }
		}

		/// <summary>
		/// Read-only combined text, recomputed on each get. Bindings see changes only through the
		/// PropertyChanged events raised by AxisNameChanged and by the CursorValueToDisplay setter.
		/// </summary>
		public string AxisNameWithValue
		{
			get
			{
				// The value prefix is added only for a bottom-docked axis that has both a cursor
				// value and a non-empty name. Every other case returns AxisName unchanged,
				// including null.
				if (Dock == Dock.Bottom && cursorValueToDisplay != null && !string.IsNullOrEmpty(AxisName))
				{
					// Time mode uses its own format string. Any other mode uses "g6".
					string format = AxisMode == Charts.AxisMode.Time ? "W2" : "g6";
					// LabelMode is fixed to Global here, whatever the LabelMode property holds.
					// For a name "Voltage" the result is "[" + formatted value + "] Voltage".
					return $"[{LabelInfo.ConvertToString(cursorValueToDisplay.GetValueOrDefault(), format, LabelMode.Global, AxisMode)}] {AxisName}";
				}
				return AxisName;
			}
		}

		/// <summary>
		/// Backing field. Null means no cursor value is shown in the name.
		/// </summary>
		private double? cursorValueToDisplay;
		public double? CursorValueToDisplay
		{
			get { return cursorValueToDisplay; }
			set
			{
				// The nullable comparison treats two nulls as equal, so assigning null twice
				// raises nothing. A change from null to a number, or from one number to another,
				// raises both notices.
				if (cursorValueToDisplay != value)
				{
					cursorValueToDisplay = value;
					// AxisNameWithValue depends on this field, so both properties are announced
					// after each real change.
					PropertyChanged.Raise(this, nameof(CursorValueToDisplay));
					PropertyChanged.Raise(this, nameof(AxisNameWithValue));
				}
			}
		}
		#endregion
		#region AxisNameLocation
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameLocation"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameLocationProperty = DependencyProperty.Register(
			nameof(AxisNameLocation),
			typeof(AxisNameLocations),
			typeof(Axis),
			new FrameworkPropertyMetadata(AxisNameLocations.Axis, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="AxisNameLocation"/> property. This dependency property
		/// indicates the location of the axis name label.
		/// </summary>
		[Description("Location of the axis name label")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AxisNameLocations AxisNameLocation
		{
			// Defaults to AxisNameLocations.Axis. No metadata flags are set, so a change does not
			// by itself invalidate this control's rendering.
			get { return (AxisNameLocations)GetValue(AxisNameLocationProperty); }
			set { SetValue(AxisNameLocationProperty, value); }
		}
		#endregion
		#region AxisNameAlignment
		/// <summary>
		/// The DependencyProperty that represents <see cref="AxisNameAlignment"/> property.
		/// </summary>
		public static readonly DependencyProperty AxisNameAlignmentProperty = DependencyProperty.Register(
			nameof(AxisNameAlignment),
			typeof(HorizontalAlignment),
			typeof(Axis),
			new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="AxisNameAlignment"/> property. This dependency property
		/// indicates the horizontal alignment of the axis name label.
		/// </summary>
		[Description("Horizontal alignment of the axis name label")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public HorizontalAlignment AxisNameAlignment
		{
			// Defaults to Right alignment, with no layout or render flags.
			get { return (HorizontalAlignment)GetValue(AxisNameAlignmentProperty); }
			set { SetValue(AxisNameAlignmentProperty, value); }
		}
		#endregion
		#region AxisNameHeight

		/// <summary>
		/// Defaults to 0 and has no change callback. The value is only stored here and is not read
		/// anywhere in this class.
		/// </summary>
		public static readonly DependencyProperty AxisNameHeightProperty = DependencyProperty.Register(
			nameof(AxisNameHeight),
			typeof(double),
			typeof(Axis),
			new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Like the other name settings it is shown in the designer's Common category, even though
		/// its description says not to set it by hand.
		/// </summary>
		[Description("Height of the axis name label (text height irrespective of axis orientation).  This property is not intended to be set manually.")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double AxisNameHeight
		{
			get { return (double)GetValue(AxisNameHeightProperty); }
			set { SetValue(AxisNameHeightProperty, value); }
		}
		#endregion
		#endregion
		#region Dock
		/// <summary>
		/// The DependencyProperty that represents <see cref="Dock"/> property.
		/// </summary>
		public static readonly DependencyProperty DockProperty = DependencyProperty.Register(
			nameof(Dock),
			typeof(Dock),
			typeof(Axis),
			new FrameworkPropertyMetadata(Dock.Bottom, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Gets or sets the <see cref="Dock"/> property. This dependency property
		/// indicates the dock position deciding on which side of the graph control the scale will be drawn. Setting dock to Left draws the scale on the right side of the Axis control.
		/// </summary>
		[Description("Dock position deciding on which side of the graph control the scale will be drawn. Setting dock to Left draws the scale on the right side of the Axis control.")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Dock Dock
		{
			// Defaults to Bottom. Orientation, Pan's delta direction, the size split in
			// AcceptAxisDimensions, and the cursor prefix in AxisNameWithValue all depend on this
			// value.
			[DebuggerStepThrough]
			get { return (Dock)GetValue(DockProperty); }
			[DebuggerStepThrough]
			set { SetValue(DockProperty, value); }
		}
		#endregion
		#region IsRightToLeft
		/// <summary>
		/// The DependencyProperty that represents <see cref="IsRightToLeft"/> property.
		/// </summary>
		public static readonly DependencyProperty IsRightToLeftProperty = DependencyProperty.Register(
			nameof(IsRightToLeft),
			typeof(bool),
			typeof(Axis),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Gets or sets the <see cref="IsRightToLeft"/> property. This dependency property
		/// indicates whether to draw the axis in the opposite direction (right to left, top to bottom)
		/// </summary>
		[Description("True to draw the axis in the opposite direction (right to left, top to bottom)")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IsRightToLeft
		{
			// Defaults to false and affects rendering. Pan reads the scale's own IsRightToLeft,
			// not this property, when it flips the drag direction.
			[DebuggerStepThrough]
			get { return (bool)GetValue(IsRightToLeftProperty); }
			[DebuggerStepThrough]
			set { SetValue(IsRightToLeftProperty, value); }
		}
		#endregion
		#region Locked
		/// <summary>
		/// The DependencyProperty that represents <see cref="Locked"/> property.
		/// </summary>
		public static readonly DependencyProperty LockedProperty = DependencyProperty.Register(
			nameof(Locked),
			typeof(bool),
			typeof(Axis),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="Locked"/> property. This dependency property
		/// indicates whether the axis is locked against zooming and panning.
		/// </summary>
		[Description("True to lock the axis against zooming and panning")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Locked
		{
			// In this class the flag is checked only by the DisplayedRange and ScaleOffset
			// setters, and Center goes through the ScaleOffset setter. Zoom, Pan, SetRanges and
			// AbsoluteRange call the scale directly without checking it.
			[DebuggerStepThrough]
			get { return (bool)GetValue(LockedProperty); }
			[DebuggerStepThrough]
			set { SetValue(LockedProperty, value); }
		}
		#endregion
		#region GroupIndex
		/// <summary>
		/// The DependencyProperty that represents <see cref="GroupIndex"/> property.
		/// </summary>
		public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register(
			nameof(GroupIndex),
			typeof(int),
			typeof(Axis),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="GroupIndex"/> property. This dependency property
		/// indicates the groupindex.
		/// </summary>
		[Description("GroupIndex")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int GroupIndex
		{
			// Defaults to 0, with no callback. This class stores the value and does not read it.
			[DebuggerStepThrough]
			get { return (int)GetValue(GroupIndexProperty); }
			[DebuggerStepThrough]
			set { SetValue(GroupIndexProperty, value); }
		}
		#endregion
		#region InactiveBackgroundBrush
		/// <summary>
		/// The DependencyProperty that represents <see cref="InactiveBackgroundBrush"/> property.
		/// </summary>
		public static readonly DependencyProperty InactiveBackgroundBrushProperty = DependencyProperty.Register(
			nameof(InactiveBackgroundBrush),
			typeof(Brush),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				Brushes.Transparent,
				FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="InactiveBackgroundBrush"/> property. This dependency property
		/// indicates the inactivebackgroundbrush.
		/// </summary>
		[Description("InactiveBackgroundBrush")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Brush InactiveBackgroundBrush
		{
			// Defaults to a transparent brush. The brush is not read anywhere in this class.
			[DebuggerStepThrough]
			get { return (Brush)GetValue(InactiveBackgroundBrushProperty); }
			[DebuggerStepThrough]
			set { SetValue(InactiveBackgroundBrushProperty, value); }
		}
		#endregion
		#region IsActive
		/// <summary>
		/// The DependencyProperty that represents <see cref="IsActive"/> property.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
			nameof(IsActive),
			typeof(bool),
			typeof(Axis),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="IsActive"/> property. This dependency property
		/// indicates whether the axis is active.
		/// </summary>
		[Description("True if the axis is active")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IsActive
		{
			// Defaults to false. Apart from the debugger display on the class, this class does not
			// read the flag.
			[DebuggerStepThrough]
			get { return (bool)GetValue(IsActiveProperty); }
			[DebuggerStepThrough]
			set { SetValue(IsActiveProperty, value); }
		}
		#endregion
		#region AxisLength

		/// <summary>
		/// Defaults to 100. Each change runs OnAxisLengthPropertyChanged, which pushes the length
		/// into the scale and keeps the zoom state.
		/// </summary>
		public static readonly DependencyProperty AxisLengthProperty = DependencyProperty.Register(
			nameof(AxisLength),
			typeof(double),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				100d,
				FrameworkPropertyMetadataOptions.None,
				OnAxisLengthPropertyChanged));

		/// <summary>
		/// Measured along the axis, so it is a height for Left/Right docking and a width for
		/// Top/Bottom docking.
		/// </summary>
		[Description("Length in pixels along the axis")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double AxisLength
		{
			get { return (double)GetValue(AxisLengthProperty); }
			set { SetValue(AxisLengthProperty, value); }
		}

		/// <summary>
		/// Returns early when the template hasn't produced a scale yet. A length set before then
		/// stays in the dependency property, and the scale gets its length later from
		/// AcceptAxisDimensions.
		/// </summary>
		private static void OnAxisLengthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			if (!(dependencyObject is Axis axis) || axis.scale == null)
				return;

			// Scale is already non-null here, so the template has been applied and this call does
			// not rebuild the visual tree.
			axis.ApplyTemplate();

			// Setting the new length changes the pixels per value. PreserveZoomRatio then restores
			// a zoomed-out view or a displayed range that matches the new length.
			axis.scale.ScaleLength = (double)e.NewValue;
			axis.PreserveZoomRatio();
		}

		#endregion
		#region RepresentingGraph

		/// <summary>
		/// Defaults to null. Each change calls OnRepresentingGraphChanged.
		/// </summary>
		public static readonly DependencyProperty RepresentingGraphProperty = DependencyProperty.Register(
			nameof(RepresentingGraph),
			typeof(Graph),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				null,
				OnRepresentingGraphChanged));

		/// <summary>
		/// When the callback runs, the property already holds the new graph, so ClearAutoScaleY
		/// acts on the newly assigned graph. If the new value is null, nothing happens, and the old
		/// graph is left untouched.
		/// </summary>
		private static void OnRepresentingGraphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var axis = (Axis)d;
			axis.ClearAutoScaleY();
		}

		public Graph RepresentingGraph
		{
			get { return (Graph)GetValue(RepresentingGraphProperty); }
			set { SetValue(RepresentingGraphProperty, value); }
		}

		#endregion
		#region ScalingMode

		/// <summary>
		/// Defaults to Automatic. This class stores the mode and does not read it.
		/// </summary>
		public static readonly DependencyProperty ScalingModeProperty = DependencyProperty.Register(
			nameof(ScalingMode),
			typeof(ScalingMode),
			typeof(Axis),
			new FrameworkPropertyMetadata(Charts.ScalingMode.Automatic, FrameworkPropertyMetadataOptions.None));

		[Description("ScalingMode")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ScalingMode ScalingMode
		{
			[DebuggerStepThrough]
			get { return (ScalingMode)GetValue(ScalingModeProperty); }
			[DebuggerStepThrough]
			set { SetValue(ScalingModeProperty, value); }
		}

		#endregion
		#region AxisMode

		/// <summary>
		/// Defaults to Decimal and affects rendering. AxisNameWithValue uses it to choose the
		/// cursor value format and conversion.
		/// </summary>
		public static readonly DependencyProperty AxisModeProperty = DependencyProperty.Register(
			nameof(AxisMode),
			typeof(AxisMode),
			typeof(Axis),
			new FrameworkPropertyMetadata(Charts.AxisMode.Decimal, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("AxisMode")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AxisMode AxisMode
		{
			[DebuggerStepThrough]
			get { return (AxisMode)GetValue(AxisModeProperty); }
			[DebuggerStepThrough]
			set { SetValue(AxisModeProperty, value); }
		}

		#endregion
		#region ScaleEdgePen

		/// <summary>
		/// The default Pen is created once in the metadata and shared by every axis that keeps the
		/// default. It is two units wide and uses the system ControlDark brush.
		/// </summary>
		public static readonly DependencyProperty ScaleEdgePenProperty = DependencyProperty.Register(
			nameof(ScaleEdgePen),
			typeof(Pen),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				new Pen(SystemColors.ControlDarkBrush, 2),
				FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("ScaleEdgePen")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Pen ScaleEdgePen
		{
			[DebuggerStepThrough]
			get { return (Pen)GetValue(ScaleEdgePenProperty); }
			[DebuggerStepThrough]
			set { SetValue(ScaleEdgePenProperty, value); }
		}

		#endregion
		#region MinTickWidth

		/// <summary>
		/// Defaults to 2. The value is only stored on this class.
		/// </summary>
		public static readonly DependencyProperty MinTickWidthProperty = DependencyProperty.Register(
			nameof(MinTickWidth),
			typeof(double),
			typeof(Axis),
			new FrameworkPropertyMetadata(2d, FrameworkPropertyMetadataOptions.None));

		[Description("MinTickWidth")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double MinTickWidth
		{
			[DebuggerStepThrough]
			get { return (double)GetValue(MinTickWidthProperty); }
			[DebuggerStepThrough]
			set { SetValue(MinTickWidthProperty, value); }
		}

		#endregion
		#region MinorTick

		/// <summary>
		/// All four tick definitions default to null, and each change forces a re-render.
		/// </summary>
		public static readonly DependencyProperty MinorTickProperty = DependencyProperty.Register(
			nameof(MinorTick),
			typeof(Tick),
			typeof(Axis),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("MinorTick")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MinorTick
		{
			[DebuggerStepThrough]
			get { return (Tick)GetValue(MinorTickProperty); }
			[DebuggerStepThrough]
			set { SetValue(MinorTickProperty, value); }
		}

		#endregion
		#region MediumTick

		/// <summary>
		/// Same defaults and render behaviour as MinorTick.
		/// </summary>
		public static readonly DependencyProperty MediumTickProperty = DependencyProperty.Register(
			nameof(MediumTick),
			typeof(Tick),
			typeof(Axis),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("MediumTick")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MediumTick
		{
			[DebuggerStepThrough]
			get { return (Tick)GetValue(MediumTickProperty); }
			[DebuggerStepThrough]
			set { SetValue(MediumTickProperty, value); }
		}

		#endregion
		#region MajorTick

		/// <summary>
		/// Same defaults and render behaviour as MinorTick.
		/// </summary>
		public static readonly DependencyProperty MajorTickProperty = DependencyProperty.Register(
			nameof(MajorTick),
			typeof(Tick),
			typeof(Axis),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("MajorTick")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MajorTick
		{
			[DebuggerStepThrough]
			get { return (Tick)GetValue(MajorTickProperty); }
			[DebuggerStepThrough]
			set { SetValue(MajorTickProperty, value); }
		}

		#endregion
		#region MilestoneTick

		/// <summary>
		/// Same defaults and render behaviour as MinorTick.
		/// </summary>
		public static readonly DependencyProperty MilestoneTickProperty = DependencyProperty.Register(
			nameof(MilestoneTick),
			typeof(Tick),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("MilestoneTick")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MilestoneTick
		{
			[DebuggerStepThrough]
			get { return (Tick)GetValue(MilestoneTickProperty); }
			[DebuggerStepThrough]
			set { SetValue(MilestoneTickProperty, value); }
		}

		#endregion
		#region TickBrush

		/// <summary>
		/// Defaults to null and affects rendering.
		/// </summary>
		public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register(
			nameof(TickBrush),
			typeof(Brush),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("Brush used for painting all ticks on this scale. If the brush is null, Pens defined for individual tick types are used.  The default value is null.")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Brush TickBrush
		{
			[DebuggerStepThrough]
			get { return (Brush)GetValue(TickBrushProperty); }
			[DebuggerStepThrough]
			set { SetValue(TickBrushProperty, value); }
		}

		#endregion
		#region LabelAlignment

		/// <summary>
		/// Defaults to Center and affects rendering.
		/// </summary>
		public static readonly DependencyProperty LabelAlignmentProperty = DependencyProperty.Register(
			nameof(LabelAlignment),
			typeof(AlignmentX),
			typeof(Axis),
			new FrameworkPropertyMetadata(AlignmentX.Center, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("LabelAlignment")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AlignmentX LabelAlignment
		{
			[DebuggerStepThrough]
			get { return (AlignmentX)GetValue(LabelAlignmentProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelAlignmentProperty, value); }
		}

		#endregion
		#region SameLevelLabels

		/// <summary>
		/// Defaults to true and affects rendering.
		/// </summary>
		public static readonly DependencyProperty SameLevelLabelsProperty = DependencyProperty.Register(
			nameof(SameLevelLabels),
			typeof(bool),
			typeof(Axis),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("SameLevelLabels")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool SameLevelLabels
		{
			[DebuggerStepThrough]
			get { return (bool)GetValue(SameLevelLabelsProperty); }
			[DebuggerStepThrough]
			set { SetValue(SameLevelLabelsProperty, value); }
		}

		#endregion
		#region LabelOrientation

		/// <summary>
		/// Defaults to AlwaysHorizontal and affects rendering.
		/// </summary>
		public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register(
			nameof(LabelOrientation),
			typeof(LabelOrientationMode),
			typeof(Axis),
			new FrameworkPropertyMetadata(LabelOrientationMode.AlwaysHorizontal, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("LabelOrientation")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public LabelOrientationMode LabelOrientation
		{
			[DebuggerStepThrough]
			get { return (LabelOrientationMode)GetValue(LabelOrientationProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelOrientationProperty, value); }
		}

		#endregion
		#region LabelMargin

		/// <summary>
		/// The default margin is 5 left, 3 top, 5 right and 2 bottom.
		/// </summary>
		public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register(
			nameof(LabelMargin),
			typeof(Thickness),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				new Thickness(5, 3, 5, 2),
				FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("LabelMargin")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Thickness LabelMargin
		{
			[DebuggerStepThrough]
			get { return (Thickness)GetValue(LabelMarginProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelMarginProperty, value); }
		}

		#endregion
		#region LabelMode

		/// <summary>
		/// Defaults to Global. AxisNameWithValue passes Global explicitly instead of reading this
		/// property.
		/// </summary>
		public static readonly DependencyProperty LabelModeProperty = DependencyProperty.Register(
			nameof(LabelMode),
			typeof(LabelMode),
			typeof(Axis),
			new FrameworkPropertyMetadata(Charts.LabelMode.Global, FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("LabelMode")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public LabelMode LabelMode
		{
			[DebuggerStepThrough]
			get { return (LabelMode)GetValue(LabelModeProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelModeProperty, value); }
		}

		#endregion
		#region LabelFormat

		/// <summary>
		/// Defaults to "g". The cursor prefix in AxisNameWithValue uses its own format, not this
		/// one.
		/// </summary>
		public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register(
			nameof(LabelFormat),
			typeof(string),
			typeof(Axis),
			new FrameworkPropertyMetadata("g", FrameworkPropertyMetadataOptions.AffectsRender));

		[Description("LabelFormat")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LabelFormat
		{
			[DebuggerStepThrough]
			get { return (string)GetValue(LabelFormatProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelFormatProperty, value); }
		}

		#endregion
		#region LabelForeground

		/// <summary>
		/// Registered with no metadata flags, unlike the other label settings, so changing it does
		/// not invalidate rendering by itself.
		/// </summary>
		public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register(
			nameof(LabelForeground),
			typeof(Brush),
			typeof(Axis),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

		[Description("Brush used for painting tick labels. If the brush is null, label brushes defined for individual tick types are used.  The default value is null.")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Brush LabelForeground
		{
			[DebuggerStepThrough]
			get { return (Brush)GetValue(LabelForegroundProperty); }
			[DebuggerStepThrough]
			set { SetValue(LabelForegroundProperty, value); }
		}

		#endregion
		#region ThresholdLines

		/// <summary>
		/// The DependencyProperty that represents <see cref="ThresholdLines"/> property.
		/// </summary>
		public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register(
			nameof(ThresholdLines),
			typeof(BindingList<ThresholdLine>),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="ThresholdLines"/> property. This dependency property
		/// indicates the list of definitions of threshold lines.
		/// </summary>
		[Description("List of definitions of threshold lines")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public BindingList<ThresholdLine> ThresholdLines
		{
			// Defaults to null, so each axis needs its own list assigned before lines can be
			// added. A non-null default list in the metadata would be one instance shared by every
			// axis.
			get { return (BindingList<ThresholdLine>)GetValue(ThresholdLinesProperty); }
			set { SetValue(ThresholdLinesProperty, value); }
		}
		#endregion
		#region ActiveDataSeriesInfo
		/// <summary>
		/// The DependencyProperty that represents <see cref="ActiveDataSeriesInfo"/> property.
		/// </summary>
		public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register(
			nameof(ActiveDataSeriesInfo),
			typeof(DataSeriesInfo),
			typeof(Axis),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Gets or sets the <see cref="ActiveDataSeriesInfo"/> property. This dependency property
		/// indicates the activedataseriesinfo.
		/// </summary>
		[Description("ActiveDataSeriesInfo")]
		[Category("Common")]
		[System.ComponentModel.Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DataSeriesInfo ActiveDataSeriesInfo
		{
			// Defaults to null. The value is only stored on this class.
			get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
			set { SetValue(ActiveDataSeriesInfoProperty, value); }
		}
		#endregion

		#endregion

		#region Public Events / Properties

		/// <summary>
		/// Raised through the Raise helper for the CLR properties listed on the class, since they
		/// are not dependency properties.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Hand is used when the axis can be navigated and is not zoomed out. Arrow is used while
		/// zoomed out. See SetDefaultCursor.
		/// </summary>
		private readonly Cursor defaultCursor = Cursors.Hand;
		private readonly Cursor zoomedOutCursor = Cursors.Arrow;
		/// <summary>
		/// Static, so the custom grab cursor is loaded once for all axes.
		/// </summary>
		private static readonly Cursor grabCursor = CustomCursors.Grab;
		/// <summary>
		/// Loaded can fire again after the control is reattached to a tree. This flag makes
		/// OnLoaded run the first dimension pass only once, and later size updates come from
		/// OnSizeChanged.
		/// </summary>
		private bool firstShown = true;

		/// <summary>
		/// True once OnApplyTemplate has found the scale part.
		/// </summary>
		public bool IsValid => scale != null;

		#region DisplayedRange

		/// <summary>
		/// Returns Range.Empty before the template is applied. The setter uses the scale directly,
		/// so it needs the template in place.
		/// </summary>
		public Range<double> DisplayedRange
		{
			[DebuggerStepThrough]
			get { return scale == null ? Range<double>.Empty : scale.DisplayedRange; }
			[DebuggerStepThrough]
			set
			{
				// When Locked is set, the assignment is dropped without a notice and without an
				// exception.
				if (!Locked)
				{
					scale.DisplayedRange = value;
					// The handler added in OnApplyTemplate also raises this notice whenever the
					// scale reports a displayed-range change of its own.
					PropertyChanged.Raise(this, nameof(DisplayedRange));
				}
			}
		}

		#endregion
		#region AbsoluteRange

		public Range<double> AbsoluteRange
		{
			// Unlike DisplayedRange, this getter has no null guard, so reading it needs the
			// template applied. PreserveZoomRatio reads it only after OnAxisLengthPropertyChanged
			// has checked the scale.
			[DebuggerStepThrough]
			get { return scale.AbsoluteRange; }
			[DebuggerStepThrough]
			set
			{
				// Not gated by Locked. The absolute range can change even on a locked axis.
				scale.AbsoluteRange = value;
				PropertyChanged.Raise(this, nameof(AbsoluteRange));
			}
		}

		#endregion
		#region ActualRange

		/// <summary>
		/// Read-only view of the scale's range. PreserveZoomRatio copies it to restore the
		/// displayed range after a length change.
		/// </summary>
		public Range<double> ActualRange
		{
			[DebuggerStepThrough]
			get { return scale.ActualRange; }
		}

		#endregion
		#region ScaleOffset

		/// <summary>
		/// Measured in pixels along the axis: Pan adds pointer deltas to it, and Center adds a
		/// value difference converted to pixels.
		/// </summary>
		public double ScaleOffset
		{
			[DebuggerStepThrough]
			get { return scale.ScaleOffset; }
			[DebuggerStepThrough]
			set
			{
				// Same Locked gate as DisplayedRange. A rejected assignment raises no notice.
				if (!Locked)
				{
					scale.ScaleOffset = value;
					PropertyChanged.Raise(this, nameof(ScaleOffset));
				}
			}
		}
		#endregion

		/// <summary>
		/// Derived from Dock each time it is read. Top and Bottom give Horizontal, and Left and
		/// Right give Vertical.
		/// </summary>
		public Orientation Orientation
		{
			[DebuggerStepThrough]
			get
			{
				if (Dock == Dock.Bottom || Dock == Dock.Top)
					return Orientation.Horizontal;
				return Orientation.Vertical;
			}
		}

		/// <summary>
		/// Passthrough with no null guard, so it needs the template applied.
		/// </summary>
		public double PixelValue { [DebuggerStepThrough] get { return scale.PixelValue; } }

		/// <summary>
		/// Reports false before the template is applied, so SetDefaultCursor picks the hand cursor
		/// in that state.
		/// </summary>
		public bool IsZoomedOut => scale == null ? false : scale.IsZoomedOut;

		#region IsDefault

		internal bool IsDefault
		{
			[DebuggerStepThrough]
			get { return isDefault; }
			// Raises a notice on every assignment, even when the value doesn't change.
			[DebuggerStepThrough]
			set { isDefault = value; PropertyChanged.Raise(this, nameof(IsDefault)); }
		}
		#endregion

		#region DesiredWidth
		/// <summary>
		/// Returns 0 until the scale exists.
		/// </summary>
		internal double DesiredWidth => scale == null ? 0 : scale.DesiredWidth;
		#endregion

		#region ScaleOffsetChanged

		/// <summary>
		/// Occurs when the ScaleOffset property of a scale changes.
		/// </summary>
		public event RoutedEventHandler ScaleOffsetChanged
		{
			// The routed event is the one registered by Scale and shared through AddOwner, so
			// handlers attached to the Axis are keyed to the event the inner Scale raises.
			add { AddHandler(ScaleOffsetChangedEvent, value); }
			remove { RemoveHandler(ScaleOffsetChangedEvent, value); }
		}

		/// <summary>
		/// AddOwner reuses Scale's event identity instead of registering a new event.
		/// </summary>
		public static readonly RoutedEvent ScaleOffsetChangedEvent = Scale.ScaleOffsetChangedEvent.AddOwner(typeof(Axis));

		#endregion
		#region ZoomChanged

		/// <summary>
		/// Occurs when displayed zoom (range ratio) changed.
		/// </summary>
		public event RoutedEventHandler ZoomChanged
		{
			add { AddHandler(ZoomChangedEvent, value); }
			remove { RemoveHandler(ZoomChangedEvent, value); }
		}

		/// <summary>
		/// Shares Scale's zoom event identity in the same way.
		/// </summary>
		public static readonly RoutedEvent ZoomChangedEvent = Scale.ZoomChangedEvent.AddOwner(typeof(Axis));

		#endregion
		#region DisplayedRangeChanged

		public event RoutedEventHandler DisplayedRangeChanged
		{
			add { AddHandler(DisplayedRangeChangedEvent, value); }
			remove { RemoveHandler(DisplayedRangeChangedEvent, value); }
		}

		/// <summary>
		/// The constructor subscribes to this shared event to refresh the cursor whenever the
		/// displayed range changes.
		/// </summary>
		public static readonly RoutedEvent DisplayedRangeChangedEvent = Scale.DisplayedRangeChangedEvent.AddOwner(typeof(Axis));
		#endregion
		#region DesiredWidthChanged

		public event RoutedEventHandler DesiredWidthChanged
		{
			add { AddHandler(DesiredWidthChangedEvent, value); }
			remove { RemoveHandler(DesiredWidthChangedEvent, value); }
		}

		/// <summary>
		/// Shares Scale's desired-width event identity.
		/// </summary>
		public static readonly RoutedEvent DesiredWidthChangedEvent = Scale.DesiredWidthChangedEvent.AddOwner(typeof(Axis));
		#endregion

		#endregion

		#region Protected Event handlers

		/// <summary>
		/// Set to true by Pan, not by StartPanning. FinishPanning and CancelPanning clear it, and
		/// while it is true SetDefaultCursor leaves the cursor alone.
		/// </summary>
		private bool isPanning;
		/// <summary>
		/// The anchor point and the offset it had. Pan measures each move from this pair and moves
		/// it only when the scale ends with a different offset than requested.
		/// </summary>
		private Point panStartLocation;
		private double panStartScaleOffset;
		/// <summary>
		/// Null until OnApplyTemplate runs.
		/// </summary>
		private Scale scale;
		private bool isDefault;

		#endregion

		#region Public Methods

		/// <summary>
		/// The three conversions pass straight to the scale with no null guard, so callers need the
		/// template applied.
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

		#endregion

		#region Protected Methods

		private const double mouseZoomRatio = 1.25; // 25%
		private const double slowMouseZoomRatio = 1.05; // 5%

		/// <summary>
		/// Overriding the default style key makes WPF look up the theme style keyed to Axis. That
		/// style has to provide the template containing PART_Scale.
		/// </summary>
		static Axis()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(Axis),
				new FrameworkPropertyMetadata(
					typeof(Axis)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The direct cast throws if the named element isn't a Scale. The template has to
			// contain a Scale with exactly this name.
			scale = (Scale)Template.FindName(
				"PART_Scale",
				this);
			// Connects the scale's routed event to INotifyPropertyChanged, so bindings to
			// DisplayedRange refresh after zooms and pans made on the scale, not only after
			// assignments through this class's setter.
			scale.DisplayedRangeChanged +=
				(s, e) => PropertyChanged.Raise(this, nameof(DisplayedRange));
		}

		#endregion

		#region Constructor, Loaded event handler

		public Axis()
		{
			// The navigation mode is read once, at construction. The hand cursor is set only when
			// it isn't NoNavigation, but SetDefaultCursor later switches between hand and arrow
			// without checking the mode again.
			if (Chart.GetMouseNavigationMode(this) != MouseNavigationMode.NoNavigation)
			{
				Cursor = defaultCursor;
			}
			// Snapping to device pixels and rounding layout keeps thin tick and edge lines aligned
			// to whole pixels.
			SnapsToDevicePixels = true;
			UseLayoutRounding = true;
			Loaded += OnLoaded;
			// Size changes before Loaded are ignored in OnSizeChanged, because OnLoaded makes the
			// first dimension pass.
			SizeChanged += OnSizeChanged;
			DisplayedRangeChanged +=
				OnAxisDisplayedRangeChanged;
			// A double-click on the axis asks the chart to auto-scale the graph this axis
			// represents.
			MouseDoubleClick += Axis_MouseDoubleClick;
		}

		private void Axis_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Nothing happens if no graph is assigned or the graph has no parent chart. The graph
			// is identified to the chart by its GraphIndex.
			this.RepresentingGraph?.ParentChart?.OnAutoScale(this.RepresentingGraph.GraphIndex);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Only the first Loaded event copies the dimensions. Later Loaded events after
			// reattachment rely on SizeChanged.
			if (this.firstShown)
			{
				AcceptAxisDimensions();
				firstShown = false;
			}
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Skipped until Loaded, so a size change that arrives before the first Loaded event
			// doesn't queue a second, redundant pass.
			if (!IsLoaded)
				return;

			AcceptAxisDimensions();
		}

		/// <summary>
		/// Updates the axis dimensions as recalculated by the layout engine.
		/// </summary>
		private void AcceptAxisDimensions()
		{
			// If the template isn't applied yet, no work is queued. The next size change after the
			// template exists will run the update.
			if (scale == null)
				return;

			// Queued at DataBind priority rather than run inline. The size is read after the
			// current handler returns, ahead of Render-priority work.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Checked again because the queued callback runs later than the check above.
				if (scale == null)
					return;

				// The scale's width is measured across the axis and its length along it. A
				// Left-docked axis of 60×400 gets width 60 and length 400, and a Bottom axis of
				// 800×40 gets width 40 and length 800.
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
				// A zoomed-out axis passes ratio 0, and a zoomed-in one passes 1. Both are
				// anchored at DisplayedRange.Min with forceZoomOut set. The 0 case also goes
				// through Zoom's branch below 1e-10, which clears the graph's automatic Y scaling.
				double ratio = IsZoomedOut ? 0 : 1;
				Zoom(ratio, DisplayedRange.Min, true);
			}), DispatcherPriority.DataBind);
		}
		#endregion

		#region Saving and Restoring Zoom

		/// <summary>
		/// Runs after the axis length changes. With an empty absolute range it does nothing.
		/// Otherwise it either queues a full zoom-out or reassigns the current actual range as the
		/// displayed range.
		/// </summary>
		private void PreserveZoomRatio()
		{
			if (AbsoluteRange.IsEmpty)
				return;

			// A zoomed-out axis is zoomed out again for the new length. If the displayed range is
			// empty, control falls through to the ActualRange branch instead.
			if (IsZoomedOut)
			{
				if (!DisplayedRange.IsEmpty)
				{
					// Queued at DataBind priority like AcceptAxisDimensions. DisplayedRange.Min is
					// read when the callback runs, not now.
					Dispatcher.BeginInvoke(new Action(() =>
					{
						Zoom(ratio: 0, value: DisplayedRange.Min, forceZoomOut: true);
					}), DispatcherPriority.DataBind);
					return;
				}
			}

			if (!ActualRange.IsEmpty)
			{
				// The range is copied now, after the new length has been set, and assigned later.
				// A range change made in between is replaced by this copy.
				var myrange = ActualRange;
				// A thread-pool task awaits a dispatcher operation, so the assignment itself
				// always runs on the UI thread. Because it goes through the DisplayedRange setter,
				// a locked axis ignores it.
				Task.Run(async () =>
				{
					await Dispatcher.BeginInvoke(new Action(() =>
					{
						DisplayedRange = myrange;
					}));
				});
			}
		}

		#endregion

		#region Zooming and Panning

		/// <summary>
		/// Does nothing before the template is applied. A ratio below 1e-10, such as 0 or any
		/// negative value, is treated as a zoom-out and first clears the graph's automatic Y
		/// scaling. A ratio of 0.5 or even 1e-9 does not clear it.
		/// </summary>
		public void Zoom(double ratio, double value, bool forceZoomOut = false)
		{
			if (scale == null)
				return;

			if (ratio < 1e-10)
			{
				ClearAutoScaleY();
			}
			scale.Zoom(ratio, value, forceZoomOut);
		}

		private void ClearAutoScaleY()
		{
			// With no RepresentingGraph assigned, the null-conditional call makes this a no-op.
			RepresentingGraph?.ClearAutoScaleY();
		}

		/// <summary>
		/// This method is used when we need to force absolute and displayed range together at once 
		/// (i.e. without raising AbsoluteRange change event before temporarily assigned displayed range 
		/// is reset by this change event.
		/// </summary>
		public void SetRanges(Range<double> newAbsoluteRange, Range<double> newDisplayedRange)
		{
			// Passes both ranges to the scale in a single call, with no Locked check and no null
			// guard.
			scale.SetRanges(newAbsoluteRange, newDisplayedRange);
		}

		public double GetTickValue(TickSize tickSize)
		{
			// Returns 0 until the template is applied.
			if (scale == null)
				return 0;

			return scale.GetTickValue(tickSize);
		}

		public void SyncWith(Axis axis)
		{
			// Both this axis and the other one need their templates applied, since both scale
			// fields are used directly.
			scale.SyncWith(axis.scale);
		}

		#endregion

		#region Standard Panning and Zooming Handlers

		private void SetDefaultCursor()
		{
			// While a drag is in progress the current cursor is kept, so a range change during the
			// pan doesn't replace it.
			if (isPanning)
				return;
			// Chooses arrow when zoomed out and hand otherwise, whatever the navigation mode read
			// in the constructor.
			Cursor = IsZoomedOut ? zoomedOutCursor : defaultCursor;
		}

		private void OnAxisDisplayedRangeChanged(object sender, RoutedEventArgs e)
		{
			// Runs for every displayed-range change reaching the axis, including each step of a
			// pan or zoom.
			SetDefaultCursor();
		}

		#endregion

		#region "Outside access" methods for panning and zooming

		/// <summary>
		/// Must be called before the first Pan call. It stores the anchor and suppresses
		/// labelled-tick changes in the scale until FinishPanning or CancelPanning clears the flag.
		/// </summary>
		public void StartPanning(Point location)
		{
			if (scale == null)
				return;
			panStartLocation = location;
			panStartScaleOffset = scale.ScaleOffset;

			scale.SuppressLabelledTickChange = true;
		}

		/// <summary>
		/// The offset is always computed from the anchor, not from the previous move, so small
		/// per-move errors don't build up. Sets isPanning even when the move turns out to be zero.
		/// </summary>
		public void Pan(Point location, bool snapToLabelledTick, bool forcePan = false)
		{
			if (scale == null)
				return;

			isPanning = true;

			double delta;
			// For horizontal axes, dragging 30 pixels right gives delta -30. For vertical axes,
			// dragging 30 pixels down gives delta +30.
			if (Dock == Dock.Top || Dock == Dock.Bottom)
				delta = panStartLocation.X - location.X;
			else
				delta = location.Y - panStartLocation.Y;

			// A zero move normally changes nothing. CancelPanning passes forcePan because panning
			// back to the anchor always produces delta 0.
			if (delta == 0 && !forcePan)
				return;

			// Uses the scale's own right-to-left flag to reverse the drag direction.
			if (scale.IsRightToLeft)
				delta = -delta;

			double tmpScaleOffset = panStartScaleOffset + delta;

			if (!snapToLabelledTick)
			{
				// A free pan hands the exact pixel offset to the scale.
				scale.ScaleOffset = tmpScaleOffset;

			}
			else
			{
				TickInfo smallestTick = scale.GetSmallestLabelledTick();
				// Without a labelled tick, pixelsPerTick is 0. No rounding is done and
				// SetScaleOffset receives 0.
				double pixelsPerTick = smallestTick == null ? 0 : smallestTick.Width;
				if (pixelsPerTick != 0)
				{
					// Rounds the offset to a whole number of tick widths. With width 40, an offset
					// of 137 gives 3.425, rounds to 3, and becomes 120. Math.Round rounds halves
					// to even, so 100/40 = 2.5 becomes 2, giving 80.
					tmpScaleOffset = Math.Round(tmpScaleOffset / pixelsPerTick) * pixelsPerTick;
				}
				scale.SetScaleOffset(tmpScaleOffset, pixelsPerTick);
			}

			// If the scale ends with a different offset than requested, for example after snapping
			// or when its range limits it, the anchor moves to this point and the resulting
			// offset. Further dragging then continues from there without first having to use up
			// the pointer travel that had no effect.
			if (scale.ScaleOffset != tmpScaleOffset)
			{
				panStartLocation = location;
				panStartScaleOffset = scale.ScaleOffset;
			}
		}

		/// <summary>
		/// Leaves the current offset as it is and only clears the drag state. Within this class the
		/// cursor is reset by SetDefaultCursor, which runs on the next displayed-range change.
		/// </summary>
		public void FinishPanning()
		{
			if (scale == null)
				return;
			isPanning = false;
			scale.SuppressLabelledTickChange = false;
		}

		public void CancelPanning()
		{
			// Has no effect unless a Pan call has set isPanning since the drag started.
			if (!isPanning || scale == null)
				return;

			isPanning = false;
			// Panning to the anchor point forces the offset back to the one stored with the
			// anchor. That is the StartPanning offset, unless Pan re-anchored after the scale
			// adjusted the offset.
			Pan(panStartLocation, false, true);
			scale.SuppressLabelledTickChange = false;
		}

		/// <summary>
		/// Zooms around a screen point with forceZoomOut false. Unlike the value-based overload, it
		/// never clears the graph's automatic Y scaling.
		/// </summary>
		public void Zoom(double ratio, Point physicalLocation)
		{
			if (scale == null)
				return;
			scale.Zoom(ratio, physicalLocation, false);
		}


		/// <summary>
		/// Shifts the view so the value under the point moves to the middle of the displayed range.
		/// It has no null guard, so it needs the template applied.
		/// </summary>
		public void Center(Point point)
		{
			double value = PhysicalPointToValue(point);
			// The value is capped to the absolute range first, so a point beyond the data pulls
			// the view only as far as the range edge.
			value = AbsoluteRange.Cap(value);
			double visibleCenter = 0.5 * (DisplayedRange.Max + DisplayedRange.Min);

			double dif = value - visibleCenter;
			// Converts the value difference into pixels using the control's size minus one along
			// the axis. With DisplayedRange 0..100, a point value of 80 (difference 30), and
			// ActualWidth 401, the offset grows by round(30 × 400 / 100) = 120.
			double length = Orientation == Orientation.Horizontal ? ActualWidth - 1 : ActualHeight - 1;
			double range = DisplayedRange.Width;
			// Assigns through the ScaleOffset setter, so a locked axis ignores the change.
			ScaleOffset += Math.Round(dif * length / range);
		}

		#endregion

	}
}
