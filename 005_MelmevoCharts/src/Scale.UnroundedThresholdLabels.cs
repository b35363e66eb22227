/*
 * A WPF element that draws a chart or timeline axis: an edge line, ticks of several sizes, value
 * labels, and extra labels for the active series' min/max and for threshold lines, which may be
 * clickable images. The value under a local position is (scaleOffset + position) * pixelValue, so
 * the pair pixelValue and scaleOffset fixes the whole mapping. Range setters, Zoom,
 * SetScaleOffset, SetRanges and SyncWith recompute tick widths and labels, mainly through
 * ComputeZoomToRange or ComputeZoomAroundPosition. Those try zoom stages and skip counts until
 * labels stop overlapping, then call Render, which merges requests into one dispatcher draw.
 * Callers snapshot offset and pixel value with SaveRangeEventsData before a change, and
 * RaiseRangeEvents compares against that snapshot to choose which routed events to raise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.DataTypes;
using Melmevo.DataTypes.UI;
using Melmevo.DataTypes.Win;
using Melmevo.Core.Win;
using System.ComponentModel;
using System.Collections;
using Melmevo.WPF.Controls;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;

namespace Melmevo.Charts
{
	internal partial class Scale : FrameworkElement
	{
		/// <summary>
		/// Mantissa steps used by RoundMantissa when rounding up. Index i % 3 picks the step and i
		/// / 3 adds whole powers of ten, so i = 0, 1, 2, 3, 4 gives 2, 5, 10, 20, 50 times the
		/// power of ten.
		/// </summary>
		private static readonly double[] roundUpValues = new double[] { 2, 5, 10 };

		/// <summary>
		/// Mantissa steps for rounding down. RoundMantissa divides by a further power of ten for
		/// every third step, using truncating integer division of -i by 3.
		/// </summary>
		private static readonly double[] roundDownValues = new double[] { 5, 2, 1 };

		/// <summary>
		/// Most visual properties share OnGraphicsPropertyChanged, which rebuilds tick definitions
		/// and zoom stages, schedules a render and raises the range events. A change to any of them
		/// therefore also resets the zoom stage.
		/// </summary>
		public static readonly DependencyProperty DockProperty = DependencyProperty.Register("Dock", typeof (Dock), typeof (Scale), new FrameworkPropertyMetadata(Dock.Top, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty IsRightToLeftProperty = DependencyProperty.Register("IsRightToLeft", typeof (bool), typeof (Scale), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof (double), typeof (Scale), new FrameworkPropertyMetadata(double.MaxValue, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty LabelAlignmentProperty = DependencyProperty.Register("LabelAlignment", typeof (AlignmentX), typeof (Scale), new FrameworkPropertyMetadata(AlignmentX.Center, FrameworkPropertyMetadataOptions.None, OnLabelAlignmentPropertyChanged));

		public static readonly DependencyProperty SameLevelLabelsProperty = DependencyProperty.Register("SameLevelLabels", typeof (bool), typeof (Scale), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		/// <summary>
		/// With the default AlwaysHorizontal, docking Left or Right makes labels perpendicular to
		/// the axis (see UpdateGraphicsSettings).
		/// </summary>
		public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register("LabelOrientation", typeof (LabelOrientationMode), typeof (Scale), new FrameworkPropertyMetadata(LabelOrientationMode.AlwaysHorizontal, FrameworkPropertyMetadataOptions.None, OnLabelOrientationPropertyChanged));

		public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof (Thickness), typeof (Scale), new FrameworkPropertyMetadata(new Thickness(5, 3, 5, 2), FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty LabelModeProperty = DependencyProperty.Register("LabelMode", typeof (LabelMode), typeof (Scale), new FrameworkPropertyMetadata(LabelMode.Global, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		/// <summary>
		/// GetLabels passes this format to every tick label it creates. Threshold and min/max
		/// labels use their own formats instead.
		/// </summary>
		public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof (string), typeof (Scale), new FrameworkPropertyMetadata("g", FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof (Brush), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		/// <summary>
		/// This property has its own callback, which only moves the ListChanged subscription. Edits
		/// to the list then reach OnThresholdLinesListChanged.
		/// </summary>
		public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register("ThresholdLines", typeof (BindingList<ThresholdLine>), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnThresholdLinesPropertyChanged));

		public static readonly DependencyProperty EdgePenProperty = DependencyProperty.Register("EdgePen", typeof (Pen), typeof (Scale), new FrameworkPropertyMetadata(new Pen(SystemColors.ControlDarkBrush, 2), FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MinTickWidthProperty = DependencyProperty.Register("MinTickWidth", typeof (double), typeof (Scale), new FrameworkPropertyMetadata(4.0, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MinorTickProperty = DependencyProperty.Register("MinorTick", typeof (Tick), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MediumTickProperty = DependencyProperty.Register("MediumTick", typeof (Tick), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MajorTickProperty = DependencyProperty.Register("MajorTick", typeof (Tick), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty MilestoneTickProperty = DependencyProperty.Register("MilestoneTick", typeof (Tick), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register("TickBrush", typeof (Brush), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty ScalingModeProperty = DependencyProperty.Register("ScalingMode", typeof (ScalingMode), typeof (Scale), new FrameworkPropertyMetadata(ScalingMode.Automatic, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		public static readonly DependencyProperty AxisModeProperty = DependencyProperty.Register("AxisMode", typeof (AxisMode), typeof (Scale), new FrameworkPropertyMetadata(AxisMode.Decimal, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));

		/// <summary>
		/// Locked has no change callback. The DisplayedRange setter, Zoom, SetScaleOffset and
		/// SetRanges read it and return early when it is true.
		/// </summary>
		public static readonly DependencyProperty LockedProperty = DependencyProperty.Register("Locked", typeof (bool), typeof (Scale), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

		public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register("ActiveDataSeriesInfo", typeof (DataSeriesInfo), typeof (Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnActiveDataSeriesInfoPropertyChanged));

		/// <summary>
		/// All four routed events bubble and carry no data beyond the event identity. Handlers read
		/// the new state back from the scale.
		/// </summary>
		public static readonly RoutedEvent ScaleOffsetChangedEvent = EventManager.RegisterRoutedEvent("ScaleOffsetChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (Scale));

		public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (Scale));

		public static readonly RoutedEvent DisplayedRangeChangedEvent = EventManager.RegisterRoutedEvent("DisplayedRangeChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (Scale));

		public static readonly RoutedEvent DesiredWidthChangedEvent = EventManager.RegisterRoutedEvent("DesiredWidthChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (Scale));

		/// <summary>
		/// Holds only scaleVisual. VisualChildrenCount and GetVisualChild expose it so WPF renders
		/// it as this element's child.
		/// </summary>
		private readonly VisualCollection visuals;

		/// <summary>
		/// DrawScale reopens this visual for every draw, replacing its previous content. Its
		/// ContentBounds supply DesiredWidth.
		/// </summary>
		private readonly DrawingVisual scaleVisual = new DrawingVisual();

		/// <summary>
		/// One entry per TickSize, filled with null by the constructor and replaced in
		/// UpdateGraphicsSettings. Drawing code indexes it by the sizes found in tickInfos.
		/// </summary>
		private readonly Dictionary<TickSize, TickDefinition> tickDefinitions = new Dictionary<TickSize, TickDefinition>(Enum.GetValues(typeof (TickSize)).Length);

		/// <summary>
		/// Guards suppressRenderCount and needRender, which SuspendRendering, ResumeRendering,
		/// Render and RenderOnUIThread all touch.
		/// </summary>
		private readonly SyncLock scaleRenderingLock = new SyncLock("SuspendScaleRenderingLock", 5000);

		/// <summary>
		/// For each tick size, its spacing in pixels and the value one spacing spans. An infinite
		/// width marks a size the current zoom stage does not show.
		/// </summary>
		private Dictionary<TickSize, TickInfo> tickInfos;

		/// <summary>
		/// Tick labels from the last computation, redrawn by DrawLabels until a range or zoom
		/// change replaces them.
		/// </summary>
		private IEnumerable<LabelInfo> labelInfos;

		/// <summary>
		/// Smallest tick size that carried labels in the last ComputeZoomAroundPosition.
		/// CreateLabels receives it so that SuppressLabelledTickChange can keep labelling on that
		/// size.
		/// </summary>
		private TickSize lastMinLabelledTickSize;

		private bool suppressLabelledTickChange;

		/// <summary>
		/// Nesting depth of SuspendRendering calls. Render only marks needRender while it is
		/// positive.
		/// </summary>
		private int suppressRenderCount;

		/// <summary>
		/// True from the moment a draw is queued or requested during suspension until
		/// RenderOnUIThread runs. This keeps repeated Render calls from queuing more than one draw.
		/// </summary>
		private bool needRender;

		/// <summary>
		/// Tallest tick of any size. Labels sit above it when SameLevelLabels is set.
		/// </summary>
		private double maxTickHeight;

		/// <summary>
		/// Tallest tick whose size shows no label. Left- or right-aligned labels are stacked above
		/// it.
		/// </summary>
		private double maxUnlabelledTickHeight;

		/// <summary>
		/// True when horizontal text is drawn on a vertical axis. Text height then replaces text
		/// width as the label's extent along the axis.
		/// </summary>
		private bool perpendicularLabels;

		/// <summary>
		/// Smallest tick size with a finite width. DrawTicks steps along the axis by its width.
		/// </summary>
		private TickInfo baseTick;

		/// <summary>
		/// Value units per pixel. For example, 0.5 means two pixels per unit, and every
		/// value/position conversion divides or multiplies by it.
		/// </summary>
		private double pixelValue;

		/// <summary>
		/// The pixel value last requested, before snapping to a zoom stage. Zoom divides this
		/// rather than the snapped pixelValue, so successive zoom steps build on the request and
		/// are not drift-prone snapped results.
		/// </summary>
		private double nominalPixelValue;

		private double scaleLength;

		private double scaleWidth;

		/// <summary>
		/// Pixel distance from value zero to local position 0. With pixelValue 2 and offset 50, the
		/// scale starts at value 100.
		/// </summary>
		private double scaleOffset;

		/// <summary>
		/// The range the scale is asked to show, replaced by the range actually reached after ticks
		/// snap to a zoom stage.
		/// </summary>
		private Melmevo.DataTypes.Range<double> displayedRange;

		private Melmevo.DataTypes.Range<double> nominalDisplayedRange;

		/// <summary>
		/// Outer bounds the scale may pan or zoom to. LimitScaleOffset and LimitPixelValue clamp
		/// against it.
		/// </summary>
		private Melmevo.DataTypes.Range<double> absoluteRange;

		/// <summary>
		/// Values at local positions 0 and ScaleLength - 1, recomputed after every zoom or range
		/// change.
		/// </summary>
		private Melmevo.DataTypes.Range<double> actualRange;

		/// <summary>
		/// Reentrancy guard. Raising events from inside the DisplayedRange setter may lead a
		/// handler to set the range again, and this guard turns that call into a no-op.
		/// </summary>
		private bool settingDisplayedRange;

		/// <summary>
		/// Reentrancy guard for the AbsoluteRange setter, for the same reason.
		/// </summary>
		private bool settingAbsoluteRange;

		private ZoomStage zoomStage;

		/// <summary>
		/// Width in pixels of the base tick in Manual scaling mode.
		/// </summary>
		private double manualTickWidth = 3;

		/// <summary>
		/// Nominal tick values passed to the ZoomStage built in Manual mode.
		/// </summary>
		private double[] manualTickValues = new double[] { 1, 5, 10, 100 };

		/// <summary>
		/// Rebuilt by UpdateGraphicsSettings for the current AxisMode. FindZoomStage searches it in
		/// order, and DetectLabelOverlapping moves to the next index when labels collide.
		/// </summary>
		private readonly List<ZoomStage> zoomStages = new List<ZoomStage>(111);

		private double oldScaleOffset;

		private double oldPixelValue;

		/// <summary>
		/// Largest thickness MeasureOverride has reported so far. The reported thickness never
		/// shrinks below it.
		/// </summary>
		private double maxLocalWidthSoFar;

		/// <summary>
		/// Whether the pointer was over a clickable image at the last mouse event, so leaving one
		/// triggers a single redraw.
		/// </summary>
		private bool overClickableImage = false;

        /// <summary>
        /// Id of the threshold label whose icon is currently pulsing, or null. Setting it to null
        /// or to another id ends the loop in AnimateIcon.
        /// </summary>
        private string animatedLabelId = null;

        /// <summary>
        /// Current phase of the pulse, toggled every 500 ms. DrawLabel and
        /// ComputeHorizontalLabelPosition turn it into a size flag for the image rectangle.
        /// </summary>
        private bool animatedLabelSizeBig = false;

        /// <summary>
        /// Image labels drawn in the last pass. DrawLabels resets it to null and DrawLabel refills
        /// it, so hit tests always match what is on screen.
        /// </summary>
        private List<LabelInfo> clickables;

		/// <summary>
		/// Registers the single drawing visual and seeds tickDefinitions with every TickSize key.
		/// The mouse handlers only act once a draw has filled clickables.
		/// </summary>
		public Scale()
		{
			visuals = new VisualCollection(this);
			visuals.Add(scaleVisual);

			// Layout rounding and pixel snapping work together with the half-pixel offsets in
			// LocalToPhysicalPoint to keep one-pixel ticks crisp.
			SnapsToDevicePixels = true;
			UseLayoutRounding = true;

			foreach (TickSize tickSize in TickSizes)
				tickDefinitions.Add(tickSize, null);

            PreviewMouseMove += Scale_PreviewMouseMove;

            MouseLeave += Scale_MouseLeave;

            PreviewMouseLeftButtonDown += Scale_PreviewMouseLeftButtonDown;
		}

        private void Scale_MouseLeave(object sender, MouseEventArgs e)
        {
            DoMouseMoveEffectOnClickableImages();
        }

        private void Scale_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMoveEffectOnClickableImages();
        }

        /// <summary>
        /// While the pointer is over any clickable image, this shows the hand cursor and redraws on
        /// every move. Once the pointer leaves all images, it redraws one last time.
        /// </summary>
        private void DoMouseMoveEffectOnClickableImages()
        {
            if (clickables != null)
            {
                if (clickables.Any(c => c.IsMouseOver(this)))
                {
                    this.Cursor = System.Windows.Input.Cursors.Hand;
                    overClickableImage = true;
                    DrawScale();
                }
                else
                {
                    if (overClickableImage)
                    {
                        overClickableImage = false;
                        DrawScale();
                    }
                }
            }
        }

        /// <summary>
        /// Each clickable image under the pointer that has a callback starts its own AnimateIcon
        /// call with the label's id.
        /// </summary>
        private void Scale_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (clickables != null)
            {
                var position = e.GetPosition(this);
 
               
                foreach (var labelInfo in clickables)
                {
                    if (labelInfo.IsMouseOver(this) && labelInfo.ImageClickCallBack != null)
                    {
                        var id = labelInfo.Id;
                        var args = new ThresholdLineIconClickedEventArgs(id);
                        AnimateIcon(args, labelInfo.ImageClickCallBack);
 
                    }
                }

            }
        }

        /// <summary>
        /// A second click on the icon that is already pulsing is ignored. A click on another icon
        /// first clears the current id, so that loop ends. The 600 ms wait is longer than the
        /// loop's 500 ms sleep, so the old loop can see the change before the new id is set.
        /// </summary>
        private async void AnimateIcon(ThresholdLineIconClickedEventArgs args, Action<ThresholdLineIconClickedEventArgs> callback)
        {
            if (animatedLabelId != null)
            {
                if (animatedLabelId == args.EventMarkerId)
                {
 
                    return;
                }

               
                animatedLabelId = null;
                await Task.Delay(600);
            }
            animatedLabelId = args.EventMarkerId;

            // Not awaited: the click callback runs on the thread pool alongside the pulse loop.
            // When it returns while its id is still current, it clears the id and so ends the
            // pulse.
            Task.Run(() =>
            {
                callback(args);
                if (animatedLabelId == args.EventMarkerId)
                {
                    animatedLabelId = null;
                }
            });

            // Toggles the icon size every 500 ms until the id is cleared or replaced, then redraws
            // once at normal size. DrawScale is marshalled to the dispatcher because it touches the
            // visual.
            await Task.Run(() =>
            {
                while(animatedLabelId != null && animatedLabelId == args.EventMarkerId)
                {
                    animatedLabelSizeBig = !animatedLabelSizeBig;
                    Helper.ApplicationCurrentDispatcher.Invoke(() => DrawScale());
                    Thread.Sleep(500);
                }
                // Leaves the icon at its normal size after the loop exits.
                animatedLabelSizeBig = false;
                Helper.ApplicationCurrentDispatcher.Invoke(() => DrawScale());
            });

        }


		/// <summary>
		///     Dock position deciding on which side the scale will be drawn. Setting dock to
		///     Left draws the scale on the right edge.
		/// </summary>
		[Description("Dock position deciding on which side the scale will be drawn. Setting dock to Left draws the scale on the right edge.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Dock Dock
		{
			get { return (Dock) GetValue(DockProperty); }

			set { SetValue(DockProperty, value); }
		}

		/// <summary>
		/// True to draw the scale in the opposite direction (right to left, top to bottom).
		/// </summary>
		[Description("True to draw the scale in the opposite direction (right to left, top to bottom).")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool IsRightToLeft
		{
			get { return (bool) GetValue(IsRightToLeftProperty); }

			set { SetValue(IsRightToLeftProperty, value); }
		}

		/// <summary>
		///Maximum allowed scale length (in pixels) which is going to be used in AutomaticWithResizing scaling mode.
		/// </summary>
		[Description("Maximum allowed scale length (in pixels) which is going to be used in AutomaticWithResizing scaling mode.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double MaxLength
		{
			get { return (double) GetValue(MaxLengthProperty); }

			set { SetValue(MaxLengthProperty, value); }
		}

		/// <summary>
		///     Label alignment relative to the tick. Setting this property to a value different than <c>Center</c> forces
		///     <see cref="LabelOrientation" /> to be <c>AlongAxis</c>
		/// </summary>
		[Description("Label alignment relative to the tick. Setting this property to a value different than Center forces LabelOrientation to be AlongScale.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AlignmentX LabelAlignment
		{
			get { return (AlignmentX) GetValue(LabelAlignmentProperty); }

			set { SetValue(LabelAlignmentProperty, value); }
		}

		/// <summary>
		/// True to draw all tick labels at the same level independently from varying tick heights.
		/// </summary>
		[Description("True to draw all tick labels at the same level independently from varying tick heights.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool SameLevelLabels
		{
			get { return (bool) GetValue(SameLevelLabelsProperty); }

			set { SetValue(SameLevelLabelsProperty, value); }
		}

		/// <summary>
		///     Label orientation mode. Setting this property to <c>AlwaysHorizontal</c> forces
		///     label alignment to be <c>Center</c>
		/// </summary>
		[Description("Label orientation mode. Since vertical labels must always be centred, setting this property to a value different than AlongAxis forces label alignment to be Center.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public LabelOrientationMode LabelOrientation
		{
			get { return (LabelOrientationMode) GetValue(LabelOrientationProperty); }

			set { SetValue(LabelOrientationProperty, value); }
		}

		/// <summary>
		///     The label margin in local coordinate system: Bottom is towards
		///     the ticks; Left is towards scale origin.
		/// </summary>
		[Description("The label margin in local coordinate system: Bottom is towards the ticks; Left is towards scale origin.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Thickness LabelMargin
		{
			get { return (Thickness) GetValue(LabelMarginProperty); }

			set { SetValue(LabelMarginProperty, value); }
		}

		/// <summary>
		///     Label mode: Local for values like 1s, 2m, 3h (mainly timelines); Global for values
		///     like 834.15, 11.7 (mainly charts)
		/// </summary>
		[Description("Label mode: Local for values like 1s, 2m, 3h (mainly timelines); Global for values like 834.15, 11.7 (mainly charts).")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public LabelMode LabelMode
		{
			get { return (LabelMode) GetValue(LabelModeProperty); }

			set { SetValue(LabelModeProperty, value); }
		}

		/// <summary>
		/// Format string used for displaying values in labels
		/// </summary>
		[Description("Format string used for displaying values in labels")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LabelFormat
		{
			get { return (string) GetValue(LabelFormatProperty); }

			set { SetValue(LabelFormatProperty, value); }
		}

		/// <summary>
		///     Brush used for painting tick labels. If the brush is null, label brushes defined
		///     for individual tick types are used.  The default value is null.
		/// </summary>
		[Description("Brush used for painting tick labels. If the brush is null, label brushes defined for individual tick types are used.  The default value is null.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Brush LabelForeground
		{
			get { return (Brush) GetValue(LabelForegroundProperty); }

			set { SetValue(LabelForegroundProperty, value); }
		}

		/// <summary>
		///List of definitions of threshold lines
		/// </summary>
		[Description("List of definitions of threshold lines")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public BindingList<ThresholdLine> ThresholdLines
		{
			get { return (BindingList<ThresholdLine>) GetValue(ThresholdLinesProperty); }

			set { SetValue(ThresholdLinesProperty, value); }
		}

		/// <summary>
		/// WeakEventManager is used so the subscription does not keep this scale alive through the
		/// list. The handler is removed from the old list before it is added to the new one, so a
		/// scale never listens to two lists.
		/// </summary>
		private static void OnThresholdLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var scale = dependencyObject as Scale;
			if (scale == null) return;

			var oldBindingList = e.OldValue as BindingList<ThresholdLine>;
			if (oldBindingList != null)
			{
				WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldBindingList, "ListChanged", scale.OnThresholdLinesListChanged);
			}
			
			var newBindingList = e.NewValue as BindingList<ThresholdLine>;
			if (newBindingList != null)
			{
				WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newBindingList, "ListChanged", scale.OnThresholdLinesListChanged);
			}
		}

		/// <summary>
		/// Threshold labels are rebuilt from the list on every draw in CreateThresholdLineLabels,
		/// so a render is enough to reflect any list change.
		/// </summary>
		private void OnThresholdLinesListChanged(object sender, ListChangedEventArgs e)
		{
			Render();
		}

		/// <summary>
		///     Pen used for drawing the bottom edge of the scale
		/// </summary>
		[Description("Pen used for drawing the bottom edge of the scale")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Pen EdgePen
		{
			get { return (Pen) GetValue(EdgePenProperty); }

			set { SetValue(EdgePenProperty, value); }
		}

		/// <summary>
		/// Minimum allowed width of a minor tick (the distance between minor ticks).
		/// </summary>
		[Description("Minimum allowed width of a minor tick (the distance between minor ticks).")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public double MinTickWidth
		{
			get { return (double) GetValue(MinTickWidthProperty); }

			set { SetValue(MinTickWidthProperty, value); }
		}

		/// <summary>
		/// Visual definition of a minor tick
		/// </summary>
		[Description("Visual definition of a minor tick")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MinorTick
		{
			get { return (Tick) GetValue(MinorTickProperty); }

			set { SetValue(MinorTickProperty, value); }
		}

		/// <summary>
		/// Visual definition of a medium tick.
		/// </summary>
		[Description("Visual definition of a medium tick.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MediumTick
		{
			get { return (Tick) GetValue(MediumTickProperty); }

			set { SetValue(MediumTickProperty, value); }
		}

		/// <summary>
		/// Visual definition of a major tick.
		/// </summary>
		[Description("Visual definition of a major tick.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MajorTick
		{
			get { return (Tick) GetValue(MajorTickProperty); }

			set { SetValue(MajorTickProperty, value); }
		}

		/// <summary>
		/// Visual definition of a milestone tick.
		/// </summary>
		[Description("Visual definition of a milestone tick.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Tick MilestoneTick
		{
			get { return (Tick) GetValue(MilestoneTickProperty); }

			set { SetValue(MilestoneTickProperty, value); }
		}

		/// <summary>
		/// Brush used for painting all ticks on this scale. If the brush is null, Pens defined for
		/// individual tick types are used.  The default value is null.
		/// </summary>
		[Description("Brush used for painting all ticks on this scale. If the brush is null, Pens defined for individual tick types are used.  The default value is null.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Brush TickBrush
		{
			get { return (Brush) GetValue(TickBrushProperty); }

			set { SetValue(TickBrushProperty, value); }
		}

		/// <summary>
		/// Scaling mode (the way the ticks are calculated for the displayed range).
		/// </summary>
		[Description("Scaling mode (the way the ticks are calculated for the displayed range).")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ScalingMode ScalingMode
		{
			get { return (ScalingMode) GetValue(ScalingModeProperty); }

			set { SetValue(ScalingModeProperty, value); }
		}

		/// <summary>
		/// Axis mode: decimal, time, etc.
		/// </summary>
		[Description("Axis mode: decimal, time, etc.")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public AxisMode AxisMode
		{
			get { return (AxisMode) GetValue(AxisModeProperty); }

			set { SetValue(AxisModeProperty, value); }
		}

		/// <summary>
		/// True to lock the scale against zooming and panning
		/// </summary>
		[Description("True to lock the scale against zooming and panning")]
		[Category("Common")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Locked
		{
			get { return (bool) GetValue(LockedProperty); }

			set { SetValue(LockedProperty, value); }
		}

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

		/// <summary>
		/// Moves the weak PropertyChanged subscription to the new series and renders at once,
		/// because min/max labels depend on the active series.
		/// </summary>
		private static void OnActiveDataSeriesInfoPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var scale = dependencyObject as Scale;
			if (scale == null) return;

			var oldDataSeriesInfo = e.OldValue as DataSeriesInfo;
			if (oldDataSeriesInfo != null)
			{
				WeakEventManager<DataSeriesInfo, PropertyChangedEventArgs>.RemoveHandler(oldDataSeriesInfo, "PropertyChanged", scale.OnActiveDataSeriesInfoObjectPropertyChanged);
			}
			var newDataSeriesInfo = e.NewValue as DataSeriesInfo;
			if (newDataSeriesInfo != null)
			{
				WeakEventManager<DataSeriesInfo, PropertyChangedEventArgs>.AddHandler(newDataSeriesInfo, "PropertyChanged", scale.OnActiveDataSeriesInfoObjectPropertyChanged);
			}
			scale.Render();
		}

		private void OnActiveDataSeriesInfoObjectPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			Render();
		}

		/// <summary>
		/// Any alignment other than Center forces AlongAxis orientation. That nested set runs the
		/// orientation callback, which leaves the alignment alone because the orientation is no
		/// longer AlwaysHorizontal. One alignment change can therefore run
		/// OnGraphicsPropertyChanged twice.
		/// </summary>
		private static void OnLabelAlignmentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var scale = dependencyObject as Scale;
			if (scale == null) return;

			var alignment = (AlignmentX) e.NewValue;
			if (alignment != AlignmentX.Center)
				scale.LabelOrientation = LabelOrientationMode.AlongAxis;

			OnGraphicsPropertyChanged(dependencyObject, e);
		}

		/// <summary>
		/// AlwaysHorizontal resets alignment to Center. The alignment callback that follows leaves
		/// the orientation alone because Center is exempt.
		/// </summary>
		private static void OnLabelOrientationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var scale = dependencyObject as Scale;
			if (scale == null) return;

			var orientation = (LabelOrientationMode) e.NewValue;
			if (scale.LabelOrientation == LabelOrientationMode.AlwaysHorizontal)
				scale.LabelAlignment = AlignmentX.Center;

			OnGraphicsPropertyChanged(dependencyObject, e);
		}

		/// <summary>
		/// The order matters. The snapshot must come before UpdateGraphicsSettings, which may
		/// change the offset and pixel value, so that RaiseRangeEvents can detect the change.
		/// DesiredWidthChanged is raised here on every change, while RenderOnUIThread raises it
		/// again only when the drawn thickness differs from ScaleWidth.
		/// </summary>
		private static void OnGraphicsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			var scale = dependencyObject as Scale;
			if (scale == null) return;

			scale.SaveRangeEventsData();

			scale.UpdateGraphicsSettings();
			scale.Render();

			scale.RaiseRangeEvents();
			scale.RaiseDesiredWidthChangedEvent();
		}

		/// <summary>
		/// Refreshes everything derived from the visual properties: label orientation, per-size
		/// tick definitions with brush overrides, tick heights, and the zoom stage list. Once
		/// loaded, it also recomputes the zoom for the current range.
		/// </summary>
		private void UpdateGraphicsSettings()
		{
			perpendicularLabels =
				LabelOrientation == LabelOrientationMode.AlwaysHorizontal
				&&
				(Dock == Dock.Left || Dock == Dock.Right);

			tickDefinitions[TickSize.Minor] = new TickDefinition(TickSize.Minor, MinorTick, this);
			tickDefinitions[TickSize.Medium] = new TickDefinition(TickSize.Medium, MediumTick, this);
			tickDefinitions[TickSize.Major] = new TickDefinition(TickSize.Major, MajorTick, this);
			tickDefinitions[TickSize.Milestone] = new TickDefinition(TickSize.Milestone, MilestoneTick, this);

			// A TickBrush overrides every tick size. Each pen is cloned before its brush is
			// replaced, so the pen held by the Tick object is left unchanged. The clone is then
			// frozen.
			if (TickBrush != null)
			{
				if (!TickBrush.IsFrozen)
					TickBrush.Freeze();

				foreach (TickDefinition tickDefinition in tickDefinitions.Values)
				{
					tickDefinition.TickPen = tickDefinition.TickPen.Clone();
					tickDefinition.TickPen.Brush = TickBrush;
					tickDefinition.TickPen.Freeze();
				}
			}

			if (LabelForeground != null)
			{
				if (!LabelForeground.IsFrozen)
					LabelForeground.Freeze();

				foreach (TickDefinition tickDefinition in tickDefinitions.Values)
				{
					tickDefinition.LabelForeground = LabelForeground.Clone();
					tickDefinition.LabelForeground.Freeze();
				}
			}

			// Heights are recomputed from scratch because a Tick definition may have been replaced
			// or removed.
			maxTickHeight = 0;
			maxUnlabelledTickHeight = 0;

			foreach (TickDefinition tickDefinition in tickDefinitions.Values)
			{
				if (tickDefinition.TickHeight > maxTickHeight)
					maxTickHeight = tickDefinition.TickHeight;
				if (!tickDefinition.IsLabelVisible && tickDefinition.TickHeight > maxUnlabelledTickHeight)
					maxUnlabelledTickHeight = tickDefinition.TickHeight;
			}

			// Only decimal and time axes have stage tables. The stage is reset to the first entry,
			// and ComputeZoomAroundPosition chooses the real one.
			zoomStages.Clear();
			if (AxisMode == AxisMode.Decimal)
				zoomStages.AddRange(ZoomStage.GetDecimalZoomStages(MinTickWidth));
			else if (AxisMode == AxisMode.Time)
				zoomStages.AddRange(ZoomStage.GetTimeZoomStages(MinTickWidth));

			zoomStage = zoomStages[0];

			if (IsLoaded)
			{
				// The length is reduced by one because positions run from 0 to ScaleLength - 1.
				// For example, 0..100 on a 101-pixel scale gives 1 unit per pixel.
				pixelValue = DisplayedRange.Width / Math.Abs(ScaleLength - 1.0);
				// Zooming around local position 0 at DisplayedRange.Min keeps the start of the
				// range fixed while the stage and pixel value are re-chosen.
				tickInfos = ComputeZoomAroundPosition(0, DisplayedRange.Min, ref pixelValue, out zoomStage, out scaleOffset, out labelInfos, out displayedRange, out baseTick);

                // The nominal range is seeded only when it is still empty, so an explicitly
                // requested range survives graphics changes.
                if (nominalDisplayedRange.IsEmpty) nominalDisplayedRange = displayedRange;

                nominalPixelValue = pixelValue;
			}
		}

		public Melmevo.DataTypes.Range<double> DisplayedRange
		{
			[DebuggerStepThrough] get { return displayedRange; }

			// Stores the request as both the displayed and the nominal range. AcceptNewRange then
			// snaps it to a zoom stage and may replace displayedRange with the range actually
			// reached. Equal values, Locked, and nested calls are ignored.
			set
			{
				if (Locked) return;
				if (settingDisplayedRange || value == displayedRange) return;

				settingDisplayedRange = true;

				SaveRangeEventsData();

				displayedRange = value;
				nominalDisplayedRange = value;

				AcceptNewRange();

				RaiseRangeEvents();

				settingDisplayedRange = false;
			}
		}

		public Melmevo.DataTypes.Range<double> AbsoluteRange
		{
			[DebuggerStepThrough] get { return absoluteRange; }

			// Recomputes only when the new bounds no longer contain the displayed range. If there
			// is no tick state yet, the whole absolute range becomes the displayed range.
			// Otherwise only tick widths are rebuilt for the current stage and pixel value. An
			// empty range clears all tick and label state. In every case the setter renders and
			// raises range events.
			set
			{
				if (value == absoluteRange || settingAbsoluteRange) return;
				settingAbsoluteRange = true;

				absoluteRange = value;

				if (!absoluteRange.IsEmpty && (absoluteRange.Min > displayedRange.Min || absoluteRange.Max < displayedRange.Max))
				{
					SaveRangeEventsData();

					if (baseTick == null || displayedRange.IsEmpty)
					{
						displayedRange = value;
						tickInfos = ComputeZoomToRange(ref displayedRange, out pixelValue, out zoomStage, out scaleOffset, out labelInfos, out baseTick);
					}
					else
					{
						tickInfos = ComputeTickWidths(zoomStage, baseTick, MinTickWidth, AxisMode);
					}

					nominalPixelValue = pixelValue;

					actualRange = new Melmevo.DataTypes.Range<double>(LocalPositionToValue(0), LocalPositionToValue(Math.Abs(ScaleLength - 1.0)));
					TickSize minLabelledTickSize;
					// The smallest labelled size found here is discarded, so
					// lastMinLabelledTickSize keeps its value from the last zoom.
					labelInfos = CreateLabels(tickInfos, displayedRange, pixelValue, scaleOffset, lastMinLabelledTickSize, out minLabelledTickSize);
				}
				else if (absoluteRange.IsEmpty)
				{
					tickInfos = null;
					labelInfos = null;
                    actualRange = Melmevo.DataTypes.Range<double>.Empty;
                    displayedRange = Melmevo.DataTypes.Range<double>.Empty;
                }

				Render();

				RaiseRangeEvents();
				settingAbsoluteRange = false;
			}
		}

		public Melmevo.DataTypes.Range<double> ActualRange
		{
			[DebuggerStepThrough] get { return actualRange; }
		}

		public bool IsZoomedOut
		{
			// The scale counts as zoomed out when the displayed range covers the absolute range to
			// within half a pixel at each end. With pixelValue 2 and absolute 0..100, a displayed
			// range of 0.5..99.5 qualifies. An empty absolute range always gives false.
			get { return (DisplayedRange.Min <= AbsoluteRange.Min + 0.5*PixelValue) && (DisplayedRange.Max >= AbsoluteRange.Max - 0.5*PixelValue) && !AbsoluteRange.IsEmpty; }
		}

		public double ScaleOffset
		{
			[DebuggerStepThrough] get { return scaleOffset; }

			// Pans without an end-offset step, so the end of the scale is aligned exactly with the
			// absolute maximum when it would overrun.
			set { SetScaleOffset(value, 0); }
		}

		internal static IEnumerable<TickSize> TickSizes
		{
			// Sizes in enum declaration order. GetTickWidths walks this order in both directions
			// from the reference size, and CreateLabels compares sizes by their integer values.
			[DebuggerStepThrough] get { return Enum.GetValues(typeof (TickSize)).Cast<TickSize>(); }
		}

		public double ManualTickWidth {
			[DebuggerStepThrough] get { return manualTickWidth; }
			[DebuggerStepThrough] set { manualTickWidth = value; }
		}

		public double[] ManualTickValues {
			[DebuggerStepThrough] get { return manualTickValues; }
			[DebuggerStepThrough] set { manualTickValues = value; }
		}

		/// <summary>
		/// When true, CreateLabels keeps labelling from lastMinLabelledTickSize upward instead of
		/// choosing sizes by visibility and finite width.
		/// </summary>
		internal bool SuppressLabelledTickChange
		{
			[DebuggerStepThrough] get { return suppressLabelledTickChange; }
			[DebuggerStepThrough] set { suppressLabelledTickChange = value; }
		}

		internal double PixelValue
		{
			[DebuggerStepThrough] get { return pixelValue; }
		}

		public double ScaleLength
		{
			[DebuggerStepThrough] get { return scaleLength; }

			// Setting the length only schedules a redraw with the existing pixel value and offset.
			// Ticks and ranges change on the next range, zoom or offset call.
			set
			{
				scaleLength = value;
				Render();
			}
		}

		public double ScaleWidth
		{
			[DebuggerStepThrough] get { return scaleWidth; }

			set
			{
				scaleWidth = value;
				Render();
			}
		}

		/// <summary>
		/// Thickness of the drawn content across the axis, rounded up. For example, a top-docked
		/// scale whose content is 23.4 px tall reports 24. Empty content reports 0.
		/// </summary>
		internal double DesiredWidth
		{
			get
			{
				var imageBounds = scaleVisual.ContentBounds;

				if (imageBounds.IsEmpty)
					return 0;

				return Math.Ceiling((Dock == Dock.Top || Dock == Dock.Bottom) ? imageBounds.Height : imageBounds.Width);
			}
		}

		public event RoutedEventHandler ScaleOffsetChanged
		{
			add { AddHandler(ScaleOffsetChangedEvent, value); }

			remove { RemoveHandler(ScaleOffsetChangedEvent, value); }
		}

		private void RaiseScaleOffsetChangedEvent()
		{
			var args = new RoutedEventArgs(ScaleOffsetChangedEvent);
			RaiseEvent(args);
		}

		public event RoutedEventHandler ZoomChanged
		{
			add { AddHandler(ZoomChangedEvent, value); }

			remove { RemoveHandler(ZoomChangedEvent, value); }
		}

		private void RaiseZoomChangedEvent()
		{
			var args = new RoutedEventArgs(ZoomChangedEvent);
			RaiseEvent(args);
		}

		public event RoutedEventHandler DisplayedRangeChanged
		{
			add { AddHandler(DisplayedRangeChangedEvent, value); }

			remove { RemoveHandler(DisplayedRangeChangedEvent, value); }
		}

		private void RaiseDisplayedRangeChangedEvent()
		{
			var args = new RoutedEventArgs(DisplayedRangeChangedEvent);
			RaiseEvent(args);
		}

		public event RoutedEventHandler DesiredWidthChanged
		{
			add { AddHandler(DesiredWidthChangedEvent, value); }

			remove { RemoveHandler(DesiredWidthChangedEvent, value); }
		}

		private void RaiseDesiredWidthChangedEvent()
		{
			var args = new RoutedEventArgs(DesiredWidthChangedEvent);
			RaiseEvent(args);
		}

		/// <summary>
		/// Must run before any change to scaleOffset or pixelValue, because RaiseRangeEvents
		/// compares against these copies.
		/// </summary>
		private void SaveRangeEventsData()
		{
			oldScaleOffset = scaleOffset;
			oldPixelValue = pixelValue;
		}

		/// <summary>
		/// The non-short-circuit | keeps the comparison and the force flag independent. A changed
		/// offset raises ScaleOffsetChanged, a changed pixel value raises ZoomChanged, and either
		/// raises DisplayedRangeChanged. With forceEvents, all three are raised.
		/// </summary>
		internal void RaiseRangeEvents(bool forceEvents = false)
		{
			if ((scaleOffset != oldScaleOffset) | forceEvents)
				RaiseScaleOffsetChangedEvent();
			if ((pixelValue != oldPixelValue) | forceEvents)
				RaiseZoomChangedEvent();
			if (((scaleOffset != oldScaleOffset) || (pixelValue != oldPixelValue)) | forceEvents)
				RaiseDisplayedRangeChangedEvent();
		}

		/// <summary>
		/// Calls nest, and each one must be matched by ResumeRendering before drawing restarts.
		/// </summary>
		public void SuspendRendering()
		{
			using (LockToken lt = scaleRenderingLock.Lock())
				suppressRenderCount++;
		}

		/// <summary>
		/// The count is clamped at zero, so an extra resume cannot leave it negative. When the last
		/// suspension ends and a render was requested meanwhile, one draw is queued at Render
		/// priority.
		/// </summary>
		public void ResumeRendering()
		{
			using (LockToken lt = scaleRenderingLock.Lock())
			{
				if (--suppressRenderCount < 0)
					suppressRenderCount = 0;

				if (suppressRenderCount == 0 && needRender)
				{
					Dispatcher.BeginInvoke(
						(Action) delegate
						{
							RenderOnUIThread();
						},
						DispatcherPriority.Render);
				}
			}
		}

		private bool RenderingSuspended
		{
			get
			{
				using (scaleRenderingLock.Lock())
					return suppressRenderCount > 0;
			}
		}

		/// <summary>
		/// Before initialization this does nothing. While rendering is suspended it only marks
		/// needRender. Otherwise it queues one draw at Loaded priority, and later calls see
		/// needRender already set and add nothing, so a burst of property changes produces a single
		/// draw.
		/// </summary>
		public void Render()
		{
			using (scaleRenderingLock.Lock())
			{
				if (!IsInitialized)
					return;

				if (RenderingSuspended)
				{
					needRender = true;
					return;
				}

				if (!needRender)
				{
					needRender = true;

					Dispatcher.BeginInvoke(
						(Action) delegate
						{
							RenderOnUIThread();
						},
						DispatcherPriority.Loaded);
				}
			}
		}

		/// <summary>
		/// needRender is cleared before drawing, so a Render call made during the draw queues a new
		/// one. When the drawn thickness differs from ScaleWidth, listeners are told, layout is
		/// re-measured, and a second draw is queued at Render priority.
		/// </summary>
		private void RenderOnUIThread()
		{
			using (scaleRenderingLock.Lock())
			{
				if (!IsInitialized)
					return;

				needRender = false;

				DrawScale();

				if (DesiredWidth != ScaleWidth)
				{
					RaiseDesiredWidthChangedEvent();
					InvalidateMeasure();
                    Dispatcher.BeginInvoke((Action) DrawScale, DispatcherPriority.Render);
				}
			}
		}

		/// <summary>
		/// RenderOpen replaces the visual's whole content. The edge is drawn first, then ticks,
		/// then labels, so labels paint over ticks.
		/// </summary>
		private void DrawScale()
		{
			using (DrawingContext drawingContext = scaleVisual.RenderOpen())
			{
				DrawEdge(drawingContext);
				DrawTicks(drawingContext, tickInfos);
				DrawLabels(drawingContext, labelInfos);
			}
		}

		/// <summary>
		/// FrameworkElement's base measure returns a zero size, so the drawn thickness normally
		/// wins. Once a thickness has been reported, a smaller later one is replaced by the largest
		/// seen: widths of 30 then 26 both report 30. The length dimension is passed through
		/// unchanged.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size arrangeSize = base.MeasureOverride(availableSize);

			double desiredWidth = DesiredWidth;
			if (Dock == Dock.Top || Dock == Dock.Bottom)
			{
				if (desiredWidth > arrangeSize.Height)
				{
					if (desiredWidth > maxLocalWidthSoFar)
						maxLocalWidthSoFar = desiredWidth;
                    else
						desiredWidth = maxLocalWidthSoFar;
						
					return new Size(arrangeSize.Width, desiredWidth);
				}
			}
			else
			{
				if (desiredWidth > arrangeSize.Width)
				{
					if (desiredWidth > maxLocalWidthSoFar)
						maxLocalWidthSoFar = desiredWidth;
                    else 
						desiredWidth = maxLocalWidthSoFar;
                            
					return new Size(desiredWidth, arrangeSize.Height);
				}
			}

			return arrangeSize;
		}

		/// <summary>
		/// The line's centre sits half a stroke away from the edge, so the whole stroke lies inside
		/// the scale. A 2-pixel pen is centred at local y = 1. The line runs one pixel past both
		/// ends.
		/// </summary>
		private void DrawEdge(DrawingContext drawingContext)
		{
			if (EdgePen.Thickness > 0)
			{
				double halfThickness = 0.5*EdgePen.Thickness;
				Point points0 = LocalToPhysicalPoint(-1, halfThickness);
				Point points1 = LocalToPhysicalPoint(ScaleLength + 1, halfThickness);
				drawingContext.DrawLine(EdgePen, points0, points1);
			}
		}

		/// <summary>
		/// Steps along the axis by the base tick width, working in absolute pixel units
		/// (offset-based). At each step it draws the first tick size, searching the dictionary from
		/// its last entry, whose width divides the position to within half a base width. For sizes
		/// with infinite width, the remainder evaluates to NaN (0 times infinity), so they never
		/// match.
		/// </summary>
		private void DrawTicks(DrawingContext drawingContext, Dictionary<TickSize, TickInfo> ticks)
		{
			if (baseTick == null || tickInfos == null)
				return;

			double baseTickWidth = baseTick.Width;
			Melmevo.DataTypes.Range<double> limits = GetTickPositionLimits(baseTickWidth, pixelValue, scaleOffset);
			// Adding half a pixel keeps accumulated floating-point error from dropping the tick
			// that lies exactly at limits.Max.
			double end = limits.Max + 0.5;

			// Skips drawing when the limits are so far from zero that double precision makes
			// stepping by one tick width unreliable.
			const double ticksToDrawLimit = 1e15;
			if (Math.Abs(limits.Min) > ticksToDrawLimit * baseTickWidth || Math.Abs(limits.Max) > ticksToDrawLimit * baseTickWidth)
				return;

			for (double position = limits.Min; position < end; position += baseTickWidth)
			{
				TickInfo majorTick = tickInfos.Values.Reverse().FirstOrDefault(tick => (Math.Abs(position - Math.Round(position/tick.Width)*tick.Width) < 0.5*baseTickWidth));
				if (majorTick != null)
				{
					double localPosition = (position - scaleOffset);
					TickDefinition tickDefinition = tickDefinitions[majorTick.Size];
					DrawTick(localPosition, tickDefinition, drawingContext);
				}
			}
		}

		/// <summary>
		/// Ticks run across the axis from the definition's TickTop to its TickBottom, in local
		/// coordinates.
		/// </summary>
		private void DrawTick(double localPosition, TickDefinition tickDefinition, DrawingContext drawingContext)
		{
			Point top = LocalToPhysicalPoint(localPosition, tickDefinition.TickTop);
			Point bottom = LocalToPhysicalPoint(localPosition, tickDefinition.TickBottom);
			drawingContext.DrawLine(tickDefinition.TickPen, top, bottom);
		}

		/// <summary>
		/// Min/max and threshold labels are positioned first. Their bounds are stretched across the
		/// full ScaleWidth at y = 0, so any tick label that overlaps one of them along the axis is
		/// hidden, whatever its height. When there are no tick labels, nothing is drawn, including
		/// threshold labels.
		/// </summary>
		private void DrawLabels(DrawingContext drawingContext, IEnumerable<LabelInfo> labels)
		{
            clickables = null;
			if (labels == null || !labels.Any() || tickInfos == null)
				return;

			// put labels in a list
			IEnumerable<LabelInfo> allLabels = CreateMinMaxLabels(drawingContext).Concat(CreateThresholdLineLabels(drawingContext));

			var allLabelBounds = new List<Rect>(allLabels.Count());

			// set position on all labels and construct bounds for overlap check.

			foreach (LabelInfo label in allLabels)
			{
				ComputeLabelLocation(label);
				// For perpendicular labels, the text height is the label's extent along the axis.
				Size size = perpendicularLabels
					            ? new Size(label.FormattedText.Height, ScaleWidth)
					            : new Size(label.FormattedText.Width, ScaleWidth);

				var location = new Point(label.Location.X, 0);   // at scale point, in scale direction
				var bounds = new Rect(location, size);
				allLabelBounds.Add(bounds);
			}

			double maxIntegralPartWidth = 0;
			double maxFractionalPartWidth = 0;

			// For perpendicular labels, the widest fractional part (Left or Bottom dock) or
			// integral part (other docks) is found so that ComputeVerticalLabelPosition can line
			// numbers up on their decimal point.
			if (perpendicularLabels)
			{
				if (Dock == Dock.Left || Dock == Dock.Bottom)
				{
					maxFractionalPartWidth = labelInfos.Select(l => l.FractionPartWidth).Max();
				}
				else
				{
					maxIntegralPartWidth = labelInfos.Select(l => l.IntegralPartWidth).Max();
				}
			}

			// draw each label unless it overlaps a min/max or threshold label
			foreach (LabelInfo label in labels)
			{
				// The vertical position here uses the alignment widths, unlike the special labels
				// above, which use the plain overload.
				ComputeLabelLocation(label, maxIntegralPartWidth, maxFractionalPartWidth);

                Size size = perpendicularLabels
                        ? new Size(label.FormattedText.Height, label.FormattedText.Width)
                        : new Size(label.FormattedText.Width, label.FormattedText.Height);

                

				var bounds = new Rect(label.Location, size);

				bool overlapping = false;

				foreach (Rect labelBounds in allLabelBounds)
				{
					// If there is a label drawn or it's going to be drawn later in the bounds of the current label
					// then don't draw current label
					labelBounds.Intersect(bounds);

					// An intersection counts only if it is more than 2 pixels wide and 3 pixels
					// high, so labels that barely touch are both kept.
					if (labelBounds.Width > 2 && labelBounds.Height > 3)
					{
						overlapping = true;
						break;
					}
				}

				if (!overlapping)
					DrawLabel(label, drawingContext);
			}

			// draw min/max and threshold labels unconditionally
			foreach (LabelInfo label in allLabels)
				DrawLabel(label, drawingContext);
		}

		/// <summary>
		/// GetPhysicalLabelLocation turns the local location into a physical point and a rotation.
		/// Rotated labels are drawn inside a RotateTransform around that point, which is popped
		/// afterwards. Images replace text when present and are registered as clickable. The size
		/// flag is null for icons not being animated and otherwise follows the pulse phase.
		/// </summary>
		private void DrawLabel(LabelInfo labelInfo, DrawingContext drawingContext)
		{
           
            double textAngle;
			Point point = GetPhysicalLabelLocation(labelInfo.Location, labelInfo.FormattedText, out textAngle);
            

			if (textAngle == 0.0)
			{
                if (labelInfo.Image != null)
                {
                    bool? sizeFlag = null;
                    if (labelInfo.Id == animatedLabelId && animatedLabelSizeBig)
                    {
                        sizeFlag = true;
                    }
                    else if(labelInfo.Id == animatedLabelId && !animatedLabelSizeBig)
                    {
                        sizeFlag = false;
                    }
                    drawingContext.DrawImage(labelInfo.Image, labelInfo.GetImageRectangle(this, sizeFlag));
                    AddToClickables(labelInfo);
                }
                else
                {
                    drawingContext.DrawText(labelInfo.FormattedText, point);
                }
			}
			else
			{
                var rotateTransform = new RotateTransform(textAngle, point.X, point.Y);
				drawingContext.PushTransform(rotateTransform);

                if (labelInfo.Image != null)
                {
                    bool? sizeFlag = null;
                    if (labelInfo.Id == animatedLabelId && animatedLabelSizeBig)
                    {
                        sizeFlag = true;
                    }
                    else if(labelInfo.Id == animatedLabelId && !animatedLabelSizeBig)
                    {
                        sizeFlag = false;
                    }
                    drawingContext.DrawImage(labelInfo.Image, labelInfo.GetImageRectangle(this, sizeFlag));
                    AddToClickables(labelInfo);
                }
                 else
                {

                    drawingContext.DrawText(labelInfo.FormattedText, point);
                }
                drawingContext.Pop();
			}

            
        }

        /// <summary>
        /// The list is created on first use. DrawLabels sets it back to null at the start of every
        /// draw.
        /// </summary>
        private void AddToClickables(LabelInfo labelinfo)
        {
            if (clickables == null)
            {
                clickables = new List<LabelInfo>();
            }
            clickables.Add(labelinfo);
        }

		/// <summary>
		/// Only vertically docked scales show these labels, and only when the active series asks
		/// for them. They are coloured with the series colour, and only values inside the displayed
		/// range get a label. The list holds 0, 1 or 2 entries.
		/// </summary>
		private IEnumerable<LabelInfo> CreateMinMaxLabels(DrawingContext drawingContext)
		{
			var list = new List<LabelInfo>(2);

			if (ActiveDataSeriesInfo == null || !ActiveDataSeriesInfo.MinMaxVisibleWhenActive || 
				Dock == Dock.Bottom || Dock == Dock.Top)
				return list;

			var tickDefinition = new TickDefinition(TickSize.Milestone, MilestoneTick, this);
			var dataSeriesBrush = new SolidColorBrush(ActiveDataSeriesInfo.Color);
			dataSeriesBrush.Freeze();
			tickDefinition.LabelForeground = dataSeriesBrush;
			if (displayedRange.Contains(ActiveDataSeriesInfo.MinMaxY.Min))
                list.Add(GetThresholdLabelInfo(ActiveDataSeriesInfo.MinMaxY.Min, tickDefinition, null, null, null, null));
			if (displayedRange.Contains(ActiveDataSeriesInfo.MinMaxY.Max))
                list.Add(GetThresholdLabelInfo(ActiveDataSeriesInfo.MinMaxY.Max, tickDefinition, null, null, null, null));

			return list;
		}

		/// <summary>
		/// Labels are made only for lines that want a visible label and whose value lies inside the
		/// displayed range. Each line's colour is frozen into a brush and set on the shared
		/// milestone definition before its label is built.
		/// </summary>
		private IEnumerable<LabelInfo> CreateThresholdLineLabels(DrawingContext drawingContext)
		{
			var list = new List<LabelInfo>(2);
			if (ThresholdLines == null)
				return list;

			var tickDefinition = new TickDefinition(TickSize.Milestone, MilestoneTick, this);
            foreach (var thresholdLine in ThresholdLines.Cast<ThresholdLine>().Where(tl => tl.IsLabelVisible && displayedRange.Contains(tl.Value)))
            {
                var thresholdLineColorBrush = new SolidColorBrush(thresholdLine.Color);
                thresholdLineColorBrush.Freeze();
                tickDefinition.LabelForeground = thresholdLineColorBrush;
                list.Add(GetThresholdLabelInfo(thresholdLine.Value, tickDefinition, thresholdLine.LabelText, thresholdLine.LabelImage, thresholdLine.ImageClickCallBack, thresholdLine.Key));
            }

			return list;
		}

		/// <summary>
		/// Given text becomes the format, with LabelMode.Text. Without text, time axes use "W2" and
		/// other axes "g6". The position comes from the current pixel value and offset, and
		/// roundingFactor 0 is passed.
		/// </summary>
		private LabelInfo GetThresholdLabelInfo(double value, TickDefinition tickDefinition, string text = null, ImageSource image = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null, string labelid = null)
		{  
            var labelFormat = text ?? (AxisMode == AxisMode.Time ? "W2" : "g6");
            LabelMode labelMode = (text != null) ? LabelMode.Text : LabelMode;
            var x = new LabelInfo(labelid, ValueToLocalPosition(value), value, labelFormat, labelMode, AxisMode, tickDefinition, roundingFactor: 0, image: image, imageClickCallBack: imageClickCallBack);
            return x;
		}

		/// <summary>
		/// Used for min/max and threshold labels. It reaches the vertical overload without
		/// alignment widths, which selects the simple placement.
		/// </summary>
		private void ComputeLabelLocation(LabelInfo labelInfo)
		{
			double x = ComputeHorizontalLabelPosition(labelInfo);
			double y = ComputeVerticalLabelPosition(labelInfo);
			labelInfo.Location = new Point(x, y);
		}

		private void ComputeLabelLocation(LabelInfo labelInfo, double maxIntegralPartWidth, double maxFractionalPartWidth)
		{
			double x = ComputeHorizontalLabelPosition(labelInfo);
			double y = ComputeVerticalLabelPosition(labelInfo, maxIntegralPartWidth, maxFractionalPartWidth);
			labelInfo.Location = new Point(x, y);
        }

		/// <summary>
		/// A Right dock reverses the along-axis direction, so Left and Right alignment are swapped
		/// there. Images use their current rectangle width. Left alignment ends the label
		/// LabelMargin.Right before the tick, Right starts it LabelMargin.Left after, and Center
		/// straddles it. For example, position 100 and width 30 centred gives 85. The result is
		/// rounded to a whole pixel.
		/// </summary>
		private double ComputeHorizontalLabelPosition(LabelInfo label)
		{
			double xPos;

			AlignmentX alignment = LabelAlignment;
			if (Dock == Dock.Right)
			{
				if (LabelAlignment == AlignmentX.Right)
					alignment = AlignmentX.Left;
				else if (LabelAlignment == AlignmentX.Left)
					alignment = AlignmentX.Right;
			}


            double labelWidth;
            if (label.Image != null)
            {
                bool? sizeFlag = null;
                if (label.Id == animatedLabelId && animatedLabelSizeBig)
                {
                    sizeFlag = true;
                }
                else if (label.Id == animatedLabelId && !animatedLabelSizeBig)
                {
                    sizeFlag = false;
                }
                labelWidth = label.GetImageRectangle(this, sizeFlag).Width;
            }
            else
            {
                labelWidth = perpendicularLabels ? label.FormattedText.Height : label.FormattedText.Width;
            }

			switch (alignment)
			{
				case AlignmentX.Left: 
					xPos = label.Position - labelWidth - LabelMargin.Right;
					break;

				case AlignmentX.Right: 
					xPos = label.Position + LabelMargin.Left;
					break;

                case AlignmentX.Center: 
				default: 
					xPos = label.Position - 0.5*labelWidth;
					break;
			}

			return Math.Round(xPos);
		}

		private double ComputeVerticalLabelPosition(LabelInfo labelInfo)
		{
			return ComputeVerticalLabelPosition(labelInfo, double.NaN, double.NaN);
		}

		/// <summary>
		/// For centred labels, NaN widths select the plain level: the tallest tick, or the label's
		/// own tick top. With widths, perpendicular same-level labels are pushed out by the
		/// difference from the widest part, so decimal points line up. For example, a maximum
		/// fractional width of 12 and a label with 4 adds 8. LabelMargin.Bottom is added after.
		/// Aligned labels sit above the unlabelled ticks plus the margin, and never below the
		/// tallest tick when not level.
		/// </summary>
		private double ComputeVerticalLabelPosition(LabelInfo labelInfo, double maxIntegralPartWidth, double maxFractionalPartWidth)
		{
			double yPos;

			if (LabelAlignment == AlignmentX.Center)
			{
				if (double.IsNaN(maxIntegralPartWidth) || double.IsNaN(maxFractionalPartWidth))
				{
					yPos = SameLevelLabels
						       ? maxTickHeight
						       : labelInfo.TickDefinition.TickTop;
				}
				else
				{
					if (SameLevelLabels)
					{
						if (perpendicularLabels)
						{
							if (Dock == Dock.Left || Dock == Dock.Bottom)
							{
								yPos = maxTickHeight + maxFractionalPartWidth - labelInfo.FractionPartWidth;
							}
							else
							{
								yPos = maxTickHeight + maxIntegralPartWidth - labelInfo.IntegralPartWidth;
							}
						}
						else
						{
							yPos = maxTickHeight;
						}
					}
					else
					{
						yPos = labelInfo.TickDefinition.TickTop;
					}
				}

				yPos += LabelMargin.Bottom;
			}
			else
			{
				double stackedTicksTopPos = maxUnlabelledTickHeight + LabelMargin.Bottom;

				if (SameLevelLabels)
					yPos = stackedTicksTopPos;
				else
				{
					yPos = maxTickHeight;
					if (yPos < stackedTicksTopPos)
						yPos = stackedTicksTopPos;
				}
			}

			return yPos;
		}

		/// <summary>
		/// Returns the first multiple of tickWidth at or after the offset and the last one at or
		/// before the scale's far end, both in absolute pixel units. For example, offset 95, width
		/// 10 and length 101 give 100..190.
		/// </summary>
		private Melmevo.DataTypes.Range<double> GetTickPositionLimits(double tickWidth, double pixValue, double offset)
		{
			double startPosition = Math.Ceiling(offset/tickWidth)*tickWidth;
			double endPosition = offset + ScaleLength - 1;
			endPosition = Math.Floor(endPosition/tickWidth)*tickWidth;

			return new Melmevo.DataTypes.Range<double>(startPosition, endPosition);
		}

		/// <summary>
		/// Keeps the offset inside the absolute range, measured in pixels. If the far end passes
		/// the maximum, a zero step aligns the end exactly with it. Otherwise the offset is moved
		/// back by whole steps. For example, absolute 0..1000, pixelValue 1, length 201 and offset
		/// 900 overrun by 100 and give 800. A step of 30 gives 900 - 90 = 810. The final check
		/// stops the start from passing the minimum when the range is shorter than the scale.
		/// </summary>
		private double LimitScaleOffset(double offset, double pixValue, double scaleEndOffsetLimit = 0)
		{
			double limit = Math.Round(absoluteRange.Min/pixValue);
			if (offset < limit)
				offset = limit;
			else
			{
				limit = Math.Round(absoluteRange.Max/pixValue);
				double limitPos = offset + ScaleLength - 1 - limit;
				if (limitPos > 0)
				{
					if (scaleEndOffsetLimit == 0)
						offset = limit - (ScaleLength - 1);
					else
						if (limitPos > scaleEndOffsetLimit)
							offset -= scaleEndOffsetLimit*Math.Floor(limitPos/scaleEndOffsetLimit);

					if (offset < Math.Round(absoluteRange.Min/pixValue))
						offset = Math.Round(absoluteRange.Min/pixValue);
				}
			}

			return offset;
		}

		private static TickInfo FindSmallestDisplayedTick(Dictionary<TickSize, TickInfo> ticks)
		{
			// The first entry in dictionary order whose width is finite, or null if every size is
			// hidden.
			return ticks.Values.FirstOrDefault(t => t.Width < double.PositiveInfinity);
		}

		/// <summary>
		/// An empty displayed range leaves all state as it is. Otherwise the zoom is recomputed for
		/// the range, the nominal pixel value is reset to the result, and the actual range is
		/// refreshed.
		/// </summary>
		private void AcceptNewRange()
		{
			if (displayedRange.IsEmpty)
				return;

			tickInfos = ComputeZoomToRange(ref displayedRange, out pixelValue, out zoomStage, out scaleOffset, out labelInfos, out baseTick);
			nominalPixelValue = pixelValue;

			actualRange = new Melmevo.DataTypes.Range<double>(LocalPositionToValue(0), LocalPositionToValue(Math.Abs(ScaleLength - 1.0)));

			Render();
		}

		/// <summary>
		/// The requested pixel value is capped by LimitPixelValue, so a range wider than the
		/// absolute range cannot zoom out past it. Automatic mode zooms around the middle of the
		/// scale. The Semiautomatic modes start at local 0 on range.Min and climb stages until
		/// labels fit. Manual mode uses fixed tick values, derives the pixel value from the
		/// smallest shown tick with offset 0, and leaves range unchanged.
		/// </summary>
		private Dictionary<TickSize, TickInfo> ComputeZoomToRange(ref Melmevo.DataTypes.Range<double> range, out double pixValue, out ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out TickInfo smallestTick)
		{
			double pixValueRequested = LimitPixelValue(range.Width/Math.Abs(ScaleLength - 1.0));

			Dictionary<TickSize, TickInfo> tickInfos;
			switch (ScalingMode)
			{
				case ScalingMode.Automatic:  
				default:
					double zoomCenterLocalPosition = 0.5*ScaleLength;
					double zoomCenterValue = range.Center;
					while (true)
					{
						pixValue = pixValueRequested;
						tickInfos = ComputeZoomAroundPosition(zoomCenterLocalPosition, zoomCenterValue, ref pixValue, out stage, out offset, out labels, out range, out baseTick);
						// Snapping may zoom in further than requested, which shows less than the
						// range. In that case the request is raised by 2% and retried. Written as
						// a negated test, the loop also stops when the pixel value is NaN.
						if (!(pixValue < 0.999*pixValueRequested))
							break;
						pixValueRequested *= 1.02;
					}
					break;

				case ScalingMode.Semiautomatic:  
					int skipCount = 0;
					stage = FindZoomStage(pixValueRequested);

					TickSize tickSize;
					do
					{
						tickInfos = ComputeZoomDetails(stage, pixValueRequested, 0, range.Min, skipCount, false, out offset, out range, out pixValue);
						labels = CreateLabels(tickInfos, range, pixValue, offset, lastMinLabelledTickSize, out tickSize);

					} while (DetectLabelOverlapping(tickInfos[tickSize].Width, labels, ref stage, ref skipCount));

					break;

				case ScalingMode.SemiautomaticWithResizing: 
					skipCount = 0;
					stage = FindZoomStage(pixValueRequested);

					TickSize tickSize1;
					do
					{
						tickInfos = ComputeZoomDetails(stage, pixValueRequested, 0, range.Min, skipCount, false, out offset, out range, out pixValue);
						labels = CreateLabels(tickInfos, range, pixValue, offset, lastMinLabelledTickSize, out tickSize1);
					} while (DetectLabelOverlapping(tickInfos[tickSize1].Width, labels, ref stage, ref skipCount));

					break;

				case ScalingMode.Manual: 
					stage = new ZoomStage(manualTickWidth, manualTickValues);

					TickSize tickSize2;
					var manualBaseTick = new TickInfo(stage.BaseTick.Size, manualTickWidth, stage.BaseTick.Value, stage.BaseTick.NominalValue);
					tickInfos = GetTickWidths(stage, manualBaseTick, AxisMode);
					smallestTick = FindSmallestDisplayedTick(tickInfos);
					pixValue = LimitPixelValue(smallestTick.Value/smallestTick.Width);

					offset = 0;
					labels = CreateLabels(tickInfos, range, pixValue, offset, lastMinLabelledTickSize, out tickSize2);

					break;
			}

			smallestTick = FindSmallestDisplayedTick(tickInfos);
			return tickInfos;
		}

		/// <summary>
		/// Returns the first stage whose pixel value reaches the request, or the first stage if
		/// none does.
		/// </summary>
		private ZoomStage FindZoomStage(double pixValue)
		{
			ZoomStage stage = zoomStages.FirstOrDefault(s => s.PixelValue >= pixValue) ?? zoomStages[0];
			return stage;
		}

		/// <summary>
		/// Walks the stages in order and keeps the last one whose pixel value is at least pixValue,
		/// stopping at the first smaller one. If the first stage is already smaller, the first
		/// stage is returned. FirstOrDefault is used only to drive the walk, and its result is
		/// ignored.
		/// </summary>
		private ZoomStage FindSmallerZoomStage(double pixValue)
		{
			ZoomStage stage = zoomStages[0];
			zoomStages.FirstOrDefault(
				s =>
				{
					if (pixValue > s.PixelValue)
						return true;

					stage = s;
					return false;
				});

			return stage;
		}

		/// <summary>
		/// A first pass rounds up from the requested pixel value. On time axes, the second pass
		/// runs only if some stage's pixel value equals the pixelValue field exactly. In Zoom and
		/// UpdateGraphicsSettings that field is the ref argument itself, so it already holds the
		/// first pass's result. On decimal axes the second pass rounds down from the same stage.
		/// lastMinLabelledTickSize is updated from whichever pass is kept.
		/// </summary>
		private Dictionary<TickSize, TickInfo> ComputeZoomAroundPosition(double zoomCenterLocalPosition, double zoomCenterValue, ref double pixValue, out ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out Melmevo.DataTypes.Range<double> range, out TickInfo smallestTick)
		{
			double pixelValueRequested = pixValue;

			stage = FindZoomStage(pixValue);
			TickSize minLabelledTickSize;
			var tickInfos = AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, true, lastMinLabelledTickSize, ref pixValue, ref stage, out offset, out labels, out range, out smallestTick, out minLabelledTickSize);

			ZoomStage stage1 = null;
			double pixValue1 = pixelValueRequested;
			double offset1 = 0;
			IEnumerable<LabelInfo> labels1 = null;
			Melmevo.DataTypes.Range<double> range1 = Melmevo.DataTypes.Range<double>.Empty;
			TickInfo smallestTick1 = null;
			TickSize minLabelledTickSize1 = minLabelledTickSize;
			Dictionary<TickSize, TickInfo> tickInfos1 = null;

			// In time mode check if the stage tick values are as maximum as possible
			// N.B. In time mode pixelValue must be aligned exactly with major labelled tick values (e.g. 500 ms) - all other stages are not appropriate
			if (AxisMode == AxisMode.Time)
			{
				stage1 = zoomStages.FirstOrDefault(s => s.PixelValue == pixelValue);
				if (stage1 != null)
				{
					tickInfos1 = AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, roundUp: true, lastLabelledTickSize: lastMinLabelledTickSize, pixValue: ref pixValue1, stage: ref stage1, offset: out offset1, labels: out labels1, range: out range1, smallestTick: out smallestTick1, minLabelledTickSize: out minLabelledTickSize1);
				}
			}
			else
			{
				stage1 = stage;
				tickInfos1 = AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, roundUp: false, lastLabelledTickSize: lastMinLabelledTickSize, pixValue: ref pixValue1, stage: ref stage1, offset: out offset1, labels: out labels1, range: out range1, smallestTick: out smallestTick1, minLabelledTickSize: out minLabelledTickSize1);
			}

			// take the new values only if the alternative stage confirms desired pixelValue
			if (tickInfos1 != null && pixValue1 == pixValue)
			{
				stage = stage1;
				offset = offset1;
				labels = labels1;
				range = range1;
				smallestTick = smallestTick1;
				tickInfos = tickInfos1;
				lastMinLabelledTickSize = minLabelledTickSize1;
			}
			else
			{
				lastMinLabelledTickSize = minLabelledTickSize;
			}

			return tickInfos;
		}

		/// <summary>
		/// Recomputes ticks and labels, and DetectLabelOverlapping moves to a coarser stage or
		/// raises skipCount after each overlapping attempt, until the labels fit. The ref stage and
		/// pixel value return the settled values.
		/// </summary>
		private Dictionary<TickSize, TickInfo> AdjustZoomStage(double zoomCenterLocalPosition, double zoomCenterValue, bool roundUp, TickSize lastLabelledTickSize, ref double pixValue, ref ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out Melmevo.DataTypes.Range<double> range, out TickInfo smallestTick, out TickSize minLabelledTickSize)
		{
			int skipCount = 0;
			Dictionary<TickSize, TickInfo> tickInfos;
			double pixValue2;

			do
			{
				tickInfos = ComputeZoomDetails(stage, pixValue, zoomCenterLocalPosition, zoomCenterValue, skipCount, roundUp, out offset, out range, out pixValue2);
				labels = CreateLabels(tickInfos, range, pixValue2, offset, lastLabelledTickSize, out minLabelledTickSize);
			} while (DetectLabelOverlapping(tickInfos[minLabelledTickSize].Width, labels, ref stage, ref skipCount));

			smallestTick = FindSmallestDisplayedTick(tickInfos);
			pixValue = pixValue2;
			return tickInfos;
		}

		/// <summary>
		/// Derives pixelValue from the base tick, so one base tick spans a whole number of pixels.
		/// The offset is then rounded so that zoomCenterValue lands at zoomCenterLocalPosition to
		/// the nearest pixel. For example, value 50, pixelValue 0.5 and local position 100 give
		/// round(100 - 100) = 0. The offset is clamped before the range is taken from it.
		/// </summary>
		private Dictionary<TickSize, TickInfo> ComputeZoomDetails(ZoomStage stage, double nomPixValue, double zoomCenterLocalPosition, double zoomCenterValue, int skipCount, bool roundUp, out double offset, out Melmevo.DataTypes.Range<double> range, out double pixValue)
		{
			TickInfo baseTick = ComputeBaseTick(stage, nomPixValue, MinTickWidth, skipCount, roundUp);
			Dictionary<TickSize, TickInfo> tickInfos = ComputeTickWidths(stage, baseTick, MinTickWidth, AxisMode);

			// Label value ambiguity prevention
			pixValue = baseTick.Value/baseTick.Width;
			offset = Math.Round(zoomCenterValue/pixValue - zoomCenterLocalPosition);
			offset = LimitScaleOffset(offset, pixValue);

			range = new Melmevo.DataTypes.Range<double>(pixValue*offset, pixValue*(offset + Math.Abs(ScaleLength - 1.0)));

			return tickInfos;
		}

		/// <summary>
		/// When the smallest shown tick would be narrower than minTickWidth, the reference width is
		/// scaled up in proportion and the table is rebuilt. For example, reference width 10,
		/// smallest 2 and minimum 4 give a reference width of 20.
		/// </summary>
		private static Dictionary<TickSize, TickInfo> ComputeTickWidths(ZoomStage stage, TickInfo referenceTick, double minTickWidth, AxisMode axisMode)
		{
			Dictionary<TickSize, TickInfo> tickInfos = GetTickWidths(stage, referenceTick, axisMode);

			TickInfo tickToCheckWidth = FindSmallestDisplayedTick(tickInfos);
			if (tickToCheckWidth != null && tickToCheckWidth.Width < minTickWidth)
			{
				var forcedReferenceTick = new TickInfo(referenceTick);
				forcedReferenceTick.Width = Math.Round(forcedReferenceTick.Width*minTickWidth/tickToCheckWidth.Width, MidpointRounding.AwayFromZero);
				tickInfos = GetTickWidths(stage, forcedReferenceTick, axisMode);
			}

			return tickInfos;
		}

		/// <summary>
		/// Nominal values encode each size. Zero hides the size (infinite width). A positive value
		/// is the size's own value, with its width scaled by the value ratio. A negative value is a
		/// multiplier from the neighbouring size. The table is built outward from the reference
		/// size, first through sizes declared before it, then through those declared after. Widths
		/// are rounded to whole pixels. For example, a neighbour of value 10 and width 20 with
		/// nominal 50 gets width 100.
		/// </summary>
		private static Dictionary<TickSize, TickInfo> GetTickWidths(ZoomStage stage, TickInfo referenceTick, AxisMode axisMode)
		{
			var tickInfos = new Dictionary<TickSize, TickInfo>(Enum.GetValues(typeof (TickSize)).Length);

			// get reference tick nominal value
			double referenceNominalValue = stage.GetNominalTickValue(referenceTick.Size);
            // A positive nominal value for the reference size takes precedence over the value
            // carried by the reference tick.
            double referenceValue = referenceNominalValue > 0 && referenceNominalValue != 0 ? referenceNominalValue : referenceTick.Value;
            double referenceTickWidth = referenceNominalValue == 0 ? double.PositiveInfinity : referenceTick.Width;


            var refTick = new TickInfo(referenceTick.Size, referenceTickWidth, referenceValue, referenceNominalValue);
			tickInfos.Add(refTick.Size, refTick);

			TickInfo tick = refTick;
			foreach (TickSize tickSize in TickSizes.Reverse().SkipWhile(ts => ts != refTick.Size).Skip(1))
			{
				double nominalValue = stage.GetNominalTickValue(tickSize);
				if (nominalValue == 0)
				{
					tickInfos.Add(tickSize, new TickInfo(tickSize, double.PositiveInfinity, nominalValue, nominalValue));
				}
				else
				{
					double tickValue;
					double tickWidth;
					if (nominalValue > 0)
					{
						double valueRatio = nominalValue/tick.Value;
						tickValue = nominalValue;
						tickWidth = Math.Round(valueRatio*tick.Width);
					}
					else
					{
						// Toward sizes declared earlier, a negative nominal multiplies the
						// neighbour: value 10, width 20 and nominal -5 give value 50 and width
						// 100.
						double inverseNomValue = Math.Abs(nominalValue);
						tickValue = inverseNomValue*tick.Value;
						tickWidth = Math.Round(inverseNomValue*tick.Width);
					}

					var tickInfo = new TickInfo(tickSize, tickWidth, tickValue, nominalValue);
					tickInfos.Add(tickSize, tickInfo);
					tick = tickInfo;
				}
			}

			tick = refTick;
			foreach (TickSize tickSize in TickSizes.SkipWhile(ts => ts != refTick.Size).Skip(1))
			{
				double nominalValue = stage.GetNominalTickValue(tickSize);
				if (nominalValue == 0)
				{
					tickInfos.Add(tickSize, new TickInfo(tickSize, double.PositiveInfinity, nominalValue, nominalValue));
				}
				else
				{
					double tickValue;
					double tickWidth;
					if (nominalValue > 0)
					{
						double valueRatio = nominalValue/tick.Value;
						tickValue = nominalValue;
						tickWidth = Math.Round(valueRatio*tick.Width);
					}
					else
					{
						// Toward sizes declared later, the neighbour's own negative nominal
						// divides: a neighbour with value 50, width 100 and nominal -5 gives value
						// 10 and width 20.
						double inverseNomValue = Math.Abs(tick.NominalValue);
						tickValue = tick.Value/inverseNomValue;
						tickWidth = Math.Round(tick.Width/inverseNomValue);
					}

					var tickInfo = new TickInfo(tickSize, tickWidth, tickValue, nominalValue);
					tickInfos.Add(tickSize, tickInfo);
					tick = tickInfo;
				}
			}

			return tickInfos;
		}

		/// <summary>
		/// Stages with a fixed base value (positive) only rescale the stage's width by the ratio of
		/// pixel values. Otherwise the value spanned by the stage width is rounded to a 1-2-5 step
		/// and the width is recomputed from it. For example, pixelValue 0.37 and width 10 give 3.7,
		/// which rounds up to 5, and width round(13.51) = 14. The width never falls below the
		/// minimum.
		/// </summary>
		private static TickInfo ComputeBaseTick(ZoomStage stage, double nominalPixValue, double minTickWidth, int skipCount, bool roundUp)
		{
			TickInfo baseTickInfo;

			if (stage.BaseTick.Value > 0)
			{
				double width = Math.Round(stage.BaseTick.PixelValue/nominalPixValue*stage.BaseTick.Width);
				baseTickInfo = new TickInfo(stage.BaseTick.Size, width, stage.BaseTick.Value, stage.BaseTick.NominalValue);
			}
			else
			{
				double value = RoundMantissa(nominalPixValue*stage.BaseTick.Width, roundUp, skipCount); // value is a multiple of 1, 2, 5 & 10
				double width = Math.Round(value/nominalPixValue);
				if (width < minTickWidth)
					width = minTickWidth;

				baseTickInfo = new TickInfo(stage.BaseTick.Size, width, value, stage.BaseTick.NominalValue);
			}

			return baseTickInfo;
		}

		/// <summary>
		/// Rounding up maps mantissa 3.7 to 5, and skipCount 2 moves it to 20. Rounding down maps
		/// 3.7 to 2, and each skip steps lower: 1, then 0.5. Mantissas of exactly 2 or 5 stay as
		/// they are when rounding up.
		/// </summary>
		private static double RoundMantissa(double value, bool roundUp, int skipCount)
		{
			double powerOfTen;
			double mantissa = GetMantissa(value, out powerOfTen);

			double roundedMantissa;
			if (roundUp)
			{
				int i;
				if (mantissa > 5)
					i = 2;
				else if (mantissa > 2)
					i = 1;
				else
					i = 0;

				i += skipCount;
				double mantissaBase = roundUpValues[i%3];
				double mantissaPower = powerOfTen*Math.Pow(10, (i/3));
				roundedMantissa = mantissaBase*mantissaPower;
			}
			else
			{
				int i;
				if (mantissa < 2)
					i = 2;
				else if (mantissa < 5)
					i = 1;
				else
					i = 0;

				i += skipCount;
				double mantissaBase = roundDownValues[i%3];
				double mantissaPower = powerOfTen*Math.Pow(10, (-i/3));
				roundedMantissa = mantissaBase*mantissaPower;
			}

			return roundedMantissa;
		}

		/// <summary>
		/// Splits a value into a mantissa in [1, 10) and a power of ten. For example, 3700 gives
		/// 3.7 and 1000. Zero or a negative input makes Log10 return -infinity or NaN, so the
		/// mantissa comes out NaN.
		/// </summary>
		private static double GetMantissa(double value, out double exponentValue)
		{
			exponentValue = Math.Pow(10.0, Math.Floor(Math.Log10(value)));
			double mantissa = value/exponentValue;
			return mantissa;
		}

		/// <summary>
		/// When the computed range is at least as wide as requested, this returns false. Otherwise
		/// a fixed-value stage not at index 0 moves back one stage, any other case raises
		/// skipCount, and it returns true so the caller retries.
		/// </summary>
		private bool DetectTooSmallRange(Melmevo.DataTypes.Range<double> requestedRange, Melmevo.DataTypes.Range<double> range, ref ZoomStage stage, ref int skipCount)
		{
			if (range.Width >= requestedRange.Width) return false;

			int zoomStageIndex = zoomStages.IndexOf(stage);

			if (zoomStageIndex > 0)
			{
				if (stage.BaseTick.Value > 0)
				{
					if (zoomStageIndex > 0)
						stage = zoomStages[(zoomStages.Count + zoomStageIndex - 1)%zoomStages.Count];
					else
						return false;
				}
				else
				{
					skipCount++;
				}
			}
			else
				skipCount++;

			return true;
		}
		
		/// <summary>
		/// Chooses which tick sizes carry labels, then builds them. Normally these are the visible
		/// sizes with finite width. Under SuppressLabelledTickChange they are all sizes from the
		/// largest down to the last labelled size. A null tick table returns null, and no labelled
		/// size returns an empty list with Milestone as the smallest size.
		/// </summary>
		private IEnumerable<LabelInfo> CreateLabels(Dictionary<TickSize, TickInfo> ticks, Melmevo.DataTypes.Range<double> range, double pixValue, double offset, TickSize lastLabelledTickSize, out TickSize minLabelledTickSize)
		{
			minLabelledTickSize = tickDefinitions.Values.Where(td => td.IsLabelVisible).OrderBy(td => td.Size).First().Size;

			if (ticks == null)
				return null;

			TickInfo[] labelledTickInfos;

			if (suppressLabelledTickChange)
			{
				labelledTickInfos = tickDefinitions.Values.OrderBy(t => t.Size).Reverse().TakeWhile(td => (int) td.Size >= (int) lastLabelledTickSize).Select(td => ticks[td.Size]).Reverse().ToArray();
				minLabelledTickSize = lastLabelledTickSize;
			}
			else
			{
				labelledTickInfos = tickDefinitions.Values.Where(td => td.IsLabelVisible).Select(td => ticks[td.Size]).Where(t => !double.IsInfinity(t.Width)).OrderBy(t => t.Size).ToArray();
				minLabelledTickSize = labelledTickInfos.First().Size;
			}

			if (!labelledTickInfos.Any())
			{
				minLabelledTickSize = TickSize.Milestone;
				return new List<LabelInfo>(0);
			}

			IEnumerable<LabelInfo> labels = GetLabels(ticks, pixValue, offset, labelledTickInfos);

			// When changing origin we should compute also labels that fell outside the displayed range (labels.Count() < 3)
			// Otherwise it might happen, that originally displayed labels disappear.
			// When labelled tick is prevented from changing (suppressLabelledTickChange) we should compute also the edge labels
			// Otherwise it might happen, that edge labels disappear
			if (!suppressLabelledTickChange && labels.Count() < 3 || suppressLabelledTickChange && minLabelledTickSize > lastLabelledTickSize)
			{
				// The search widens the set of labelled sizes one size at a time and keeps a wider
				// set only if it yields more labels, or, when suppressed, once it reaches the
				// remembered size.
				IEnumerable<LabelInfo> extLabels = null;

				int i = tickDefinitions.Values.Count(td => td.IsLabelVisible);
				++i;
				while (i < tickDefinitions.Count &&
				       ((!suppressLabelledTickChange && labels.Count() < 3) || (suppressLabelledTickChange && minLabelledTickSize > lastLabelledTickSize)))
				{
					labelledTickInfos = tickDefinitions.Values.OrderBy(t => t.Size).Reverse().Take(i).Select(td => ticks[td.Size]).Reverse().ToArray();
					extLabels = GetLabels(ticks, pixValue, offset, labelledTickInfos);
					TickSize currentSize = labelledTickInfos.OrderBy(ti => ti.Size).First().Size;
					if ((!suppressLabelledTickChange && extLabels.Count() > labels.Count()) || (suppressLabelledTickChange && currentSize == lastLabelledTickSize))
					{
						labels = extLabels;
						minLabelledTickSize = currentSize;
					}
					i++;
				}
			}

			return labels;
		}

		/// <summary>
		/// The rounding factor is the power of ten at or above 1 / value of the smallest shown
		/// tick. For example, 0.02 gives 50 and then 100, while values of 2 or more give 1. Labels
		/// follow the smallest labelled spacing. Each value is the position's multiple of the
		/// matched size, so position 200, width 50 and value 5 give 20.
		/// </summary>
		private IEnumerable<LabelInfo> GetLabels(Dictionary<TickSize, TickInfo> ticks, double pixValue, double offset,
						       IEnumerable<TickInfo> labelledTickInfos)
		{
			KeyValuePair<TickSize, TickInfo> smallestDisplayedTick = ticks.FirstOrDefault(ti => (ti.Key >= labelledTickInfos.OrderBy(t => t.Width).First().Size && !double.IsInfinity(ti.Value.Width) && ti.Value.Width > 0));
			TickInfo smallestTick = smallestDisplayedTick.Value;
			if (smallestTick == null)
				return new List<LabelInfo>(0);

			double rawRoundingFactor = Math.Round(1.0/smallestTick.Value);
			double roundingFactor;
			if (rawRoundingFactor == 0)
				roundingFactor = 1;
			else
			{
				double rawRoundingFactorExp = Math.Ceiling(Math.Log10(rawRoundingFactor));
				roundingFactor = Math.Pow(10, rawRoundingFactorExp);
			}

			double minLabelledTickWidth = smallestTick.Width;
			var limits = GetTickPositionLimits(minLabelledTickWidth, pixValue, offset);
			// Only a capacity hint. A negative limits width would make it negative, so it is
			// clamped to zero.
			int count = (int) (limits.Width/minLabelledTickWidth) + 1;
			if (count < 0)
				count = 0;
			var labels = new List<LabelInfo>(count);
			double lastPosition = limits.Min - minLabelledTickWidth;

			for (double position = limits.Min; position <= limits.Max; position += minLabelledTickWidth)
			{
				// no need to compute labels at which whole display will be cleared because of no capacity
				// i.e. limits.Min is too low and do not depict exact tick
				if (position == lastPosition)
					break;

				// Stops at the first position that no labelled size divides, so labels are never
				// produced past a gap.
				TickInfo tickInfo = labelledTickInfos.Reverse().FirstOrDefault(tick => (Math.Abs(position - Math.Round(position/tick.Width)*tick.Width) < 0.5*minLabelledTickWidth));
				if (tickInfo == null)
					break;

				TickDefinition tickDefinition = tickDefinitions[tickInfo.Size];
				double value = Math.Round(position/tickInfo.Width)*tickInfo.Value;
				double localPosition = position - scaleOffset;
				labels.Add(new LabelInfo(null, localPosition, value, LabelFormat, LabelMode, AxisMode, tickDefinition, roundingFactor, null, null));

				lastPosition = position;
			}

			return labels;
		}

        /// <summary>
        /// Builds the label for a single position the same way GetLabels does. It returns null when
        /// no labelled size divides the position.
        /// </summary>
        private LabelInfo CreateLabel(double position, IEnumerable<TickInfo> labelledTickInfos, double minLabelledTickWidth, double roundingFactor = 1)
		{
			TickInfo tickInfo = labelledTickInfos.Reverse().FirstOrDefault(tick => (Math.Abs(position - Math.Round(position/tick.Width)*tick.Width) < 0.5*minLabelledTickWidth));
			if (tickInfo == null)
				return null;

			TickDefinition tickDefinition = tickDefinitions[tickInfo.Size];
			double value = Math.Round(position/tickInfo.Width)*tickInfo.Value;
			double localPosition = position - scaleOffset;
			return new LabelInfo(null, localPosition, value, LabelFormat, LabelMode, AxisMode, tickDefinition, roundingFactor, null, null);
		}

		/// <summary>
		/// When labels collide, this moves to a coarser setting and returns true so the caller
		/// retries. Fixed-value stages advance one index, except at index 0, where it gives up and
		/// returns false. Rounded stages raise skipCount instead. At the last stage it falls back
		/// to the first decimal stage.
		/// </summary>
		private bool DetectLabelOverlapping(double labelledTickWidth, IEnumerable<LabelInfo> labels, ref ZoomStage stage, ref int skipCount)
		{
			if (labels == null || !labels.Any())
				return false;

			bool overlapping = AreLabelsOverlapping(labels, labelledTickWidth);
			if (overlapping)
			{
				int zoomStageIndex = zoomStages.IndexOf(stage);

				if (zoomStageIndex < zoomStages.Count - 1)
				{
					if (stage.BaseTick.Value > 0)
					{
						if (zoomStageIndex > 0)
							stage = zoomStages[zoomStageIndex + 1];
						else
							overlapping = false;
					}
					else
					{
						skipCount++;
					}
				}
				else
				{
					ZoomStage stage1 = ZoomStage.GetDecimalZoomStages(MinTickWidth).FirstOrDefault();
					stage = stage1;
				}
			}

			return overlapping;
		}

		/// <summary>
		/// The labels overlap if any one is longer along the axis than the tick spacing minus both
		/// side margins. For example, spacing 40 with margins 5 and 5 leaves 30.
		/// </summary>
		private bool AreLabelsOverlapping(IEnumerable<LabelInfo> labels, double labelledTickWidth)
		{
			double maxLabelWidth = labelledTickWidth - (LabelMargin.Left + LabelMargin.Right);

			return perpendicularLabels
				       ? labels.Reverse().Any(l => l.FormattedText.Height > maxLabelWidth)
				       : labels.Reverse().Any(l => l.FormattedText.Width > maxLabelWidth);
		}

		/// <summary>
		/// Converts a physical point to a local one, where X runs along the scale from its origin
		/// and Y is the distance from the edge. The conversion depends on Dock and IsRightToLeft.
		/// </summary>
		internal Point PhysicalToLocalPoint(Point physicalPoint)
		{
			switch (Dock)
			{
				case Dock.Left:
					return
						IsRightToLeft
							? new Point(physicalPoint.Y, ScaleWidth - 1.0 - physicalPoint.X)
							: new Point(ScaleLength - physicalPoint.Y, ScaleWidth - 1.0 - physicalPoint.X);

				case Dock.Right:
					return
						IsRightToLeft
							? new Point(physicalPoint.Y, physicalPoint.X)
							: new Point(ScaleLength - 1.0 - physicalPoint.Y, physicalPoint.X);

				case Dock.Top:
					return
						IsRightToLeft
							? new Point(ScaleLength - 1.0 - physicalPoint.X, ScaleWidth - physicalPoint.Y)
							: new Point(physicalPoint.X, ScaleWidth - physicalPoint.Y);

				default:
					return
						IsRightToLeft
							? new Point(ScaleLength - 1.0 - physicalPoint.X, physicalPoint.Y)
							: new Point(physicalPoint.X, physicalPoint.Y);
			}
		}

		private Point LocalToPhysicalPoint(Point localPoint)
		{
			return LocalToPhysicalPoint(localPoint.X, localPoint.Y);
		}

		/// <summary>
		/// Local X is measured along the axis and Y away from the edge. Vertical docks swap them,
		/// and the Left dock and top-to-bottom direction are mirrored. For a bottom dock, (10.3, 5)
		/// becomes (10.5, 5).
		/// </summary>
		private Point LocalToPhysicalPoint(double x, double y)
		{
			// the 0.5 hack forces the lines of 1-pixel width to be drawn on integral pixel without antialiasing
			switch (Dock)
			{
				case Dock.Left:
					double y1 = x;
					x = ScaleWidth - y;
					y = IsRightToLeft ? y1 : ScaleLength - 1.0 - y1;
					y = Math.Floor(y) + 0.5;
					break;

				case Dock.Right:
					double temp = x;
					x = y;
					y = IsRightToLeft ? temp : ScaleLength - 1.0 - temp;
					y = Math.Floor(y) + 0.5;
					break;

				case Dock.Top:
					y = ScaleWidth - y;
					if (IsRightToLeft)
						x = ScaleLength - 1.0 - x;
					x = Math.Floor(x) + 0.5;
					break;

				default:
					if (IsRightToLeft)
						x = ScaleLength - 1.0 - x;
					x = Math.Floor(x) + 0.5;
					break;
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Returns the top-left origin at which DrawText should start, and the rotation to apply
		/// around it. Label width and height are subtracted where needed, so the text ends up on
		/// the scale side of the tick whatever the dock, direction and rotation. A Right dock
		/// rotates by 90 degrees, or by -90 for AlongAxisInverted.
		/// </summary>
		private Point GetPhysicalLabelLocation(Point localPoint, FormattedText label, out double textAngle)
		{
			switch (Dock)
			{
				case Dock.Left:
					if (perpendicularLabels)
					{
						textAngle = 0;
						return IsRightToLeft
							       ? new Point(ScaleWidth - localPoint.Y - label.Width, localPoint.X)
							       : new Point(ScaleWidth - localPoint.Y - label.Width, ScaleLength - 1.0 - localPoint.X - label.Height);
					}

					textAngle = -90;
					return IsRightToLeft
						       ? new Point(ScaleWidth - localPoint.Y - label.Height, localPoint.X + label.Width)
						       : new Point(ScaleWidth - localPoint.Y - label.Height, ScaleLength - 1.0 - localPoint.X);

				case Dock.Right: if (perpendicularLabels)
				{
					textAngle = 0;
					return IsRightToLeft ? new Point(localPoint.Y, localPoint.X) : new Point(localPoint.Y, ScaleLength - 1.0 - localPoint.X - label.Height);
				}

				if (LabelOrientation == LabelOrientationMode.AlongAxisInverted)
				{
					textAngle = -90;
					return IsRightToLeft ? new Point(localPoint.Y, localPoint.X + label.Width) : new Point(localPoint.Y, ScaleLength - 1.0 - localPoint.X);
				}

				textAngle = 90;
				return IsRightToLeft ? new Point(localPoint.Y + label.Height, localPoint.X) : new Point(localPoint.Y + label.Height, ScaleLength - 1.0 - localPoint.X - label.Width);

				case Dock.Top:
					if (perpendicularLabels)
					{
						textAngle = -90;
						return IsRightToLeft
									   ? new Point(ScaleLength - 1.0 - localPoint.X - label.Height, ScaleWidth - localPoint.Y)
									   : new Point(localPoint.X, ScaleWidth - localPoint.Y);
					}

					textAngle = 0;
					return IsRightToLeft
						       ? new Point(ScaleLength - 1.0 - localPoint.X - label.Width, ScaleWidth - localPoint.Y - label.Height)
						       : new Point(localPoint.X, ScaleWidth - localPoint.Y - label.Height);

				default:
					if (perpendicularLabels)
					{
						textAngle = -90;
						return IsRightToLeft
							       ? new Point(ScaleLength - 1.0 - localPoint.X - label.Height, localPoint.Y + label.Width)
							       : new Point(localPoint.X, localPoint.Y + label.Width);
					}

					textAngle = 0;
					return IsRightToLeft
						       ? new Point(ScaleLength - 1.0 - localPoint.X - label.Width, localPoint.Y)
						       : new Point(localPoint.X, localPoint.Y);
			}
		}

		/// <summary>
		/// The offset and local position are added before scaling. Offset 100, local 50 and
		/// pixelValue 0.5 give 75. A NaN result maps to 0.
		/// </summary>
		private double LocalPositionToValue(double localPosition)
		{
			double value = (scaleOffset + localPosition)*pixelValue;
			if (double.IsNaN(value))
				value = 0;
			return value;
		}

		public double PhysicalPointToValue(Point location)
		{
			return LocalPositionToValue(PhysicalToLocalPoint(location).X);
		}

		/// <summary>
		/// The inverse of LocalPositionToValue: 75 / 0.5 - 100 gives 50. A NaN result, such as 0 /
		/// 0, maps to 0.
		/// </summary>
		public double ValueToLocalPosition(double value)
		{
			double position = value/pixelValue - scaleOffset;
			if (double.IsNaN(position))
				position = 0;

			return position;
		}

		public Point ValueToPhysicalPoint(double value)
		{
			return LocalToPhysicalPoint(new Point(ValueToLocalPosition(value), 0));
		}

		/// <summary>
		/// The physical point is turned into a value first, so the value under the pointer stays
		/// where it is.
		/// </summary>
		public void Zoom(double ratio, Point physicalLocation, bool forceZoomOut = false)
		{
			Zoom(ratio, PhysicalPointToValue(physicalLocation), forceZoomOut);
		}

		/// <summary>
		/// A ratio above 1 zooms in by dividing the nominal pixel value. A ratio of 0 turns it into
		/// infinity, which LimitPixelValue clamps to the whole absolute range. Zooming out is
		/// refused once already zoomed out unless forced, and any zoom is refused for an empty
		/// absolute range. Range events are always raised.
		/// </summary>
		public void Zoom(double ratio, double zoomCenterValue, bool forceZoomOut = false)
		{
			if (Locked)
				return;

			if (ratio < 1 && IsZoomedOut && !forceZoomOut || absoluteRange.IsEmpty)
				return;

			SaveRangeEventsData();

			double zoomCenterLocalPosition = ValueToLocalPosition(zoomCenterValue);
			if (double.IsNaN(zoomCenterValue))
				zoomCenterValue = 0;

			// Try to achieve exact nominal PixelValue requested
			nominalPixelValue /= ratio;
			nominalPixelValue = LimitPixelValue(nominalPixelValue);

			// Zooming hack #1:
			// Sometimes zooming out does not zoom out enough due to rounding errors,
			// increment the nominal value until zooming out will have effect
			double minPixValue = absoluteRange.Width/Math.Abs(ScaleLength - 1.0);
			while (true)
			{
				pixelValue = nominalPixelValue;
				tickInfos = ComputeZoomAroundPosition(zoomCenterLocalPosition, zoomCenterValue, ref pixelValue, out zoomStage, out scaleOffset, out labelInfos, out displayedRange, out baseTick);
				nominalDisplayedRange = displayedRange;

				if (nominalPixelValue >= minPixValue && pixelValue < minPixValue)
					nominalPixelValue *= 1.02;
				else
					break;
			}

			actualRange = new Melmevo.DataTypes.Range<double>(LocalPositionToValue(0), LocalPositionToValue(Math.Abs(ScaleLength - 1.0)));

			Render();

			RaiseRangeEvents(true);
		}

		/// <summary>
		/// Returns 0 until ticks have been computed.
		/// </summary>
		public double GetTickValue(TickSize tickSize)
		{
			if (tickInfos == null)
				return 0;

			return tickInfos[tickSize].Value;
		}

		/// <summary>
		/// Returns the tick of the smallest size whose definition shows labels, or null before
		/// ticks exist or when no size shows labels.
		/// </summary>
		internal TickInfo GetSmallestLabelledTick()
		{
			if (tickInfos == null)
				return null;

			TickDefinition tickDefinition = tickDefinitions.Values.OrderBy(t => t.Size).FirstOrDefault(tgi => tgi.IsLabelVisible);

			if (tickDefinition != null)
				return tickInfos[tickDefinition.Size];
			TickInfo tickInfo = null;
			return tickInfo;
		}

		/// <summary>
		/// Pans while keeping the pixel value. If the absolute range has shrunk so the pixel value
		/// exceeds its cap, this zooms fully out around the centre through Zoom(0). Otherwise it
		/// only rebuilds labels for the new offset.
		/// </summary>
		public void SetScaleOffset(double offset, double scaleEndOffsetLimit = 0)
		{
			if (offset == scaleOffset || (Locked))
				return;

			SaveRangeEventsData();

			scaleOffset = LimitScaleOffset(offset, pixelValue, scaleEndOffsetLimit);
			displayedRange = new Melmevo.DataTypes.Range<double>(LocalPositionToValue(0), LocalPositionToValue(ScaleLength - 1));
            nominalDisplayedRange = displayedRange;
            actualRange = displayedRange;

			if (LimitPixelValue(pixelValue) != pixelValue && !IsZoomedOut)
				Zoom(0, displayedRange.Center);
			else
			{
				TickSize minLabelledTickSize;
				labelInfos = CreateLabels(tickInfos, displayedRange, pixelValue, scaleOffset, lastMinLabelledTickSize, out minLabelledTickSize);
				Render();
			}

			RaiseRangeEvents();
		}

		/// <summary>
		/// Applies both ranges together so the zoom is recomputed only once. Events are forced,
		/// because the snapped result may leave the offset and pixel value unchanged.
		/// </summary>
		public void SetRanges(Melmevo.DataTypes.Range<double> newAbsoluteRange, Melmevo.DataTypes.Range<double> newDisplayedRange)
		{
			// If Range is Locked then just do not change the displayed range 
			if (Locked || (newAbsoluteRange == absoluteRange && newDisplayedRange == displayedRange))
				return;

			SaveRangeEventsData();
			absoluteRange = newAbsoluteRange;
			displayedRange = newDisplayedRange;
            nominalDisplayedRange = newDisplayedRange;
			AcceptNewRange();

			RaiseRangeEvents(true);
		}

		/// <summary>
		/// Copies another scale's ranges, offset, pixel value, stage and base tick. Tick widths are
		/// rebuilt with that scale's minimum width and axis mode, and labels with this scale's own
		/// definitions. Locked is not checked and no range events are raised.
		/// </summary>
		public void SyncWith(Scale scale)
		{
			absoluteRange = scale.absoluteRange;
			displayedRange = scale.displayedRange;
			actualRange = scale.actualRange;
            nominalDisplayedRange = displayedRange;
			scaleOffset = scale.scaleOffset;
			zoomStage = scale.zoomStage;
			nominalPixelValue = scale.nominalPixelValue;
			pixelValue = scale.pixelValue;
			baseTick = scale.baseTick;
			tickInfos = ComputeTickWidths(scale.zoomStage, scale.baseTick, scale.MinTickWidth, scale.AxisMode);
			TickSize minLabelledTickSize;
			labelInfos = CreateLabels(tickInfos, displayedRange, scale.pixelValue, scale.scaleOffset, lastMinLabelledTickSize, out minLabelledTickSize);
			Render();
		}

		/// <summary>
		/// Caps the pixel value at the value that shows the entire absolute range, which is the
		/// furthest zoom-out. For example, width 1000 over length 201 gives a cap of 5. NaN is
		/// replaced by the cap, and a length of 1 or less is treated as 1.
		/// </summary>
		private double LimitPixelValue(double pixValue)
		{
			double pixValueLimited = pixValue;
			double visibleRange = ScaleLength - 1;
			if (visibleRange <= 0)
				visibleRange = 1;

			double minPixValue = absoluteRange.Width/visibleRange;
			if (pixValue > minPixValue || double.IsNaN(pixValue))
				pixValueLimited = minPixValue;

			return pixValueLimited;
		}

		protected override int VisualChildrenCount
		{
			[DebuggerStepThrough] get { return visuals.Count; }
		}

		/// <summary>
		/// Only index 0, the scale visual, exists.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			if (index < 0 || index >= visuals.Count)
				throw new ArgumentOutOfRangeException();
			return visuals[index];
		}
	}
}
