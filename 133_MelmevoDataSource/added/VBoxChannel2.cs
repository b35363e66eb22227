using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Further standard channels, one bit each, beyond the 64 that <see cref="VBoxChannel"/> holds.
    /// </summary>
    [Flags]
    public enum VBoxChannel2 : ulong
    {
        None = 0,
        BeidouSatellites = 1UL << 0,
        HeadingImu2 = 1UL << 1,
        HeadingKf = 1UL << 2,
        PitchAngleKf = 1UL << 3,
        PitchRateImu = 1UL << 4,
        PositionQuality = 1UL << 5,
        RollAngleKf = 1UL << 6,
        RollRateImu = 1UL << 7,
        SlipAngleKf = 1UL << 8,
        T1 = 1UL << 9,
        WheelSpeed1 = 1UL << 10,
        WheelSpeed2 = 1UL << 11,
        XAccelImu = 1UL << 12,
        YAccelImu = 1UL << 13,
        YawRateImu = 1UL << 14,
        ZAccelImu = 1UL << 15,
        /// <summary>A channel of the GPS group that is not one of the standard channels.</summary>
        GPSChannel = 1UL << 16,
        // Channels of the line, driven-row IMU and searcher modules, and the UTC time channel, which the
        // plug-ins find by these names.
        TimeUTC = 1UL << 17,
        CentreLineDeviation = 1UL << 18,
        LineLatitude = 1UL << 19,
        IMU_Driven_Row_Yaw = 1UL << 20,
        IMU_Driven_Row_Lateral_Accel = 1UL << 21,
        IMU_Driven_Row_Front_Accel = 1UL << 22,
        IMU_Driven_Longitudinal_Speed = 1UL << 23,
        CSearcher_1_StringsTracked = 1UL << 24,
        CSearcher_2_StringsTracked = 1UL << 25,
        CSearch_RTC_X_Position = 1UL << 26,
        CSearch_RTC_Y_Position = 1UL << 27,
        CSearch_Paired = 1UL << 28,
        CSearch_LED_Configuration = 1UL << 29,
        CSearch_LED_Colour = 1UL << 30,
        CSearch_Estimated_X = 1UL << 31,
        CSearch_Control_Buttons_State = 1UL << 32,
        CSearch_Control_Buttons_Changes = 1UL << 33,
        C2D_Yaw_Gyro_Mounting_Calibration_Runs_Completed = 1UL << 34,
        // The unit's own state: supply voltage, temperature, external sensor inputs, its flags and
        // whether it is logging (the dashboard starts their gauges at zero or shows them On/Off).
        VboxBatterySupplyVoltage = 1UL << 35,
        VboxTemp = 1UL << 36,
        ExternalSensor1 = 1UL << 37,
        ExternalSensor2 = 1UL << 38,
        ExternalSensor3 = 1UL << 39,
        VbboxFlags = 1UL << 40,
        VboxLoggingStatus = 1UL << 41,
        // Channels of the test suite that have no bit among the standard channels: lap and sector
        // times, a calculated line condition, the user's speed, a run's average speed, the braking
        // trigger by force or deceleration, a strike, the B button of a CAN unit, the multi-GNSS RMS
        // channel and the file name.
        RaceTime = 1UL << 42,
        SectorTime = 1UL << 43,
        CALC = 1UL << 44,
        UserSpeed = 1UL << 45,
        ChannelAvgSpeedKmh = 1UL << 46,
        BrakingTriggerForce = 1UL << 47,
        BrakingTriggerAcceleration = 1UL << 48,
        Strike = 1UL << 49,
        BButton_CAN = 1UL << 50,
        RMSMultGPS = 1UL << 51,
        VBoxFileName = 1UL << 52,
        // the north range channel that the lane change test graphs and reports (012)
        Gps_Range_N = 1UL << 53,

        // the acceleration, deceleration and coasting quality gauges of the coastdown tests (082)
        CalcAcceleration = 1UL << 54,
        Decel = 1UL << 55,
        CoastingQuality_m_s_100m = 1UL << 56,

        // the acceleration test's start channels (035): the stand status, and a CAN unit's DPV
        // value with its DPI indicator
        StandStatus = 1UL << 57,
        CanDpv = 1UL << 58,
        CanDpi = 1UL << 59,

        // the R41 test's start channels (048): the microphone trigger and the engine speed
        MicrophoneTrigger = 1UL << 60,
        EngineRpm = 1UL << 61,

        // the ADAS general test's channels (039): the sample checked against a distance pass
        // condition at a run's end, the run's elapsed time, and the message channel of its gauge
        // (no single bit is left for the last: a marker of two, as the CAN channel marker is)
        Sample = 1UL << 62,
        ElapsedTime = 1UL << 63,
        YourMessage = (1UL << 62) | (1UL << 63),

        // the R117 test's wind speed, checked before a run starts (092): a marker of two bits
        WindSpeed = (1UL << 61) | (1UL << 63),

        // the EPA pass-by noise test's channels (065): the throttle and microphone gauges, and the
        // channel A input that can start a run
        Throttle = (1UL << 60) | (1UL << 63),
        Microphone = (1UL << 59) | (1UL << 63),
        ChannelA = (1UL << 58) | (1UL << 63)
    }
}
