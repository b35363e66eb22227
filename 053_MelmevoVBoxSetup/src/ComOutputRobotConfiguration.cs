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
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        CanId802 = 131072,
        AdasModeAndIsInUse = 262144,
        AdasValid = 524288,
        AssignedModel = 1048576,
        BrowMountImu04 = 2097152,
        CanBaudRate = 4194304,
        CanOrientation = 8388608,
        CanTransmitRefreshRate = 16777216,
        Channels = 33554432,
        Computed = 67108864,
        DgpsMode = DgpsRtcmV3,
        EcuIdentifier = 134217728,
        EthernetActive = 268435456,
        GpsOptions = GpsOptimisation,
        Imu = ImuIntegration,
        ImuInUse = ImuIntegration,
        RelativeBaudRate = CanBitTiming,
        RobotBlendCheckConstants = ImuRobotBlend,
        UnitCanIsActive = 536870912,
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
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Pedestrian = AbdPedestrian,
        StandardRobot = 24,
        PedestrianActiveCollision = 25,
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
        HumaneticsVehicle,

        // the VBOX 3i v3 module's (050) names: its robot modes of another generation, new values after the ones above (README)
        None = NotSet,
        Off = NotSet,
        Disabled = NotSet,
        Disable = NotSet,
        AntiLagAccelerationTest = 6,
        Asm = 7,
        BespokeVehicle = 8,
        ComplexServerMode = 9,
        GpsAbdOwn = 10,
        HardwiredMode = 11,
        HumaneticsHardwiredMode = 12,
        HumaneticsSimpleServerMode = 13,
        Igps = 14,
        ItoBlackBox = 15,
        ROBOST_D_Noisy = 16,
        ROBOST_ND_Noisy = 17,
        RelativeDistance = 18,
        Robot1Standstill = 19,
        RobotCentreRearAntennaImuBlend = 20,
        RobotFixedTarget_RobotCentreRearAntennaImuBlend = 21,
        RobotMode = 22,
        SimpleServerMode = 23,
        // the VBOX 4 setup UI's (098) names: new values (README)
        PedestrianSubject = 26,
    }

    /// <summary>
    /// Humanetics is 2 and Elririx is 3 by implicit numbering, so the order of members fixes their
    /// numbers.
    /// </summary>
    public enum RobotMode
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        ABD = Abd,
        Manual = 12,
        Nav = 13,
        Target = 14,
        VDOC = 15,
        [LocalizableDescription("RobotModeNotSet", typeof(BaseModulesResources))]
        NotSet = 0,

        [LocalizableDescription("RobotModeAbd", typeof(BaseModulesResources))]
        Abd = 1,

        [LocalizableDescription("RobotModeHumanetics", typeof(BaseModulesResources))]
        Humanetics,

        [LocalizableDescription("RobotModeElririx", typeof(BaseModulesResources))]
        Elririx,

        // the VBOX 3i v3 module's (050) names: its robot modes of another generation, new values after the ones above (README)
        Disabled = NotSet,
        Robot = 4,
        RobotConfiguration = 5,
        RobotNormal = 6,
        Robot1IVO = 7,
        RSF = 8,
        LocationSurvey = 9,
        WaypointSurvey = 10,
        Unknown = 11,
        // the VBOX 4 setup UI's (098) names: new values (README)
        Adas = 16,
        RobotVehicle = 17,
    }

    /// <summary>
    /// NotSet is 0, so a field left at its default reads as not set. It shares the RobotModeNotSet
    /// description with the mode enums.
    /// </summary>
    public enum RobotVehicleType
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Dual = 14,
        RobotAttachedToVBox = 15,
        [LocalizableDescription("RobotModeNotSet", typeof(BaseModulesResources))]
        NotSet = 0,

        [LocalizableDescription("RobotVehicleSubject", typeof(BaseModulesResources))]
        Subject = 1,

        [LocalizableDescription("RobotVehicleTarget", typeof(BaseModulesResources))]
        Target,

        // the VBOX 3i v3 module's (050) names: its robot modes of another generation, new values after the ones above (README)
        Disabled = NotSet,
        Standard = 3,
        NonInstrumented = 4,
        Pedestrian = 5,
        Can = 6,
        CanFd = 7,
        AdvancedDriverAssistance = 8,
        DieselPassengerCar = 9,
        MachineGuidance = 10,
        Passenger = 11,
        Sled = 12,
        Truck = 13,
        // the VBOX 4 setup UI's (098) names: new values (README)
        GlobalTarget = 16,
    }
}
#pragma warning restore 1591
