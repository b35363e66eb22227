using System.Collections.Generic;
using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat
{
    /// <summary>
    /// A partitioned scenario consisting of many files.
    /// </summary>
    public interface IPartitionedScenario : IScenario
    {
        /// <summary>
        /// Gets or sets the size of the chunk.
        /// </summary>
        /// <value>The size of the chunk.</value>
        long ChunkSize { get; set; }

        /// <summary>
        /// Gets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        IList<IScenarioDestination> Destinations { get; }

        /// <summary>
        /// Gets the current destination.
        /// </summary>
        /// <value>The current destination.</value>
        IScenarioDestination CurrentDestination { get; }

        /// <summary>
        /// Gets the next destination.
        /// </summary>
        /// <value>The next destination.</value>
        IScenarioDestination NextDestination { get; }

        /// <summary>
        /// Gets the current scenario.
        /// </summary>
        /// <value>The current scenario.</value>
        IScenario CurrentScenario { get; }

        /// <summary>
        /// Gets the next scenario.
        /// </summary>
        /// <value>The next scenario.</value>
        IScenario NextScenario { get; }

        /// <summary>
        /// Adds the destination.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="minDriveFreeSpace">The min drive free space.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="enabled">output or erase</param>
        void AddDestination(string folder, byte minDriveFreeSpace, bool overwrite, bool enabled = true);

        /// <summary>
        /// Takes a path, while AddDestination, EnableDestination and DisableDestination take a
        /// folder.
        /// </summary>
        void RemoveDestination(string path);

        /// <summary>
        /// Enables the destination.
        /// </summary>
        /// <param name="folder">The folder.</param>
        void EnableDestination(string folder);

        /// <summary>
        /// Disables the destination.
        /// </summary>
        /// <param name="folder">The folder.</param>
        void DisableDestination(string folder);

        /// <summary>
        /// Moves the next scenario.
        /// </summary>
        void MoveNextScenario();

        /// <summary>
        /// Moves the next destination.
        /// </summary>
        void MoveNextDestination();

        /// <summary>
        /// Moves the next destination.
        /// </summary>
        void MoveNextDestination(string path);

        /// <summary>
        /// Both events use PartitionedScenarioEventHandler, so handlers get the sender and a
        /// PartitionedScenarioEventArgs.
        /// </summary>
        event PartitionedScenarioEventHandler FileChanged;
        event PartitionedScenarioEventHandler DestinationChanged;
    }
}
