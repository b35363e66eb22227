using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Last Load to Last Dump strategy for applying a TKPH cycle.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.TxPHCycleIdentification" />
    public class TxPHLastLoadToLastDump : TxPHCycleIdentification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TxPHLastLoadToLastDump" /> class.
        /// </summary>
        /// <param name="log">Whether to log calculations.</param>
        public TxPHLastLoadToLastDump(bool log) : base(log)
        {
        }

        /// <summary>
        /// This strategy is not supported; any call throws.
        /// </summary>
        internal override MiningStatus GetCycles(MiningStatus cycleStatus)
        {
            throw new NotSupportedException();
        }
    }
}
