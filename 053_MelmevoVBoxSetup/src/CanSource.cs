namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// The Can mode.
    /// </summary>
    public enum CanSource
    {
        /// <summary>
        /// From Vehicle database.
        /// </summary>
        [LocalizableDescription("VehicleDatabase", typeof(Properties.BaseModulesResources))]
        VehicleDatabase = 0,

        /// <summary>
        /// From User.
        /// </summary>
        [LocalizableDescription("User", typeof(Properties.BaseModulesResources))]
        User = 1,
    }
}
