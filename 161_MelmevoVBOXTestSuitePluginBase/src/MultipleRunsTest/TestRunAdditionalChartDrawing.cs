/*
 * Describes one extra item drawn on a test-run chart: either a threshold line at a value on one
 * axis, with optional label, image and click callback, or a series of points with optional color
 * and line mode. The first constructor sets the axis value fields and the second sets Points.
 * GetDataQuality sorts the spacing of the points' X values into a DataQuality category.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Charts;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class TestRunAdditionalChartDrawing
    {
        public TestRunAdditionalChartDrawing(double axisval, bool XorYAxis, string label = null, bool alwaysShowLabel = false, Color? color = null, ImageSource imageInsteadOfLabel = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
        {
            // A true XorYAxis puts the value in XVal and a false one puts it in YVal, and the
            // other stays null; for example (5.0, true) gives XVal 5 and YVal null.
            XVal = !XorYAxis ? null : (double?)axisval;
            YVal = XorYAxis ? null : (double?)axisval;
            // Threshold lines default to orange, while point series keep a null color when none is
            // given.
            Color = color ?? Colors.Orange;
            Label = label;
            AlwaysShowLabel = alwaysShowLabel;
            ImageInsteadOfLabel = imageInsteadOfLabel;
            ImageClickCallBack = imageClickCallBack;
        }

        public TestRunAdditionalChartDrawing(List<GraphDataPoint> points, Color? color = null, LineMode? linemode = null)
        {
            Points = points;
            Color = color;
            LineMode = linemode;
        }

        public double? XVal { get; }
        public double? YVal { get; }
        public List<GraphDataPoint> Points { get; }
        public Color? Color { get; }
        public string Label { get; }
        public bool AlwaysShowLabel { get; }
        public ImageSource ImageInsteadOfLabel { get; }
        public LineMode? LineMode { get; }
        public Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack { get; }

        /// <summary>
        /// Walks consecutive X gaps rounded to three decimals, tracking whether all gaps are equal
        /// and whether each changed gap is a whole multiple or divisor of the previous one.
        /// </summary>
        internal DataQuality GetDataQuality()
        {
            double prevXDiff = 0;
            double xDiff = 0;

            bool datapreparedCorrectly = true;
            bool datapreparedSameForAllData = true;
            bool datapreparedUniForAllData = true;

            for (int i = 1; i < Points.Count; i++)
            {
                xDiff = Math.Round(Points[i].X - Points[i - 1].X, 3);

                if (i > 1 && xDiff != prevXDiff)
                {
                    // Gaps 0.1 then 0.2 give a ratio of 2, so uniformity holds; gaps 0.1 then 0.15
                    // give 1.5 and 0.667, so it fails.
                    if (Math.Round(xDiff / prevXDiff, 3) != Math.Round(xDiff / prevXDiff, 0))
                    {
                        if (Math.Round(prevXDiff / xDiff, 3) != Math.Round(prevXDiff / xDiff, 0))
                        {
                            datapreparedUniForAllData = false;
                        }
                    }

                    datapreparedSameForAllData = false;
                }

                // An X that does not strictly increase stops the scan and forces Waveform,
                // whatever the other flags say.
                if (Points[i].X <= Points[i - 1].X)
                {
                    datapreparedCorrectly = false;
                    break;
                }

                prevXDiff = xDiff;
            }

            if (!datapreparedCorrectly)
            {
                return DataQuality.Waveform; // Set to waveform data only because we don't want the user to attempt to use it as it will break.
            }

            if (datapreparedSameForAllData)
            {
                return DataQuality.Vbox; // We don't need to adjust the data at all.
            }

            if (datapreparedUniForAllData)
            {
                return DataQuality.AdjustedVbox; // We can work out out the adjustment to add when plotting the data.
            }

            return DataQuality.AdjustedWaveform;
        }

    }
}
