/*
 * Holds one decoded version 2 GPS navigation file in memory. It keeps the header's program,
 * agency, comment and creation time, and the broadcast ionospheric alpha and beta terms. It also
 * keeps the time-correction terms with their reference time and week, the leap-second count, and a
 * list of per-satellite ephemeris records. Nothing here parses, validates or converts. Every
 * member is a mutable auto-property, so it holds its type's default until something assigns it,
 * and values pass through exactly as a producer stores them.
 */
using System.Collections.Generic;

namespace Melmevo.Gnss.Rinex.V2.GPS
{
    /// <summary>
    /// Derives from NavigationMessage and adds only storage. Records has no initializer and starts
    /// null, so a producer must assign a list before adding entries, and a consumer of an unfilled
    /// instance sees null rather than an empty list. The header-level GpsWeek and ReferenceTime
    /// belong to the time-correction terms and are separate from the GpsWeek and Toe that each
    /// record carries. Timestamp is DateTime.MinValue until set, and its Kind is whatever the
    /// assigner gave, since no time zone is applied here.
    /// </summary>
    public class GpsNavigationMessage : NavigationMessage
    {
        /// <summary>
        /// Gets or sets the comment in the header of the navigation message.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the generating program. This is the name of the program that
        /// generated the pseudorange data.
        /// </summary>
        /// <value>
        /// The generating program.
        /// </value>
        public string GeneratingProgram { get; set; }

        /// <summary>
        /// Gets or sets the week the ephemeris will become "valid" in inclusive GPS
        /// weeks... for up to 2 hours in the future.
        /// </summary>
        /// <value>
        /// The gps week.
        /// </value>
        public int GpsWeek { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric alpha0.
        /// </summary>
        /// <value>
        /// The IONO a0.
        /// </value>
        public double IonoA0 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric alpha1.
        /// </summary>
        /// <value>
        /// The IONO a1.
        /// </value>
        public double IonoA1 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric alpha2.
        /// </summary>
        /// <value>
        /// The IONO a2.
        /// </value>
        public double IonoA2 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric alpha3.
        /// </summary>
        /// <value>
        /// The IONO a3.
        /// </value>
        public double IonoA3 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric beta0.
        /// </summary>
        /// <value>
        /// The iono b0.
        /// </value>
        public double IonoB0 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric beta1.
        /// </summary>
        /// <value>
        /// The iono b1.
        /// </value>
        public double IonoB1 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric beta2.
        /// </summary>
        /// <value>
        /// The iono b2.
        /// </value>
        public double IonoB2 { get; set; }

        /// <summary>
        /// Gets or sets the ionospheric beta3.
        /// </summary>
        /// <value>
        /// The iono b3.
        /// </value>
        public double IonoB3 { get; set; }

        /// <summary>
        /// Gets or sets the total number of leap seconds since the start of GPS time.
        /// </summary>
        /// <value>
        /// The leap seconds.
        /// </value>
        public int LeapSeconds { get; set; }

        /// <summary>
        /// Gets or sets the records.
        /// </summary>
        /// <value>
        /// The records.
        /// </value>
        public List<GpsNavigationMessageRecord> Records { get; set; }

        /// <summary>
        /// Gets or sets the reference time.
        /// </summary>
        /// <value>
        /// The reference time.
        /// </value>
        public int ReferenceTime { get; set; }

        /// <summary>
        /// Gets or sets the RunBy. This is the name of the agency that ran the program and therefore
        /// is the owner of the data.
        /// </summary>
        /// <value>
        /// The run by.
        /// </value>
        public string RunBy { get; set; }

        /// <summary>
        /// Gets or sets the the second part of the reference time.
        /// </summary>
        /// <value>
        /// The time a0.
        /// </value>
        public double TimeA0 { get; set; }

        /// <summary>
        /// Gets or sets the time a1.
        /// </summary>
        /// <value>
        /// The time a1.
        /// </value>
        public double TimeA1 { get; set; }

        /// <summary>
        /// Gets or sets the timestamp for the generation of the data.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        /// <remarks>
        /// <see cref="Timestamp" /> derives directly from the RINEX header.
        /// </remarks>
        public System.DateTime Timestamp { get; set; }
    }
}
