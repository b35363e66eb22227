namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;

    /// <summary>
    /// Determines the ADAS mode.
    /// </summary>
    public enum AdasMode
    {
        // the VBOX 4 module's (091) names: the same values as below where they mean the same, new values otherwise (README)
        v3Pointx = 6,

        /// <summary>
        /// Disabled setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("Disabled", typeof(Properties.BaseModulesResources))]
        Off = 0,

        /// <summary>
        /// Single target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("SingleTarget", typeof(Properties.BaseModulesResources))]
        SingleTarget = 1,

        /// <summary>
        /// Multi target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("MultiTarget", typeof(Properties.BaseModulesResources))]
        MultiTarget = 2,

        /// <summary>
        /// Static target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("StaticPoint", typeof(Properties.BaseModulesResources))]
        StaticPoint = 3,

        /// <summary>
        /// Lane departure warning setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("LaneDeparture", typeof(Properties.BaseModulesResources))]
        LaneDeparture = 4,

        /// <summary>
        /// Multi static point setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("MultiStaticPoint", typeof(Properties.BaseModulesResources))]
        MultiStaticPoint = 5,

        /// <summary>
        /// Single target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("OneTarget", typeof(Properties.BaseModulesResources))]
        OneTarget = 6,

        /// <summary>
        /// Two target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("TwoTarget", typeof(Properties.BaseModulesResources))]
        TwoTarget = 7,

        /// <summary>
        /// Three target setting for the ADAS mode.
        /// </summary>
        [LocalizableDescription("ThreeTarget", typeof(Properties.BaseModulesResources))]
        ThreeTarget = 8,

        /// <summary>
        /// Remote VBOX recording in subject mode.
        /// </summary>
        [LocalizableDescription("Subject", typeof(Properties.BaseModulesResources))]
        Subject = 9,

        /// <summary>
        /// Remote VBOX recording in target mode.
        /// </summary>
        [LocalizableDescription("Target", typeof(Properties.BaseModulesResources))]
        Target = 10,

        // the VB3i speed sensor module's modes (105); its own numbers for the unit are in the module
        None = Off,
        ThreeTargets_OneTargetStatus = 11,
        ThreeTargets_TwoTargetStatus = 12,
        PedestrianRobot = 13,
        Abd = 14,
        SideTarget = 15,

        // the VBOX3i setup UI's turning point modes (006); numbers chosen
        OneTurningPoint = 16,
        TwoTurningPoints = 17,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        PedestrianTarget = 18,
        VehicleToVehicleTarget = 19,
        AdasAvt = 20,
        GradeTracking = 21,
        MachineGuidance = 22,
        // the VBOX 4 setup UI's (098) names: new values (README)
        TargetSettings = 23,
        VirtualObjects = 24,
        ObjectsOverview = 25,
        Adas808 = 26,
    }
}
