using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// The channels read from the file, one list entry per data line. A list is null when the
    /// file does not hold that channel or it was not asked for.
    /// </summary>
    public class Data
    {
        public List<byte> Satellites { get; set; }
        public List<byte> GpsSatellites { get; set; }
        public List<byte> GlonassSatellites { get; set; }
        public List<byte> BrakeTrigger { get; set; }
        public List<byte> Dgps { get; set; }
        public List<byte> DualAntenna { get; set; }
        public List<byte> WavFile { get; set; }
        public List<TimeSeconds> UtcTime { get; set; }
        public List<LatitudeMinutes> LatitudeMinutes { get; set; }
        public List<LongitudeMinutes> LongitudeMinutes { get; set; }
        public List<SpeedKilometresPerHour> SpeedKilometresPerHour { get; set; }
        public List<AngleDegrees> Heading { get; set; }
        public List<DistanceMetres> HeightMetres { get; set; }
        public List<SpeedKilometresPerHour> VerticalVelocityKilometresPerHour { get; set; }
        public List<SolutionType> SolutionType { get; set; }
        public List<SpeedKilometresPerHour> SpeedQualityKilometresPerHour { get; set; }
        public List<TimeSeconds> TriggerEventTimeSeconds { get; set; }
        public List<AccelerationG> GpsLongitudinalAcceleration { get; set; }
        public List<AccelerationG> GpsLateralAcceleration { get; set; }
        public ParsedData.AviFileData AviFiles { get; set; }
        public List<CanData> Can { get; set; }
    }
}
