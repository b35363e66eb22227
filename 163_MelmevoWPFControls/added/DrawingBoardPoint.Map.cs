using System;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The map area's image point: placed by its lat/long (and local position when known), drawn
    /// with its image, and with a second image once a filter leaves it unfilled.
    /// </summary>
    public partial class DrawingBoardPoint
    {
        public DrawingBoardPoint(LatLongAndXY point)
        {
            id = Guid.NewGuid();
            location = point.XYPoint;
            latLongLocation = point.LatLong;
            headingInDegree = point.Heading;
        }

        public bool IsVisible { get; set; } = true;

        /// <summary>The image drawn for the point.</summary>
        public ImageSource Source
        {
            get => imagesource;
            set => imagesource = value;
        }

        /// <summary>The image drawn instead once a filter has left the point unfilled.</summary>
        public ImageSource ChangedToUnFilledSourceImageAfterFilterApplied { get; set; }
    }
}
