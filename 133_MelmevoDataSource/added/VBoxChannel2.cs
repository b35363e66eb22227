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
        GPSChannel = 1UL << 16
    }
}
