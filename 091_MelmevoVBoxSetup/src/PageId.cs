/*
 * Names the setup pages as single-bit flags, so a set of pages combines with bitwise OR. None
 * means no pages.
 */
namespace Melmevo.VBox.Setup
{
    using System;

    [Flags]
    public enum PageId
    {
        None = 0,
        General = 1,
        Channels = 2,
        Logging = 4,
        Gps = 8,
        SlipAngle = 16,
        Imu = 32,
        Adas = 64,
        Can = 128,
        Dsp03 = 256,
        Advanced = 512,
        AdvancedOutput = 1024,
        AdvancedRobotConfig = 2048,
        AdvancedLocalCoordinates = 4096,
        AdvancedWheelSpeeds = 8192,
        Mfd = 16384,
        Ethernet = 32768,
        AdvancedSendOverSerial = 65536,
        /// <summary>
        /// int.MaxValue has all 31 low bits set, so it covers every page above.
        /// </summary>
        All = int.MaxValue
    }
}
