namespace Melmevo.Charts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Melmevo.DataTypes;
    using Melmevo.DataTypes.Win;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using Brush = System.Windows.Media.Brush;
    using Color = System.Windows.Media.Color;
    using Pen = System.Drawing.Pen;

    /// <summary>
    /// Interaction logic for LineLayer.xaml.
    /// </summary>
    internal partial class LineLayer : Grid, IDisposable
    {
        /// <summary>
        /// The line data.
        /// </summary>
        public static readonly DependencyProperty LinesProperty = DependencyProperty.Register(
                   "Lines", typeof(IEnumerable<LineInfo>), typeof(LineLayer), new FrameworkPropertyMetadata(default(IEnumerable<LineInfo>), FrameworkPropertyMetadataOptions.None, OnLinesPropertyChanged));

        /// <summary>
        /// The active data series.
        /// </summary>
        public static readonly DependencyProperty ActiveDataSeriesInfoProperty = DependencyProperty.Register(
                    "ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(LineLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnActiveDataSeriesInfoChanged));

        /// <summary>
        /// The background worker for the rendering process.
        /// </summary>
        private readonly BackgroundWorker renderingWorker = new BackgroundWorker();

        /// <summary>
        /// The display lock.
        /// </summary>
        private readonly SyncLock displayLock = new SyncLock("DisplayLineLayerBitmapLock", 5000);

        /// <summary>
        /// The flag to signal when drawing the bitmap is required.
        /// </summary>
        private bool drawBitmapRequired;

        /// <summary>
        /// The width of the view area. Used to calculate the size of the bitmap image representing the data lines.
        /// </summary>
        private int intWidth;

        /// <summary>
        /// The height of the view area. Used to calculate the size of the bitmap image representing the data lines.
        /// </summary>
        private int intHeight;

        /// <summary>
        /// The flag to signal when rendering is required.
        /// </summary>
        private bool needRender;

        /// <summary>
        /// An image of the data lines to display.
        /// </summary>
        private object bitmapToDisplay;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineLayer"/> class.
        /// </summary>
        public LineLayer()
        {
            // The worker draws from a LineDrawingInfo snapshot taken on the UI thread, so
            // dependency properties are never read off the dispatcher thread.
            this.InitializeComponent();

            this.renderingWorker.DoWork += (s, e) =>
            {
                // Cleared before drawing so a request made while this pass runs sets it again and
                // is picked up in RunWorkerCompleted.
                this.drawBitmapRequired = false;

                // Only a LineDrawingInfo argument triggers drawing; any other argument leaves the
                // previous picture on screen.
                if (e.Argument is LineDrawingInfo lineDrawingInfo)
                {
                    // Draws the bitmap in sharp mode if any line holds sharp data, otherwise it is drawn as before
                    if (lineDrawingInfo.Lines?.Any(c => c.SeriesInfo?.DataSeries?.Sharp == true) == true)
                    {
                        // One sharp series switches the whole layer to GDI+ drawing, so every line
                        // in the pass is drawn in that style.
                        this.DrawBitmapSharpMode(lineDrawingInfo);
                    }
                    else
                    {
                        this.DrawBitmap(lineDrawingInfo);
                    }
                }
            };

            // RunWorkerCompleted is raised on the thread that started the worker, so this restart
            // reads the dependency properties there.
            this.renderingWorker.RunWorkerCompleted += (s, e) =>
            {
                // A failed pass leaves the previous picture on screen; the error is reported here.
                if (e.Error != null)
                {
                    System.Diagnostics.Trace.TraceError("LineLayer drawing failed: {0}", e.Error);
                }
                // A request arrived while the worker was busy; redraw once with the latest lines
                // instead of queuing one pass per change.
                if (this.drawBitmapRequired)
                {
                    this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
                }
            };

            // Static event; the handler keeps this layer reachable until Dispose unsubscribes it.
            CompositionTarget.Rendering += this.OnCompositionTargetRendering;
        }

        /// <summary>
        /// Event to alert subscribers that the line layer has been rendered onto the screen.
        /// </summary>
        public event EventHandler Rendered;

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        [Description("List of line definitions describing how data lines are going to be displayed.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable<LineInfo> Lines
        {
            get { return (IEnumerable<LineInfo>)this.GetValue(LinesProperty); }
            set { this.SetValue(LinesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the active data series info.
        /// </summary>
        [Description("Active data series information object")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get { return (DataSeriesInfo)this.GetValue(ActiveDataSeriesInfoProperty); }
            set { this.SetValue(ActiveDataSeriesInfoProperty, value); }
        }

        /// <summary>
        /// The delete object method from the gdi tool.
        /// </summary>
        /// <param name="hObject">
        /// The hObject.
        /// </param>
        /// <returns>
        /// The output from the delete object method call.
        /// </returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Event raised when the lines change.
        /// </summary>
        /// <param name="dependencyObject">
        /// The dependency object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void OnLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is LineLayer lineLayer))
            {
                return;
            }

            // Any change to the line set, including a null value, schedules one redraw.
            lineLayer.QueueRendering();
        }

        /// <summary>
        /// Event raised when the active data series changes.
        /// </summary>
        /// <param name="dependencyObject">
        /// The dependency object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private static void OnActiveDataSeriesInfoChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is LineLayer lineLayer)
            {
                lineLayer.QueueRendering();
            }
        }

        /// <summary>
        /// Raised when the line render size changes. Gets the new size.
        /// </summary>
        /// <param name="sizeInfo">
        /// The event arguments for the size info.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Truncated to whole pixels; a size below one pixel gives zero and the draw methods
            // then produce no picture.
            this.intWidth = (int)sizeInfo.NewSize.Width;
            this.intHeight = (int)sizeInfo.NewSize.Height;
        }

        /// <summary>
        /// Queues the rendering process.
        /// </summary>
        private void QueueRendering()
        {
            // Several property changes before the dispatcher runs collapse into a single Render
            // call.
            if (this.needRender)
            {
                return;
            }

            this.needRender = true;
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        // The flag is rechecked because it is cleared here on the dispatcher
                        // thread before Render runs.
                        if (this.needRender)
                        {
                            this.needRender = false;
                            this.Render();
                        }
                    }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The render.
        /// </summary>
        private void Render()
        {
            // A redraw is already pending behind the running worker, so nothing more is needed.
            if (this.drawBitmapRequired)
            {
                return;
            }

            // Potential race condition here if worker has finished render just after checking worker is busy.
            if (this.renderingWorker.IsBusy)
            {
                // Set before the second busy check so that either the completion handler or the
                // call below starts the next pass.
                this.drawBitmapRequired = true;

                // Check the worker hasn't finished its render since checking for busy above
                if (!this.renderingWorker.IsBusy)
                {
                    this.RunRenderingWorker();
                }
            }
            else
            {
                this.RunRenderingWorker();
            }
        }

        /// <summary>
        /// Runs the rendering background worker.
        /// </summary>
        private void RunRenderingWorker()
        {
            // We could still hit the race condition that another rendering thread has been queued in the time between this method being called and it being executed.
            // Need to catch the exception thrown in this case.
            try
            {
                // RunWorkerAsync throws InvalidOperationException when the worker is already busy.
                this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
            }
            catch (InvalidOperationException)
            {
                // Method has been called by another rendering thread but be aware the drawBitmapRequired flag has been set.
                this.drawBitmapRequired = true;

                // Ensure the worker isn't busy now then rerun it with new line info.
                if (!this.renderingWorker.IsBusy)
                {
                    this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
                }
            }
        }

        /// <summary>
        /// Draws the bitmap from all the lines and gets the next bitmap to display.
        /// </summary>
        /// <param name="lineDrawingInfo">
        /// The line drawing information.
        /// </param>
        private void DrawBitmap(LineDrawingInfo lineDrawingInfo)
        {
            // WriteableBitmap and Bitmap both reject zero or negative sizes, so nothing is drawn
            // before the first layout.
            if (this.intWidth <= 0 || this.intHeight <= 0)
            {
                return;
            }

            // Built and frozen on the worker thread; freezing is what lets the UI thread use it as
            // an image source.
            var newBitmap = new WriteableBitmap(this.intWidth, this.intHeight, 96, 96, PixelFormats.Pbgra32, null);
            using (BitmapContext context = newBitmap.GetBitmapContext())
            {
                if (lineDrawingInfo.Lines != null)
                {
                    foreach (LineInfo line in lineDrawingInfo.Lines.Where(l => l.ScreenPoints != null && l.ScreenPoints.Any()))
                    {
                        Color colour = line.Color;
                        // Transparent black means the line is hidden and it is skipped entirely.
                        if (colour.A == 0 && colour.R == 0 && colour.G == 0 && colour.B == 0)
                        {
                            continue;
                        }

                        IEnumerable<double> points = line.ScreenPoints;
                        if (line.LineMode != LineMode.Points)
                        {
                            double lineThickness = line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo ? line.SelectedLineThickness : line.LineThickness;
                            // Exactly 1 uses the thin anti-aliased polyline; any other thickness,
                            // including fractions, uses the thick variant.
                            if (lineThickness == 1)
                            {
                                newBitmap.DrawPolylineWu(points, colour);
                            }
                            else
                            {
                                newBitmap.DrawPolylineThickWu(points, colour, lineThickness);
                            }
                        }

                        bool doPointOutput;
                        switch (line.LineMode)
                        {
                            case LineMode.Lines:
                                // Plain lines get markers only when the series step exceeds
                                // MinDrawPointStep, so dense data shows no points.
                                doPointOutput = line.SeriesInfo.Step > line.MinDrawPointStep;
                                break;
                            case LineMode.LineAndPoints:
                            case LineMode.Points:
                                doPointOutput = true;
                                break;
                            default:
                                doPointOutput = false;
                                break;
                        }

                        if (!doPointOutput)
                        {
                            continue;
                        }

                        // get the data points
                        const double ClipMargin = 1;
                        double pointRadius;
                        if (line.LineMode == LineMode.Points)
                        {
                            pointRadius = line.PointRadius;
                            // Reference comparison: only the line whose SeriesInfo is the active
                            // instance is enlarged.
                            if (line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                // Multiply rather than add thickness for points.
                                pointRadius *= 1.5;
                            }
                        }
                        else
                        {
                            // Increase the circumference if current series else leave as normal.
                            pointRadius = 1.75 * line.LineThickness;
                            if (line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                // Half the extra selected thickness is added, so with thickness 1
                                // and selected 3 the radius goes from 1.75 to 2.75.
                                pointRadius += 0.5 * (line.SelectedLineThickness - line.LineThickness);
                            }
                        }

                        // Points up to one radius outside the picture are still drawn so circles
                        // partly on screen are not cut off.
                        double pointClipMin = -pointRadius - ClipMargin;
                        double pointClipMaxX = newBitmap.PixelWidth + pointRadius;
                        double pointClipMaxY = newBitmap.PixelHeight + pointRadius;
                        // ScreenPoints is a flat x, y, x, y sequence; each loop pass consumes one
                        // pair.
                        var pointsEnumerator = points.GetEnumerator();
                        while (pointsEnumerator.MoveNext())
                        {
                            double currX = pointsEnumerator.Current;
                            // With an odd count the last x has no y and Current is then undefined
                            // for the final pass.
                            pointsEnumerator.MoveNext();
                            double currY = pointsEnumerator.Current;

                            if (currX < pointClipMin
                                || currX > pointClipMaxX
                                || currY < pointClipMin
                                || currY > pointClipMaxY)
                            {
                                continue;
                            }

                            newBitmap.FillCircleWu(currX, currY, pointRadius, colour);
                        }
                    }
                }
            }
            
            // Must happen before handing over, since the picture is made on the worker thread and
            // shown on the UI thread.
            newBitmap.Freeze();

            // Replaces any picture not yet shown, so only the newest pass reaches the screen.
            using (this.displayLock.Lock())
            {
                this.bitmapToDisplay = newBitmap;
            }
        }

        /// <summary>
        /// Draws the smooth bitmap from all the lines and gets the next bitmap to display.
        /// </summary>
        /// <param name="lineDrawingInfo">
        /// The line drawing information.
        /// </param>
        private void DrawBitmapSharpMode(LineDrawingInfo lineDrawingInfo)
        {
            if (this.intWidth <= 0 || this.intHeight <= 0)
            {
                return;
            }

            // GDI+ Bitmap defaults to 32bpp ARGB, so undrawn areas stay transparent over lower
            // layers.
            var newBitmap = new Bitmap(this.intWidth, this.intHeight);
            using (Graphics graphics = Graphics.FromImage(newBitmap))
            {
                if (lineDrawingInfo.Lines != null)
                {
                    foreach (LineInfo line in lineDrawingInfo.Lines.Where(l => l.ScreenPoints != null && l.ScreenPoints.Any()))
                    {
                        var colour = line.Color;
                        if (colour.A == 0 && colour.R == 0 && colour.G == 0 && colour.B == 0)
                        {
                            continue;
                        }

                        // Converts the WPF colour to a GDI+ colour with the same alpha and
                        // channels.
                        var drawColor = System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
                        if (line.LineMode != LineMode.Points)
                        {
                            double lineThickness = line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo ? line.SelectedLineThickness : line.LineThickness;
                            var pen = new Pen(drawColor, (float)lineThickness);
                            
                            if (line.LineMode == LineMode.Dash)
                            {
                                // Dash pattern entries are multiples of the pen width, so five on
                                // and five off scales with thickness.
                                pen.DashPattern = new float[] { 5, 5 };
                            }
                            
                            // Uses ScreenPointCollection rather than the flat ScreenPoints used by
                            // the smooth mode.
                            graphics.DrawLines(pen, line.ScreenPointCollection);
                        }
                        
                        bool doPointOutput;
                        switch (line.LineMode)
                        {
                            case LineMode.Lines:
                                doPointOutput = line.SeriesInfo.Step > line.MinDrawPointStep;
                                break;
                            case LineMode.LineAndPoints:
                            case LineMode.Points:
                                doPointOutput = true;
                                break;
                            default:
                                doPointOutput = false;
                                break;
                        }

                        if (!doPointOutput)
                        {
                            continue;
                        }

                        // get the data points
                        const double ClipMargin = 1;
                        double pointRadius;
                        if (line.LineMode == LineMode.Points)
                        {
                            // Sharp points are three times the configured radius, so PointRadius 2
                            // draws a radius 6 marker, or 9 when active.
                            pointRadius = line.PointRadius * 3;
                            if (line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                // Multiply rather than add thickness for points.
                                pointRadius *= 1.5;
                            }
                        }
                        else
                        {
                            // Increase the circumference if current series else leave as normal.
                            pointRadius = 2.25 * line.LineThickness;
                            if (line.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                pointRadius += 0.5 * (line.SelectedLineThickness - line.LineThickness);
                            }
                        }

                        double pointClipMin = -pointRadius - ClipMargin;
                        double pointClipMaxX = newBitmap.Width + pointRadius;
                        double pointClipMaxY = newBitmap.Height + pointRadius;
                        foreach (var point in line.ScreenPointCollection)
                        {
                            float currX = point.X;
                            float currY = point.Y;

                            if (currX < pointClipMin
                                || currX > pointClipMaxX
                                || currY < pointClipMin
                                || currY > pointClipMaxY)
                            {
                                continue;
                            }

                            // FillEllipse takes the bounding box, so the centre is shifted by one
                            // radius and the size is the diameter.
                            graphics.FillEllipse(new SolidBrush(drawColor), currX - (float)pointRadius, currY - (float)pointRadius, (float)pointRadius * 2, (float)pointRadius * 2);
                        }
                    }
                }
            }

            // The Bitmap passes to the display handler, which disposes it after conversion.
            using (this.displayLock.Lock())
            {
                this.bitmapToDisplay = newBitmap;
            }
        }

        /// <summary>
        /// Event raised when the composition target rendering event is raised.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Runs each frame; it shows at most one finished picture and does nothing when none is
            // waiting.
            using (this.displayLock.Lock())
            {
                if (this.bitmapToDisplay != null)
                {
                    if (this.bitmapToDisplay is WriteableBitmap writeableBitmap)
                    {
                        this.Image.Source = writeableBitmap;
                    }
                    else
                    {
                        System.Drawing.Bitmap drawingBitmap = (System.Drawing.Bitmap)this.bitmapToDisplay;
                        // GetHbitmap makes a separate GDI object, so the Bitmap can be disposed
                        // and the handle must be freed with DeleteObject.
                        var hbitmap = drawingBitmap.GetHbitmap();
                        // CreateBitmapSourceFromHBitmap copies the pixels, which is why the handle
                        // can be deleted right after.
                        var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(drawingBitmap.Width, drawingBitmap.Height));

                        this.Image.Source = bitmapSource;
                        drawingBitmap.Dispose();
                        DeleteObject(hbitmap);
                    }

                    // Cleared so the same picture is not converted or announced again on the next
                    // frame.
                    this.bitmapToDisplay = null;

                    if (this.Rendered != null)
                    {
                        // Raised on the UI thread while the display lock is held.
                        this.Rendered(this, EventArgs.Empty);
                    }
                }
            }
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Cleanup the objects and remove references.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup the objects and remove references.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing the static rendering event is required for the layer to be
                // released.
                this.renderingWorker.Dispose();

                CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
            }
        }
        #endregion
    }
}
