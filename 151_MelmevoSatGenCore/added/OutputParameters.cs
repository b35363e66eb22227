using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The settings of one output run of a scenario: the device and mode it goes to, the rates it is made at
    /// and the ScenarioSimulation that OutputService attaches before the output is created. The LabSat, NMEA,
    /// KML, CSV and TunnelSat parameter sets derive from it; the plain set is the fallback for a device with
    /// no set of its own.
    /// </summary>
    public class OutputParameters : BaseModel
    {
        private ScenarioSimulation scenarioSimulation;
        private OutputSampleRates outputRate;

        public OutputParameters(Scenario scenario)
        {
            Scenario = scenario ?? throw new ArgumentNullException(nameof(scenario));
            OutputDevice = scenario.OutputDevice;
            OutputMode = scenario.OutputMode;
        }

        /// <summary>A copy of the parameters (the same scenario and simulation).</summary>
        public OutputParameters(OutputParameters copy)
            : this(copy.Scenario)
        {
            scenarioSimulation = copy.scenarioSimulation;
            AvailableOutputRates = copy.AvailableOutputRates;
            outputRate = copy.outputRate;
            OutputRateHz = copy.OutputRateHz;
            NumberOfSatellitesInGGAOutput = copy.NumberOfSatellitesInGGAOutput;
            NumberOfSatellitesInRMCOutput = copy.NumberOfSatellitesInRMCOutput;
        }

        public Scenario Scenario { get; }

        public OutputDevice OutputDevice { get; }

        public OutputMode OutputMode { get; }

        /// <summary>The simulation the output runs, attached by OutputService.</summary>
        public ScenarioSimulation ScenarioSimulation
        {
            get => scenarioSimulation;
            set
            {
                scenarioSimulation = value;
                OnPropertyChanged(nameof(ScenarioSimulation));
            }
        }

        public OutputSampleRates[] AvailableOutputRates { get; protected set; }

        /// <summary>The LabSat channel plan of the scenario.</summary>
        public ChannelPlan ChannelPlan => Scenario.ChannelPlan;

        /// <summary>The altitude datum the positions are given in (the scenario's).</summary>
        public GravitationalModel GravitationalModel => Scenario.AltitudeDatum;

        /// <summary>The elevation cut-off (degrees) of the satellites counted in the NMEA sentences (the
        /// scenario's elevation mask).</summary>
        public double ElevationCutOff => Scenario.ElevationMask;

        /// <summary>The most satellites the GGA sentence reports. Value chosen: 12, the two-digit count the
        /// classic GGA field gives.</summary>
        public int NumberOfSatellitesInGGAOutput { get; set; } = 12;

        /// <summary>The most satellites the RMC sentence counts (as GGA).</summary>
        public int NumberOfSatellitesInRMCOutput { get; set; } = 12;

        /// <summary>The milliseconds of one second: the output period is OutputSampleRateMs / OutputRateHz.</summary>
        public double OutputSampleRateMs => 1000;

        /// <summary>
        /// The output rate chosen; a fixed rate sets OutputRateHz to its value, Auto and Custom keep the rate
        /// in OutputRateHz.
        /// </summary>
        public OutputSampleRates OutputRate
        {
            get => outputRate;
            set
            {
                outputRate = value;
                if (value != OutputSampleRates.Auto && value != OutputSampleRates.Custom)
                {
                    OutputRateHz = (int)value;
                }

                OnPropertyChanged(nameof(OutputRate));
            }
        }

        /// <summary>The output rate in Hz (1 until one is chosen).</summary>
        public int OutputRateHz { get; set; } = 1;

        /// <summary>
        /// Carries the user's choices over from the parameters of the same output made before (the device
        /// list refresh makes new ones). The plain set holds no choice of its own; the derived sets carry
        /// theirs.
        /// </summary>
        public virtual void ApplyExistingSettings(OutputParameters outputParameters)
        {
        }
    }
}
