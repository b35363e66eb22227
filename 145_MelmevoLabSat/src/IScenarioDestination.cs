using System;
using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Represents the destination for writing scenario files. Can be either a folder or external device.
    /// </summary>
    public interface IScenarioDestination
    {
        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        string Folder { get; set; }

        /// <summary>
        /// Gets or sets the size of the chunk.
        /// </summary>
        /// <value>The size of the chunk.</value>
        long ChunkSize { get; set; }

        /// <summary>
        /// Gets or sets the maximum size of the output.
        /// </summary>
        /// <value>The size of the maximum.</value>
        long MaximumSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to overwrite existing files.
        /// </summary>
        /// <value><c>true</c> if overwrite; otherwise, <c>false</c>.</value>
        bool Overwrite { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is full.
        /// </summary>
        /// <value><c>true</c> if this instance is full; otherwise, <c>false</c>.</value>
        bool IsFull { get; }

        /// <summary>
        /// Gets or sets the current size of the bytes.
        /// </summary>
        /// <value>The current size of the bytes.</value>
        long CurrentBytes { get; set; }

        /// <summary>
        /// Settable like CurrentBytes, so callers keep this count up to date themselves.
        /// </summary>
        long CurrentBytesDeleted { get; set; }

        /// <summary>
        /// Sets the minimum drive free space.
        /// </summary>
        /// <param name="minDriveFreeSpace">The minimum drive free space.</param>
        void SetMinDriveFreeSpace(byte minDriveFreeSpace);

        /// <summary>
        /// Gets the minimum drive free space.
        /// </summary>
        /// <returns>Mimimum drive free space</returns>
        byte GetMinDriveFreeSpace();

        /// <summary>
        /// Creates the new scenario.
        /// </summary>
        /// <param name="labSat">The labSat against which the scenario is to be created.</param>
        /// <param name="estimatedStartTime">The start time of the file.</param>
        /// <returns>The new scenario.</returns>
        IScenarioPart CreateNewScenario(ILabSat labSat, DateTime estimatedStartTime);

        /// <summary>
        /// Creates the new scenario.
        /// </summary>
        /// <param name="labSat">The labSat against which the scenario is to be created.</param>
        /// <param name="estimatedStartTime">The start time of the file.</param>
        /// <param name="lastScenarioName">Last scenario name to use </param>
        /// <returns>The new scenario.</returns>
        IScenarioPart CreateNewScenario(ILabSat labSat, DateTime estimatedStartTime, string lastScenarioName);

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <returns>The file extension.</returns>
        string FileExtension { get; }

        /// <summary>
        /// Gets the file filter.
        /// </summary>
        /// <returns>The open file dialog filter.</returns>
        string FileFilter { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IScenarioDestination"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        bool Enabled { get; set; }

        /// <summary>
        /// Calculate total size of files up to the last scenario that would need to be deleted
        /// </summary>
        /// <returns>The size</returns>
        long FilesToDeleteSize { get; }
    }
}
