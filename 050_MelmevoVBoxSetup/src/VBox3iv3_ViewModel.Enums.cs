/*
 * Declares bit flags naming the robot-related settings a ViewModel check can cover, each paired
 * with a localised description key in VBox3iResources.
 */
using System;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel
    {
        /// <summary>
        /// Each member is a distinct power of two from 0x1 to 0x8000, so settings combine with |
        /// and are tested with &amp; or HasFlag. For example, LogRate | DgpsBaudRate is 0x5.
        /// </summary>
        [Flags]
        private enum RobotSettingToCheck
        {
            [LocalizableDescription("RobotSettingLogRate100Hz", typeof(VBox3iResources))]
            LogRate = 0x00000001,
            [LocalizableDescription("RobotSettingDgpsRtcmv3", typeof(VBox3iResources))]
            DgpsRtcmV3 = 0x00000002,
            [LocalizableDescription("RobotSettingDgpsBaudRate", typeof(VBox3iResources))]
            DgpsBaudRate = 0x00000004,
            [LocalizableDescription("RobotSettingGpsOptimisation", typeof(VBox3iResources))]
            GpsOptimisation = 0x00000008,
            [LocalizableDescription("RobotSettingImuIntegration", typeof(VBox3iResources))]
            ImuIntegration = 0x00000010,
            [LocalizableDescription("RobotSettingRoofMount", typeof(VBox3iResources))]
            ImuRoofMount = 0x00000020,
            [LocalizableDescription("RobotSettingRobotBlend", typeof(VBox3iResources))]
            ImuRobotBlend = 0x00000040,
            [LocalizableDescription("RobotSettingAdasMode", typeof(VBox3iResources))]
            ImuAdasMode = 0x00000080,
            [LocalizableDescription("RobotSettingCanPassThrough", typeof(VBox3iResources))]
            CanPassThrough = 0x00000100,
            [LocalizableDescription("RobotSettingCanTermination", typeof(VBox3iResources))]
            CanTermination = 0x00000200,
            [LocalizableDescription("RobotSettingCanBitTiming", typeof(VBox3iResources))]
            CanBitTiming = 0x00000400,
            [LocalizableDescription("RobotSettingCanBusConfiguration", typeof(VBox3iResources))]
            CanBusConfiguration = 0x00000800,
            [LocalizableDescription("RobotSettingCanTransmittedIdentifiers", typeof(VBox3iResources))]
            CanTransmittedIdentifiers = 0x00001000,
            [LocalizableDescription("RobotSettingCanModules", typeof(VBox3iResources))]
            CanModules = 0x00002000,
            [LocalizableDescription("RobotSettingAdasVBoxTarget", typeof(VBox3iResources))]
            AdasVBoxTarget = 0x00004000,
            [LocalizableDescription("RobotSettingCanHub", typeof(VBox3iResources))]
            CanHub = 0x00008000,
            /// <summary>
            /// All sets the low 31 bits, so it contains every defined flag and stays a positive
            /// int; it has no description attribute.
            /// </summary>
            All = 0x7FFFFFFF,
        }
    }
}
