namespace Melmevo.Gnss.SatGen
{
    public abstract partial class Constellation
    {
        /// <summary>The signals of this constellation a scenario simulates.</summary>
        public SignalType[] SignalTypes { get; set; } = System.Array.Empty<SignalType>();
    }
}
