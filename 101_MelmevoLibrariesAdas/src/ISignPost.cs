using Melmevo.DataSource;
using System;
using System.ComponentModel;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Represents a signpost
    /// </summary>
    public interface ISignPost : INotifyPropertyChanged
    {
        /// <summary>
        /// The Unique Identifier for the signpost
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The label for the signpost
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// The longitude for the signpost.
        /// </summary>
        LongitudeMinutes? Longitude { get; set; }

        /// <summary>
        /// The latitude for the signpost.
        /// </summary>
        LatitudeMinutes? Latitude { get; set; }

        /// <summary>
        /// The altitude for the signpost.
        /// </summary>
        DistanceMetres? Altitude { get; set; }
    }
}
