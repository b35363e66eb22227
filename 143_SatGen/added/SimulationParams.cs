namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The parameters of a simulation, handed to every signal generator and navigation message builder. The
    /// output side (what builds of the project) only passes it on; the members the engine reads are written
    /// with the engine.
    /// </summary>
    public sealed partial class SimulationParams
    {
    }
}
