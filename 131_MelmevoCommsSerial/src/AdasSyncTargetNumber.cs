using Melmevo.Core;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Defines the target of an Adaptive Cruise Control(ACC) or Forward Collision Warning(FCW) laser sensor.
    /// </summary>
    public enum AdasSyncTargetNumber : byte
    {
        /// <summary>
        /// All Targets.
        /// </summary>
        [LocalizableDescription("AdasSync_AllTargets", typeof(Properties.Resources))]
        AllTargets = 0,

        /// <summary>
        /// Primary Target.
        /// </summary>
        [LocalizableDescription("AdasSync_Target1", typeof(Properties.Resources))]
        Target1 = 1,

        /// <summary>
        /// Secondary Target.
        /// </summary>
        [LocalizableDescription("AdasSync_Target2", typeof(Properties.Resources))]
        Target2 = 2,

        /// <summary>
        /// Tertiary Target.
        /// </summary>
        [LocalizableDescription("AdasSync_Target3", typeof(Properties.Resources))]
        Target3 = 3
    }
}
