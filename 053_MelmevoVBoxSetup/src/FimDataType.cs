namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;

    /// <summary>
    /// Determines the FIM fuel data type.
    /// </summary>
    public enum FimDataType
    {
        /// <summary>
        /// The value is scaled in Hertz (1 to 1000Hz).
        /// </summary>
        [LocalizableDescription("FimDataType_Frequency", typeof(Properties.BaseModulesResources))]
        Frequency = 1,

        /// <summary>
        /// Convert the fuel flow input frequency into Rpm.
        /// </summary>
        [LocalizableDescription("FimDataType_Rpm", typeof(Properties.BaseModulesResources))]
        Rpm = 2,

        /// <summary>
        /// Speed in Kmh.
        /// </summary>
        [LocalizableDescription("FimDataType_SpeedKmh", typeof(Properties.BaseModulesResources))]
        SpeedKmh = 3,

        /// <summary>
        /// Speed in Mph.
        /// </summary>
        [LocalizableDescription("FimDataType_SpeedMph", typeof(Properties.BaseModulesResources))]
        SpeedMph = 4,

        /// <summary>
        /// Pulse count.
        /// </summary>
        [LocalizableDescription("FimDataType_PulseCount", typeof(Properties.BaseModulesResources))]
        PulseCount = 5,

        /// <summary>
        /// Total fuel flow.
        /// </summary>
        [LocalizableDescription("FimDataType_TotalFuelFlow", typeof(Properties.BaseModulesResources))]
        TotalFuelFlow = 6,

        /// <summary>
        /// Fuel used.
        /// </summary>
        [LocalizableDescription("FimDataType_FuelUsed", typeof(Properties.BaseModulesResources))]
        FuelUsed = 7,

        // The FIM module's names: its fuel flow is written as code 6 (ViewModel.UpdateEeprom);
        // the vehicle separation types have no code of their own above, so they take the next two.
        RPM = Rpm,
        Speed = SpeedKmh,
        Fuel = TotalFuelFlow,
        VehicleSeparation = 8,
        VehicleSeparationMph = 9,

        // The output modes that 067's output mode panel shows properties for; no code of their
        // own is in the tree, so they take the next numbers.
        DetectBeacon = 10,
        LongitudinalBrakeDecel = 11,
        LateralInwardsAcceleration = 12,
        LongitudinalAcceleration = 13,
        Incrementing = 14,
        UserDefined = 15,
    }
}
