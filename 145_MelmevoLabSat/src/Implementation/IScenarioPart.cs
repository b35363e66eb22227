using System.IO;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// A part of a larger scenario.
    /// </summary>
    public interface IScenarioPart : IScenario
    {
        /// <summary>
        /// Gets the number of bytes per second.
        /// </summary>
        /// <value>The number of bytes per second.</value>
        int BytesPerSecond { get; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        IScenarioDestination Destination { get; set; }

        /// <summary>
        /// Gets or sets the name of the last scenario file created.
        /// </summary>
        string LastScenarioFilename { get; set; }

        /// <summary>
        /// Gets the next scenario.
        /// </summary>
        /// <value>The next scenario.</value>
        IScenarioPart NextScenario { get; }

        /// <summary>
        /// Reads the last file. This is experimental - don't rely on it
        /// </summary>
        /// <param name="fileInfo"> </param>
        /// <returns>The current filename</returns>
        string ReadLastFile(FileInfo fileInfo);
    }
}
