/*
 * Extends the chart library's threshold line with a line type fixed at construction and a settable
 * flag tying the line's colour to a data series. Every other constructor argument passes straight
 * to the base.
 */
using System;
using System.Windows.Media;
using Melmevo.Charts;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public class GraphThresholdLine : ThresholdLine
    {
        private GraphThresholdLineType lineType;

        public GraphThresholdLine(string key, GraphThresholdLineType linetype, double thresholdValue, Color color, bool isLabelVisible = true, string labelText = null, bool draggable = false, ImageSource labelimage = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
            : base(key, thresholdValue, color, isLabelVisible, labelText, draggable, labelimage, imageClickCallBack)
        {
            lineType = linetype;
        }

        public GraphThresholdLineType LineType => lineType;
        public bool ColorTiedToDataseries { get; set; }
    }
}
