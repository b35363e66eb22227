using System;
using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;

#pragma warning disable 1591

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Flags enum. Each value is its own power of two, so several checks can be OR-ed into one
    /// mask. A new check needs the next unused bit, which is 131072.
    /// </summary>
    [Flags]
    public enum RobotSettingToCheck
    {
        [LocalizableDescription("LogRate100Hz", typeof(RobotResources))]
        LogRate = 1,

        [LocalizableDescription("DgpsRtcmv3", typeof(RobotResources))]
        DgpsRtcmV3 = 2,

        [LocalizableDescription("DgpsBaudRate", typeof(RobotResources))]
        DgpsBaudRate = 4,

        [LocalizableDescription("GpsOptimisation", typeof(RobotResources))]
        GpsOptimisation = 8,

        [LocalizableDescription("ImuIntegration", typeof(RobotResources))]
        ImuIntegration = 16,

        [LocalizableDescription("RoofMount", typeof(RobotResources))]
        ImuRoofMount = 32,

        [LocalizableDescription("RobotBlend", typeof(RobotResources))]
        ImuRobotBlend = 64,

        [LocalizableDescription("AdasMode", typeof(RobotResources))]
        ImuAdasMode = 128,

        [LocalizableDescription("CanPassThrough", typeof(RobotResources))]
        CanPassThrough = 256,

        [LocalizableDescription("CanTermination", typeof(RobotResources))]
        CanTermination = 512,

        [LocalizableDescription("CanBitTiming", typeof(RobotResources))]
        CanBitTiming = 1024,

        [LocalizableDescription("CanBusConfiguration", typeof(RobotResources))]
        CanBusConfiguration = 2048,

        [LocalizableDescription("CanTransmittedIdentifiers", typeof(RobotResources))]
        CanTransmittedIdentifiers = 4096,

        [LocalizableDescription("CanModules", typeof(RobotResources))]
        CanModules = 8192,

        [LocalizableDescription("AdasVBoxTarget", typeof(RobotResources))]
        AdasVBoxTarget = 16384,

        [LocalizableDescription("CanHub", typeof(RobotResources))]
        CanHub = 32768,

        [LocalizableDescription("ImuCan", typeof(RobotResources))]
        ImuCan = 65536,

        /// <summary>
        /// Int32.MaxValue sets bits 0 to 30. That covers every check above, plus any added later up
        /// to 1 &lt;&lt; 30.
        /// </summary>
        All = Int32.MaxValue
    }

    /// <summary>
    /// Only NotSet and AbdPathFollow have explicit values. The rest count up from there:
    /// AbdOpenLoop is 2 and HumaneticsVehicle is 5. Inserting a member shifts every later value.
    /// </summary>
    public enum RobotSubMode
    {
        [LocalizableDescription("RobotModeNotSet", typeof(BaseModulesResources))]
        NotSet = 0,

        [LocalizableDescription("AbdPathFollow", typeof(BaseModulesResources))]
        AbdPathFollow = 1,

        [LocalizableDescription("AbdOpenLoop", typeof(BaseModulesResources))]
        AbdOpenLoop,

        [LocalizableDescription("AbdPedestrian", typeof(BaseModulesResources))]
        AbdPedestrian,

        [LocalizableDescription("HumaneticsUfo", typeof(BaseModulesResources))]
        HumaneticsUfo,

        [LocalizableDescription("HumaneticsVehicle", typeof(BaseModulesResources))]
        HumaneticsVehicle
    }

    /// <summary>
    /// Humanetics is 2 and Elririx is 3 by implicit numbering, so the order of members fixes their
    /// numbers.
    /// </summary>
    public enum RobotMode
    {
        [LocalizableDescription("RobotModeNotSet", typeof(BaseModulesResources))]
        NotSet = 0,

        [LocalizableDescription("RobotModeAbd", typeof(BaseModulesResources))]
        Abd = 1,

        [LocalizableDescription("RobotModeHumanetics", typeof(BaseModulesResources))]
        Humanetics,

        [LocalizableDescription("RobotModeElririx", typeof(BaseModulesResources))]
        Elririx
    }

    /// <summary>
    /// NotSet is 0, so a field left at its default reads as not set. It shares the RobotModeNotSet
    /// description with the mode enums.
    /// </summary>
    public enum RobotVehicleType
    {
        [LocalizableDescription("RobotModeNotSet", typeof(BaseModulesResources))]
        NotSet = 0,

        [LocalizableDescription("RobotVehicleSubject", typeof(BaseModulesResources))]
        Subject = 1,

        [LocalizableDescription("RobotVehicleTarget", typeof(BaseModulesResources))]
        Target
    }
}
#pragma warning restore 1591
