using System;
using System.ComponentModel;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The standard channels of a VBOX, one bit each, so that a set of channels fits one value.
    /// Names that mean the same channel share its bit. The description is the channel's name in files.
    /// </summary>
    [Flags]
    public enum VBoxChannel : ulong
    {
        None = 0,
        [Description("satellites")] Satellites = 1UL << 0,
        [Description("time")] Time = 1UL << 1,
        [Description("latitude")] Latitude = 1UL << 2,
        [Description("longitude")] Longitude = 1UL << 3,
        [Description("velocity kmh")] Speed = 1UL << 4,
        [Description("heading")] Heading = 1UL << 5,
        [Description("height")] Height = 1UL << 6,
        [Description("vertical velocity kmh")] VerticalVelocity = 1UL << 7,
        [Description("longacc")] LongAccelerationG = 1UL << 8,
        [Description("latacc")] LatAccelerationG = 1UL << 9,
        [Description("brake trigger")] BrakeTrigger = 1UL << 10,
        [Description("trigger time")] TriggerTimeSec = 1UL << 11,
        [Description("solution type")] SolutionType = 1UL << 12,
        [Description("dgps")] Dgps = 1UL << 13,
        [Description("dual antenna")] DualAntenna = 1UL << 14,
        [Description("velocity quality")] SpeedQuality = 1UL << 15,
        [Description("glonass satellites")] GlonassSatellites = 1UL << 16,
        [Description("gps satellites")] GpsSatellites = 1UL << 17,
        [Description("avisynctime")] VideoSyncTime = 1UL << 18,
        [Description("avifileindex")] VideoFileName = 1UL << 19,
        [Description("wavfileindex")] WavFileIndex = 1UL << 20,
        [Description("webcamfileindex")] WebcamFileIndex = 1UL << 21,
        [Description("webcamsynctime")] WebcamSyncTime = 1UL << 22,
        [Description("galileo satellites")] GalileoSatellites = 1UL << 23,
        [Description("beidou satellites")] BeiDouSatellites = 1UL << 24,
        [Description("user defined")] User_Defined = 1UL << 25,
        [Description("distance")] Distance = 1UL << 26,
        [Description("rtk")] Rtk = 1UL << 27,

        UtcTime = Time,
        LatitudeMinutes = Latitude,
        LongitudeMinutes = Longitude,
        SpeedKmh = Speed,
        SpeedKilometresPerHour = Speed,
        GpsSpeed = Speed,
        HeadingDegrees = Heading,
        GpsHeading = Heading,
        HeightMetres = Height,
        Altitude = Height,
        VerticalVelocityKmh = VerticalVelocity,
        VerticalVelocityKilometresPerHour = VerticalVelocity,
        GpsVerticalVelocity = VerticalVelocity,
        GpsLongitudinalAcceleration = LongAccelerationG,
        GpsLateralAcceleration = LatAccelerationG,
        BrakeTriggers = BrakeTrigger,
        Brake = BrakeTrigger,
        TriggerEventTimeSeconds = TriggerTimeSec,
        BrakeTriggerTime = TriggerTimeSec,
        Event1Time = TriggerTimeSec,
        GPSDataQualityEnum = SolutionType,
        DifferentialGps = Dgps,
        SpeedQualityKmh = SpeedQuality,
        SpeedQualityKilometresPerHour = SpeedQuality,
        SpeedQualityKmPerHour = SpeedQuality,
        SpeedAccuracyEstimate = SpeedQuality,
        GPSSatellites = GpsSatellites,
        AviSyncTime = VideoSyncTime,
        AviSyncTimeSeconds = VideoSyncTime,
        AviFileIndex = VideoFileName,
        WavFile = WavFileIndex,
        WAVFile = WavFileIndex,
        Velocity = Speed,
        GPSSpeed = Speed,
        SpeedOverGround = Speed,
        GpsAltitude = Height,
        LongitudinalAcceleration = LongAccelerationG,
        LateralAcceleration = LatAccelerationG,
        TriggerEventTime = TriggerTimeSec
    }
}
