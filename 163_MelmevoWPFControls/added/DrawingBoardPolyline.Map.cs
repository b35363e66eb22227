using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The members the map area of the test suite plug-in base gives a polyline: lines it builds
    /// from a drawing mode and fills in by property (points carrying their own lat/long), with
    /// the heat value of each sample time and the line's tag.
    /// </summary>
    public partial class DrawingBoardPolyline
    {
        /// <summary>An empty line of the given kind, black and one pixel wide; the caller sets its points and description.</summary>
        public DrawingBoardPolyline(DrawingMode mode)
            : this(null, Brushes.Black, 1, PolylineDrawingStyle.Standard, new List<DrawingBoardPolylinePoint>(), default(Geodetic), false, false, mode == DrawingMode.Session, null, null, false, null)
        {
            Mode = mode;
        }

        public DrawingMode Mode { get; }

        /// <summary>The heat map value at each sample time of the line (time in seconds to value).</summary>
        public Dictionary<double, double> HeatValues { get; set; } = new Dictionary<double, double>();

        /// <summary>How far (in pixels) the line may move before it is drawn again.</summary>
        public double RedrawPixelTolerance { get; set; }

        /// <summary>The last point joins the first (an outline).</summary>
        public bool IsClosed { get; set; }

        /// <summary>The caller's own mark on the line.</summary>
        public object Tag { get; set; }

        /// <summary>The caller's text key of what the line shows (e.g. an outline's id).</summary>
        public string ExternalTextId { get; set; }

        /// <summary>0 for a session's main line; other numbers for further lines of the same description.</summary>
        public int SubDescription { get; set; }

        /// <summary>For another vehicle's line: the first time of the main line this line has no point for (0 when it has one at every time).</summary>
        public double TimeDifferenceInDataPointOccurrance { get; set; }

        /// <summary>The line was made before all of its points were known and is made again.</summary>
        public bool InComplete { get; set; }

        public bool IsVisible { get; set; } = true;
    }
}
