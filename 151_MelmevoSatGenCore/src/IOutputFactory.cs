using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface for the output factory
    /// </summary>
    public interface IOutputFactory
    {
        /// <summary>
        /// A null startTime leaves the start time to the implementation.
        /// </summary>
        Output GetSimulationOutput(Scenario scenario, GnssTime? startTime = null);
    }
}
