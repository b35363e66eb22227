namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the AnalogueDigitalIO Mode.
    /// </summary>
    public enum AnalogueDigitalIOMode
    {
        /// <summary>
        /// Mode for speed for now.
        /// </summary>
        [LocalizableDescription("Speed", typeof(Properties.BaseModulesResources))]
        Speed = 0,

        /// <summary>
        /// Mode for gps synchronization.
        /// </summary>
        [LocalizableDescription("AnalogueDigitalIOMode_GpsSync", typeof(Properties.BaseModulesResources))]
        GpsSync = 1,

        /// <summary>
        /// Mode for lap pulse.
        /// </summary>
        [LocalizableDescription("AnalogueDigitalIOMode_LapPulse", typeof(Properties.BaseModulesResources))]
        LapPulse = 2,

        /// <summary>
        /// Mode for brake trigger.
        /// </summary>
        [LocalizableDescription("AnalogueDigitalIOMode_BrakeTrigger", typeof(Properties.BaseModulesResources))]
        BrakeTrigger = 3,

        /// <summary>
        /// Mode for lateral acceleration.
        /// </summary>
        [LocalizableDescription("AnalogueDigitalIOMode_LateralAcceleration", typeof(Properties.BaseModulesResources))]
        LateralAcceleration = 4,

        /// <summary>
        /// Mode for longitudinal acceleration.
        /// </summary>
        [LocalizableDescription("AnalogueDigitalIOMode_LongitudinalAcceleration", typeof(Properties.BaseModulesResources))]
        LongitudinalAcceleration = 5,

        // The 5-100 Hz speed sensor's output modes: speed and the two accelerations are the modes
        // above; the others are numbered on (chosen).
        AnalogueSpeed = Speed,
        AnalogueLateralAX = LateralAcceleration,
        AnalogueLongitudinalAY = LongitudinalAcceleration,
        AnalogueStatus = 6,
        AnalogueVerticalAcceleration = 7,
        AnalogueCombined = 8,
        DigitalSpeed = 9
    }
}
