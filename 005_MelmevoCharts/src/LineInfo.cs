/*
 * Holds the drawing state of one chart line. Colour, line mode and point radius are copied from
 * its DataSeriesInfo when the line is created. Screen points, the active flag, thicknesses and the
 * minimum draw step are set afterwards through the settable properties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Melmevo.Charts
{
    internal class LineInfo
    {
        public LineInfo(DataSeriesInfo seriesInfo)
        {
            this.seriesInfo = seriesInfo;
            color = seriesInfo.Color;
            lineMode = seriesInfo.LineMode;
            // The constructor body runs after the field initialisers, so the series' radius
            // replaces the 0.5 default.
            pointRadius = seriesInfo.PointRadius;
        }

        internal DataSeriesInfo SeriesInfo => seriesInfo;

        private readonly DataSeriesInfo seriesInfo;

        private IList<Point> points = new List<Point>();

        public Color Color => color;

        private readonly Color color;

        /// <summary>
        /// Screen positions are held as System.Drawing PointF values, not as the WPF Point type
        /// aliased above.
        /// </summary>
        public PointF[] ScreenPointCollection { get => screenPointCollection; set => screenPointCollection = value; }

        private PointF[] screenPointCollection;

        public bool IsActive { get => isActive; set => isActive = value; }

        private bool isActive;

        public LineMode LineMode => lineMode;

        private readonly LineMode lineMode;

        public IEnumerable<double> ScreenPoints { get => screenPoints; set => screenPoints = value; }

        private IEnumerable<double> screenPoints;

        public double LineThickness { get => lineThickness; set => lineThickness = value; }

        private double lineThickness = 1;

        public double SelectedLineThickness { get => selectedLineThickness; set => selectedLineThickness = value; }

        /// <summary>
        /// Thickness used while the line is selected; it defaults a little above the 1 of
        /// LineThickness.
        /// </summary>
        private double selectedLineThickness = 1.6d;

        public double PointRadius { get => pointRadius; set => pointRadius = value; }

        private double pointRadius = 0.5;

        public double MinDrawPointStep { get => minDrawPointStep; set => minDrawPointStep = value; }

        private double minDrawPointStep;
    }
}
