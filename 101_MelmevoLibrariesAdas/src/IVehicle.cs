using Melmevo.DataSource;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Represents a vehicle to use in an <see cref="IAdasTest"/>
    /// </summary>
    public interface IVehicle : INotifyPropertyChanged
    {
        /// <summary>
        /// The Unique Identifier
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The Label for the vehicle
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// The vehicle dimensions
        /// </summary>
        IEnumerable<IDimensionPoint> Dimensions { get; }

        /// <summary>
        /// The GPS Position of the vehicle
        /// </summary>
        Melmevo.Geodetics.Geodetic Location { get; set; }

        /// <summary>
        /// The speed of the vehicle in kilometres per hour
        /// </summary>
        SpeedKilometresPerHour Speed { get; set; }

        /// <summary>
        /// The heading in degrees
        /// </summary>
        AngleDegrees Heading { get; set; }
    }
}
