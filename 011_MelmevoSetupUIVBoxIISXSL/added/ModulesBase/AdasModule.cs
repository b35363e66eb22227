namespace Melmevo.Setup.ModulesBase
{
    using System;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// An ADAS module of the unit (an item of the unit's ADAS modules list): a CAN module with its name. The modules
    /// control gives each one a channel table under the ADAS tab, headed with its name. No file declares it; this is
    /// written from the modules control, its only caller.
    /// </summary>
    public class AdasModule : CanModule
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AdasModule"/> class.
        /// </summary>
        /// <param name="moduleSerialNumber">Module serial number.</param>
        /// <param name="checkLogEnabledStatus">Action to check if settings are changed.</param>
        /// <param name="isLoggingEnabled">Func to check if Logging is enabled.</param>
        public AdasModule(int moduleSerialNumber, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled)
            : base(moduleSerialNumber, checkLogEnabledStatus, isLoggingEnabled)
        {
        }

        /// <summary>The module's name, the header of its tab.</summary>
        public string Name { get; set; }
    }
}
