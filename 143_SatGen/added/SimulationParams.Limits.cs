namespace Melmevo.Gnss.SatGen
{
    public sealed partial class SimulationParams
    {
        /// <summary>
        /// The most code chips that one constellation's signals may hold together (GlonassConstellation sums
        /// its signals' code lengths against it). Value chosen: 4095, the bound that GalileoConstellation
        /// states for the same sum.
        /// </summary>
        internal const int MaxSvsPerSystem = 4095;
    }
}
