/*
 * Draws a WPF axis scale into one DrawingVisual: an edge line, ticks in up to four sizes, value
 * labels, and extra labels for threshold lines and for the active series' min and max. It also
 * keeps the mapping between values and pixels. Two fields carry that mapping: pixelValue, the
 * value units per pixel, and scaleOffset, the pixel position of local 0, so a value is
 * (scaleOffset + local position) * pixelValue. Setting ranges, zooming or panning picks a zoom
 * stage, tick widths and labels through ComputeZoomToRange or ComputeZoomAroundPosition, then
 * Render queues DrawScale on the dispatcher. Callers save the old offset and pixel value before
 * any change, so RaiseRangeEvents can compare afterwards and raise only the events that apply.
 * Drawing works in a local frame, x along the scale and y away from the edge, which is converted
 * to element coordinates by Dock and IsRightToLeft.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Melmevo.DataTypes;
    using Melmevo.DataTypes.Win;
    using Melmevo.Utilities;

    /// <summary>
    /// Element whose only visual child is scaleVisual. Changes to dependency properties rebuild the
    /// tick settings, while range, zoom and pan calls recompute the tick layout; both end in a
    /// queued redraw.
    /// </summary>
    internal class Scale : FrameworkElement
    {
        /// <summary>
        /// Holds scaleVisual as the single visual child; VisualChildrenCount and GetVisualChild
        /// expose it to WPF layout and hit testing.
        /// </summary>
        private readonly VisualCollection visuals;
        private readonly DrawingVisual scaleVisual = new DrawingVisual();
        /// <summary>
        /// One entry per TickSize. The constructor fills each entry with null and
        /// UpdateGraphicsSettings replaces all four with real definitions, so lookups by size are
        /// valid only after a graphics property has changed.
        /// </summary>
        private readonly Dictionary<TickSize, TickDefinition> tickDefinitions = new Dictionary<TickSize, TickDefinition>(Enum.GetValues(typeof(TickSize)).Length);
        /// <summary>
        /// Per tick size: pixel width and value of one tick interval. It stays null until a range
        /// is computed, and an entry with infinite width is a size that is not displayed.
        /// </summary>
        private Dictionary<TickSize, TickInfo> tickInfos;
        private IEnumerable<LabelInfo> labelInfos;
        /// <summary>
        /// Smallest tick size that carried labels in the last zoom calculation. CreateLabels uses
        /// it as a starting point, and it is kept when SuppressLabelledTickChange is set.
        /// </summary>
        private TickSize lastMinLabelledTickSize;
        private bool suppressLabelledTickChange = false;
        /// <summary>
        /// Nesting count of SuspendRendering calls. It is read and written only inside
        /// scaleRenderingLock, together with needRender, which marks that a redraw is pending or
        /// queued.
        /// </summary>
        private int suppressRenderCount;
        private bool needRender;
        private readonly SyncLock scaleRenderingLock = new SyncLock("SuspendScaleRenderingLock", 5000);
        /// <summary>
        /// Largest TickHeight over all definitions and over those without visible labels.
        /// ComputeVerticalLabelPosition uses these two values to place labels clear of the ticks.
        /// </summary>
        private double maxTickHeight;
        private double maxUnlabelledTickHeight;
        /// <summary>
        /// True when labels stay horizontal on a vertically docked scale, so the text runs across
        /// the scale rather than along it and its height becomes its extent along the axis.
        /// </summary>
        private bool perpendicularLabels;
        /// <summary>
        /// Smallest displayed tick of the current layout; DrawTicks steps through the positions in
        /// units of its width.
        /// </summary>
        private TickInfo baseTick;
        /// <summary>
        /// Value units per pixel after the zoom stage has been snapped to; nominalPixelValue is the
        /// requested figure before snapping, and Zoom divides it by its ratio.
        /// </summary>
        private double pixelValue;
        private double nominalPixelValue;
        private double scaleLength;
        private double scaleWidth;
        /// <summary>
        /// Pixel index of local position 0 measured from value 0. With pixelValue 0.5 and
        /// scaleOffset 200, local position 0 shows value 100.
        /// </summary>
        private double scaleOffset;
        private Range<double> displayedRange;
        private Range<double> nominalDisplayedRange;
        private Range<double> absoluteRange;
        private Range<double> actualRange;
        /// <summary>
        /// Re-entrancy guards for the two range setters; handlers of the events raised inside a
        /// setter can assign the property again without recursing.
        /// </summary>
        private bool settingDisplayedRange;
        private bool settingAbsoluteRange;
        /// <summary>
        /// Candidate zoom stages for the current AxisMode and MinTickWidth, rebuilt by
        /// UpdateGraphicsSettings. FindZoomStage searches it in list order, and
        /// DetectLabelOverlapping moves forward through it by index.
        /// </summary>
        private readonly List<ZoomStage> zoomStages = new List<ZoomStage>(111);
        private ZoomStage zoomStage;
        /// <summary>
        /// Largest extent across the scale reported so far; MeasureOverride never reports less than
        /// this once the drawn content exceeds the base size.
        /// </summary>
        private double maxLocalWidthSoFar;
        private bool overClickableImage;
        /// <summary>
        /// Labels drawn as images during the last DrawLabels pass. Mouse move and click handlers
        /// hit-test against it, and each DrawLabels call starts it again from null.
        /// </summary>
        private List<LabelInfo> clickables;
        /// <summary>
        /// Tick width in pixels and stage values used only when ScalingMode is Manual, to build a
        /// fixed ZoomStage in ComputeZoomToRange.
        /// </summary>
        private double manualTickWidth = 3d;
        private double[] manualTickValues = new double[] { 1d, 5d, 10d, 100d };

        // Unfortunately a control's properties can be set in XAML not necessarily
        // in a specific order and this class can raise events when properties are changed,
        // therefore we need to save some values when a new range is set to receive
        // relevant values via ScaleOffsetChangedEvent and ZoomChangedEvent.
        // The values will be used for RaiseRangeEvents method.
        private double oldScaleOffset;
        /// <summary>
        /// Both old values are filled by SaveRangeEventsData before a change and compared with the
        /// new ones in RaiseRangeEvents.
        /// </summary>
        private double oldPixelValue;

        /// <summary>
        /// Sets up the single child visual, pre-creates a dictionary slot for every tick size and
        /// hooks the mouse handlers for clickable label images. No ranges or ticks exist yet, so
        /// nothing is drawn until a range is set.
        /// </summary>
        public Scale()
        {
            // A VisualCollection created with this element as parent makes the added DrawingVisual
            // a logical visual child of the scale.
            this.visuals = new VisualCollection(this);
            this.visuals.Add(this.scaleVisual);

            // Pixel snapping and layout rounding keep the one-pixel tick lines, placed at
            // half-pixel centres by LocalToPhysicalPoint, sharp on device pixels.
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
            foreach (TickSize size in TickSizes)
            {
                this.tickDefinitions.Add(size, null);
            }

            // PreviewMouseMove and MouseLeave both lead to DoMouseMoveEffectOnClickableImages, and
            // PreviewMouseLeftButtonDown starts the icon animation.
            this.PreviewMouseMove += this.Scale_PreviewMouseMove;
            this.MouseLeave += this.Scale_MouseLeave;
            this.PreviewMouseLeftButtonDown += this.Scale_PreviewMouseLeftButtonDown;
        }

        private void Scale_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DoMouseMoveEffectOnClickableImages();
        }

        private void Scale_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            this.DoMouseMoveEffectOnClickableImages();
        }

        /// <summary>
        /// Hit-tests the image labels from the last draw. While the pointer is over any of them the
        /// scale is redrawn on each move. The first move or leave after the pointer has left one
        /// redraws once more and clears overClickableImage, so later moves away from images cause
        /// no redraw.
        /// </summary>
        private void DoMouseMoveEffectOnClickableImages()
        {
            if (this.clickables != null)
            {
                if (this.clickables.Any(c => c.IsMouseOver(this)))
                {
                    this.Cursor = Cursors.Hand;
                    this.overClickableImage = true;
                    this.DrawScale();
                }
                else if (this.overClickableImage)
                {
                    this.overClickableImage = false;
                    this.DrawScale();
                }
            }
        }

        /// <summary>
        /// Each image label under the pointer that has a click callback starts AnimateIcon with its
        /// Id, so overlapping images can each start an animation on one click.
        /// </summary>
        private void Scale_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.clickables != null)
            {
                Point p = e.GetPosition(this);
                foreach (var clickable in this.clickables)
                {
                    if (clickable.IsMouseOver(this) && clickable.ImageClickCallBack != null)
                    {
                        var args = new ThresholdLineIconClickedEventArgs(clickable.Id);
                        this.AnimateIcon(args, clickable.ImageClickCallBack);
                    }
                }
            }
        }

        /// <summary>
        /// Id of the label whose icon is pulsing, or null when none is. DrawLabel and
        /// ComputeHorizontalLabelPosition read it together with animatedLabelSizeBig to choose the
        /// image size.
        /// </summary>
        private string animatedLabelId = null;
        private bool animatedLabelSizeBig = false;
        /// <summary>
        /// Pulses one image label for as long as its click callback runs. A second click on the
        /// same label while it pulses is ignored. A click on another label first stops the current
        /// pulse. The callback runs on the thread pool, and when it returns the id is cleared if it
        /// still belongs to this label, which ends the loop below.
        /// </summary>
        private async void AnimateIcon(ThresholdLineIconClickedEventArgs args, Action<ThresholdLineIconClickedEventArgs> callback)
        {
            if (this.animatedLabelId != null)
            {
                if (this.animatedLabelId == args.EventMarkerId)
                {
                    return;
                }
                // Clearing the id ends the other label's loop. The 600 ms wait is longer than that
                // loop's 500 ms sleep, so it has time to notice, reset the size and redraw before
                // the new id is set.
                this.animatedLabelId = null;
                await Task.Delay(600);
            }
            this.animatedLabelId = args.EventMarkerId;
            // This task is not awaited, so the pulse loop below starts while the callback is still
            // running.
            Task.Run(() =>
            {
                callback(args);
                if (this.animatedLabelId == args.EventMarkerId)
                {
                    this.animatedLabelId = null;
                }
            });
            // Toggles the size every 500 ms, until the id is cleared or replaced, and redraws
            // through the application dispatcher, since DrawScale opens the visual's drawing
            // context.
            await Task.Run(() =>
            {
                while (this.animatedLabelId != null && this.animatedLabelId == args.EventMarkerId)
                {
                    this.animatedLabelSizeBig = !this.animatedLabelSizeBig;
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() => this.DrawScale());
                    System.Threading.Thread.Sleep(500);
                }
                this.animatedLabelSizeBig = false;
                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() => this.DrawScale());

            });
        }

        /// <summary>
        /// Gets or sets a value indicating how to dock the scale at the edge of its containing layout panel.
        /// </summary>
        [
        Description("Dock position deciding on which side the scale will be drawn. Setting dock to Left draws the scale on the right edge."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Dock Dock
        {
            // Backed by DockProperty; a change goes through OnGraphicsPropertyChanged, which
            // recomputes perpendicularLabels and the whole tick layout, because every coordinate
            // conversion switches on Dock.
            [DebuggerStepThrough]
            get { return (Dock)this.GetValue(DockProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(DockProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to use the direction opposite to the normal
        /// (right to left, top to bottom) to draw the scale.
        /// </summary>
        [
        Description("True to draw the scale in the opposite direction (right to left, top to bottom)."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public bool IsRightToLeft
        {
            // Reverses the along-axis coordinate in LocalToPhysicalPoint, PhysicalToLocalPoint and
            // GetPhysicalLabelLocation; a change rebuilds and redraws through
            // OnGraphicsPropertyChanged.
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(IsRightToLeftProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(IsRightToLeftProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating Maximum allowed scale length (in pixels) which is going to be used
        /// in AutomaticWithResizing scaling mode.
        /// </summary>
        [
        Description("Maximum allowed scale length (in pixels) which is going to be used in AutomaticWithResizing scaling mode."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public double MaxLength
        {
            [DebuggerStepThrough]
            get { return (double)this.GetValue(MaxLengthProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MaxLengthProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating label alignment relative to the tick.
        /// Setting this property to a value different than <see cref="AlignmentX.Center"/>
        /// forces <see cref="LabelOrientation"/> property to be <c>LabelOrientationMode.AlongAxis</c>.
        /// </summary>
        [
        Description("Label alignment relative to the tick. Setting this property to a value different than Center forces LabelOrientation to be AlongScale."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public AlignmentX LabelAlignment
        {
            // A change goes through OnLabelAlignmentPropertyChanged, which may also change
            // LabelOrientation before the common rebuild.
            [DebuggerStepThrough]
            get { return (AlignmentX)this.GetValue(LabelAlignmentProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelAlignmentProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to draw the tick labels at the same level.
        /// </summary>
        [
        Description("True to draw all tick labels at the same level independently from varying tick heights."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public bool SameLevelLabels
        {
            // When true, ComputeVerticalLabelPosition puts every label at one depth based on
            // maxTickHeight instead of at the top of its own tick.
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(SameLevelLabelsProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(SameLevelLabelsProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating label orientation mode.
        /// Since vertical labels must always be centred, setting this property to
        /// <see cref="LabelOrientationMode.AlwaysHorizontal"/> forces
        /// <see cref="LabelAlignment"/> property to be <c>AlignmentX.Center</c>.
        /// </summary>
        [
        Description("Label orientation mode. Since vertical labels must always be centred, setting this property to a value different than AlongAxis forces label alignment to be Center."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public LabelOrientationMode LabelOrientation
        {
            // A change goes through OnLabelOrientationPropertyChanged; AlwaysHorizontal on a Left
            // or Right dock turns on perpendicularLabels.
            [DebuggerStepThrough]
            get { return (LabelOrientationMode)this.GetValue(LabelOrientationProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelOrientationProperty, value); }
        }
        /// <summary>
        /// Gets or sets a label margin in local coordinate system (Bottom is towards the ticks; Left is towards scale origin).
        /// </summary>
        [
        Description("The label margin in local coordinate system: Bottom is towards the ticks; Left is towards scale origin."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Thickness LabelMargin
        {
            // Left and Right act as gaps along the axis next to the tick for non-centred labels
            // and reduce the room per label in AreLabelsOverlapping; Bottom is the gap between
            // ticks and labels.
            [DebuggerStepThrough]
            get { return (Thickness)this.GetValue(LabelMarginProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelMarginProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating label mode (LabelMode.Local for values like 1s, 2m, 3h - mainly timelines,
        /// LabelMode.Global for values like 834.15, 11.7 - mainly charts).
        /// </summary>
        [
        Description("Label mode: Local for values like 1s, 2m, 3h (mainly timelines); Global for values like 834.15, 11.7 (mainly charts)."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public LabelMode LabelMode
        {
            [DebuggerStepThrough]
            get { return (LabelMode)this.GetValue(LabelModeProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelModeProperty, value); }
        }
        /// <summary>
        /// Gets or sets a format string used for displaying values in labels.
        /// </summary>
        [
        Description("Format string used for displaying values in labels"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public string LabelFormat
        {
            // Passed to every ordinary tick label; threshold and min/max labels use their own
            // format in GetThresholdLabelInfo.
            [DebuggerStepThrough]
            get { return (string)this.GetValue(LabelFormatProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelFormatProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Brush"/> used for painting tick labels.  If the brush is not null,
        /// it will be used for all tick labels; otherwise label brushes defined for individual
        /// tick types are used. The default value is null.
        /// </summary>
        [
        Description("Brush used for painting tick labels. If the brush is null, label brushes defined for individual tick types are used.  The default value is null."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Brush LabelForeground
        {
            // When set, UpdateGraphicsSettings freezes this brush and gives every tick definition
            // its own frozen copy of it as the label foreground.
            [DebuggerStepThrough]
            get { return (Brush)this.GetValue(LabelForegroundProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LabelForegroundProperty, value); }
        }
        /// <summary>
        /// Gets or sets a BindingList of <see cref="ThresholdLine"/> definitions.
        /// </summary>
        [
        Description("List of definitions of threshold lines"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public BindingList<ThresholdLine> ThresholdLines
        {
            // Replacing the list only moves the ListChanged subscription in
            // OnThresholdLinesPropertyChanged; edits to the subscribed list trigger Render.
            get { return (BindingList<ThresholdLine>)this.GetValue(ThresholdLinesProperty); }
            set { this.SetValue(ThresholdLinesProperty, value); }
        }

        /// <summary>
        /// The weak event manager means the subscribed list holds no strong reference to the scale.
        /// The handler leaves the old list before joining the new one, so a scale listens to at
        /// most one list.
        /// </summary>
        static private void OnThresholdLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Scale control))
            {
                return;
            }

            if (e.OldValue is BindingList<ThresholdLine> oldBl)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.RemoveHandler(oldBl, "ListChanged", control.OnThresholdLinesListChanged);
            }

            if (e.NewValue is BindingList<ThresholdLine> newBl)
            {
                WeakEventManager<BindingList<ThresholdLine>, ListChangedEventArgs>.AddHandler(newBl, "ListChanged", control.OnThresholdLinesListChanged);
            }
        }

        /// <summary>
        /// Any list change, including a change to an item, queues a redraw; threshold labels are
        /// rebuilt from the list inside DrawLabels, so no other state has to be updated.
        /// </summary>
        private void OnThresholdLinesListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            this.Render();
        }

        /// <summary>
        /// Gets or sets a <see cref="Pen"/> used for drawing the bottom edge of the scale.
        /// </summary>
        [
        Description("Pen used for drawing the bottom edge of the scale"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Pen EdgePen
        {
            // DrawEdge draws nothing when the pen's thickness is 0.
            [DebuggerStepThrough]
            get { return (Pen)this.GetValue(EdgePenProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(EdgePenProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating minimum allowed width of a minor tick (the distance between minor ticks).
        /// </summary>
        [
        Description("Minimum allowed width of a minor tick (the distance between minor ticks)."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public double MinTickWidth
        {
            // Lower bound in pixels for the smallest displayed tick interval; it also feeds the
            // zoom stage lists, so a change rebuilds them.
            [DebuggerStepThrough]
            get { return (double)this.GetValue(MinTickWidthProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinTickWidthProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Tick"/> that defines a visual definition of a minor tick.
        /// </summary>
        [
        Description("Visual definition of a minor tick"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Tick MinorTick
        {
            [DebuggerStepThrough]
            get { return (Tick)this.GetValue(MinorTickProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MinorTickProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Tick"/> that defines a visual definition of a medium tick.
        /// </summary>
        [
        Description("Visual definition of a medium tick."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Tick MediumTick
        {
            [DebuggerStepThrough]
            get { return (Tick)this.GetValue(MediumTickProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MediumTickProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Tick"/> that defines a visual definition of a major tick.
        /// </summary>
        [
        Description("Visual definition of a major tick."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Tick MajorTick
        {
            [DebuggerStepThrough]
            get { return (Tick)this.GetValue(MajorTickProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MajorTickProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Tick"/> that defines a visual definition of a milestone tick.
        /// </summary>
        [
        Description("Visual definition of a milestone tick."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Tick MilestoneTick
        {
            [DebuggerStepThrough]
            get { return (Tick)this.GetValue(MilestoneTickProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(MilestoneTickProperty, value); }
        }
        /// <summary>
        /// Gets or sets a <see cref="Brush"/> used for painting all ticks on this scale.  If the brush
        /// is not null, it will be used for all ticks; otherwise Pens defined for individual
        /// tick types are used. The default value is null.
        /// </summary>
        [
        Description("Brush used for painting all ticks on this scale. If the brush is null, Pens defined for individual tick types are used.  The default value is null."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public Brush TickBrush
        {
            [DebuggerStepThrough]
            get { return (Brush)this.GetValue(TickBrushProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(TickBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating scaling mode (the way the ticks are calculated for the displayed range).
        /// </summary>
        [
        Description("Scaling mode (the way the ticks are calculated for the displayed range)."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public ScalingMode ScalingMode
        {
            // Selects the branch in ComputeZoomToRange that turns a requested range into a pixel
            // value and tick layout.
            [DebuggerStepThrough]
            get { return (ScalingMode)this.GetValue(ScalingModeProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(ScalingModeProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating axis mode (decimal, time, etc.).
        /// </summary>
        [
        Description("Axis mode: decimal, time, etc."),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public AxisMode AxisMode
        {
            // Chooses between the decimal and time zoom stage lists and is passed to the tick
            // width and label calculations.
            [DebuggerStepThrough]
            get { return (AxisMode)this.GetValue(AxisModeProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(AxisModeProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to lock the scale against zooming and panning
        /// </summary>
        [
        Description("True to lock the scale against zooming and panning"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public bool Locked
        {
            // When true, the DisplayedRange setter, Zoom, SetScaleOffset and SetRanges return
            // without doing anything; the AbsoluteRange setter and SyncWith still apply.
            [DebuggerStepThrough]
            get { return (bool)this.GetValue(LockedProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(LockedProperty, value); }
        }

        /// <summary>
        /// ActiveDataSeriesInfo
        /// </summary>
        [
        Description("ActiveDataSeriesInfo"),
        Category("Common"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        ]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            // Its min/max labels appear on Left or Right docked scales when
            // MinMaxVisibleWhenActive is set; any property change on the object queues a redraw.
            get { return (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty); }
            set { SetValue(ActiveDataSeriesInfoProperty, value); }
        }

        /// <summary>
        /// Same weak subscription swap as for ThresholdLines, but this handler also renders at
        /// once, so the min/max labels follow a new series straight away.
        /// </summary>
        private static void OnActiveDataSeriesInfoPropertyChanged(DependencyObject dependencyObject,
                                                   DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Scale control))
            {
                return;
            }

            if (e.OldValue is DataSeriesInfo oldDataSeries)
            {
                WeakEventManager<DataSeriesInfo, PropertyChangedEventArgs>.RemoveHandler(oldDataSeries, "PropertyChanged", control.OnActiveDataSeriesInfoObjectPropertyChanged);
            }

            if (e.NewValue is DataSeriesInfo newDataSeries)
            {
                WeakEventManager<DataSeriesInfo, PropertyChangedEventArgs>.AddHandler(newDataSeries, "PropertyChanged", control.OnActiveDataSeriesInfoObjectPropertyChanged);
            }

            control.Render();
        }
        private void OnActiveDataSeriesInfoObjectPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.Render();
        }

        /// <summary>
        /// Any alignment other than Center forces AlongAxis orientation. That setter runs
        /// OnLabelOrientationPropertyChanged, which leaves the alignment alone because only
        /// AlwaysHorizontal resets it, so the two handlers cannot loop. The settings are then
        /// rebuilt once per handler.
        /// </summary>
        static private void OnLabelAlignmentPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Scale scale))
                return;

            if ((AlignmentX)e.NewValue != AlignmentX.Center)
            {
                scale.LabelOrientation = LabelOrientationMode.AlongAxis;
            }

            OnGraphicsPropertyChanged(dependencyObject, e);
        }

        /// <summary>
        /// Reads the current property, which already holds the new value. AlwaysHorizontal resets
        /// alignment to Center; that handler sees Center and does not change orientation again.
        /// </summary>
        static private void OnLabelOrientationPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Scale scale))
                return;

            LabelOrientationMode orientation = (LabelOrientationMode)e.NewValue;

            if (scale.LabelOrientation == LabelOrientationMode.AlwaysHorizontal)
            {
                scale.LabelAlignment = AlignmentX.Center;
            }

            OnGraphicsPropertyChanged(dependencyObject, e);
        }

        /// <summary>
        /// Common path for visual settings. The old offset and pixel value are saved before the
        /// rebuild so RaiseRangeEvents reports only real changes, and DesiredWidthChanged is raised
        /// every time, since tick heights or label sizes may have changed the scale's extent.
        /// </summary>
        static private void OnGraphicsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is Scale scale))
                return;

            scale.SaveRangeEventsData();
            scale.UpdateGraphicsSettings();
            scale.Render();
            scale.RaiseRangeEvents();
            scale.RaiseDesiredWidthChangedEvent();
        }

        /// <summary>
        /// Rebuilds everything derived from the dependency properties: the label orientation flag,
        /// the four tick definitions with shared brushes applied, the tick height maxima and the
        /// zoom stage list. When the element is loaded it also recomputes the tick layout for the
        /// current displayed range.
        /// </summary>
        private void UpdateGraphicsSettings()
        {
            // Only Left and Right docks can make labels perpendicular, so DrawLabels and
            // ComputeVerticalLabelPosition can treat their Left-or-Bottom branch as the Left dock
            // in practice.
            this.perpendicularLabels = (this.LabelOrientation == LabelOrientationMode.AlwaysHorizontal) && ((this.Dock == Dock.Left) || (this.Dock == Dock.Right));

            this.tickDefinitions[TickSize.Minor] = new TickDefinition(TickSize.Minor, this.MinorTick, this);
            this.tickDefinitions[TickSize.Medium] = new TickDefinition(TickSize.Medium, this.MediumTick, this);
            this.tickDefinitions[TickSize.Major] = new TickDefinition(TickSize.Major, this.MajorTick, this);
            this.tickDefinitions[TickSize.Milestone] = new TickDefinition(TickSize.Milestone, this.MilestoneTick, this);

            // The shared brush is frozen once. Each definition's pen is cloned before the brush is
            // replaced, so the Tick objects' own pens are not modified and the frozen copies can
            // be reused by every draw.
            if (this.TickBrush != null)
            {
                if (!this.TickBrush.IsFrozen)
                {
                    this.TickBrush.Freeze();
                }

                foreach (TickDefinition td in this.tickDefinitions.Values)
                {
                    td.TickPen = td.TickPen.Clone();
                    td.TickPen.Brush = this.TickBrush;
                    td.TickPen.Freeze();
                }
            }

            if (this.LabelForeground != null)
            {
                if (!this.LabelForeground.IsFrozen)
                {
                    this.LabelForeground.Freeze();
                }

                foreach (TickDefinition td in this.tickDefinitions.Values)
                {
                    td.LabelForeground = this.LabelForeground.Clone();
                    td.LabelForeground.Freeze();
                }
            }

            // Example: unlabelled minor 3 and medium 5, labelled major 8 and milestone 12 gives
            // maxTickHeight 12 and maxUnlabelledTickHeight 5.
            this.maxTickHeight = 0;
            this.maxUnlabelledTickHeight = 0;
            foreach (TickDefinition td in this.tickDefinitions.Values)
            {
                if (td.TickHeight > this.maxTickHeight)
                {
                    this.maxTickHeight = td.TickHeight;
                }

                if (!td.IsLabelVisible && td.TickHeight > this.maxUnlabelledTickHeight)
                {
                    this.maxUnlabelledTickHeight = td.TickHeight;
                }
            }

            // The stage lists depend on MinTickWidth, so they are rebuilt here, and the current
            // stage goes back to the first entry until the next zoom calculation.
            this.zoomStages.Clear();
            if (this.AxisMode == AxisMode.Decimal)
            {
                this.zoomStages.AddRange(ZoomStage.GetDecimalZoomStages(this.MinTickWidth));
            }
            else if (this.AxisMode == AxisMode.Time)
            {
                this.zoomStages.AddRange(ZoomStage.GetTimeZoomStages(this.MinTickWidth));
            }

            this.zoomStage = this.zoomStages[0];

            if (this.IsLoaded)
            {
                // Keeps the displayed range's start at local position 0. Example: range 0..1000
                // over a 501-pixel scale gives a requested 2 units per pixel before the stage
                // snaps it.
                this.pixelValue = this.DisplayedRange.Width / Math.Abs(this.ScaleLength - 1);
                this.tickInfos = this.ComputeZoomAroundPosition(0, this.DisplayedRange.Min, ref this.pixelValue, out this.zoomStage, out this.scaleOffset, out this.labelInfos, out this.displayedRange, out this.baseTick);

                // The nominal range is taken over only when none has been set yet, so a rebuild
                // from a property change does not replace a range that was requested earlier.
                if (this.nominalDisplayedRange.IsEmpty)
                {
                    this.nominalDisplayedRange = this.displayedRange;
                }
                this.nominalPixelValue = this.pixelValue;
            }
        }

        public Range<double> DisplayedRange
        {
            [DebuggerStepThrough]
            get { return this.displayedRange; }

            // The change is ignored when locked, when already inside this setter, or when the
            // value is equal. AcceptNewRange may widen or shift displayedRange through its ref
            // argument, so the stored range can differ from the assigned one;
            // nominalDisplayedRange keeps the request.
            set
            {
                if (this.Locked || this.settingDisplayedRange || (value == this.displayedRange))
                {
                    return;
                }

                this.settingDisplayedRange = true;
                this.SaveRangeEventsData();

                this.displayedRange = value;
                this.nominalDisplayedRange = value;
                this.AcceptNewRange();

                this.RaiseRangeEvents();

                this.settingDisplayedRange = false;
            }
        }

        public Range<double> AbsoluteRange
        {
            [DebuggerStepThrough]
            get { return this.absoluteRange; }

            // Only an absolute range that no longer contains the displayed range forces a
            // recalculation. Without a layout yet, the view zooms to the whole new range.
            // Otherwise only tick widths and labels are rebuilt for the current stage, and
            // pixelValue and scaleOffset stay as they were. An empty absolute range clears all
            // ticks, labels and ranges. In every case a redraw is queued and range events are
            // raised.
            set
            {
                if ((value == this.absoluteRange) || this.settingAbsoluteRange)
                {
                    return;
                }

                this.settingAbsoluteRange = true;
                this.absoluteRange = value;

                if (!this.absoluteRange.IsEmpty && ((this.absoluteRange.Min > this.displayedRange.Min) || (this.absoluteRange.Max < this.displayedRange.Max)))
                {
                    this.SaveRangeEventsData();
                    if (this.baseTick == null || this.displayedRange.IsEmpty)
                    {
                        this.displayedRange = value;
                        this.tickInfos = this.ComputeZoomToRange(ref this.displayedRange, out this.pixelValue, out this.zoomStage, out this.scaleOffset, out this.labelInfos, out this.baseTick);
                    }
                    else
                    {
                        this.tickInfos = ComputeTickWidths(this.zoomStage, this.baseTick, this.MinTickWidth, this.AxisMode);
                    }

                    this.nominalPixelValue = this.pixelValue;
                    // The actual range is the span from local pixel 0 to the last pixel,
                    // ScaleLength - 1.
                    this.actualRange = new Range<double>(this.LocalPositionToValue(0), this.LocalPositionToValue(Math.Abs(this.ScaleLength - 1)));
                    TickSize suggestedLabelledTick;
                    this.labelInfos = this.CreateLabels(this.tickInfos, this.displayedRange, this.pixelValue, this.scaleOffset, this.lastMinLabelledTickSize, out suggestedLabelledTick);
                }
                else if (this.absoluteRange.IsEmpty)
                {
                    this.tickInfos = null;
                    this.labelInfos = null;
                    this.actualRange = Range<double>.Empty;
                    this.displayedRange = Range<double>.Empty;
                }

                this.Render();
                this.RaiseRangeEvents();

                this.settingAbsoluteRange = false;
            }
        }

        /// <summary>
        /// Value range of the first and last pixels as last computed by a range, zoom or pan call.
        /// </summary>
        public Range<double> ActualRange
        {
            [DebuggerStepThrough]
            get { return this.actualRange; }
        }

        /// <summary>
        /// True when both ends are within half a pixel of the absolute range. Example: absolute
        /// 0..1000, pixelValue 2, displayed 0.8..999.5 gives 0.8 &lt;= 1 and 999.5 &gt;= 999, so
        /// true. An empty absolute range always gives false.
        /// </summary>
        public bool IsZoomedOut
        {
            get { return this.DisplayedRange.Min <= this.AbsoluteRange.Min + 0.5 * this.PixelValue && this.DisplayedRange.Max >= this.AbsoluteRange.Max - 0.5 * this.PixelValue && !this.AbsoluteRange.IsEmpty; }
        }

        public double ScaleOffset
        {
            [DebuggerStepThrough]
            get { return this.scaleOffset; }

            // Goes through SetScaleOffset, so panning by property is clamped to the absolute range
            // and raises range events.
            set { this.SetScaleOffset(value); }
        }

        /// <summary>
        /// All TickSize members in the enum's declaration order; GetTickWidths walks it in both
        /// directions from the reference tick.
        /// </summary>
        internal static IEnumerable<TickSize> TickSizes
        {
            [DebuggerStepThrough]
            get { return Enum.GetValues(typeof(TickSize)).Cast<TickSize>(); }
        }

        public double ManualTickWidth
        {
            [DebuggerStepThrough]
            get { return this.manualTickWidth; }
            [DebuggerStepThrough]
            set { this.manualTickWidth = value; }
        }

        public double[] ManualTickValues
        {
            [DebuggerStepThrough]
            get { return this.manualTickValues; }
            [DebuggerStepThrough]
            set { this.manualTickValues = value; }
        }

        /// <summary>
        /// When true, CreateLabels keeps lastMinLabelledTickSize as the smallest labelled size
        /// instead of choosing the one that gives at least three labels.
        /// </summary>
        internal bool SuppressLabelledTickChange
        {
            [DebuggerStepThrough]
            get { return this.suppressLabelledTickChange; }
            [DebuggerStepThrough]
            set { this.suppressLabelledTickChange = value; }
        }

        internal double PixelValue
        {
            [DebuggerStepThrough]
            get { return this.pixelValue; }
        }

        public double ScaleLength
        {
            [DebuggerStepThrough]
            get { return this.scaleLength; }
            // Setting stores the pixel length and queues a redraw only; pixelValue and scaleOffset
            // are not recomputed until the next range, zoom or pan call.
            set { this.scaleLength = value; this.Render(); }
        }

        public double ScaleWidth
        {
            [DebuggerStepThrough]
            get { return this.scaleWidth; }
            set { this.scaleWidth = value; this.Render(); }
        }

        /// <summary>
        /// Extent of the drawn content across the scale, rounded up to whole pixels: width for Left
        /// and Right docks, height for Top and Bottom. An empty drawing gives 0.
        /// </summary>
        internal double DesiredWidth
        {
            get
            {
                Rect contentBounds = this.scaleVisual.ContentBounds;
                if (contentBounds.IsEmpty)
                {
                    return 0.0;
                }

                return Math.Ceiling(this.Dock == Dock.Left || this.Dock == Dock.Right ? contentBounds.Width : contentBounds.Height);
            }
        }

        /// <summary>
        /// All four events use bubbling routing, so a containing chart can handle them for any of
        /// its scales.
        /// </summary>
        public event RoutedEventHandler ScaleOffsetChanged
        {
            add { this.AddHandler(ScaleOffsetChangedEvent, value); }
            remove { this.RemoveHandler(ScaleOffsetChangedEvent, value); }
        }

        private void RaiseScaleOffsetChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ScaleOffsetChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler ZoomChanged
        {
            add { this.AddHandler(ZoomChangedEvent, value); }
            remove { this.RemoveHandler(ZoomChangedEvent, value); }
        }

        private void RaiseZoomChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ZoomChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler DisplayedRangeChanged
        {
            add { this.AddHandler(DisplayedRangeChangedEvent, value); }
            remove { this.RemoveHandler(DisplayedRangeChangedEvent, value); }
        }

        private void RaiseDisplayedRangeChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DisplayedRangeChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler DesiredWidthChanged
        {
            add { this.AddHandler(DesiredWidthChangedEvent, value); }
            remove { this.RemoveHandler(DesiredWidthChangedEvent, value); }
        }

        private void RaiseDesiredWidthChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DesiredWidthChangedEvent);
            this.RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// After the new range is set and scale offset and pixel value are computed, we need
        /// to save them for the range events. This method is called when ranged events are needed
        /// to be raised.
        /// </summary>
        private void SaveRangeEventsData()
        {
            this.oldScaleOffset = this.scaleOffset;
            this.oldPixelValue = this.pixelValue;
        }

        /// <summary>
        /// Compares with the values from SaveRangeEventsData. Example: a pan without zoom raises
        /// ScaleOffsetChanged and DisplayedRangeChanged but not ZoomChanged. With forceEvents all
        /// three are raised in the same order.
        /// </summary>
        internal void RaiseRangeEvents(bool forceEvents = false)
        {
            if ((this.scaleOffset != this.oldScaleOffset) || forceEvents)
            {
                RaiseScaleOffsetChangedEvent();
            }

            if ((this.pixelValue != this.oldPixelValue) || forceEvents)
            {
                RaiseZoomChangedEvent();
            }

            if (((this.scaleOffset != this.oldScaleOffset) || (this.pixelValue != this.oldPixelValue)) || forceEvents)
            {
                this.RaiseDisplayedRangeChangedEvent();
            }
        }

        /// <summary>
        /// Calls nest: rendering resumes only after as many ResumeRendering calls as there were
        /// SuspendRendering calls.
        /// </summary>
        public void SuspendRendering()
        {
            using (scaleRenderingLock.Lock())
            {
                suppressRenderCount++;
            }
        }

        /// <summary>
        /// Extra resumes cannot drive the count below zero. At zero, a redraw requested during the
        /// suspension is queued at Render priority, ahead of the Loaded priority that Render uses.
        /// </summary>
        public void ResumeRendering()
        {
            using (scaleRenderingLock.Lock())
            {
                suppressRenderCount--;
                if (suppressRenderCount < 0)
                {
                    suppressRenderCount = 0;
                }

                if (suppressRenderCount == 0 && needRender)
                {
                    Dispatcher.BeginInvoke(() => { RenderOnUIThread(); }, DispatcherPriority.Render);
                }
            }
        }

        private bool RenderingSuspended
        {
            get
            {
                using (scaleRenderingLock.Lock())
                {
                    return suppressRenderCount > 0;
                }
            }
        }

        /// <summary>
        /// Coalesces redraw requests. Before initialization nothing is done. While suspended, only
        /// the pending flag is set. Otherwise the first request queues RenderOnUIThread and later
        /// ones see needRender already set and queue nothing until that draw clears it.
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
                }
                else
                {
                    // Add Invalidation only if one is not waiting in the queue already.
                    if (!needRender)
                    {
                        needRender = true;
                        Dispatcher.BeginInvoke(() => { RenderOnUIThread(); }, DispatcherPriority.Loaded);
                    }
                }
            }
        }

        /// <summary>
        /// The pending flag is cleared before drawing, so a Render call made after this point
        /// queues a new pass. If the drawn extent differs from ScaleWidth, the owner is notified,
        /// measure is invalidated and another draw is queued, so the scale is drawn again after
        /// layout responds.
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
                    Dispatcher.BeginInvoke(DrawScale, DispatcherPriority.Render);
                }
            }

        }

        /// <summary>
        /// RenderOpen replaces all earlier content of the visual. Labels are drawn last so they lie
        /// over the edge and the ticks.
        /// </summary>
        private void DrawScale()
        {
            using (DrawingContext dc = this.scaleVisual.RenderOpen())
            {
                this.DrawEdge(dc);
                this.DrawTicks(dc, this.tickInfos);
                this.DrawLabels(dc, this.labelInfos);
            }
        }

        /// <summary>
        /// Grows the reported size across the scale to the drawn extent and never shrinks it after
        /// that. Example: with a base size of 0, drawn extents of 42 and then 37 both report 42,
        /// which keeps the layout from flickering as labels change. When the base size is already
        /// larger, it is returned unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size baseResult = base.MeasureOverride(availableSize);

            double desiredWidth = this.DesiredWidth;

            if (this.Dock == Dock.Left || this.Dock == Dock.Right)
            {
                if (desiredWidth > baseResult.Width)
                {
                    if (desiredWidth > this.maxLocalWidthSoFar)
                    {
                        this.maxLocalWidthSoFar = desiredWidth;
                    }
                    else
                    {
                        desiredWidth = this.maxLocalWidthSoFar;
                    }

                    return new Size(desiredWidth, baseResult.Height);
                }
            }
            else
            {
                if (desiredWidth > baseResult.Height)
                {
                    if (desiredWidth > this.maxLocalWidthSoFar)
                    {
                        this.maxLocalWidthSoFar = desiredWidth;
                    }
                    else
                    {
                        desiredWidth = this.maxLocalWidthSoFar;
                    }

                    return new Size(baseResult.Width, desiredWidth);
                }
            }

            return baseResult;
        }

        /// <summary>
        /// The line sits half a pen thickness into the scale so the whole stroke stays inside it;
        /// with thickness 2 it is at local y 1. It runs from -1 to ScaleLength + 1 so its ends
        /// cover the first and last pixels.
        /// </summary>
        private void DrawEdge(DrawingContext drawingContext)
        {
            if (this.EdgePen.Thickness > 0.0)
            {
                double offset = 0.5 * this.EdgePen.Thickness;
                Point startPhysicalPos = this.LocalToPhysicalPoint(-1, offset);
                Point endPhysicalPos = this.LocalToPhysicalPoint(this.ScaleLength + 1, offset);
                drawingContext.DrawLine(this.EdgePen, startPhysicalPos, endPhysicalPos);
            }
        }

        /// <summary>
        /// Steps through absolute pixel positions in base tick widths and draws, at each one, the
        /// last entry in tickInfos whose width has a multiple within half a base width of that
        /// position. A tick with infinite width never matches, because position / infinity rounds
        /// to 0 and 0 * infinity is NaN, so undisplayed sizes are skipped.
        /// </summary>
        private void DrawTicks(DrawingContext drawingContext, Dictionary<TickSize, TickInfo> ticks)
        {
            if (this.baseTick == null || this.tickInfos == null)
                return;

            double baseTickWidth = this.baseTick.Width;
            Range<double> limits = this.GetTickPositionLimits(baseTickWidth, this.pixelValue, this.scaleOffset);
            double maxPosition = limits.Max + 0.5;
            // Past about 1e15 base widths, adding one width may no longer change a double, and the
            // loop below would never end, so drawing of ticks is skipped.
            double maxValue = 1e15 * baseTickWidth;

            if (Math.Abs(limits.Min) > maxValue || Math.Abs(limits.Max) > maxValue)
            {
                return;
            }

            for (double position = limits.Min; position < maxPosition; position += baseTickWidth)
            {
                TickInfo tickInfo = this.tickInfos.Values.Reverse().FirstOrDefault(tick => Math.Abs(position - Math.Round(position / tick.Width) * tick.Width) < 0.5 * baseTickWidth);
                if (tickInfo != null)
                {
                    double localPosition = position - this.scaleOffset;
                    TickDefinition tickDefinition = this.tickDefinitions[tickInfo.Size];
                    this.DrawTick(localPosition, tickDefinition, drawingContext);
                }
            }
        }

        /// <summary>
        /// Draws one line across the scale at the given local position, from the definition's
        /// TickTop to its TickBottom, with the definition's pen.
        /// </summary>
        private void DrawTick(double localPosition, TickDefinition tickDefinition, DrawingContext drawingContext)
        {
            Point startPhysicalPos = this.LocalToPhysicalPoint(localPosition, tickDefinition.TickTop);
            Point endPhysicalPos = this.LocalToPhysicalPoint(localPosition, tickDefinition.TickBottom);
            drawingContext.DrawLine(tickDefinition.TickPen, startPhysicalPos, endPhysicalPos);
        }

        /// <summary>
        /// Builds the threshold and min/max labels first and reserves their space along the axis.
        /// It then draws the ordinary tick labels that do not clash with those reservations, and
        /// finally draws the marker labels on top. Image labels drawn here are recorded again as
        /// clickables.
        /// </summary>
        private void DrawLabels(DrawingContext drawingContext, IEnumerable<LabelInfo> labels)
        {
            // Cleared so the hit tests only see images drawn in this pass; DrawLabel adds them
            // back.
            this.clickables = null;

            if (labels == null || !labels.Any() || this.tickInfos == null)
            {
                return;
            }

            // Allocate local positions for threshold lines and min/max labels so that they can
            // be accounted for (i.e. labels not displayed underneath marker labels)
            var minmaxes = this.CreateMinMaxLabels(drawingContext);
            var thresholdlineslabels = this.CreateThresholdLineLabels(drawingContext);
            IEnumerable<LabelInfo> ttl = minmaxes.Concat(thresholdlineslabels);

            // First calculate the x position for each label marker. This is used to work out which
            // normal labels can be drawn without overlapping any of the threshold line or minmax labels.
            List<Rect> customLoctionRects = new List<Rect>(ttl.Count());
            // Each reserved rectangle spans the whole ScaleWidth across the scale, so any ordinary
            // label overlapping a marker label along the axis is hidden, whatever its depth.
            foreach (var tt in ttl)
            {
                this.ComputeLabelLocation(tt);

                Size tslabelSize = this.perpendicularLabels ?
                    new Size(tt.FormattedText.Height, this.ScaleWidth) : new Size(tt.FormattedText.Width, this.ScaleWidth);
                Point labelTopLeft = new Point(tt.Location.X, 0);
                Rect tslabelRect = new Rect(labelTopLeft, tslabelSize);
                customLoctionRects.Add(tslabelRect);
            }
            // Calculate the max integral and fractional part width for use when drawing perpendicular labels, so that the labels
            // align the ticks. If the labels are horizontal, max widths are not required (but still computed, just set to 0).
            double maxIntegralPartWidth = 0;
            double maxFractionalPartWidth = 0;
            // Left uses the widest fractional part and Right the widest integral part.
            // ComputeVerticalLabelPosition shifts each label by its difference from that maximum,
            // so the boundary between integral and fractional digits lines up in a column.
            if (this.perpendicularLabels)
            {
                if (this.Dock == Dock.Left || this.Dock == Dock.Bottom)
                {
                    maxFractionalPartWidth = labelInfos.Select(l => l.FractionPartWidth).Max();
                }
                else
                {
                    maxIntegralPartWidth = labelInfos.Select(l => l.IntegralPartWidth).Max();
                }
            }

            // Draw the normal (non-threshold line or minmax) maker labels on the scale, checking first to
            // make sure that the label will not interfere with the location of any special ones.
            foreach (var li in labels)
            {
                this.ComputeLabelLocation(li, maxIntegralPartWidth, maxFractionalPartWidth);

                // For perpendicular labels the text height is the extent along the axis and the
                // width is the depth.
                Size labelSize = this.perpendicularLabels ? 
                    new Size(li.FormattedText.Height, li.FormattedText.Width) : new Size(li.FormattedText.Width, li.FormattedText.Height);
                Rect labelRect = new Rect(li.Location, labelSize);
                bool label_clash = false;
                foreach (Rect tslr in customLoctionRects)
                {
                    // Intersect works on the loop's copy of the rectangle, so the reservations are
                    // unchanged. An overlap must be more than 2 pixels along the axis and 3 pixels
                    // across to count, and an empty intersection has negative infinite size, so it
                    // never counts.
                    tslr.Intersect(labelRect);
                    if (tslr.Width > 2 && tslr.Height > 3)
                    {
                        label_clash = true;
                        break;
                    }
                }

                if (!label_clash)
                {
                    this.DrawLabel(li, drawingContext);
                }
            }

            // Now draw the threshold line and minmax labels
            foreach (var li in ttl)
            {
                this.DrawLabel(li, drawingContext);
            }
        }

        /// <summary>
        /// Converts the local label location to an element point and an angle. Unrotated labels are
        /// drawn directly. Rotated ones are drawn under a rotation about that point, which is
        /// popped afterwards. Images ignore the text point and use LabelInfo.GetImageRectangle,
        /// sized by the animation state, and each drawn image is recorded as clickable.
        /// </summary>
        private void DrawLabel(LabelInfo labelInfo, DrawingContext drawingContext)
        {
            double textAngle;
            Point labelPhysicalPosition = GetPhysicalLabelLocation(labelInfo.Location, labelInfo.FormattedText, out textAngle);
            if (textAngle == 0)
            {
                if (labelInfo.Image != null)
                {
                    // animationSize stays null for labels that are not animated, and is true or
                    // false for the animated label depending on the current pulse phase.
                    bool? animationSize = null;
                    if (labelInfo.Id == this.animatedLabelId && this.animatedLabelSizeBig)
                    {
                        animationSize = true;
                    }
                    else if (labelInfo.Id == this.animatedLabelId && !this.animatedLabelSizeBig)
                    {
                        animationSize = false;
                    }
                    drawingContext.DrawImage(labelInfo.Image, labelInfo.GetImageRectangle(this, animationSize));

                    this.AddToClickables(labelInfo);
                }
                else
                {
                    drawingContext.DrawText(labelInfo.FormattedText, labelPhysicalPosition);
                }
            }
            else
            {
                RotateTransform textRotateTransform = new RotateTransform(textAngle, labelPhysicalPosition.X, labelPhysicalPosition.Y);
                drawingContext.PushTransform(textRotateTransform);

                if (labelInfo.Image != null)
                {
                    bool? animationSize = null;
                    if (labelInfo.Id == this.animatedLabelId && this.animatedLabelSizeBig)
                    {
                        animationSize = true;
                    }
                    else if (labelInfo.Id == this.animatedLabelId && !this.animatedLabelSizeBig)
                    {
                        animationSize = false;
                    }
                    drawingContext.DrawImage(labelInfo.Image, labelInfo.GetImageRectangle(this, animationSize));
                    this.AddToClickables(labelInfo);
                }
                else
                {
                    drawingContext.DrawText(labelInfo.FormattedText, labelPhysicalPosition);
                }
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Creates the list on first use, so clickables stays null when no image label was drawn.
        /// </summary>
        private void AddToClickables(LabelInfo labelinfo)
        {
            if (this.clickables == null)
            {
                this.clickables = new List<LabelInfo>();
            }

            this.clickables.Add(labelinfo);
        }


        private const double ThresholdLabelRoundingFactor = 1e6;

        /// <summary>
        /// Min and max labels appear only on Left or Right docks when an active series with
        /// MinMaxVisibleWhenActive is set. Each is drawn in the series colour with the milestone
        /// tick definition, and only when its value lies inside the displayed range.
        /// </summary>
        private IEnumerable<LabelInfo> CreateMinMaxLabels(DrawingContext drawingContext)
        {
            List<LabelInfo> minmaxlabels = new List<LabelInfo>(2); // Allocate for max min/max label size (don't implicitly allocate)

            if (this.ActiveDataSeriesInfo == null || !this.ActiveDataSeriesInfo.MinMaxVisibleWhenActive 
                || this.Dock == Dock.Bottom || this.Dock == Dock.Top)
            {
                return minmaxlabels;
            }
            TickDefinition minmaxTickDefinition = new TickDefinition(TickSize.Milestone, this.MilestoneTick, this);
            SolidColorBrush labelBrush = new SolidColorBrush(this.ActiveDataSeriesInfo.Color);
            labelBrush.Freeze();
            minmaxTickDefinition.LabelForeground = labelBrush;
            if (this.displayedRange.Contains(this.ActiveDataSeriesInfo.MinMaxY.Min))
            {
                minmaxlabels.Add(this.GetThresholdLabelInfo(this.ActiveDataSeriesInfo.MinMaxY.Min, minmaxTickDefinition));
            }
            if (this.displayedRange.Contains(this.ActiveDataSeriesInfo.MinMaxY.Max))
            {
                minmaxlabels.Add(this.GetThresholdLabelInfo(this.ActiveDataSeriesInfo.MinMaxY.Max, minmaxTickDefinition));
            }
            return minmaxlabels;
        }

        /// <summary>
        /// One label per threshold line that has a visible label and lies inside the displayed
        /// range. Each uses the line's colour, text, image, click callback and key, so a click can
        /// report which line's icon was hit.
        /// </summary>
        private IEnumerable<LabelInfo> CreateThresholdLineLabels(DrawingContext drawingContext)
        {
            List<LabelInfo> thresholdlineslabels = new List<LabelInfo>(2); // Allocate for max threshold line label size (don't implicitly allocate)

            if (this.ThresholdLines == null)
            {
                return thresholdlineslabels;
            }
            TickDefinition thresholdTickDefinition = new TickDefinition(TickSize.Milestone, this.MilestoneTick, this);
            foreach (var tl in this.ThresholdLines.Cast<ThresholdLine>().Where(tl => tl.IsLabelVisible && this.DisplayedRange.Contains(tl.Value)))
            {
                SolidColorBrush labelBrush = new SolidColorBrush(tl.Color);
                labelBrush.Freeze();
                thresholdTickDefinition.LabelForeground = labelBrush;
                thresholdlineslabels.Add(this.GetThresholdLabelInfo(tl.Value, thresholdTickDefinition, tl.LabelText, tl.LabelImage, tl.ImageClickCallBack, tl.Key, roundingFactor: ThresholdLabelRoundingFactor));
            }
            return thresholdlineslabels;
        }

        /// <summary>
        /// Explicit text becomes the label format with LabelMode.Text. Without text, Time axes use
        /// "W2", other axes "g6", and the scale's own LabelMode. The label is placed at the value's
        /// local position on the current scale.
        /// </summary>
        private LabelInfo GetThresholdLabelInfo(double value, TickDefinition tickDefinition, string text = null, ImageSource image = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null, string labelid = null, double roundingFactor = 0)
        {
            string labelFormat = text != null ? text : (this.AxisMode == AxisMode.Time ? "W2" : "g6");

            LabelMode mode = (text != null) ? LabelMode.Text : this.LabelMode;

            return new LabelInfo(labelid, this.ValueToLocalPosition(value), value, labelFormat, mode, this.AxisMode, tickDefinition, roundingFactor, image, imageClickCallBack);
        }


        /// <summary>
        /// NaN widths mean no alignment to other labels; marker labels use this overload.
        /// </summary>
        private void ComputeLabelLocation(LabelInfo labelInfo) => this.ComputeLabelLocation(labelInfo, double.NaN, double.NaN);

        private void ComputeLabelLocation(LabelInfo labelInfo, double maxIntegralPartWidth, double maxFractionalPartWidth)
        {
            double x = this.ComputeHorizontalLabelPosition(labelInfo);
            double y = this.ComputeVerticalLabelPosition(labelInfo, maxIntegralPartWidth, maxFractionalPartWidth);

            labelInfo.Location = new Point(x, y);
        }

        /// <summary>
        /// Along-axis start of the label box, rounded to a whole pixel. The extent is the image
        /// width for images, the text height for perpendicular labels, and the text width
        /// otherwise. Example: position 100, extent 30 gives 85 centred, 65 left-aligned with right
        /// margin 5, and 103 right-aligned with left margin 3.
        /// </summary>
        private double ComputeHorizontalLabelPosition(LabelInfo label)
        {
            // actual alignment is flipped for right scale
            AlignmentX alignment = this.LabelAlignment;
            if (this.Dock == Dock.Right)
            {
                if (this.LabelAlignment == AlignmentX.Left)
                {
                    alignment = AlignmentX.Right;
                }
                else if (this.LabelAlignment == AlignmentX.Right)
                {
                    alignment = AlignmentX.Left;
                }
            }

            double textWidth;
            if (label.Image != null)
            {
                bool? animationSize = null;
                if (label.Id == this.animatedLabelId && this.animatedLabelSizeBig)
                {
                    animationSize = true;
                }
                else if (label.Id == this.animatedLabelId && !this.animatedLabelSizeBig)
                {
                    animationSize = false;
                }

                textWidth = label.GetImageRectangle(this, animationSize).Width;
            }
            else
            {
                textWidth = this.perpendicularLabels ? label.FormattedText.Height : label.FormattedText.Width;
            }

            double x;
            switch (alignment)
            {
                case AlignmentX.Left:
                    x = label.Position - textWidth - this.LabelMargin.Right;
                    break;

                case AlignmentX.Right:
                    x = label.Position + this.LabelMargin.Left;
                    break;

                case AlignmentX.Center:
                default:
                    x = label.Position - 0.5 * textWidth;
                    break;
            }

            return Math.Round(x);
        }

        private double ComputeVerticalLabelPosition(LabelInfo labelInfo) => this.ComputeVerticalLabelPosition(labelInfo, double.NaN, double.NaN);

        /// <summary>
        /// Depth of the label from the edge. Centred labels sit at the top of their own tick, or at
        /// maxTickHeight when all labels share a level, plus the bottom margin, with perpendicular
        /// labels also shifted by the column alignment widths. Other alignments put labels beside
        /// the tick, clear of all unlabelled ticks. Example: maxTickHeight 12,
        /// maxUnlabelledTickHeight 5, bottom margin 2 gives 7 with SameLevelLabels and 12 without.
        /// </summary>
        private double ComputeVerticalLabelPosition(LabelInfo labelInfo, double maxIntegralPartWidth, double maxFractionalPartWidth)
        {
            double y;

            if (this.LabelAlignment == AlignmentX.Center)
            {
                if (double.IsNaN(maxIntegralPartWidth) || double.IsNaN(maxFractionalPartWidth))
                    y = this.SameLevelLabels ? this.maxTickHeight : labelInfo.TickDefinition.TickTop;
                else if (this.SameLevelLabels)
                {
                    if (this.perpendicularLabels)
                    {
                        if (this.Dock == Dock.Left || this.Dock == Dock.Bottom)
                            y = this.maxTickHeight + maxFractionalPartWidth - labelInfo.FractionPartWidth;
                        else
                            y = this.maxTickHeight + maxIntegralPartWidth - labelInfo.IntegralPartWidth;
                    }
                    else
                        y = this.maxTickHeight;
                }
                else
                    y = labelInfo.TickDefinition.TickTop;


                y += this.LabelMargin.Bottom;

            }
            else
            {
                double minY = this.maxUnlabelledTickHeight + this.LabelMargin.Bottom;
                if (this.SameLevelLabels)
                {
                    y = minY;
                }
                else
                {
                    y = this.maxTickHeight;
                    if (y < minY)
                    {
                        y = minY;
                    }
                }
            }

            return y;
        }

        /// <summary>
        /// First and last multiples of tickWidth inside the visible pixels. Example: width 10,
        /// offset 123, ScaleLength 500 gives 130 and 620, which are local positions 7 and 497.
        /// </summary>
        private Range<double> GetTickPositionLimits(double tickWidth, double pixValue, double offset)
        {
            double minPosition = Math.Ceiling(offset / tickWidth) * tickWidth;

            double maxPosition = offset + this.ScaleLength - 1;
            maxPosition = Math.Floor(maxPosition / tickWidth) * tickWidth;

            return new Range<double>(minPosition, maxPosition);
        }

        /// <summary>
        /// Clamps an offset so the view stays inside the absolute range, in pixel units. With a
        /// zero end limit the last pixel is snapped onto the range end. With a limit, the offset
        /// moves back only by whole multiples of it, so an overshoot smaller than the limit
        /// remains. Example: absolute 0..1000, pixValue 2, ScaleLength 201, offset 350 gives an
        /// overshoot of 350 + 200 - 500 = 50, so the offset becomes 300. The start bound always
        /// wins.
        /// </summary>
        private double LimitScaleOffset(double offset, double pixValue, double scaleEndOffsetLimit = 0)
        {
            double minOffset = Math.Round(this.absoluteRange.Min / pixValue);
            if (offset < minOffset)
            {
                offset = minOffset;
            }
            else
            {
                double maxOffset = Math.Round(this.absoluteRange.Max / pixValue);
                double endOffsetDelta = offset + this.ScaleLength - 1 - maxOffset;
                if (endOffsetDelta > 0)
                {
                    if (scaleEndOffsetLimit == 0)
                    {
                        offset = maxOffset - (this.ScaleLength - 1);
                    }
                    else if (endOffsetDelta > scaleEndOffsetLimit)
                    {
                        offset -= scaleEndOffsetLimit * Math.Floor(endOffsetDelta / scaleEndOffsetLimit);
                    }

                    if (offset < minOffset)
                    {
                        offset = minOffset;
                    }
                }
            }

            return offset;
        }

        /// <summary>
        /// First tick in dictionary order whose width is finite, or null when every size is hidden.
        /// </summary>
        private static TickInfo FindSmallestDisplayedTick(Dictionary<TickSize, TickInfo> ticks) => ticks.Values.FirstOrDefault(t => t.Width < double.PositiveInfinity);

        /// <summary>
        /// Empty ranges are ignored without a redraw. Otherwise ComputeZoomToRange snaps
        /// displayedRange in place to what the chosen stage can show, and pixelValue, scaleOffset,
        /// labels and baseTick are updated together before the redraw.
        /// </summary>
        private void AcceptNewRange()
        {
            if (this.displayedRange.IsEmpty)
            {
                return;
            }

            this.tickInfos = this.ComputeZoomToRange(ref this.displayedRange, out this.pixelValue, out this.zoomStage, out this.scaleOffset, out this.labelInfos, out this.baseTick);
            this.nominalPixelValue = this.pixelValue;
            this.actualRange = new Range<double>(this.LocalPositionToValue(0), this.LocalPositionToValue(Math.Abs(this.ScaleLength - 1)));
            this.Render();
        }

        /// <summary>
        /// Turns a requested range into a pixel value, stage, offset and labels according to
        /// ScalingMode. The requested pixel value is first capped by LimitPixelValue so the view
        /// never exceeds the absolute range. The range argument returns the range actually shown.
        /// </summary>
        private Dictionary<TickSize, TickInfo> ComputeZoomToRange(ref Range<double> range, out double pixValue, out ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out TickInfo smallestTick)
        {
            double nominalPixValue = LimitPixelValue(range.Width / Math.Abs(this.ScaleLength - 1));
            Dictionary<TickSize, TickInfo> ticks;
            switch (this.ScalingMode)
            {
                case ScalingMode.Automatic:
                default:
                    {
                        // Automatic mode zooms around the range's centre, kept at the middle
                        // pixel. If snapping gives less than 99.9% of the requested pixel value,
                        // the view would be narrower than asked, so the request is raised by 2%
                        // and tried again. Example: asked 2.0, got 1.0, next try 2.04.
                        double localAzimuth = 0.5 * this.ScaleLength;
                        double zoomCenter = range.Center;
                        while (true)
                        {
                            pixValue = nominalPixValue;
                            ticks = this.ComputeZoomAroundPosition(localAzimuth, zoomCenter, ref pixValue, out stage, out offset, out labels, out range, out baseTick);
                            if (pixValue < 0.999 * nominalPixValue)
                            {
                                nominalPixValue *= 1.02;
                            }
                            else
                            {
                                break;
                            }
                        }
                        break;
                    }
                case ScalingMode.Semiautomatic:
                    {
                        // Both semiautomatic modes anchor the range's start at local 0 and retry
                        // with a larger stage or more skipped rounding steps while the labels at
                        // the smallest labelled tick width overlap.
                        int skipCount = 0;
                        stage = this.FindZoomStage(nominalPixValue);
                        TickSize dummy;
                        do
                        {
                            ticks = this.ComputeZoomDetails(stage, nominalPixValue, 0, range.Min, skipCount, false, out offset, out range, out pixValue);
                            labels = this.CreateLabels(ticks, range, pixValue, offset, this.lastMinLabelledTickSize, out dummy);
                        } while (this.DetectLabelOverlapping(ticks[dummy].Width, labels, ref stage, ref skipCount));
                        break;
                    }
                case ScalingMode.SemiautomaticWithResizing:
                    {
                        int skipCount = 0;
                        stage = this.FindZoomStage(nominalPixValue);
                        TickSize dummy;
                        do
                        {
                            ticks = this.ComputeZoomDetails(stage, nominalPixValue, 0, range.Min, skipCount, false, out offset, out range, out pixValue);
                            labels = this.CreateLabels(ticks, range, pixValue, offset, this.lastMinLabelledTickSize, out dummy);
                        } while (this.DetectLabelOverlapping(ticks[dummy].Width, labels, ref stage, ref skipCount));
                        break;
                    }
                case ScalingMode.Manual:
                    {
                        // Manual mode builds a stage from the fixed width and values; the pixel
                        // value is the smallest displayed tick's value divided by its width,
                        // capped by LimitPixelValue, and the offset is 0, so local 0 shows value
                        // 0.
                        stage = new ZoomStage(this.manualTickWidth, this.manualTickValues);
                        TickSize dummy;
                        TickInfo minTickInfo = new TickInfo(stage.BaseTick.Size, this.manualTickWidth, stage.BaseTick.Value, stage.BaseTick.NominalValue);
                        ticks = GetTickWidths(stage, minTickInfo, this.AxisMode);
                        smallestTick = FindSmallestDisplayedTick(ticks);
                        pixValue = this.LimitPixelValue(smallestTick.Value / smallestTick.Width);
                        offset = 0;
                        labels = this.CreateLabels(ticks, range, pixValue, offset, this.lastMinLabelledTickSize, out dummy);
                        break;
                    }
            }

            smallestTick = FindSmallestDisplayedTick(ticks);
            return ticks;
        }

        /// <summary>
        /// First stage whose PixelValue is at least the requested one; when the request exceeds
        /// every stage, the first stage is used.
        /// </summary>
        private ZoomStage FindZoomStage(double pixValue)
        {
            ZoomStage result = this.zoomStages.FirstOrDefault(s => s.PixelValue >= pixValue);

            if (result == null)
            {
                result = this.zoomStages[0];
            }

            return result;
        }

        private ZoomStage FindSmallerZoomStage(double pixValue)
        {
            ZoomStage result = this.zoomStages[0];
            this.zoomStages.FirstOrDefault(s => { if (pixValue > s.PixelValue) return true; result = s; return false; });

            return result;
        }

        /// <summary>
        /// Zooms so that zoomCenterValue stays at zoomCenterLocalPosition. A first layout rounds
        /// the tick value up; a second candidate is then computed and replaces the first only if
        /// its pixel value is exactly equal. The labelled tick size from the accepted layout is
        /// stored for the next call.
        /// </summary>
        private Dictionary<TickSize, TickInfo> ComputeZoomAroundPosition(double zoomCenterLocalPosition, double zoomCenterValue, ref double pixValue, out ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out Range<double> range, out TickInfo smallestTick)
        {
            #region First guess the new zoom stage and the zoom factor
            double nominalPixelValue = pixValue;
            stage = this.FindZoomStage(pixValue);
            TickSize suggestedLabelledTick;
            Dictionary<TickSize, TickInfo> ticks = this.AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, true, this.lastMinLabelledTickSize, ref pixValue, ref stage, out offset, out labels, out range, out smallestTick, out suggestedLabelledTick);
            #endregion

            #region Next try the next zoom stage down (changing pixel (nominal) value) to see whether we can get a smaller range while still fitting
            ZoomStage tempZoomStage2 = null;
            double tempPixValue2 = nominalPixelValue;
            double tempOffset = 0;
            IEnumerable<LabelInfo> tempLabels = null;
            Range<double> tempRange = Range<double>.Empty;
            TickInfo tempSmallestTick = null;
            TickSize tempSuggestedLabelledTick = suggestedLabelledTick;
            Dictionary<TickSize, TickInfo> tempTicks = null;
            if (this.AxisMode == AxisMode.Time)
            {
                // For a Time axis the candidate stage is the one whose PixelValue equals the
                // scale's current pixelValue field; if none matches, only the first layout is
                // used.
                tempZoomStage2 = this.zoomStages.FirstOrDefault(s => s.PixelValue == this.pixelValue);
                if (tempZoomStage2 != null)
                {
                    tempTicks = this.AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, true, this.lastMinLabelledTickSize, ref tempPixValue2, ref tempZoomStage2, out tempOffset, out tempLabels, out tempRange, out tempSmallestTick, out tempSuggestedLabelledTick);
                }
            }
            else
            {
                tempZoomStage2 = stage;
                tempTicks = this.AdjustZoomStage(zoomCenterLocalPosition, zoomCenterValue, false, this.lastMinLabelledTickSize, ref tempPixValue2, ref tempZoomStage2, out tempOffset, out tempLabels, out tempRange, out tempSmallestTick, out tempSuggestedLabelledTick);
            }

            if (tempTicks != null && tempPixValue2 == pixValue)
            {
                stage = tempZoomStage2;
                offset = tempOffset;
                labels = tempLabels;
                range = tempRange;
                smallestTick = tempSmallestTick;
                ticks = tempTicks;
                this.lastMinLabelledTickSize = tempSuggestedLabelledTick;
            }
            else
            {
                this.lastMinLabelledTickSize = suggestedLabelledTick;
            }
            #endregion

            return ticks;
        }

        /// <summary>
        /// Computes a layout and its labels, and repeats while labels at the smallest labelled tick
        /// width overlap. Each repeat lets DetectLabelOverlapping move to another stage or skip
        /// another rounding step. pixValue returns the pixel value of the accepted layout.
        /// </summary>
        private Dictionary<TickSize, TickInfo> AdjustZoomStage(double zoomCenterLocalPosition, double zoomCenterValue, bool roundUp, TickSize lastLabelledTickSize, ref double pixValue, ref ZoomStage stage, out double offset, out IEnumerable<LabelInfo> labels, out Range<double> range, out TickInfo smallestTick, out TickSize minLabelledTickSize)
        {
            int skipCount = 0;
            Dictionary<TickSize, TickInfo> ticks;
            double nominalPixValue;
            do
            {
                ticks = this.ComputeZoomDetails(stage, pixValue, zoomCenterLocalPosition, zoomCenterValue, skipCount, roundUp, out offset, out range, out nominalPixValue);
                labels = this.CreateLabels(ticks, range, nominalPixValue, offset, lastLabelledTickSize, out minLabelledTickSize);
            } while (this.DetectLabelOverlapping(ticks[minLabelledTickSize].Width, labels, ref stage, ref skipCount));
            smallestTick = FindSmallestDisplayedTick(ticks);
            pixValue = nominalPixValue;
            return ticks;
        }

        /// <summary>
        /// Builds the reference tick and all tick widths, takes the pixel value from the reference
        /// tick, and sets the offset so the centre value lands on the centre position, clamped to
        /// the absolute range. Example: tick value 10 over 20 pixels gives 0.5; value 300 at local
        /// 250 gives offset round(600 - 250) = 350, and with ScaleLength 501 the range is 175..425.
        /// </summary>
        private Dictionary<TickSize, TickInfo> ComputeZoomDetails(ZoomStage stage, double nomPixValue, double zoomCenterLocalPosition, double zoomCenterValue, int skipCount, bool roundUp, out double offset, out Range<double> range, out double pixValue)
        {
            TickInfo referenceTick = ComputeBaseTick(stage, nomPixValue, this.MinTickWidth, skipCount, roundUp);
            Dictionary<TickSize, TickInfo> ticks = ComputeTickWidths(stage, referenceTick, this.MinTickWidth, this.AxisMode);
            pixValue = referenceTick.Value / referenceTick.Width;

            offset = Math.Round(zoomCenterValue / pixValue - zoomCenterLocalPosition);
            offset = this.LimitScaleOffset(offset, pixValue);
            range = new Range<double>(pixValue * offset, pixValue * (offset + Math.Abs(this.ScaleLength - 1)));

            return ticks;
        }

        /// <summary>
        /// When the smallest displayed tick is narrower than minTickWidth, the reference width is
        /// scaled up by the same ratio and all widths are recomputed. Example: smallest 2.5,
        /// minimum 4, reference width 25 gives a new reference width of 40.
        /// </summary>
        private static Dictionary<TickSize, TickInfo> ComputeTickWidths(ZoomStage stage, TickInfo referenceTick, double minTickWidth, AxisMode axisMode)
        {
            Dictionary<TickSize, TickInfo> ticks = GetTickWidths(stage, referenceTick, axisMode);

            TickInfo smallestTick = FindSmallestDisplayedTick(ticks);
            if (smallestTick != null && smallestTick.Width < minTickWidth)
            {
                TickInfo newTick = new TickInfo(referenceTick);
                newTick.Width = Math.Round(newTick.Width * minTickWidth / smallestTick.Width, MidpointRounding.AwayFromZero);
                ticks = GetTickWidths(stage, newTick, axisMode);
            }

            return ticks;
        }

        /// <summary>
        /// Derives every size's width and value from the reference tick and the stage's nominal
        /// values, first through the sizes declared before the reference, nearest first, then
        /// through those after it. A nominal of 0 hides the size with infinite width, and the chain
        /// continues from the last shown size. A positive nominal is an absolute value, so its
        /// width is scaled by value ratio. A negative nominal is a multiplier. Widths are rounded
        /// to whole pixels.
        /// </summary>
        private static Dictionary<TickSize, TickInfo> GetTickWidths(ZoomStage stage, TickInfo referenceTick, AxisMode axisMode)
        {
            Dictionary<TickSize, TickInfo> result = new Dictionary<TickSize, TickInfo>(Enum.GetValues(typeof(TickSize)).Length);

            // An allocation means that the tick only marks the position and has no value (time / speed etc) and hence doesn't need a Value
            double referenceTickValue = stage.GetNominalTickValue(referenceTick.Size);
            double refValue = (referenceTickValue > 0.0 && referenceTickValue != 0.0) ? referenceTickValue : referenceTick.Value;
            double refWidth = (referenceTickValue == 0.0) ? double.PositiveInfinity : referenceTick.Width;
            TickInfo refTick = new TickInfo(referenceTick.Size, refWidth, refValue, referenceTickValue);
            result.Add(refTick.Size, refTick);

            TickInfo curTick = refTick;
            foreach (TickSize tickSize in TickSizes.Reverse().SkipWhile(ts => ts != refTick.Size).Skip(1))
            {
                double relTickValue = stage.GetNominalTickValue(tickSize);
                if (relTickValue == 0)
                {
                    result.Add(tickSize, new TickInfo(tickSize, double.PositiveInfinity, relTickValue, relTickValue));
                }
                else
                {
                    double tickWidth;
                    double tickValue;
                    if (relTickValue > 0)
                    {
                        double relValue = relTickValue / curTick.Value;
                        tickValue = relTickValue;
                        tickWidth = Math.Round(relValue * curTick.Width);
                    }
                    else
                    {
                        // Example: nominal -5 on a tick of value 10 and width 50 gives value 50
                        // and width 250.
                        double relValue = Math.Abs(relTickValue);
                        tickValue = relValue * curTick.Value;
                        tickWidth = Math.Round(relValue * curTick.Width);
                    }

                    TickInfo newTick = new TickInfo(tickSize, tickWidth, tickValue, relTickValue);
                    result.Add(tickSize, newTick);
                    curTick = newTick;
                }
            }

            curTick = refTick;
            foreach (TickSize tickSize in TickSizes.SkipWhile(ts => ts != refTick.Size).Skip(1))
            {
                double relTickValue = stage.GetNominalTickValue(tickSize);
                if (relTickValue == 0)
                {
                    result.Add(tickSize, new TickInfo(tickSize, double.PositiveInfinity, relTickValue, relTickValue));
                }
                else
                {
                    double tickValue;
                    double tickWidth;
                    if (relTickValue > 0)
                    {
                        double relValue = relTickValue / curTick.Value;
                        tickValue = relTickValue;
                        tickWidth = Math.Round(relValue * curTick.Width);
                    }
                    else
                    {
                        // Here the divisor is the previous tick's own nominal. Example: previous
                        // nominal -5, value 50, width 250 gives value 10 and width 50.
                        double relValue = Math.Abs(curTick.NominalValue);
                        tickValue = curTick.Value / relValue;
                        tickWidth = Math.Round(curTick.Width / relValue);
                    }

                    TickInfo newTick = new TickInfo(tickSize, tickWidth, tickValue, relTickValue);

                    result.Add(tickSize, newTick);
                    curTick = newTick;
                }
            }

            return result;
        }

        /// <summary>
        /// Stages with a fixed base value keep that value and scale its width by the ratio of pixel
        /// values. Example: stage pixel value 1, width 10, request 0.5 gives width 20. Other stages
        /// round the value that the base width would cover to a 1-2-5 step and recompute the width,
        /// at least minTickWidth. Example: pixel value 0.37 and width 10 give 3.7, rounded up to 5,
        /// so width round(13.5) = 14.
        /// </summary>
        private static TickInfo ComputeBaseTick(ZoomStage stage, double nominalPixValue, double minTickWidth, int skipCount, bool roundUp)
        {
            TickInfo referenceTick;
            if (stage.BaseTick.Value > 0)
            {
                double roundedWidth = Math.Round(stage.BaseTick.PixelValue / nominalPixValue * stage.BaseTick.Width);
                referenceTick = new TickInfo(stage.BaseTick.Size, roundedWidth, stage.BaseTick.Value, stage.BaseTick.NominalValue);
            }
            else
            {
                double tickValue = Scale.RoundMantissa(nominalPixValue * stage.BaseTick.Width, roundUp, skipCount);
                double tickWidth = Math.Round(tickValue / nominalPixValue);
                if (tickWidth < minTickWidth)
                {
                    tickWidth = minTickWidth;
                }

                referenceTick = new TickInfo(stage.BaseTick.Size, tickWidth, tickValue, stage.BaseTick.NominalValue);
            }

            return referenceTick;
        }

        /// <summary>
        /// The 1-2-5 steps used by RoundMantissa, ordered for rounding up and for rounding down.
        /// </summary>
        private static readonly double[] roundUpValues = { 2, 5, 10 };
        private static readonly double[] roundDownValues = { 5, 2, 1 };

        /// <summary>
        /// Rounds to a 1-2-5 step, then moves skipCount steps further in the same direction; every
        /// three steps change the power of ten. Example for 3.7: rounding up gives 5, and with
        /// skipCount 2 gives 20; rounding down gives 2, and with skipCount 2 gives 0.5. A mantissa
        /// of exactly 2 or 5 is kept.
        /// </summary>
        private static double RoundMantissa(double value, bool roundUp, int skipCount)
        {
            double exponentValue;
            double mantissa = Scale.GetMantissa(value, out exponentValue);

            double result;
            if (roundUp)
            {
                int index;
                if (mantissa > 5)
                {
                    index = 2;
                }
                else if (mantissa > 2)
                {
                    index = 1;
                }
                else
                {
                    index = 0;
                }

                index += skipCount;

                double roundValue = roundUpValues[index % 3];
                double exponent = exponentValue * Math.Pow(10, index / 3);
                result = roundValue * exponent;
            }
            else
            {
                int index;
                if (mantissa < 2)
                {
                    index = 2;
                }
                else if (mantissa < 5)
                {
                    index = 1;
                }
                else
                {
                    index = 0;
                }

                index += skipCount;

                double roundValue = roundDownValues[index % 3];
                double exponent = exponentValue * Math.Pow(10, -index / 3);
                result = roundValue * exponent;
            }

            return result;
        }

        /// <summary>
        /// Splits a value into its leading power of ten and a mantissa in [1, 10). Example: 370
        /// gives exponent 100 and mantissa 3.7.
        /// </summary>
        private static double GetMantissa(double value, out double exponentValue)
        {
            exponentValue = Math.Pow(10, Math.Floor(Math.Log10(value)));
            return value / exponentValue;
        }

        private bool DetectTooSmallRange(Range<double> requestedRange, Range<double> range, ref ZoomStage stage, ref int skipCount)
        {
            if (range.Width >= requestedRange.Width)
            {
                return false;
            }

            int index = this.zoomStages.IndexOf(stage);
            if (index > 0)
            {
                if (stage.BaseTick.Value > 0)
                {
                    if (index > 0)
                    {
                        stage = this.zoomStages[(this.zoomStages.Count + index - 1) % this.zoomStages.Count];
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    ++skipCount;
                }
            }
            else
            {
                ++skipCount;
            }

            return true;
        }

        /// <summary>
        /// Chooses which tick sizes get labels and builds them. Normally it starts from the
        /// visible-label sizes with finite width, and if that gives fewer than three labels it
        /// tries the largest N sizes for growing N, keeping the set with the most labels. With
        /// SuppressLabelledTickChange it labels every size from lastLabelledTickSize upward.
        /// Example: four sizes with Major and Milestone visible tries Medium, Major and Milestone
        /// next.
        /// </summary>
        private IEnumerable<LabelInfo> CreateLabels(Dictionary<TickSize, TickInfo> ticks, Range<double> range, double pixValue, double offset, TickSize lastLabelledTickSize, out TickSize minLabelledTickSize)
        {
            // Default result before any early return: the smallest size whose definition shows
            // labels.
            minLabelledTickSize = this.tickDefinitions.Values.Where(td => td.IsLabelVisible).OrderBy(td => td.Size).First().Size;
            if (ticks == null)
            {
                return null;
            }

            TickInfo[] labelledTickInfos;
            if (this.suppressLabelledTickChange)
            {
                labelledTickInfos = this.tickDefinitions.Values.
                        OrderBy(t => t.Size).
                        Reverse().
                        TakeWhile(td => td.Size >= lastLabelledTickSize).
                        Select(td => ticks[td.Size]).
                        Reverse().
                        ToArray();

                minLabelledTickSize = lastLabelledTickSize;
            }
            else
            {
                labelledTickInfos = this.tickDefinitions.Values.
                        Where(td => td.IsLabelVisible).
                        Select(td => ticks[td.Size]).
                        Where(t => !double.IsInfinity(t.Width)).
                        OrderBy(t => t.Size).
                        ToArray();

                minLabelledTickSize = labelledTickInfos.Any() ? labelledTickInfos.First().Size : TickSize.Milestone;
            }

            if (!labelledTickInfos.Any())
            {
                minLabelledTickSize = TickSize.Milestone;

                return new List<LabelInfo>(0);
            }

            IEnumerable<LabelInfo> labels = this.GetLabels(ticks, pixValue, offset, labelledTickInfos);
            if (!this.suppressLabelledTickChange && labels.Count() < 3 || this.suppressLabelledTickChange && minLabelledTickSize > lastLabelledTickSize)
            {
                IEnumerable<LabelInfo> tempLabels = null;
                int labelledTicksCount = this.tickDefinitions.Values.Where(td => td.IsLabelVisible).Count() + 1;
                while (labelledTicksCount < this.tickDefinitions.Count && (!this.suppressLabelledTickChange && labels.Count() < 3 || this.suppressLabelledTickChange && minLabelledTickSize > lastLabelledTickSize))
                {
                    labelledTickInfos = this.tickDefinitions.Values.
                        OrderBy(t => t.Size).
                        Reverse().
                        Take(labelledTicksCount).
                        Select(td => ticks[td.Size]).
                        Reverse().
                        ToArray();

                    tempLabels = this.GetLabels(ticks, pixValue, offset, labelledTickInfos);
                    TickSize tempTickSize = labelledTickInfos.OrderBy(ti => ti.Size).First().Size;
                    if ((!this.suppressLabelledTickChange && tempLabels.Count() > labels.Count()) || this.suppressLabelledTickChange && tempTickSize == lastLabelledTickSize)
                    {
                        labels = tempLabels;
                        minLabelledTickSize = tempTickSize;
                    }

                    labelledTicksCount++;
                }
            }

            return labels;
        }

        /// <summary>
        /// Places one label at each multiple of the smallest labelled tick width within the view.
        /// Each label takes the size and value of the last matching labelled tick. The walk stops
        /// at the first position no labelled tick matches.
        /// </summary>
        private IEnumerable<LabelInfo> GetLabels(Dictionary<TickSize, TickInfo> ticks, double pixValue, double offset, IEnumerable<TickInfo> labelledTickInfos)
        {
            // Always start with the smallest tick used so that enhanced zoom stages can be achieved that are smaller
            // then stages where larger ticks are used.
            TickInfo minLabelledTick = ticks.FirstOrDefault(ti => ti.Key >= labelledTickInfos.OrderBy(t => t.Width).First().Size && !double.IsInfinity(ti.Value.Width) && ti.Value.Width > 0).Value;
            if (minLabelledTick == null)
            {
                return new List<LabelInfo>(0);
            }

            // Power of ten at or above the reciprocal of the tick value, passed to each label.
            // Example: value 0.05 gives 20 and then 100; value 0.25 gives 4 and then 10; values of
            // 2 or more round to 0 and use 1.
            double roundingFactor = Math.Round(1.0 / minLabelledTick.Value);
            if (roundingFactor == 0.0)
            {
                roundingFactor = 1.0;
            }
            else
            {
                double e = Math.Ceiling(Math.Log10(roundingFactor));
                roundingFactor = Math.Pow(10.0, e);
            }

            double minLabelledTickWidth = minLabelledTick.Width;

            Range<double> limits = this.GetTickPositionLimits(minLabelledTickWidth, pixValue, offset);

            int count = (int)(limits.Width / minLabelledTickWidth) + 1;
            if (count < 0)
            {
                count = 0;
            }

            List<LabelInfo> result = new List<LabelInfo>(count);
            double oldPosition = limits.Min - minLabelledTickWidth;
            for (double position = limits.Min; position <= limits.Max; position += minLabelledTickWidth)
            {
                if (position == oldPosition)
                {
                    // With very large or very small values the position may stop changing
                    // between iterations, which would otherwise make this loop run forever.
                    break;
                }

                TickInfo ti = labelledTickInfos.Reverse().FirstOrDefault(tick => Math.Abs(position - Math.Round(position / tick.Width) * tick.Width) < 0.5 * minLabelledTickWidth);
                if (ti == null)
                {
                    break;
                }

                TickDefinition td = this.tickDefinitions[ti.Size];

                // Example: position 300 on a tick of width 50 and value 10 gives label value 60.
                double tickValue = Math.Round(position / ti.Width) * ti.Value;
                double localPosition = position - this.scaleOffset;
                result.Add(new LabelInfo(null, localPosition, tickValue, this.LabelFormat, this.LabelMode, this.AxisMode, td, roundingFactor));
                oldPosition = position;
            }

            return result;
        }

        private LabelInfo CreateLabel(double position, IEnumerable<TickInfo> labelledTickInfos, double minLabelledTickWidth, double roundingFactor = 1d)
        {
            TickInfo ti = labelledTickInfos.Reverse().FirstOrDefault(tick => Math.Abs(position - Math.Round(position / tick.Width) * tick.Width) < 0.5 * minLabelledTickWidth);
            if (ti == null)
            {
                return null;
            }

            TickDefinition td = this.tickDefinitions[ti.Size];

            double tickValue = Math.Round(position / ti.Width) * ti.Value;
            double localPosition = position - this.scaleOffset;
            return new LabelInfo(null, localPosition, tickValue, this.LabelFormat, this.LabelMode, this.AxisMode, td, roundingFactor);
        }

        /// <summary>
        /// Returns true when the caller should recompute with a changed stage or skip count. Before
        /// the last stage, stages with a fixed base value move to the next stage, except the first
        /// stage or one not in the list, where the overlap is accepted. Other stages skip one more
        /// rounding step instead. At the last stage the first decimal stage is used.
        /// </summary>
        private bool DetectLabelOverlapping(double labelledTickWidth, IEnumerable<LabelInfo> labels, ref ZoomStage stage, ref int skipCount)
        {
            if (labels == null || !labels.Any())
            {
                return false;
            }

            bool overlapping = this.AreLabelsOverlapping(labels, labelledTickWidth);
            if (overlapping)
            {
                int index = this.zoomStages.IndexOf(stage);
                if (index < (this.zoomStages.Count - 1))
                {
                    if (stage.BaseTick.Value > 0)
                    {
                        if (index > 0)
                        {
                            stage = this.zoomStages[index + 1];
                        }
                        else
                        {
                            overlapping = false;
                        }
                    }
                    else
                    {
                        ++skipCount;
                    }
                }
                else
                {
                    // We need to clear the zoom stage because in Manual scaling mode it can be set to the
                    // manual scale values that are always on the zoomstages list but are too close
                    // in Scales with large displayed ranges.
                    ZoomStage zoomStage = ZoomStage.GetDecimalZoomStages(MinTickWidth).FirstOrDefault();
                    stage = zoomStage;
                }
            }

            return overlapping;
        }

        /// <summary>
        /// Labels overlap when any label's extent along the axis is larger than the labelled tick
        /// width minus the left and right margins. Example: width 40 and margins 5 and 5 leave 30,
        /// so a 32-pixel label counts as overlapping.
        /// </summary>
        private bool AreLabelsOverlapping(IEnumerable<LabelInfo> labels, double labelledTickWidth)
        {
            double maxLabelWidth = labelledTickWidth - (this.LabelMargin.Left + this.LabelMargin.Right);
            bool result;
            if (this.perpendicularLabels)
            {
                result = labels.Reverse().Any(l => l.FormattedText.Height > maxLabelWidth);
            }
            else
            {
                result = labels.Reverse().Any(l => l.FormattedText.Width > maxLabelWidth);
            }

            return result;
        }

        /// <summary>
        /// Inverse of LocalToPhysicalPoint for hit tests: returns along-axis position in x and
        /// depth from the edge in y. Example: Left dock, not reversed, ScaleLength 500, ScaleWidth
        /// 60, point (10, 100) gives (400, 49). Any Dock outside the four handled values throws.
        /// </summary>
        internal Point PhysicalToLocalPoint(Point physicalPoint)
        {
            switch (this.Dock)
            {
                case Dock.Bottom:
                    if (this.IsRightToLeft)
                    {
                        return new Point(this.scaleLength - 1 - physicalPoint.X, physicalPoint.Y);
                    }

                    return new Point(physicalPoint.X, physicalPoint.Y);

                case Dock.Left:
                    if (this.IsRightToLeft)
                    {
                        return new Point(physicalPoint.Y, this.scaleWidth - 1 - physicalPoint.X);
                    }

                    return new Point(this.scaleLength - physicalPoint.Y, this.scaleWidth - 1 - physicalPoint.X);

                case Dock.Right:
                    if (this.IsRightToLeft)
                    {
                        return new Point(physicalPoint.Y, physicalPoint.X);
                    }

                    return new Point(this.scaleLength - 1 - physicalPoint.Y, physicalPoint.X);

                case Dock.Top:
                    if (this.IsRightToLeft)
                    {
                        return new Point(this.scaleLength - 1 - physicalPoint.X, this.scaleWidth - physicalPoint.Y);
                    }

                    return new Point(physicalPoint.X, this.scaleWidth - physicalPoint.Y);
            }

            throw new InvalidOperationException();
        }

        private Point LocalToPhysicalPoint(Point localPoint)
        {
            return this.LocalToPhysicalPoint(localPoint.X, localPoint.Y);
        }

        /// <summary>
        /// Maps local (along, depth) to element coordinates for the current dock. The along-axis
        /// coordinate is moved to a half-pixel centre so one-pixel ticks cover exactly one device
        /// pixel. Example: Bottom dock reversed, ScaleLength 500, x 10.3 gives 488.7 and then
        /// 488.5.
        /// </summary>
        private Point LocalToPhysicalPoint(double x, double y)
        {
            switch (this.Dock)
            {
                case Dock.Bottom:
                    if (this.IsRightToLeft)
                    {
                        x = this.ScaleLength - 1 - x;
                    }

                    x = Math.Floor(x) + 0.5;
                    break;

                case Dock.Left:
                    double temp1 = x;
                    x = this.ScaleWidth - y;
                    if (this.IsRightToLeft)
                    {
                        y = temp1;
                    }
                    else
                    {
                        y = this.ScaleLength - 1 - temp1;
                    }

                    y = Math.Floor(y) + 0.5;
                    break;

                case Dock.Right:
                    double temp2 = x;
                    x = y;
                    if (this.IsRightToLeft)
                    {
                        y = this.ScaleLength - 1 - temp2;
                    }
                    else
                    {
                        y = temp2;
                    }

                    y = Math.Floor(y) + 0.5;
                    break;

                case Dock.Top:
                    y = this.ScaleWidth - y;
                    if (this.IsRightToLeft)
                    {
                        x = this.ScaleLength - 1 - x;
                    }

                    x = Math.Floor(x) + 0.5;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Returns the point to pass to DrawText or to rotate around, and the angle. Because
        /// rotated text turns about its own origin, the label's width or height is added to move
        /// that origin to the right corner of the label box. On a Right dock, AlongAxisInverted
        /// reads with -90 degrees and other orientations with +90.
        /// </summary>
        private Point GetPhysicalLabelLocation(Point localPoint, FormattedText label, out double textAngle)
        {
            switch (this.Dock)
            {
                case Dock.Bottom:
                    if (this.perpendicularLabels)
                    {
                        textAngle = -90;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleLength - 1 - localPoint.X - label.Height, localPoint.Y + label.Width);
                        }

                        return new Point(localPoint.X, localPoint.Y + label.Width);
                    }
                    else
                    {
                        textAngle = 0;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleLength - 1 - localPoint.X - label.Width, localPoint.Y);
                        }

                        return new Point(localPoint.X, localPoint.Y);
                    }

                case Dock.Left:
                    if (this.perpendicularLabels)
                    {
                        textAngle = 0;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleWidth - localPoint.Y - label.Width, localPoint.X);
                        }

                        return new Point(this.scaleWidth - localPoint.Y - label.Width, this.scaleLength - 1 - localPoint.X - label.Height);
                    }
                    else
                    {
                        textAngle = -90;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleWidth - localPoint.Y - label.Height, localPoint.X + label.Width);
                        }

                        return new Point(this.scaleWidth - localPoint.Y - label.Height, this.scaleLength - 1 - localPoint.X);
                    }

                case Dock.Right:
                    if (this.perpendicularLabels)
                    {
                        textAngle = 0;
                        if (this.IsRightToLeft)
                        {
                            return new Point(localPoint.Y, localPoint.X);
                        }

                        return new Point(localPoint.Y, this.scaleLength - 1 - localPoint.X - label.Height);
                    }
                    else
                    {
                        if (this.LabelOrientation == LabelOrientationMode.AlongAxisInverted)
                        {
                            textAngle = -90;
                            if (this.IsRightToLeft)
                            {
                                return new Point(localPoint.Y, localPoint.X + label.Width);
                            }

                            return new Point(localPoint.Y, this.scaleLength - 1 - localPoint.X);
                        }
                        else
                        {
                            textAngle = 90;
                            if (this.IsRightToLeft)
                            {
                                return new Point(localPoint.Y + label.Height, localPoint.X);
                            }

                            return new Point(localPoint.Y + label.Height, this.scaleLength - 1 - localPoint.X - label.Width);
                        }
                    }

                case Dock.Top:
                    if (this.perpendicularLabels)
                    {
                        textAngle = -90;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleLength - 1 - localPoint.X - label.Height, this.scaleWidth - localPoint.Y);
                        }

                        return new Point(localPoint.X, this.scaleWidth - localPoint.Y);
                    }
                    else
                    {
                        textAngle = 0;
                        if (this.IsRightToLeft)
                        {
                            return new Point(this.scaleLength - 1 - localPoint.X - label.Width, this.scaleWidth - localPoint.Y - label.Height);
                        }

                        return new Point(localPoint.X, this.scaleWidth - localPoint.Y - label.Height);
                    }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Example: offset 350, pixelValue 0.5, local 10 gives 180. A NaN result, such as 0 times
        /// infinity, is replaced by 0.
        /// </summary>
        private double LocalPositionToValue(double localPosition)
        {
            double value = (this.scaleOffset + localPosition) * this.pixelValue;
            if (value != value)  // a NaN
            {
                value = 0;
            }

            return value;
        }

        /// <summary>
        /// Only the along-axis part of the point affects the value.
        /// </summary>
        public double PhysicalPointToValue(Point location)
        {
            return this.LocalPositionToValue(this.PhysicalToLocalPoint(location).X);
        }

        /// <summary>
        /// Inverse of LocalPositionToValue: with offset 350 and pixelValue 0.5, value 180 gives
        /// local 10. A NaN result, such as 0 / 0, becomes 0.
        /// </summary>
        public double ValueToLocalPosition(double value)
        {
            double localPosition = value / this.pixelValue - this.scaleOffset;
            if (localPosition != localPosition)  // a NaN
            {
                localPosition = 0;
            }

            return localPosition;
        }

        /// <summary>
        /// The point lies on the scale's edge, at local depth 0.
        /// </summary>
        public Point ValueToPhysicalPoint(double value)
        {
            return this.LocalToPhysicalPoint(new Point(this.ValueToLocalPosition(value), 0));
        }

        public void Zoom(double ratio, Point physicalLocation, bool forceZoomOut = false)
        {
            this.Zoom(ratio, this.PhysicalPointToValue(physicalLocation), forceZoomOut);
        }

        /// <summary>
        /// A ratio above 1 zooms in, because the requested pixel value is divided by it. Zooming
        /// out is ignored once the whole absolute range is shown unless forced, and no zoom happens
        /// when locked or without an absolute range. All three range events are raised afterwards,
        /// whether or not anything changed.
        /// </summary>
        public void Zoom(double ratio, double zoomCenterValue, bool forceZoomOut = false)
        {
            if (this.Locked || ((ratio < 1) && this.IsZoomedOut && !forceZoomOut) || this.absoluteRange.IsEmpty)
            {
                return;
            }

            this.SaveRangeEventsData();

            // The position is taken before the NaN check below; a NaN value maps to local 0
            // through ValueToLocalPosition anyway.
            double zoomCenterPosition = this.ValueToLocalPosition(zoomCenterValue);
            if (double.IsNaN(zoomCenterValue))
            {
                zoomCenterValue = 0d;
            }

            this.nominalPixelValue /= ratio;
            this.nominalPixelValue = LimitPixelValue(this.nominalPixelValue);

            // Pixel value at which the whole absolute range fits. Example: width 1000 over 501
            // pixels gives 2; if the request reached it but snapping fell below it, the request is
            // raised by 2% until the result reaches the full range.
            double minimalPixValue = this.absoluteRange.Width / Math.Abs(this.ScaleLength - 1);  // if Length == 1 the pixVal is infinity!
            while (true)
            {
                this.pixelValue = this.nominalPixelValue;
                this.tickInfos = this.ComputeZoomAroundPosition(zoomCenterPosition, zoomCenterValue, ref this.pixelValue, out this.zoomStage, out this.scaleOffset, out this.labelInfos, out this.displayedRange, out this.baseTick);
                this.nominalDisplayedRange = this.displayedRange;
                if ((this.nominalPixelValue >= minimalPixValue) && (this.pixelValue < minimalPixValue))
                {
                    this.nominalPixelValue *= 1.02; // In case "absolute range" is definitive one, displayed range should be adjusted within its limits range
                }
                else
                {
                    break;
                }
            }

            this.actualRange = new Range<double>(this.LocalPositionToValue(0), this.LocalPositionToValue(Math.Abs(this.ScaleLength - 1)));

            this.Render();
            RaiseRangeEvents(forceEvents: true);
        }

        /// <summary>
        /// Returns 0 before any layout exists; a value of 0 from a computed layout also marks a
        /// hidden size.
        /// </summary>
        public double GetTickValue(TickSize tickSize)
        {
            if (this.tickInfos == null)
            {
                return 0;
            }
            return this.tickInfos[tickSize].Value;
        }

        /// <summary>
        /// Tick data for the smallest size whose definition shows labels, or null when none does or
        /// there is no layout yet.
        /// </summary>
        internal TickInfo GetSmallestLabelledTick()
        {
            if (this.tickInfos == null)
            {
                return null;
            }

            TickDefinition td = this.tickDefinitions.Values.OrderBy(t => t.Size).
                FirstOrDefault(tgi => tgi.IsLabelVisible);
            if (td != null)
            {
                return this.tickInfos[td.Size];
            }

            return null;
        }

        /// <summary>
        /// Pans by setting the pixel offset, clamped to the absolute range; the pixel value stays
        /// the same and the ranges are recomputed from the offset. If the current pixel value now
        /// exceeds the cap from LimitPixelValue and the view is not fully zoomed out, a Zoom with
        /// ratio 1 rebuilds the whole layout. Otherwise only the labels are rebuilt. Range events
        /// are raised from the saved values.
        /// </summary>
        public void SetScaleOffset(double offset, double scaleEndOffsetLimit = 0d)
        {
            if ((offset == this.scaleOffset) || this.Locked)
            {
                return;
            }

            this.SaveRangeEventsData();
            this.scaleOffset = this.LimitScaleOffset(offset, this.pixelValue, scaleEndOffsetLimit);

            this.displayedRange = new Range<double>(this.LocalPositionToValue(0), this.LocalPositionToValue(this.ScaleLength - 1));
            this.nominalDisplayedRange = this.displayedRange;
            this.actualRange = this.displayedRange;
            if ((LimitPixelValue(this.pixelValue) != pixelValue) && !this.IsZoomedOut)
            {
                this.Zoom(1d, this.displayedRange.Center, forceZoomOut: false);
            }
            else
            {
                TickSize suggestedLabelledTick;
                this.labelInfos = this.CreateLabels(this.tickInfos, this.displayedRange, this.pixelValue, this.scaleOffset, this.lastMinLabelledTickSize, out suggestedLabelledTick);

                this.Render();
            }

            RaiseRangeEvents();
        }

        /// <summary>
        /// Sets both ranges in one step and forces all three range events, even when only one range
        /// changed.
        /// </summary>
        public void SetRanges(Range<double> newAbsoluteRange, Range<double> newDisplayedRange)
        {
            if (this.Locked || ((newAbsoluteRange == this.absoluteRange) && (newDisplayedRange == this.displayedRange)))
            {
                return;
            }

            this.SaveRangeEventsData();

            this.absoluteRange = newAbsoluteRange;
            this.displayedRange = newDisplayedRange;
            this.nominalDisplayedRange = newDisplayedRange;

            this.AcceptNewRange();

            this.RaiseRangeEvents(forceEvents: true);
        }

        /// <summary>
        /// Copies range, zoom and offset state from another scale without events or checks, for
        /// keeping several scales aligned. Tick widths use the other scale's MinTickWidth and
        /// AxisMode, while the labels use this scale's own tick definitions and label settings.
        /// </summary>
        public void SyncWith(Scale scale)
        {
            this.absoluteRange = scale.absoluteRange;
            this.displayedRange = scale.displayedRange;
            this.actualRange = scale.actualRange;
            this.nominalDisplayedRange = this.displayedRange;
            this.scaleOffset = scale.scaleOffset;
            this.zoomStage = scale.zoomStage;
            this.nominalPixelValue = scale.nominalPixelValue;
            this.pixelValue = scale.pixelValue;
            this.baseTick = scale.baseTick;
            this.tickInfos = ComputeTickWidths(scale.zoomStage, scale.baseTick, scale.MinTickWidth, scale.AxisMode);
            TickSize suggestedLabelledTick;
            this.labelInfos = this.CreateLabels(this.tickInfos, this.displayedRange, scale.pixelValue, scale.scaleOffset, this.lastMinLabelledTickSize, out suggestedLabelledTick);
            
            this.Render();
        }

        /// <summary>
        /// Caps a pixel value so the view never spans more than the absolute range; a NaN request
        /// also gets the cap. A scale length of 1 or less is treated as one pixel interval.
        /// Example: absolute width 1000 and ScaleLength 501 cap at 2, so 3 becomes 2 while 1 is
        /// kept.
        /// </summary>
        private double LimitPixelValue(double pixValue)
        {
            double resultPixValue = pixValue;
            double scaleLength = this.ScaleLength - 1;
            if (scaleLength <= 0)
            {
                scaleLength = 1;
            }

            double minPixVal = this.absoluteRange.Width / scaleLength;  // if ScaleLength == 1 the pixVal is infinity!
            if ((pixValue > minPixVal) || double.IsNaN(pixValue))
            {
                resultPixValue = minPixVal;
            }

            return resultPixValue;
        }

        protected override int VisualChildrenCount
        {
            [DebuggerStepThrough]
            get { return this.visuals.Count; }
        }

        /// <summary>
        /// Only index 0 exists; any other index throws as WPF expects for out-of-range visual
        /// children.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if ((index < 0) || (index >= this.visuals.Count))
            {
                throw new ArgumentOutOfRangeException();
            }

            return this.visuals[index];
        }

        /// <summary>
        /// Every visual property except LabelAlignment, LabelOrientation, ThresholdLines, Locked
        /// and ActiveDataSeriesInfo uses OnGraphicsPropertyChanged, so any change rebuilds the tick
        /// settings and redraws.
        /// </summary>
        public static readonly DependencyProperty DockProperty = DependencyProperty.Register("Dock", typeof(Dock), typeof(Scale), new FrameworkPropertyMetadata(Dock.Top, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty IsRightToLeftProperty = DependencyProperty.Register("IsRightToLeft", typeof(bool), typeof(Scale), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(double), typeof(Scale), new FrameworkPropertyMetadata(double.MaxValue, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty LabelAlignmentProperty = DependencyProperty.Register("LabelAlignment", typeof(AlignmentX), typeof(Scale), new FrameworkPropertyMetadata(AlignmentX.Center, FrameworkPropertyMetadataOptions.None, OnLabelAlignmentPropertyChanged));
        public static readonly DependencyProperty SameLevelLabelsProperty = DependencyProperty.Register("SameLevelLabels", typeof(bool), typeof(Scale), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register("LabelOrientation", typeof(LabelOrientationMode), typeof(Scale), new FrameworkPropertyMetadata(LabelOrientationMode.AlwaysHorizontal, FrameworkPropertyMetadataOptions.None, OnLabelOrientationPropertyChanged));
        /// <summary>
        /// Default margin: 5 on the left, 3 on the top, 5 on the right and 2 on the bottom, the
        /// bottom being the gap between ticks and labels.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(Scale), new FrameworkPropertyMetadata(new Thickness(5d, 3d, 5d, 2d), FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty LabelModeProperty = DependencyProperty.Register("LabelMode", typeof(LabelMode), typeof(Scale), new FrameworkPropertyMetadata(LabelMode.Global, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty LabelFormatProperty = DependencyProperty.Register("LabelFormat", typeof(string), typeof(Scale), new FrameworkPropertyMetadata("g", FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty LabelForegroundProperty = DependencyProperty.Register("LabelForeground", typeof(Brush), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty ThresholdLinesProperty = DependencyProperty.Register("ThresholdLines", typeof(BindingList<ThresholdLine>), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnThresholdLinesPropertyChanged));
        /// <summary>
        /// This Pen is a single default instance, shared by every Scale that does not set its own.
        /// </summary>
        public static readonly DependencyProperty EdgePenProperty = DependencyProperty.Register("EdgePen", typeof(Pen), typeof(Scale), new FrameworkPropertyMetadata(new Pen(SystemColors.ControlDarkBrush, 2d), FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MinTickWidthProperty = DependencyProperty.Register("MinTickWidth", typeof(double), typeof(Scale), new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MinorTickProperty = DependencyProperty.Register("MinorTick", typeof(Tick), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MediumTickProperty = DependencyProperty.Register("MediumTick", typeof(Tick), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MajorTickProperty = DependencyProperty.Register("MajorTick", typeof(Tick), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty MilestoneTickProperty = DependencyProperty.Register("MilestoneTick", typeof(Tick), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register("TickBrush", typeof(Brush), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty ScalingModeProperty = DependencyProperty.Register("ScalingMode", typeof(ScalingMode), typeof(Scale), new FrameworkPropertyMetadata(ScalingMode.Automatic, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        public static readonly DependencyProperty AxisModeProperty = DependencyProperty.Register("AxisMode", typeof(AxisMode), typeof(Scale), new FrameworkPropertyMetadata(AxisMode.Decimal, FrameworkPropertyMetadataOptions.None, OnGraphicsPropertyChanged));
        /// <summary>
        /// Locked has no change callback; locking or unlocking does not redraw and only affects
        /// later range, zoom and pan calls.
        /// </summary>
        public static readonly DependencyProperty LockedProperty = DependencyProperty.Register("Locked", typeof(bool), typeof(Scale), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(Scale), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnActiveDataSeriesInfoPropertyChanged));

        /// <summary>
        /// The first three events come from RaiseRangeEvents; DesiredWidthChanged comes from
        /// graphics changes and from renders whose drawn extent differs from ScaleWidth.
        /// </summary>
        public static readonly RoutedEvent ScaleOffsetChangedEvent = EventManager.RegisterRoutedEvent("ScaleOffsetChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Scale));
        public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Scale));
        public static readonly RoutedEvent DisplayedRangeChangedEvent = EventManager.RegisterRoutedEvent("DisplayedRangeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Scale));
        public static readonly RoutedEvent DesiredWidthChangedEvent = EventManager.RegisterRoutedEvent("DesiredWidthChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Scale));
    }
}
