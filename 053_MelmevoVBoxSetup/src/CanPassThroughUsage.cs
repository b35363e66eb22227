namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;

    /// <summary>
    /// Determines the usage for Can Pass Through.
    /// </summary>
    [Flags]
    public enum CanPassThroughUsage : int
    {
        /// <summary>
        /// Can not used.
        /// </summary>
        [LocalizableDescription("None", typeof(Properties.BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot1", typeof(Properties.BaseModulesResources))]
        Slot1 = 1,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot2", typeof(Properties.BaseModulesResources))]
        Slot2 = 2,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot3", typeof(Properties.BaseModulesResources))]
        Slot3 = 4,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot4", typeof(Properties.BaseModulesResources))]
        Slot4 = 8,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot5", typeof(Properties.BaseModulesResources))]
        Slot5 = 16,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot6", typeof(Properties.BaseModulesResources))]
        Slot6 = 32,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot7", typeof(Properties.BaseModulesResources))]
        Slot7 = 64,

        /// <summary>
        /// Use for can pass through for this slot.
        /// </summary>
        [LocalizableDescription("CanPassThroughUsage_Slot8", typeof(Properties.BaseModulesResources))]
        Slot8 = 128,
    }
}
