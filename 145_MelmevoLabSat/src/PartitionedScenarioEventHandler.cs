namespace Melmevo.LabSat
{
    /// <summary>
    /// Event handler for partitioned scenario events
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="PartitionedScenarioEventArgs"/> instance containing the event data.</param>
    public delegate void PartitionedScenarioEventHandler(object sender, PartitionedScenarioEventArgs args);
}
