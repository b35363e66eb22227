namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The priority of the simulation's worker thread (the values of <see cref="System.Threading.ThreadPriority"/>).
    /// </summary>
    public enum SimulationPriority
    {
        Lowest = System.Threading.ThreadPriority.Lowest,
        BelowNormal = System.Threading.ThreadPriority.BelowNormal,
        Normal = System.Threading.ThreadPriority.Normal,
    }
}
