/*
 * Holds per-series line state for plotting. LineInfo captures a data series' color, line mode and
 * point radius when constructed and carries mutable drawing data such as screen points, the active
 * flag and line thicknesses. LineDrawingInfo pairs a set of LineInfo objects with the active
 * series.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using FontStretch = System.Windows.FontStretch;
using FontStyle = System.Windows.FontStyle;
using FontWeight = System.Windows.FontWeight;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace Melmevo.Charts
{
    internal class LineInfo
    {
        private readonly DataSeriesInfo seriesInfo;
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        private IList<Point> points = new List<Point>();
        private IEnumerable<double> screenPoints;
        private bool isActive;
        private readonly LineMode lineMode;
        private double minDrawPointStep;
        private PointF[] screenPointCollection;

        internal DataSeriesInfo SeriesInfo => this.seriesInfo;

        /// <summary>
        /// Copied from the series in the constructor; later changes to the series' color do not
        /// reach this object.
        /// </summary>
        private readonly Color color;
        /// <summary>
        /// Defaults are 1 for normal lines and 1.6 for the selected state; both are settable.
        /// </summary>
        private double lineThickness = 1;
        private double selectedLineThickness = 1.6;
        /// <summary>
        /// The 0.5 initializer is overwritten by the constructor with the series' PointRadius.
        /// </summary>
        private double pointRadius = 0.5;

        public LineInfo(DataSeriesInfo seriesInfo)
        {
            // A null seriesInfo throws NullReferenceException when Color is read on the next line.
            this.seriesInfo = seriesInfo;
            this.color = seriesInfo.Color;
            this.lineMode = seriesInfo.LineMode;
            this.pointRadius = seriesInfo.PointRadius;
        }

        public Color Color => this.color;

        public bool IsActive
        {
            get => this.isActive;
            set => this.isActive = value;
        }

        public LineMode LineMode => this.lineMode;

        public IEnumerable<double> ScreenPoints
        {
            get => this.screenPoints;
            set => this.screenPoints = value;
        }

        public PointF[] ScreenPointCollection
        {
            get => this.screenPointCollection;
            set => this.screenPointCollection = value;
        }

        public double LineThickness
        {
            get => this.lineThickness;
            set => this.lineThickness = value;
        }

        public double SelectedLineThickness
        {
            get => this.selectedLineThickness;
            set => this.selectedLineThickness = value;
        }

        public double PointRadius
        {
            get => this.pointRadius;
            set => this.pointRadius = value;
        }

        public double MinDrawPointStep
        {
            get => this.minDrawPointStep;
            set => this.minDrawPointStep = value;
        }
    }

    internal class LineDrawingInfo
    {
        private readonly IEnumerable<LineInfo> lines;
        private readonly DataSeriesInfo activeSeriesInfo;

        public LineDrawingInfo(IEnumerable<LineInfo> lines, DataSeriesInfo activeSeriesInfo)
        {
            // Both references are stored as given; neither is copied or checked for null.
            this.lines = lines;
            this.activeSeriesInfo = activeSeriesInfo;
        }

        public IEnumerable<LineInfo> Lines
        {
            get => this.lines;
        }

        public DataSeriesInfo ActiveDataSeriesInfo
        {
            get => this.activeSeriesInfo;
        }
    }
}
