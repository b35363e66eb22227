/*
 * Exposes a line result's description, UTC time with and without day count, speed in km/h and
 * distance travelled.
 */
using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    public interface ILineResult
    {
        string Description { get; }
        TimeSeconds UtcTimeIncludingDayCount { get; }
        TimeSeconds UtcTime { get; }
        SpeedKilometresPerHour SpeedKmh { get; }
        DistanceMetres DistanceTravelled { get; }
    }
}
