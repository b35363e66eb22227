/*
 * Draws a rubber-band rectangle over the map and reports the dragged area as a box zoom. A caller
 * passes the press point to TryStartSelection and then feeds pointer moves to CheckDragThreshold.
 * Once the pointer has moved at least 5 units, the overlay becomes hit-testable, captures the
 * mouse, adds a Rectangle child and tracks further moves itself. Releasing the configured
 * ZoomButton ends the drag through TryEndSelection, which raises BoxZoomCompleted only if the
 * box's diagonal reaches MinimumSelectionSize. The flags _isPotentialDrag and _isDragging hold the
 * stage, and the exit paths clear them and restore the click-through state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melmevo.MapsLibrary.Win.Views.Controls
{
    /// <summary>
    /// Event data for a finished box zoom; the corners are normalized so TopLeft holds the smaller
    /// X and Y whichever direction the drag went.
    /// </summary>
    public class BoxZoomCompletedEventArgs : EventArgs
    {
        public Point TopLeft { get; }
        public Point BottomRight { get; }
        /// <summary>
        /// True only when the drag ended both left of and above its start point; a drag that
        /// reverses just one axis gives false.
        /// </summary>
        public bool IsInverted { get; }

        public BoxZoomCompletedEventArgs(Point topLeft, Point bottomRight, bool isInverted)
        {
            this.TopLeft = topLeft;
            this.BottomRight = bottomRight;
            this.IsInverted = isInverted;
        }
    }

    public class BoxZoomOverlay : Canvas
    {
        /// <summary>
        /// Defaults to false, so no selection can start until it is set; switching it back to false
        /// cancels any stage in progress through OnIsEnabledChanged. The CLR property of the same
        /// name hides UIElement.IsEnabled, so code typed as BoxZoomOverlay reads this value rather
        /// than the element's built-in enabled state.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled),
            typeof(bool),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty SelectionStrokeProperty = DependencyProperty.Register(
            nameof(SelectionStroke),
            typeof(Brush),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255))));

        public static readonly DependencyProperty SelectionFillProperty = DependencyProperty.Register(
            nameof(SelectionFill),
            typeof(Brush),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(15, 0, 0, 255))));

        public static readonly DependencyProperty SelectionStrokeThicknessProperty = DependencyProperty.Register(
            nameof(SelectionStrokeThickness),
            typeof(double),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(2.0));

        /// <summary>
        /// Compared against the diagonal of the final box, not its width or height; with the
        /// default 15, a 10 by 10 box (diagonal about 14.1) is dropped, while 11 by 11 (about 15.6)
        /// raises the event.
        /// </summary>
        public static readonly DependencyProperty MinimumSelectionSizeProperty = DependencyProperty.Register(
            nameof(MinimumSelectionSize),
            typeof(double),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(15.0));

        /// <summary>
        /// Chooses which release handler finishes the drag: Left and Right use their own overrides,
        /// and any other button goes through OnMouseUp. It does not affect how a selection starts,
        /// since the caller decides when to call TryStartSelection.
        /// </summary>
        public static readonly DependencyProperty ZoomButtonProperty = DependencyProperty.Register(
            nameof(ZoomButton),
            typeof(MouseButton),
            typeof(BoxZoomOverlay),
            new PropertyMetadata(MouseButton.Left));

        /// <summary>
        /// Raised from TryEndSelection after the rectangle has been removed and click-through
        /// restored, so handlers see an idle overlay.
        /// </summary>
        public event EventHandler<BoxZoomCompletedEventArgs>? BoxZoomCompleted;

        public bool IsEnabled
        {
            get => (bool)this.GetValue(IsEnabledProperty);
            set => this.SetValue(IsEnabledProperty, value);
        }

        public Brush SelectionStroke
        {
            get => (Brush)this.GetValue(SelectionStrokeProperty);
            set => this.SetValue(SelectionStrokeProperty, value);
        }

        public Brush SelectionFill
        {
            get => (Brush)this.GetValue(SelectionFillProperty);
            set => this.SetValue(SelectionFillProperty, value);
        }

        public double SelectionStrokeThickness
        {
            get => (double)this.GetValue(SelectionStrokeThicknessProperty);
            set => this.SetValue(SelectionStrokeThicknessProperty, value);
        }

        public double MinimumSelectionSize
        {
            get => (double)this.GetValue(MinimumSelectionSizeProperty);
            set => this.SetValue(MinimumSelectionSizeProperty, value);
        }

        public MouseButton ZoomButton
        {
            get => (MouseButton)this.GetValue(ZoomButtonProperty);
            set => this.SetValue(ZoomButtonProperty, value);
        }

        public BoxZoomOverlay()
        {
            // CRITICAL: Don't intercept events when not selecting
            this.Background = null;
            // With no background and hit testing off, the canvas lets pointer input reach the map
            // beneath until a real drag begins.
            this.IsHitTestVisible = false;
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to false acts; enabling does nothing until a caller starts a
            // selection.
            if (d is BoxZoomOverlay zoomOverlay && !(bool)e.NewValue)
            {
                zoomOverlay.CancelSelection();
            }
        }

        /// <summary>
        /// Tries to start a selection without immediately enabling hit testing.
        /// Returns true if selection is possible, false otherwise.
        /// </summary>
        public bool TryStartSelection(Point position)
        {
            // Refuses a second start while either stage is active, so the first press point is
            // kept.
            if (!this.IsEnabled || this._isDragging || this._isPotentialDrag)
            {
                return false;
            }

            // Only records the anchor; hit testing and capture stay off, so a plain click still
            // reaches the map beneath.
            this._startPoint = position;
            this._isPotentialDrag = true;
            return true;
        }

        /// <summary>
        /// Checks if movement exceeds threshold to start actual selection.
        /// Returns true if selection has started, false otherwise.
        /// </summary>
        public bool CheckDragThreshold(Point currentPosition)
        {
            // Returns false both before any start and after the drag has begun; once dragging,
            // OnMouseMove takes over the updates.
            if (!this._isPotentialDrag || this._isDragging)
            {
                return false;
            }

            // Straight-line distance from the anchor, e.g. start (10,10) to (13,14) gives
            // sqrt(9+16) = 5, which meets DragThreshold because the test is >=.
            var currentDistance = Math.Sqrt(Math.Pow(currentPosition.X - this._startPoint.X, 2) + Math.Pow(currentPosition.Y - this._startPoint.Y, 2));

            if (currentDistance >= DragThreshold)
            {
                // Now enable actual selection
                this.Background = Brushes.Transparent;
                // A Transparent background, unlike null, makes the whole canvas hit-testable so it
                // receives the moves and the release of the drag.
                this.IsHitTestVisible = true;
                // Capture keeps moves and the release arriving here even when the pointer leaves
                // the overlay, and OnMouseLeave skips cancelling while captured.
                this.CaptureMouse();
                this.StartVisualDrag();
                // Sizes the new rectangle to the current position at once instead of leaving it 0
                // by 0 until the next move.
                this.UpdateSelection(currentPosition);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cancels a potential drag without starting selection.
        /// </summary>
        public void CancelPotentialDrag()
        {
            // Clears only the pending stage; no capture, hit testing or rectangle has been set up
            // yet, so nothing else needs undoing.
            if (this._isPotentialDrag && !this._isDragging)
            {
                this._isPotentialDrag = false;
            }
        }

        private void StartVisualDrag()
        {
            this._isDragging = true;
            this._isPotentialDrag = false;

            // The brushes and thickness are copied onto the Rectangle here, so changing them
            // mid-drag shows only on the next drag.
            this._selectionRectangle = new Rectangle
                                       {
                                           Stroke = this.SelectionStroke,
                                           StrokeThickness = this.SelectionStrokeThickness,
                                           Fill = this.SelectionFill,
                                           IsHitTestVisible = false
                                       };

            // Starts as a zero-size box at the anchor; UpdateSelection grows it from there.
            SetLeft(this._selectionRectangle, this._startPoint.X);
            SetTop(this._selectionRectangle, this._startPoint.Y);
            this._selectionRectangle.Width = 0;
            this._selectionRectangle.Height = 0;

            Children.Add(this._selectionRectangle);
        }

        /// <summary>
        /// Anchor that UpdateSelection and TryEndSelection measure against; the mouse handlers read
        /// positions relative to this overlay, so callers must pass start points in the same space
        /// for the box to line up.
        /// </summary>
        private Point _startPoint;
        private Rectangle? _selectionRectangle;
        private bool _isDragging;
        /// <summary>
        /// Set between a press and the first move reaching DragThreshold; StartVisualDrag clears
        /// it, so it is never true together with _isDragging.
        /// </summary>
        private bool _isPotentialDrag; // Intermediate state
        private const double DragThreshold = 5.0; // Minimum pixels to move before starting actual drag

        public bool IsDragging => this._isDragging;

        public bool IsPotentialDrag => this._isPotentialDrag;

        /// <summary>
        /// Cancels any ongoing selection and cleans up resources.
        /// </summary>
        public void CancelSelection()
        {
            // Does nothing when idle, so OnIsEnabledChanged, OnMouseLeave and OnLostMouseCapture
            // can call it at any time.
            if (this._isDragging || this._isPotentialDrag)
            {
                this.ReleaseMouseCapture();
                if (this._selectionRectangle != null)
                {
                    this.Children.Remove(this._selectionRectangle);
                    this._selectionRectangle = null;
                }

                this._isDragging = false;
                this._isPotentialDrag = false;

                // CRITICAL: Restore pass-through state
                this.Background = null;
                this.IsHitTestVisible = false;
            }
        }

        public void UpdateSelection(Point currentPosition)
        {
            if (!this._isDragging || this._selectionRectangle == null)
            {
                return;
            }

            // Normalizes the corners so a drag in any direction gives a non-negative size, e.g.
            // start (100,100) to (40,60) places the box at (40,60) with size 60 by 40.
            var left = Math.Min(this._startPoint.X, currentPosition.X);
            var top = Math.Min(this._startPoint.Y, currentPosition.Y);
            var width = Math.Abs(currentPosition.X - this._startPoint.X);
            var height = Math.Abs(currentPosition.Y - this._startPoint.Y);

            SetLeft(this._selectionRectangle, left);
            SetTop(this._selectionRectangle, top);
            this._selectionRectangle.Width = width;
            this._selectionRectangle.Height = height;
        }

        /// <summary>
        /// Returns true only when BoxZoomCompleted was raised; a box that ends too small is dropped
        /// after the same cleanup, with no event.
        /// </summary>
        public bool TryEndSelection(Point endPosition)
        {
            if (!this._isDragging || this._selectionRectangle == null)
            {
                return false;
            }

            this.ReleaseMouseCapture();

            var left = Math.Min(this._startPoint.X, endPosition.X);
            var top = Math.Min(this._startPoint.Y, endPosition.Y);
            var width = Math.Abs(endPosition.X - this._startPoint.X);
            var height = Math.Abs(endPosition.Y - this._startPoint.Y);

            this.Children.Remove(this._selectionRectangle);
            this._selectionRectangle = null;
            this._isDragging = false;

            // CRITICAL: Restore pass-through state
            this.Background = null;
            this.IsHitTestVisible = false;

            var distance = Math.Sqrt(width * width + height * height);
            if (distance >= this.MinimumSelectionSize)
            {
                // Start (100,100) to end (40,60) gives true; end (140,60) gives false because X
                // grew.
                var wasInverted = this._startPoint.X > endPosition.X && this._startPoint.Y > endPosition.Y;

                // BottomRight is rebuilt as left plus width and top plus height, so it equals the
                // larger X and Y of the two points.
                this.BoxZoomCompleted?.Invoke(
                    this,
                    new BoxZoomCompletedEventArgs(new Point(left, top), new Point(left + width, top + height), wasInverted));
                return true;
            }

            return false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only moves during a real drag are handled here; before the threshold the overlay is
            // not hit-testable, and pending-stage moves go through CheckDragThreshold instead.
            if (this._isDragging && this._selectionRectangle != null)
            {
                var currentPosition = e.GetPosition(this);
                this.UpdateSelection(currentPosition);
                // Handled stops the move from bubbling to ancestor handlers while the box is being
                // drawn.
                e.Handled = true;
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // If this overlay is configured for left-button and it's currently selecting, finish
            if (this.ZoomButton == MouseButton.Left)
            {
                // A release during the pending stage means the pointer never reached
                // DragThreshold, so it is treated as a click and only the pending state is
                // cleared.
                if (this._isPotentialDrag && !this._isDragging)
                {
                    this.CancelSelection();
                }
                else if (this._isDragging)
                {
                    // Pass the release position so the zoom is applied to the area the user dragged
                    this.TryEndSelection(e.GetPosition(this));
                    // Handled stops the release from bubbling, whether or not the box was big
                    // enough to raise the event.
                    e.Handled = true;
                }
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // If this overlay is configured for right-button and it's currently selecting, finish
            if (this.ZoomButton == MouseButton.Right)
            {
                if (this._isPotentialDrag && !this._isDragging)
                {
                    this.CancelSelection();
                }
                else if (this._isDragging)
                {
                    // Pass the release position so the zoom is applied to the area the user dragged
                    this.TryEndSelection(e.GetPosition(this));
                    e.Handled = true;
                }
            }

            base.OnMouseRightButtonUp(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Middle and extra buttons have no dedicated release handler, so finish here
            if (e.ChangedButton == this.ZoomButton && this.ZoomButton != MouseButton.Left && this.ZoomButton != MouseButton.Right)
            {
                if (this._isPotentialDrag && !this._isDragging)
                {
                    this.CancelSelection();
                }
                else if (this._isDragging)
                {
                    // Pass the release position so the zoom is applied to the area the user dragged
                    this.TryEndSelection(e.GetPosition(this));
                    e.Handled = true;
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Cancel selection if mouse leaves while dragging or potential dragging
            if (!this.IsMouseCaptured)
            {
                if (this._isDragging || this._isPotentialDrag)
                {
                    this.CancelSelection();
                }
            }

            base.OnMouseLeave(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Cancel selection if mouse capture is lost
            if (this._isDragging || this._isPotentialDrag)
            {
                this.CancelSelection();
            }

            base.OnLostMouseCapture(e);
        }
    }
}
