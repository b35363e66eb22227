using System;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Data of a partitioned scenario's FileChanged and DestinationChanged events.
    /// </summary>
    public class PartitionedScenarioEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the folder of the destination now in use; null when only the file changed.
        /// </summary>
        public string Destination { get; set; }
    }
}
