/*
 * Draws the line series of a chart into an offscreen bitmap on a background worker and shows it in
 * the XAML Image element. A change to Lines or ActiveDataSeriesInfo goes through QueueRendering,
 * which batches requests on the dispatcher, to Render, which starts the worker or flags a rerun if
 * it is busy. The worker draws either a WPF WriteableBitmap or, when any series is in Sharp mode,
 * a GDI+ Bitmap, and stores it in bitmapToDisplay under displayLock. On the next composition frame
 * the UI thread takes that bitmap, sets it as the image source, clears the slot and raises
 * Rendered. Dispose must be called to detach the per-frame handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Brush = System.Drawing.Brush;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;

namespace Melmevo.Charts;

/// <summary>
/// Interaction logic for LineLayer.xaml (Display to bitmap)
/// </summary>
internal partial class LineLayer : Grid, IDisposable
{
    private readonly System.ComponentModel.BackgroundWorker renderingWorker = new();
    /// <summary>
    /// Guards bitmapToDisplay, which the worker thread writes and the UI thread reads and clears
    /// every frame.
    /// </summary>
    private readonly SyncLock displayLock = new("DisplayLineLayerBitmapLock", 5000);
    /// <summary>
    /// Set when a redraw is requested while the worker is busy; the completed handler reads it and
    /// starts one more pass with fresh data.
    /// </summary>
    private bool drawBitmapRequired;
    /// <summary>
    /// Written on the UI thread by OnRenderSizeChanged and read by the worker thread as the bitmap
    /// size.
    /// </summary>
    private int intWidth;
    private int intHeight;
    /// <summary>
    /// True while a Render call is queued on the dispatcher, so that further requests before it
    /// runs add nothing.
    /// </summary>
    private bool needRender;
    /// <summary>
    /// Null when no new picture is waiting; otherwise it holds the latest finished bitmap until the
    /// next frame consumes it.
    /// </summary>
    private object bitmapToDisplay; //WriteableBitmap used by default, Bitmap used for Sharp mode
    #region DependencyProperties

    #region Lines
    /// <summary>
    /// Collection of line info used to display line series on a graph.
    /// </summary>
    public static readonly DependencyProperty LinesProperty =
        DependencyProperty.Register("Lines", typeof(IEnumerable<LineInfo>), typeof(LineLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnLinesPropertyChanged));

    /// <summary>
    /// List of line definitions describing how data lines are going to be displayed.
    /// </summary>
    [System.ComponentModel.Description("List of line definitions describing how data lines are going to be displayed.")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public IEnumerable<LineInfo> Lines
    {
        get => (IEnumerable<LineInfo>)GetValue(LinesProperty);
        set => SetValue(LinesProperty, value);
    }

    private static void OnLinesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is not LineLayer self)
        {
            return;
        }
        // Redraws are only queued, so several property changes in one dispatcher turn lead to a
        // single drawing pass.
        self.QueueRendering();
    }

    #endregion

    #region ActiveDataSeriesInfo Implementation

    /// <summary>
    /// Active data series dependency property.
    /// </summary>
    public static readonly DependencyProperty ActiveDataSeriesInfoProperty =
        DependencyProperty.Register("ActiveDataSeriesInfo", typeof(DataSeriesInfo), typeof(LineLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnActiveDataSeriesInfoChanged));

    /// <summary>
    /// Active data series information object
    /// </summary>
    [System.ComponentModel.Description("Active data series information object")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public DataSeriesInfo ActiveDataSeriesInfo
    {
        get => (DataSeriesInfo)GetValue(ActiveDataSeriesInfoProperty);
        set => SetValue(ActiveDataSeriesInfoProperty, value);
    }

    private static void OnActiveDataSeriesInfoChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is LineLayer self)
        {
            self.QueueRendering();
        }
    }

    #endregion
    #endregion

    /// <summary>
    /// Initializes a new instance of the LineLayer class.
    /// </summary>
    public LineLayer()
    {
        // Builds the XAML content, including the Image element that OnCompositionTargetRendering
        // fills.
        this.InitializeComponent();
        this.renderingWorker.DoWork += (s, e) =>
        {
            // Cleared before drawing starts, so a request that arrives during this pass sets it
            // again and causes a rerun rather than being lost.
            this.drawBitmapRequired = false;
            var lineDrawingInfo = e.Argument as LineDrawingInfo;
            if (lineDrawingInfo != null)
            {
                // A single line whose series has Sharp set sends every line of the pass through
                // the GDI+ path.
                if (lineDrawingInfo.Lines != null && lineDrawingInfo.Lines.Any(c => c.SeriesInfo?.DataSeries?.Sharp ?? false))
                {
                    this.DrawBitmapSharpMode(lineDrawingInfo);
                }
                else
                {
                    this.DrawBitmap(lineDrawingInfo);
                }
            }
        };

        // Runs on the thread that started the worker, which is the UI thread here because Render
        // is called from the dispatcher; that lets it read the dependency properties for the
        // rerun.
        this.renderingWorker.RunWorkerCompleted += (s, e) =>
        {
            // A failed pass leaves the previous picture on screen; the error is reported here.
            if (e.Error != null)
            {
                System.Diagnostics.Trace.TraceError("LineLayer drawing failed: {0}", e.Error);
            }
            // Task completed after new data was received
            if (this.drawBitmapRequired)
            {
                // The rerun takes a new snapshot of Lines and ActiveDataSeriesInfo, so it draws
                // the newest data rather than the data of the finished pass.
                this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
            }
        };

        // CompositionTarget.Rendering fires once per WPF frame on the UI thread, and this is where
        // a bitmap finished on the worker thread is applied.
        CompositionTarget.Rendering += this.OnCompositionTargetRendering;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // The size is truncated to whole pixels, so a width of 150.7 gives a 150-pixel bitmap; a
        // size below one pixel gives 0, and drawing is then skipped.
        this.intWidth = (int)sizeInfo.NewSize.Width;
        this.intHeight = (int)sizeInfo.NewSize.Height;
    }

    #region Queue rendering
    /// <summary>
    /// Two changes made in the same handler, for example Lines and then ActiveDataSeriesInfo,
    /// produce one BeginInvoke and one Render.
    /// </summary>
    private void QueueRendering()
    {
        // Batch rendering requests
        if (this.needRender)
        {
            return;
        }
        this.needRender = true;
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (this.needRender)
            {
                this.needRender = false;
                this.Render();
            }
        }), System.Windows.Threading.DispatcherPriority.Normal);
    }

    #endregion

    private void Render()
    {
        // A pending rerun will already use the newest properties, so nothing more needs to happen
        // here.
        if (this.drawBitmapRequired)
        {
            // drawingWorker is already busy and requires a further redraw. 
            // no need to start new drawing, since the busy drawingWorker
            // will start a new drawing when it completes.
            return;
        }
        if (this.renderingWorker.IsBusy)
        {
            // drawingWorker is busy, require redraw.
            this.drawBitmapRequired = true;
            // The worker can finish between the two IsBusy checks, possibly after the completed
            // handler has already looked at the flag, so an idle worker is started here.
            if (!this.renderingWorker.IsBusy)
            {
                // drawingWorker has become idle, but completed event not triggered
                // yet. start new drawing since the redraw flag has been set.
                this.RunRenderingWorker();
            }
        }
        else
        {
            // drawingWorker is idle, start new drawing
            this.RunRenderingWorker();
        }
    }

    /// <summary>
    /// RunWorkerAsync throws InvalidOperationException when the worker is still busy; in that case
    /// the request becomes a pending rerun flag, and the worker is started again if it has become
    /// idle in the meantime.
    /// </summary>
    private void RunRenderingWorker()
    {
        try
        {
            this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
        }
        catch (InvalidOperationException)
        {
            // Can't start more than one graph drawing thread
            this.drawBitmapRequired = true;
            if (!this.renderingWorker.IsBusy)
            {
                this.renderingWorker.RunWorkerAsync(new LineDrawingInfo(this.Lines, this.ActiveDataSeriesInfo));
            }
        }
    }

    /// <summary>
    /// Draws on the worker thread into a new Pbgra32 bitmap at 96 DPI; the bitmap is frozen before
    /// it is handed over.
    /// </summary>
    private void DrawBitmap(LineDrawingInfo lineDrawingInfo)
    {
        //Invalid size for rendering
        if (this.intWidth <= 0 || this.intHeight <= 0)
        {
            return;
        }
        WriteableBitmap currentBitmap = new WriteableBitmap(this.intWidth, this.intHeight, 96, 96, PixelFormats.Pbgra32, null);
        using (currentBitmap.GetBitmapContext())
        {
            // Draw all lines
            if (lineDrawingInfo.Lines != null)
            {
                foreach (var lineInfo in lineDrawingInfo.Lines.Where(l => l.ScreenPoints != null && l.ScreenPoints.Any()))
                {
                    Color color = lineInfo.Color;
                    // Only the all-zero colour (transparent black, the default Color) is skipped;
                    // other transparent colours are still drawn.
                    if (color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0)
                    {
                        // Don't waste time drawing empty black lines
                        continue;
                    }

                    var screenPoints = lineInfo.ScreenPoints;

                    bool drawMarkers;

                    // Points mode draws markers only; every other mode draws the polyline first.
                    if (lineInfo.LineMode != Melmevo.Charts.LineMode.Points)
                    {
                        //Draw Line.

                        double lineWidth = lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo
                            ? lineInfo.SelectedLineThickness
                            : lineInfo.LineThickness;

                        // Exactly 1 pixel uses the thin polyline routine; any other width,
                        // including the selected thickness, uses the thick one.
                        if (lineWidth == 1)
                        {
                            currentBitmap.DrawPolylineWu(
                                screenPoints,
                                color);
                        }
                        else
                        {
                            currentBitmap.DrawPolylineThickWu(
                                screenPoints,
                                color,
                                lineWidth);
                        }
                    }

                    if (lineInfo.LineMode == Melmevo.Charts.LineMode.Line)
                    {
                        //Draw Marker when min step is requires in line Mode.
                        drawMarkers = lineInfo.SeriesInfo.Step > lineInfo.MinDrawPointStep;
                    }
                    else if (lineInfo.LineMode == Melmevo.Charts.LineMode.LineAndPoints || lineInfo.LineMode == Melmevo.Charts.LineMode.Points)
                    {
                        //Draw Marker when in Line and Point or Point Mode.
                        drawMarkers = true;
                    }
                    else
                    {
                        //Never draw Markers.
                        drawMarkers = false;
                    }

                    if (drawMarkers)
                    {
                        //Calculated proportionate to the Line thickness.
                        var markerRadiusPixels = lineInfo.LineMode == Melmevo.Charts.LineMode.Points
                            ? lineInfo.PointRadius
                            : 1.75 * lineInfo.LineThickness;

                        if (lineInfo.LineMode == Melmevo.Charts.LineMode.Points)
                        {
                            if (lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                markerRadiusPixels *= 1.5;
                            }
                        }
                        else if (lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                        {
                            markerRadiusPixels += 0.5 * (lineInfo.SelectedLineThickness - lineInfo.LineThickness);
                        }

                        // Markers whose centre lies within one radius of the edges are still drawn
                        // so that their partly visible edge shows; with a width of 200 and a
                        // radius of 4.5, x from -5.5 to 204.5 is kept.
                        var markerLowerBounds = -markerRadiusPixels - 1;
                        var markerUpperBoundsOnX = currentBitmap.PixelWidth + markerRadiusPixels;
                        var markerUpperBoundsOnY = currentBitmap.PixelHeight + markerRadiusPixels;

                        //Iterate over all points in the collection.
                        //No nicer way of doing this unfortunately
                        var enumerator = screenPoints.GetEnumerator();
                        // ScreenPoints is a flat sequence of alternating x and y values, so each
                        // loop turn reads two items, first x and then y.
                        while (enumerator.MoveNext())
                        {
                            var x = enumerator.Current;
                            enumerator.MoveNext();
                            var y = enumerator.Current;
                            if (x < markerLowerBounds || x > markerUpperBoundsOnX ||
                                y < markerLowerBounds || y > markerUpperBoundsOnY)
                            {
                                continue;
                            }
                            currentBitmap.FillCircleWu(x, y, markerRadiusPixels, color);  //Draw Marker
                        }
                    }
                }
            }
        }
        // Freezing makes the WPF bitmap usable from the UI thread even though it was created on
        // the worker thread.
        currentBitmap.Freeze();

        using (var token = this.displayLock.Lock()) //Lock here since this thread is different to the UI thread
        {
            this.bitmapToDisplay = currentBitmap;
        }
    }

    /// <summary>
    /// Same drawing rules as DrawBitmap, but through GDI+ with wider markers and with dash support;
    /// the unfrozen Bitmap is handed to the UI thread, which converts and disposes it.
    /// </summary>
    private void DrawBitmapSharpMode(LineDrawingInfo lineDrawingInfo)
    {
        //Invalid size for rendering
        if (this.intWidth <= 0 || this.intHeight <= 0)
        {
            return;
        }
        System.Drawing.Bitmap currentBitmap = new System.Drawing.Bitmap(this.intWidth, this.intHeight);
        using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(currentBitmap))
        {
            // Draw all lines
            if (lineDrawingInfo.Lines != null)
            {
                foreach (var lineInfo in lineDrawingInfo.Lines.Where(l => l.ScreenPoints != null && l.ScreenPoints.Any()))
                {
                    Color color = lineInfo.Color;
                    if (color.A == 0 && color.R == 0 && color.G == 0 && color.B == 0)
                    {
                        // Don't waste time drawing empty black lines
                        continue;
                    }

                    // GDI+ needs its own colour type, so the WPF colour's channels are copied over
                    // one by one.
                    System.Drawing.Color newColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                    bool drawMarkers;

                    if (lineInfo.LineMode != Melmevo.Charts.LineMode.Points)
                    {
                        //Draw Line.
                        var penSize = lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo ? lineInfo.SelectedLineThickness : lineInfo.LineThickness;
                        var pen = new System.Drawing.Pen(newColor, (float)penSize);

                        if (lineInfo.LineMode == Melmevo.Charts.LineMode.Dash)
                        {
                            // Only this GDI+ path applies a dash pattern for Dash mode; GDI+ dash
                            // lengths scale with the pen width.
                            pen.DashPattern = new[] {5.0f, 5.0f}; //sets the dash pattern for the line.
                        }
                        gfx.DrawLines(pen, lineInfo.ScreenPointCollection);
                    }

                    if (lineInfo.LineMode == Melmevo.Charts.LineMode.Line)
                    {
                        //Draw Marker when min step is requires in line Mode.
                        drawMarkers = lineInfo.SeriesInfo.Step > lineInfo.MinDrawPointStep;
                    }
                    else if (lineInfo.LineMode == Melmevo.Charts.LineMode.LineAndPoints
                            || lineInfo.LineMode == Melmevo.Charts.LineMode.Points)
                    {
                        //Draw Marker when in Line and Point or Point Mode.
                        drawMarkers = true;
                    }
                    else
                    {
                        //Never draw Markers.
                        drawMarkers = false;
                    }

                    if (drawMarkers)
                    {
                        //Calculated proportionate to the Line thickness.
                        var markerRadiusPixels = lineInfo.LineMode == Melmevo.Charts.LineMode.Points
                            ? lineInfo.PointRadius * 3
                            : 2.25 * lineInfo.LineThickness;

                        if (lineInfo.LineMode == Melmevo.Charts.LineMode.Points)
                        {
                            if (lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                            {
                                markerRadiusPixels *= 1.5;
                            }
                        }
                        else if (lineInfo.SeriesInfo == lineDrawingInfo.ActiveDataSeriesInfo)
                        {
                            markerRadiusPixels += 0.5 * (lineInfo.SelectedLineThickness - lineInfo.LineThickness);
                        }

                        var markerLowerBounds = -markerRadiusPixels - 1;
                        var markerUpperBoundsOnX = currentBitmap.Width + markerRadiusPixels;
                        var markerUpperBoundsOnY = currentBitmap.Height + markerRadiusPixels;

                        //Iterate over all points in the collection.
                        foreach (var point in lineInfo.ScreenPointCollection)
                        {
                            var x = point.X;
                            var y = point.Y;
                            if (x < markerLowerBounds || x > markerUpperBoundsOnX ||
                                y < markerLowerBounds || y > markerUpperBoundsOnY)
                            {
                                continue;
                            }
                            // FillEllipse takes a top-left corner and a diameter, so the centre is
                            // moved back by one radius and the size is twice the radius.
                            gfx.FillEllipse(new System.Drawing.SolidBrush(newColor), x - (float)markerRadiusPixels, y - (float)markerRadiusPixels, (float)markerRadiusPixels * 2, (float)markerRadiusPixels * 2); //Draw Marker
                        }
                    }
                }
            }
        }

        using (var token = this.displayLock.Lock()) //Lock here since this thread is different to the UI thread
        {
            this.bitmapToDisplay = currentBitmap;
        }
    }

    /// <summary>
    /// Runs every frame; when nothing new is waiting, it only takes and releases the lock.
    /// </summary>
    private void OnCompositionTargetRendering(object sender, EventArgs e)
    {
        using (LockToken lockToken = this.displayLock.Lock())
        {
            // display lockObject bitmap;
            if (this.bitmapToDisplay != null)//If not null display it.
            {
                if (this.bitmapToDisplay is WriteableBitmap)
                {
                    // Frozen WriteableBitmaps can be used as the source directly.
                    this.Image.Source = (WriteableBitmap)this.bitmapToDisplay;
                }
                else
                {
                    // A GDI+ Bitmap can't be shown by WPF, so its pixels are turned into a
                    // BitmapSource through a GDI HBITMAP handle.
                    IntPtr hBitmap = ((System.Drawing.Bitmap)this.bitmapToDisplay).GetHbitmap(); // obtain the Hbitmap
                    BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(
                            ((System.Drawing.Bitmap)this.bitmapToDisplay).Width,
                            ((System.Drawing.Bitmap)this.bitmapToDisplay).Height)); // create the WPF Bitmap
                    this.Image.Source = bitmapSource;        // Set the WPF Image Source
                    ((System.Drawing.Bitmap)this.bitmapToDisplay).Dispose();
                    // GetHbitmap creates a GDI object that the garbage collector does not release,
                    // so it is freed here explicitly after the conversion.
                    LineLayer.DeleteObject(hBitmap);        // Dispose of Hbitmap.
                }

                // Clearing the slot ensures that each finished bitmap is applied once and that
                // Rendered fires once per drawing.
                this.bitmapToDisplay = null;
                this.Rendered?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Native GDI call that frees the HBITMAP made in OnCompositionTargetRendering.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Raised on the UI thread after a newly drawn bitmap has been set as the image source.
    /// </summary>
    public event EventHandler Rendered;

    #region IDisposable

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only managed cleanup is done: the worker is disposed and the static per-frame event handler
    /// is removed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.renderingWorker.Dispose();
            // CompositionTarget.Rendering is static, so without this removal the handler keeps the
            // layer reachable and keeps running every frame.
            CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
        }
    }
    #endregion
}
