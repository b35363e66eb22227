namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;

    /// <summary>
    /// Determines the usage for Advanced Logging.
    /// </summary>
    [Flags]
    public enum AdvancedLoggingUsage : int
    {
        /// <summary>
        /// Advanced Logging not used.
        /// </summary>
        [LocalizableDescription("None", typeof(Properties.BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot1", typeof(Properties.BaseModulesResources))]
        Slot1 = 1,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot2", typeof(Properties.BaseModulesResources))]
        Slot2 = 2,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot3", typeof(Properties.BaseModulesResources))]
        Slot3 = 4,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot4", typeof(Properties.BaseModulesResources))]
        Slot4 = 8,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot5", typeof(Properties.BaseModulesResources))]
        Slot5 = 16,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot6", typeof(Properties.BaseModulesResources))]
        Slot6 = 32,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot7", typeof(Properties.BaseModulesResources))]
        Slot7 = 64,

        /// <summary>
        /// Use for Advanced Logging for this slot.
        /// </summary>
        [LocalizableDescription("AdvancedLoggingUsage_Slot8", typeof(Properties.BaseModulesResources))]
        Slot8 = 128,
    }
}
