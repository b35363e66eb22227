using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Every scenario obtained from GetFile is handed back through Release.
    /// </summary>
    internal interface IScenarioFactory
    {
        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="labSat">The lab sat.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>The file.</returns>
        IScenario GetFile(ILabSat labSat, string filename);

        /// <summary>
        /// Releases the specified scenario.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        void Release(IScenario scenario);
    }
}
