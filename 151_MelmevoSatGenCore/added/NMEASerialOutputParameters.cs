namespace Melmevo.SatGen.Core
{
    public partial class NMEASerialOutputParameters
    {
        /// <summary>The serial NMEA output's parameters for the scenario (the port is set by OutputService).</summary>
        public NMEASerialOutputParameters(Scenario scenario)
            : base(scenario)
        {
        }
    }
}
