namespace Melmevo.TestConditions.Mining
{
    using Melmevo.Core;

    /// <summary>
    /// The method of identifying a loaded cycle
    /// </summary>
    public enum TxPHCycleIdentificationMethod
    {
        /// <summary>
        /// Each loaded cycle is from the first load till the load before the truck stops at the dump.
        /// </summary>
        FirstLoadToLastDump,

        /// <summary>
        /// Each loaded cycle is from the last load till the load before the truck stops at the dump.
        /// </summary>
        LastLoadToLastDump,
    }
}
