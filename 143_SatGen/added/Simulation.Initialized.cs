namespace Melmevo.Gnss.SatGen
{
    public sealed partial class Simulation
    {
        /// <summary>
        /// True once the engine's signal catalogue is loaded: scenarios (which pick signals from it) are made
        /// only then.
        /// </summary>
        public static bool IsInitialized => Signal.AllSignals.Count > 0;
    }
}
