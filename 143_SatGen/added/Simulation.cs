namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The simulation. SatelliteSimulator asks it which spline kernel the signal generators use.
    /// </summary>
    public sealed partial class Simulation
    {
        /// <summary>
        /// Whether the generators use the fused multiply-add kernel (FusedSplineKernel). net48 has no fused
        /// multiply-add instruction, so the plain kernel (DoubleSplineKernel) is used.
        /// </summary>
        internal static bool bsd => false;
    }
}
