/*
 * Sizes the chart's docked axes, renders the chart to a bitmap or an image file, and releases the
 * chart's timer and event hooks. AdjustAxisWidth keeps the last size it applied for each dock side
 * in lastAxisWidthDictionary, so each call compares against that stored value rather than against
 * the axes' current sizes. Both export paths use screenshotLock and the same sequence: set
 * DisplayedElementsProperty to the requested elements, capture on the dispatcher, then put the
 * previous elements back. Dispose sets isDisposed whether or not it runs with disposing true.
 */
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        /// <summary>
        /// Gives every axis docked on one side a common size: the largest desired width plus
        /// axisMargin, widened by the tallest axis name when names sit beside the axis. Left and
        /// right axes get a new Width with a grow margin and a shrink threshold; top and bottom
        /// axes get a new Height on any nonzero change.
        /// </summary>
        private void AdjustAxisWidth(Dock dock)
        {
            var axes = this.axes.Where(a => a.Dock == dock);

            if (axes.Any())
            {
                double newWidth = axes.Select(a => a.DesiredWidth).Max() + axisMargin;

                if (axes.First().AxisNameLocation == AxisNameLocations.Axis)
                {
                    var heights = axes.Select(a => a.AxisNameHeight);

                    if (heights.Any())
                    {
                        // The name height takes the place of the margin here: the axisMargin added
                        // above is subtracted again, along with one more unit.
                        newWidth += heights.Max() - axisMargin - 1;
                    }
                }

                // With no stored entry, oldWidth stays 0, so the first call for a side counts as
                // growth whenever the computed size is positive.
                lastAxisWidthDictionary.TryGetValue(dock, out double oldWidth);

                var diff = newWidth - oldWidth;

                if (dock == Dock.Left || dock == Dock.Right)
                {
                    // Growth always resizes, but shrinking only resizes once it exceeds
                    // axisWidthShrinkingThreshold, so small shrinks are ignored.
                    if (diff > 0 || diff < -axisWidthShrinkingThreshold)
                    {
                        // The stored value includes this padding, so a later computed width that
                        // grows by less than the padding gives a negative diff and is ignored.
                        // Worked: a computed 54 with nothing stored gives diff 54, so 54 + 6 = 60
                        // is applied and stored; a next computed 57 gives diff -3 and changes
                        // nothing unless the threshold is below 3.
                        newWidth += diff > 0 ? oldWidth > 0 ? axisWidthGrowingMargin : 6 : axisWidthShrinkingMargin;

                        foreach (var a in axes.Where(a => a.ActualWidth != newWidth))
                        {
                            a.Width = newWidth;
                        }

                        lastAxisWidthDictionary[dock] = newWidth;
                    }
                }
                else if (diff != 0 && newWidth > 0)
                {
                    // Top and bottom axes take the computed value as their height, with no padding
                    // and no threshold.
                    foreach (var a in axes.Where(a => a.ActualHeight != newWidth))
                    {
                        a.Height = newWidth;
                    }

                    lastAxisWidthDictionary[dock] = newWidth;
                }
            }
        }

        #region Screenshot
        /// <summary>
        /// Captures the chart as a bitmap that shows only the requested elements. The lock
        /// serializes exports, so one call cannot restore DisplayedElements while another is still
        /// capturing.
        /// </summary>
        public BitmapSource ExportToBitmapSource(ChartElements chartElements = ChartElements.All)
        {
            BitmapSource bitmapSource = null;

            using (screenshotLock.Lock())
            {
                var originalChartElements = (ChartElements)GetValue(DisplayedElementsProperty);
                SetValue(DisplayedElementsProperty, chartElements);

                // The capture and the restore run in one dispatcher callback at Render priority,
                // so the original elements return only after the capture has been taken.
                Dispatcher.Invoke(new Action(() =>
                {
                    bitmapSource = Melmevo.WPF.Utilities.Extensions.ExportToBitmapSource(this);
                    SetValue(DisplayedElementsProperty, originalChartElements);
                }), DispatcherPriority.Render);
            }

            return bitmapSource;
        }
        /// <summary>
        /// The public overloads supply DefaultJpegQuality or TiffCompressOption.Default for
        /// whichever setting the caller leaves out, then forward to the private overload.
        /// </summary>
        public void ExportToImage(string fileName, GraphicsFileFormat format, ChartElements chartElements = ChartElements.All)
        {
            ExportToImage(fileName, format, DefaultJpegQuality, TiffCompressOption.Default, chartElements);
        }
        public void ExportToImage(string fileName, GraphicsFileFormat format, TiffCompressOption tiffCompression, ChartElements chartElements = ChartElements.All)
        {
            ExportToImage(fileName, format, DefaultJpegQuality, tiffCompression, chartElements);
        }
        public void ExportToImage(string fileName, GraphicsFileFormat format, int jpegQuality, ChartElements chartElements = ChartElements.All)
        {
            ExportToImage(fileName, format, jpegQuality, TiffCompressOption.Default, chartElements);
        }
        /// <summary>
        /// Writes the chart to fileName in the given format, using the same element swap, lock and
        /// dispatcher callback as ExportToBitmapSource.
        /// </summary>
        private void ExportToImage(string fileName, GraphicsFileFormat format, int jpegQuality, TiffCompressOption tiffCompression, ChartElements chartElements = ChartElements.All)
        {
            using (screenshotLock.Lock())
            {
                var originalChartElements = (ChartElements)GetValue(DisplayedElementsProperty);
                SetValue(DisplayedElementsProperty, chartElements);

                Dispatcher.Invoke(new Action(() =>
                {
                    Melmevo.WPF.Utilities.Extensions.ExportToImage(this, fileName, format, jpegQuality, tiffCompression);
                    SetValue(DisplayedElementsProperty, originalChartElements);
                }), DispatcherPriority.Render);
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a disposing call stops scrollTimer, detaches the Tick and Loaded handlers and
        /// clears ActiveDataSeriesInfo; isDisposed is set in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                scrollTimer.Stop();
                scrollTimer.Tick -= OnScrollTimerTick;

                Loaded -= OnLoaded;

                ActiveDataSeriesInfo = null;
            }

            isDisposed = true;
        }
        #endregion
    }
}
