/*
 * Supplies a LabSat 2 partitioned scenario type that adds no behaviour of its own, since both
 * constructors pass straight to the base class.
 */
namespace Melmevo.LabSat.Implementation
{
    using System.Collections.Generic;

    /// <summary>
    /// The implementation of a LabSat 2 partitioned scenario.
    /// </summary>
    internal class LS2PartitionedScenario : PartitionedScenario, ILS2PartitionedScenario
    {
        /// <summary>
        /// This is the record path: each destination takes the chunk size, and the first
        /// destination creates the opening part.
        /// </summary>
        public LS2PartitionedScenario(ILabSat labSat, IEnumerable<ScenarioDestination> destinations, long chunkSize = TwoGB) :
            base(labSat, destinations, chunkSize)
        {
        }

        /// <summary>
        /// Replay is used only if the file exists. Otherwise the instance stays in record mode with
        /// no parts.
        /// </summary>
        public LS2PartitionedScenario(ILabSat labSat, string filename, long chunkSize = TwoGB) :
            base(labSat, filename, chunkSize)
        {
        }
    }
}
