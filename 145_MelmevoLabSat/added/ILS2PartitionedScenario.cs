namespace Melmevo.LabSat
{
    /// <summary>
    /// A partitioned scenario recorded by, or replayed on, a LabSat 2.
    /// </summary>
    public interface ILS2PartitionedScenario : IPartitionedScenario, ILabSat2Scenario
    {
    }
}
