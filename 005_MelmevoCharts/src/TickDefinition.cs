/*
 * Copies one tick's drawing settings for a given tick size. The constructor reads the pen, length
 * and label font values from a Tick and the edge pen thickness from a Scale, and works out the
 * vertical span of the tick line. Size, TickPen and LabelForeground can still be set afterwards.
 * The length, typeface and other copied values are fixed when the constructor returns, so later
 * assignments to the Tick's properties do not reach this object.
 */
using System.Diagnostics;
using System.Windows.Media;
using Typeface = System.Windows.Media.Typeface;
using System.Windows;

namespace Melmevo.Charts
{
    /// <summary>
    /// Provides the tick size and the tick pen
    /// </summary>
    [DebuggerDisplay("Size = {Size}")]
    internal class TickDefinition
    {
        private TickSize size;
        private Pen tickPen;
        private readonly double tickTop;
        private readonly double tickBottom;
        private readonly double tickHeight;
        private readonly double totalTickThickness;

        private readonly bool labelVisible;
        private readonly Typeface labelFontTypeface;
        private readonly double labelFontSize;
        private Brush labelForeground;

        public TickDefinition(TickSize tickSize, Tick tick, Scale scale)
        {
            if (tick == null || scale == null)
            {
                // With a null tick or scale, every field keeps its default: Size is the default
                // TickSize, the pen, typeface and brush are null, IsLabelVisible is false and
                // every number is 0.
                return;
            }

            this.size = tickSize;
            this.tickPen = tick.LinePen;
            this.tickBottom = scale.EdgePen.Thickness;
            // The tick starts just past the scale's edge line and extends by the tick length; with
            // an edge thickness of 1 and Length 5, TickBottom is 1 and TickTop is 6.
            this.tickTop = this.tickBottom + tick.Length;
            this.tickHeight = tick.Length;
            this.totalTickThickness = tick.LinePen.Thickness;

            this.labelVisible = tick.IsLabelVisible;
            this.labelFontTypeface = new Typeface(tick.LabelFontFamily, tick.LabelFontStyle, tick.LabelFontWeight, tick.LabelFontStretch);
            this.labelFontSize = tick.LabelFontSize;
            this.labelForeground = tick.LabelForeground;
        }

        #region Public Properties

        public TickSize Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        public Pen TickPen
        {
            get { return this.tickPen; }
            set { this.tickPen = value; }
        }

        public double TickTop
        {
            get { return this.tickTop; }
        }

        public double TickBottom
        {
            get { return this.tickBottom; }
        }

        public double TickHeight
        {
            get { return this.tickHeight; }
        }

        public bool IsLabelVisible
        {
            get { return this.labelVisible; }
        }

        public Typeface LabelFontTypeface
        {
            get { return this.labelFontTypeface; }
        }

        public double LabelFontSize
        {
            get { return this.labelFontSize; }
        }

        public Brush LabelForeground
        {
            get { return this.labelForeground; }
            set { this.labelForeground = value; }
        }

        #endregion
    }
}
