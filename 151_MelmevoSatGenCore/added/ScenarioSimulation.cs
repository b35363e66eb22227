using System.Collections.ObjectModel;
using System.ComponentModel;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The simulation of a scenario as an output sees it: it makes the ExecutableSimulation of the scenario
    /// and relays its state, progress, completion and errors. Initialising (or verifying) makes the
    /// simulation with its parameters; the LabSat outputs then start it, while the file and serial outputs
    /// only read its trajectory.
    /// </summary>
    public sealed class ScenarioSimulation : BaseModel
    {
        private readonly ExecutableSimulation executableSimulation;

        public event EventHandler<BeforeSimulationProgressEventArgs> BeforeProgress;
        public event EventHandler<SimulationProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SimulationCompletedEventArgs> Completed;
        public event EventHandler<ErrorEventArgs> Error;

        public ScenarioSimulation(Scenario scenario)
        {
            executableSimulation = new ExecutableSimulation(scenario);
            executableSimulation.PropertyChanged += OnExecutableSimulationPropertyChanged;
            executableSimulation.BeforeSimulationProgress += (sender, e) => BeforeProgress?.Invoke(this, e);
            executableSimulation.SimulationProgressChanged += (sender, e) => ProgressChanged?.Invoke(this, e);
            executableSimulation.SimulationCompleted += (sender, e) => Completed?.Invoke(this, e);
            executableSimulation.OutputError += (sender, e) => Error?.Invoke(this, e);
        }

        public Scenario Scenario => executableSimulation.Scenario;

        public Simulation Simulation => executableSimulation.Simulation;

        public SimulationState SimulationState => executableSimulation.SimulationState;

        public GnssTime StartTime => executableSimulation.StartTime;

        public ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> VisibleSats => executableSimulation.VisibleSats;

        public int BufferLevel => executableSimulation.BufferLevel;

        public ConnectionStatus ConnectionStatus => executableSimulation.ConnectionStatus;

        public int BufferUnderrunCount
        {
            get => executableSimulation.BufferUnderrunCount;
            set => executableSimulation.BufferUnderrunCount = value;
        }

        public SatCountLimitMode SatCountLimitMode
        {
            get => executableSimulation.SatCountLimitMode;
            set => executableSimulation.SatCountLimitMode = value;
        }

        public int AutomaticSatCountLimit
        {
            get => executableSimulation.AutomaticSatCountLimit;
            set => executableSimulation.AutomaticSatCountLimit = value;
        }

        public int GpsSatCountLimit
        {
            get => executableSimulation.GpsSatCountLimit;
            set => executableSimulation.GpsSatCountLimit = value;
        }

        public int GalileoSatCountLimit
        {
            get => executableSimulation.GalileoSatCountLimit;
            set => executableSimulation.GalileoSatCountLimit = value;
        }

        public int GlonassSatCountLimit
        {
            get => executableSimulation.GlonassSatCountLimit;
            set => executableSimulation.GlonassSatCountLimit = value;
        }

        public int BeiDouSatCountLimit
        {
            get => executableSimulation.BeiDouSatCountLimit;
            set => executableSimulation.BeiDouSatCountLimit = value;
        }

        public int NavicSatCountLimit
        {
            get => executableSimulation.NavicSatCountLimit;
            set => executableSimulation.NavicSatCountLimit = value;
        }

        public int SbasSatCountLimit
        {
            get => executableSimulation.SbasSatCountLimit;
            set => executableSimulation.SbasSatCountLimit = value;
        }

        /// <summary>
        /// Makes the simulation of the scenario for the output (trajectory, output, constellations); false
        /// with the message key when it can't be made.
        /// </summary>
        public bool InitialiseSimulation(BaseOutput output, out string errorMessage) => CreateSimulation(output, out errorMessage);

        /// <summary>The same for the file outputs, which walk the simulation's trajectory themselves.</summary>
        public bool VerifyScenario(BaseOutput output, out string errorMessage) => CreateSimulation(output, out errorMessage);

        /// <summary>The same for the NMEA outputs.</summary>
        public bool IsDataValid(BaseOutput output, out string errorMessage) => CreateSimulation(output, out errorMessage);

        /// <summary>Starts the simulation made by InitialiseSimulation.</summary>
        public void StartSimulation() => executableSimulation.Simulation?.Start();

        public void PauseSimulation() => executableSimulation.Pause();

        public void ResumeSimulation() => executableSimulation.Resume();

        public void StopSimulation() => executableSimulation.Cancel();

        /// <summary>Drops the simulation (cancelled and disposed by ExecutableSimulation).</summary>
        public void ClearSimulationObject() => executableSimulation.Simulation = null;

        /// <summary>Closes the files of the simulation's output and drops the simulation.</summary>
        public void CloseFileStreams()
        {
            Output output = executableSimulation.Simulation?.SimulationParameters.Output;
            ClearSimulationObject();
            output?.Dispose();
        }

        private bool CreateSimulation(BaseOutput output, out string errorMessage)
        {
            bool created = executableSimulation.StartSimulation(output, out errorMessage);
            return created && executableSimulation.Simulation != null;
        }

        private void OnExecutableSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        protected override void DisposeModel()
        {
            executableSimulation.PropertyChanged -= OnExecutableSimulationPropertyChanged;
            executableSimulation.Dispose();
            base.DisposeModel();
        }
    }
}
