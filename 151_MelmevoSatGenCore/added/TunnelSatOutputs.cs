using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>The parameters of a TunnelSat file output (the scenario written to a file that a TunnelSat plays).</summary>
    public class TunnelSatFileOutputParameters : LabSatOutputParameters
    {
        public TunnelSatFileOutputParameters(Scenario scenario)
            : base(scenario)
        {
        }

        /// <summary>A copy of the parameters (the same scenario and simulation).</summary>
        public TunnelSatFileOutputParameters(TunnelSatFileOutputParameters copy)
            : base(copy.Scenario)
        {
            ScenarioSimulation = copy.ScenarioSimulation;
        }
    }

    /// <summary>The parameters of a live TunnelSat output: the unit's address and data port.</summary>
    public class TunnelSatOutputParameters : BaseLabSatRealTimeOutputParameters
    {
        private string ipAddress = string.Empty;
        private int port;

        public TunnelSatOutputParameters(Scenario scenario)
            : base(scenario)
        {
        }

        /// <summary>The address of the TunnelSat unit.</summary>
        public string IPAddress
        {
            get => ipAddress;
            set
            {
                ipAddress = value;
                OnPropertyChanged(nameof(IPAddress));
            }
        }

        /// <summary>The unit's data port.</summary>
        public int Port
        {
            get => port;
            set
            {
                port = value;
                OnPropertyChanged(nameof(Port));
            }
        }
    }

    /// <summary>Writes the scenario to a TunnelSat file.</summary>
    public class TunnelSatFileOutput : BaseLabSatOutput<TunnelSatFileOutputParameters>, IFileOutput
    {
        internal TunnelSatFileOutput(TunnelSatFileOutputParameters parameters)
            : base(parameters)
        {
        }

        public string OutputFilePath
            => this.ScenarioSimulation.Scenario.OutputFilePath;

        protected override void OnScenarioSimulationCompleted(object sender, SimulationCompletedEventArgs e)
        {
            this.OnOutputCompleted(this, new OutputCompletedEventArgs(e, this.OutputFilePath));
        }
    }

    /// <summary>Plays the scenario live on a TunnelSat unit at the parameters' address and port.</summary>
    public class TunnelSatOutput : LabSatRealTimeOutput
    {
        private readonly TunnelSatOutputParameters tunnelSatParameters;

        internal TunnelSatOutput(TunnelSatOutputParameters parameters)
            : base(parameters)
        {
            tunnelSatParameters = parameters;
        }

        /// <summary>The address of the TunnelSat unit.</summary>
        public string IPAddress => tunnelSatParameters.IPAddress;

        /// <summary>The unit's data port.</summary>
        public int Port => tunnelSatParameters.Port;
    }
}
