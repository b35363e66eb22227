using System.Diagnostics.CodeAnalysis;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// The Keplerian Elements to compute Satellite position and velocity.
    /// </summary>
    public class KeplerianElements
    {
        /// <summary>
        /// The epoch of the Keplerian Elements.
        /// </summary>
        public required GnssTime Epoch { get; init; }

        /// <summary>
        /// The eccentricity.
        /// </summary>
        public required double Eccentricity { get; init; }

        /// <summary>
        /// The semi-major axis [km].
        /// </summary>
        public required double SemiMajorAxis { get; init; }

        /// <summary>
        /// The inclination [deg].
        /// </summary>
        public required double Inclination { get; init; }

        /// <summary>
        /// The Longitude of Ascending Node [deg].
        /// </summary>
        public required double LongitudeOfAscendingNode { get; init; }

        /// <summary>
        /// The Argument of Perigee [deg].
        /// </summary>
        public required double ArgumentOfPerigee { get; init; }

        /// <summary>
        /// The Mean Anomaly [deg].
        /// </summary>
        public required double MeanAnomaly { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeplerianElements"/> class.
        /// </summary>
        /// <param name="epoch">The Epoch.</param>
        /// <param name="eccentricity">The eccentricity.</param>
        /// <param name="semiMajorAxis">The semi-major axis [km].</param>
        /// <param name="inclination">The inclination [deg].</param>
        /// <param name="longitudeOfAscendingNode">The Longitude of Ascending Node [deg].</param>
        /// <param name="argumentOfPerigee">The Argument of Perigee [deg].</param>
        /// <param name="meanAnomaly">The Mean Anomaly [deg].</param>
        [SetsRequiredMembers]
        public KeplerianElements(
                    in GnssTime epoch,
                    in double eccentricity,
                    in double semiMajorAxis,
                    in double inclination,
                    in double longitudeOfAscendingNode,
                    in double argumentOfPerigee,
                    in double meanAnomaly)
        {
            // Because the constructor carries SetsRequiredMembers, the compiler no longer checks
            // that callers set the required properties, so every required property added later
            // must also be assigned here or it will silently keep its default.
            Epoch = epoch;
            // Values are stored exactly as passed, with no range check; for example, an
            // eccentricity of 1 or more, or a negative one, is accepted here.
            Eccentricity = eccentricity;
            // This is in kilometres, so scale it when combining it with values in metres.
            SemiMajorAxis = semiMajorAxis;
            // The angles stay in degrees and are not normalized, so 370 stays 370; convert them to
            // radians before using the Math trigonometric functions.
            Inclination = inclination;
            LongitudeOfAscendingNode = longitudeOfAscendingNode;
            ArgumentOfPerigee = argumentOfPerigee;
            MeanAnomaly = meanAnomaly;
        }
    }
}
