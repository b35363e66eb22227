namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Interface for the minimum speed configurations required for TxPh cycle identification.
    /// <para>E.g. the moving / stopped detection</para>
    /// </summary>
    public interface ITxPHMinimumSpeedConfiguration : IIsMoving
    {
        /// <summary>
        /// Gets or sets the minimum speed a vehicle needs when moving from a loading site to be considerd 'moving'.
        /// </summary>
        double MinimumMoveFromLoadSpeed { get; set; }

        /// <summary>
        /// Gets or sets the minimum speed a vehicle needs when moving from a dumping site to be considerd 'moving'.
        /// </summary>
        double MinimumMoveFromDumpSpeed { get; set; }

        /// <summary>
        /// Gets or sets the minimum speed a vehicle needs when moving after resting before the rest time is paused.
        /// </summary>
        double MinimumMoveFromRestSpeed { get; set; }
    }
}
