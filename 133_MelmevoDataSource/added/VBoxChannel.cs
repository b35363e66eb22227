using System;
using System.ComponentModel;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The standard channels of a VBOX, one bit each, so that a set of channels fits one value.
    /// The description is the channel's name in files.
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
        [Description("memory used")] MemoryUsed = 1UL << 41,
        [Description("latency")] Latency = 1UL << 42,
        [Description("latency dgps")] LatencyDGPS = 1UL << 43,
        [Description("kalman filter status")] KalmanFilterStatus = 1UL << 44,
        [Description("a2d1")] InternalA2D_0 = 1UL << 45,
        [Description("a2d2")] InternalA2D_1 = 1UL << 46,
        [Description("a2d3")] InternalA2D_2 = 1UL << 47,
        [Description("a2d4")] InternalA2D_3 = 1UL << 48,
        [Description("horizontal velocity accuracy")] HorizontalVelocityAccuracy = 1UL << 49,
        [Description("vertical accuracy")] VerticalAccuracy = 1UL << 50,
        [Description("drift")] Drift = 1UL << 51,
        [Description("x velocity")] DisplacementXVelocity = 1UL << 52,
        [Description("y velocity")] DisplacementYVelocity = 1UL << 53,
        [Description("z velocity")] DisplacementZVelocity = 1UL << 54,
        [Description("angular velocity")] AngularVelocity = 1UL << 55,
        [Description("yaw rate of change")] YawRateOfChange = 1UL << 56,
        [Description("pitch rate of change")] PitchRateOfChange = 1UL << 57,
        [Description("timer")] Timer = 1UL << 58,
        CorrectedGpsSpeedMph = 1UL << 28,
        SpeedsGpsAltitudeKm = 1UL << 29,
        LonBoxSpeedKmh = 1UL << 30,
        Shx1DigitalInputState = 1UL << 31,
        Shx1DigitalOutput = 1UL << 32,
        UsePredictiveFlag = 1UL << 33,
        VideoSyncEvent = 1UL << 34,
        SessionVideoWindow1 = 1UL << 35,
        SessionVideoWindow3 = 1UL << 36,
        Move2DDistance = 1UL << 37,
        DualAntennaInputStatus = 1UL << 38,
        Cadrpm = 1UL << 39,
        ErgnatelGear = 1UL << 40,
        // Channels that test conditions name: time since midnight as its own condition source,
        // trigger inputs and flags.
        TimeSinceMidnight = 1UL << 59,
        RTKHeading = 1UL << 60,
        ExternalSignal = 1UL << 61,
        ADCTrigger = 1UL << 62,
        ADCTriggerFlag = 1UL << 63,
        // Markers, never part of a set of logged channels: a channel read from the CAN data and the
        // end of an acceleration as a condition source.
        CANChannel = (1UL << 62) | (1UL << 63),
        EndOfAcceleration = (1UL << 61) | (1UL << 62) | (1UL << 63),
        // Markers of the coastdown tests' trigger channels: the satellite fix's valid flag and the
        // distance the test works out itself.
        GpsValid = (1UL << 59) | (1UL << 60),
        CalculatedRaceDistance = (1UL << 59) | (1UL << 61),
        // and the serial-port position and log-header flag trigger channels (077)
        RS232Position = (1UL << 60) | (1UL << 61),
        Calculated_LogHeader = (1UL << 59) | (1UL << 62),
        // the R79 corrective steering test's (016) lap channel, which a run's start or end may name, and
        // the custom VBOX's I16 channel, checked at 0 beside its trigger
        lap = (1UL << 60) | (1UL << 62),
        CustomVBOX_I16 = (1UL << 58) | (1UL << 59)
    }

    /// <summary>Standard channels named by their extended set; each has the bit of its <see cref="VBoxChannel"/>.</summary>
    public enum VBoxExtendedChannel : ulong
    {
        Distance = VBoxChannel.Distance
    }
}
