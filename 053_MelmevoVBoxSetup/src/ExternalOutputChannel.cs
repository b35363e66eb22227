namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the External Output Channel.
    /// </summary>
    public enum ExternalOutputChannel : int
    {
        /// <summary>
        /// Speed channel.
        /// </summary>
        [LocalizableDescription("Speed", typeof(Properties.BaseModulesResources))]
        Speed = 0,

        /// <summary>
        /// GPS Lateral acceleration.
        /// </summary>
        [LocalizableDescription("GpsLateralAcceleration", typeof(Properties.BaseModulesResources))]
        GpsLateralAcceleration = 1,

        /// <summary>
        /// GPS Longitudinal acceleration.
        /// </summary>
        [LocalizableDescription("GpsLongitudinalAcceleration", typeof(Properties.BaseModulesResources))]
        GpsLongitudinalAcceleration = 2,

        /// <summary>
        /// Slip channel.
        /// </summary>
        [LocalizableDescription("Slip", typeof(Properties.BaseModulesResources))]
        Slip = 3,

        /// <summary>
        /// Pitch channel.
        /// </summary>
        [LocalizableDescription("Pitch", typeof(Properties.BaseModulesResources))]
        Pitch = 4,

        /// <summary>
        /// Roll channel.
        /// </summary>
        [LocalizableDescription("Roll", typeof(Properties.BaseModulesResources))]
        Roll = 5,
    }
}
