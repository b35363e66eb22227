using Melmevo.DataSource;
using System;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Provides a point which represents a position in a cartesian coordinate system
    /// Please use the Melmevo.DataSource Geodetic class instead.
    /// </summary>
    [Obsolete("This interface is no longer used. Use Melmevo.DataSource.Geodetic instead.", true)]
    public interface IMelmevoPoint
    {
        /// <summary>
        /// The unique Id for the point. This can be any string.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// The Lat in minutes format
        /// </summary>
        double LatMinutes { get; set; }

        /// <summary>
        /// The Lon in minutes format
        /// </summary>
        double LonMinutes { get; set; }

        /// <summary>
        /// The altitude in metres
        /// </summary>
        double AltitudeMetres { get; set; }
    }
}
