/*
 * Captures, from a tick and its scale, the geometry and label font settings for one row of ticks;
 * LabelInfo reads the font settings from it when it formats labels. Geometry and font are fixed at
 * construction, while size, pen and label brush can be replaced later.
 */
namespace Melmevo.Charts
{
    using System.Diagnostics;
    using System.Windows.Media;

    [DebuggerDisplay("Size = {Size}")]
    internal class TickDefinition
    {
        private TickSize size;
        private Pen tickPen;

        // Tick top is the scale edge thickness plus the tick length
        private readonly double tickTop;

        // Tick bottom is the scale edge thickness
        private readonly double tickBottom;

        // Tick height is tick length
        private readonly double tickHeight;

        // Total tick thickness is the thickness of the pen
        private readonly double totalTickThickness;

        // Tick Label Related Fields
        private readonly bool labelVisible;
        private readonly Typeface labelFontTypeface;
        private readonly double labelFontSize;
        private Brush labelForeground;

        public TickDefinition(TickSize tickSize, Tick tick, Scale scale)
        {
            // With a null tick or scale every field keeps its default: zero geometry, a null pen,
            // typeface and brush, and hidden labels.
            if (tick == null || scale == null)
            {
                return;
            }

            // Tick Creation
            this.size = tickSize;
            this.tickPen = tick.LinePen;
            // Ticks start just past the scale edge. With an edge pen 1 thick and a tick length of
            // 5, bottom is 1, top is 6 and height is 5.
            this.tickBottom = scale.EdgePen.Thickness;
            this.tickTop = this.tickBottom + tick.Length;
            this.tickHeight = tick.Length;
            this.totalTickThickness = tick.LinePen.Thickness;

            // Tick Label Related
            this.labelVisible = tick.IsLabelVisible;
            // The typeface is built once here from the tick's four font properties, so later
            // changes to those properties are not picked up.
            this.labelFontTypeface = new Typeface(tick.LabelFontFamily, tick.LabelFontStyle, tick.LabelFontWeight, tick.LabelFontStretch);
            this.labelFontSize = tick.LabelFontSize;
            this.labelForeground = tick.LabelForeground;
        }

        public TickSize Size { get => this.size; set => this.size = value; }

        public Pen TickPen { get => this.tickPen; set => this.tickPen = value; }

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

        public Brush LabelForeground { get => this.labelForeground; set => this.labelForeground = value; }
    }
}
