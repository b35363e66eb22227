using System;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Opens scenario files: a .bip (LabSat 1) or .lsp (LabSat 2) file is a part of a partitioned
    /// scenario, any other file a single recording.
    /// </summary>
    internal class ScenarioFactory : IScenarioFactory
    {
        public IScenario GetFile(ILabSat labSat, string filename)
        {
            var extension = System.IO.Path.GetExtension(filename);
            if (".bip".Equals(extension, StringComparison.OrdinalIgnoreCase) || ".lsp".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                return labSat is ILabSat2 ? new LS2PartitionedScenario(labSat, filename) : new PartitionedScenario(labSat, filename);
            }

            return new Scenario(labSat, filename);
        }

        public void Release(IScenario scenario)
        {
            scenario.Close();
        }
    }
}
