/*
 * Writes a simulated trajectory as NMEA text to the scenario's output file. Start checks the
 * scenario through Initialise, then runs one background task that walks the trajectory one sample
 * at a time. At each step it builds a GGA line, then an RMC line and a VTG line if those are
 * enabled. The whole text is written to disk in one call once the walk ends. Pause and Stop cancel
 * the shared token source, which ends the walk before anything is written, and Resume runs Start
 * again.
 */
using Newtonsoft.Json;

using Melmevo.Geodetics;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;

using System.Text;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents a file output that generates and writes NMEA sentences to a file.
    /// </summary>
    /// <remarks>This class provides functionality to output NMEA sentences (e.g., GGA, RMC, VTG) to a
    /// specified file, based on the provided parameters. It supports starting, pausing, resuming, and stopping
    /// the output process. Progress updates and completion events are raised during the output process, allowing
    /// for monitoring and handling of the output lifecycle.</remarks>
    public class NMEAFileOutput : BaseOutput<NMEAFileOutputParameters>, IFileOutput
    {
        /// <summary>
        /// Both flags are copied from the parameters once, in the constructor, so changing the
        /// parameters later does not affect this instance.
        /// </summary>
        private readonly bool outputVTGInNMEA;
        private readonly bool outputRMCInNMEA;

        /// <summary>
        /// Created again on every Start; UpdateOutputProgress reads its elapsed and remaining time.
        /// </summary>
        private ProgressEstimator progressEstimator;
        private SimulationState simulationState;
        /// <summary>
        /// Replaced on every Initialise; Pause, Stop and DisposeModel cancel it to end the
        /// background walk.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public NMEAFileOutput(NMEAFileOutputParameters parameters)
            : base(parameters)
        {
            this.outputVTGInNMEA = parameters.OutputVTGInNMEA;
            this.outputRMCInNMEA = parameters.OutputRMCInNMEA;

            this.UpdateSimulationState(SimulationState.ReadyToStart);
        }

        /// <inheritdoc/>
        public override SimulationState SimulationState => this.simulationState;

        /// <inheritdoc/>
        public string OutputFilePath => this.ScenarioSimulation?.Scenario.OutputFilePath ?? string.Empty;

        /// <inheritdoc/>
        public bool OutputVTGInNMEA => this.outputVTGInNMEA;

        /// <inheritdoc/>
        public bool OutputRMCInNMEA => this.outputRMCInNMEA;

        /// <inheritdoc/>
        public override bool Initialise()
        {
            // A cancelled token source cannot be reused, so each Initialise disposes the previous
            // source and creates a fresh one before the new run.
            this.tokenSource?.Dispose();
            this.tokenSource = new CancellationTokenSource();
            this.UpdateSimulationState(SimulationState.Initialising);

            string error;
            if (this.ScenarioSimulation != null)
            {
                if (this.ScenarioSimulation.IsDataValid(this, out error))
                {
                    // Valid data with no trajectory returns false without raising an error event.
                    return this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory != null;
                }

                if (string.IsNullOrEmpty(error))
                {
                    error = "Unknown error";
                }
            }
            else
            {
                error = "Unknown error";
            }

            this.OnOutputError(this, new OutputErrorEventArgs(error));
            return false;
        }

        /// <inheritdoc/>
        public override void Start()
        {
            // The second check repeats the trajectory test so that the dereference chain on the
            // next lines cannot reach a null trajectory.
            if (!this.Initialise() ||
                this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory == null)
            {
                return;
            }

            this.progressEstimator = new ProgressEstimator();
            // OutputToFile only queues the work and returns at once, so OnOutputStarted may be
            // raised after generation has already begun.
            this.OutputToFile(this.ScenarioSimulation.Simulation.SimulationParameters.Trajectory);
            this.OnOutputStarted(new OutputStartedEventArgs(null));
        }

        /// <inheritdoc/>
        public override void Pause()
        {
            this.UpdateSimulationState(SimulationState.Paused);
            this.tokenSource.Cancel();
            this.UpdateSimulationState(SimulationState.Paused);
        }

        /// <inheritdoc/>
        public override void Resume()
        {
            this.UpdateSimulationState(SimulationState.Running);
            // Start builds a new token source and walks from the trajectory's first sample, so
            // output restarts from the beginning rather than from where Pause stopped.
            this.Start();
        }

        /// <inheritdoc/>
        public override void Stop()
        {
            this.UpdateSimulationState(SimulationState.Stopping);
            this.tokenSource.Cancel();
            this.ScenarioSimulation?.CloseFileStreams();
            this.OnOutputCompleted(this, new OutputCompletedEventArgs(ClosingReason.FileClosed, this.OutputFilePath));
            this.UpdateSimulationState(SimulationState.Stopped);
        }

        private void OutputToFile(Trajectory trajectory)
        {
            CancellationToken token = this.tokenSource.Token;
            // Because the token is also passed to Task.Run, a cancellation that arrives before the
            // task is scheduled stops it from running at all.
            Task.Run(() =>
            {
                bool isSavingSuccessful = true;
                StringBuilder outputBuilder = new StringBuilder();

                this.UpdateSimulationState(SimulationState.Running);
                GnssTime time = trajectory.Interval.Start;
                // The end time is inclusive, so with start 0 s, end 10 s and a 1 s span the loop
                // runs 11 times.
                while (time <= trajectory.Interval.End)
                {

                    // The sample index is the elapsed time divided by the span, truncated to an
                    // integer; for example, 2.5 s after start with a 0.5 s span gives index 5.
                    outputBuilder.AppendLine(trajectory.GetGGALine(
                        timeStepIndex: (int)((time - trajectory.Interval.Start) / trajectory.SampleSpan),
                        leapSeconds: LeapSecondsHelper.GetLeapSeconds(),
                        gravitationalModel: this.OutputParameters.GravitationalModel,
                        elevationCutOffDegrees: this.OutputParameters.ElevationCutOff,
                        numberOfSatellitesInGGAOutput: this.OutputParameters.NumberOfSatellitesInGGAOutput));

                    if (this.OutputRMCInNMEA)
                    {
                        outputBuilder.AppendLine(trajectory.GetRMCLine(
                            timeStepIndex: (int)((time - trajectory.Interval.Start) / trajectory.SampleSpan),
                            leapSeconds: LeapSecondsHelper.GetLeapSeconds(),
                            gravitationalModel: this.OutputParameters.GravitationalModel,
                            elevationCutOffDegrees: this.OutputParameters.ElevationCutOff,
                            numberOfSatellitesInGGAOutput: this.OutputParameters.NumberOfSatellitesInGGAOutput,
                            numberOfSatellitesInRMCOutput: this.OutputParameters.NumberOfSatellitesInRMCOutput));
                    }

                    if (this.OutputVTGInNMEA)
                    {
                        outputBuilder.AppendLine(trajectory.GetVTGLine(
                            timeStepIndex: (int)((time - trajectory.Interval.Start) / trajectory.SampleSpan),
                            gravitationalModel: this.OutputParameters.GravitationalModel,
                            elevationCutOffDegrees: this.OutputParameters.ElevationCutOff,
                            numberOfSatellitesInGGAOutput: this.OutputParameters.NumberOfSatellitesInGGAOutput));
                    }

                    time += trajectory.SampleSpan;

                    // The check comes after the step is appended, so at most one extra step is
                    // built. On cancel the task returns without writing the file and without
                    // raising a completed event.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // Progress is reported with time already advanced, that is, the time of the
                    // next sample.
                    this.UpdateOutputProgress(time);
                }

                // AppendLine always adds a newline, so the builder is empty only when the loop
                // never ran, which happens when the interval start is after its end.
                if (outputBuilder.Length == 0)
                {
                    isSavingSuccessful = false;
                }

                if (isSavingSuccessful)
                {
                    try
                    {
                        File.WriteAllText(this.OutputFilePath, outputBuilder.ToString());
                    }
                    catch (Exception ex)
                    {
                        isSavingSuccessful = false;
                        this.OnOutputError(this, new OutputErrorEventArgs(ex.Message));
                    }
                }

                this.UpdateOutputProgress(time);
                // Both an empty result and a failed write are reported as Cancelled, and the state
                // then becomes Error.
                this.OnOutputCompleted(this, new OutputCompletedEventArgs(isSavingSuccessful ? ClosingReason.Success : ClosingReason.Cancelled, this.OutputFilePath));
                this.UpdateSimulationState(isSavingSuccessful ? SimulationState.Stopped : SimulationState.Error);
            }, token);
        }

        private void UpdateSimulationState(SimulationState simulationState)
        {
            this.simulationState = simulationState;
            // Change notifications go to the three command properties, not to SimulationState.
            this.OnPropertyChanged(nameof(this.StartCommand), recordChangedOnly: false);
            this.OnPropertyChanged(nameof(this.PauseCommand), recordChangedOnly: false);
            this.OnPropertyChanged(nameof(this.StopCommand), recordChangedOnly: false);
        }

        private void UpdateOutputProgress(GnssTime currentTime)
        {
            if (this.ScenarioSimulation?.Simulation == null)
            {
                return;
            }

            GnssTimeSpan epochDuration = currentTime - this.ScenarioSimulation.Simulation.SimulationParameters.Interval.Start;
            // Progress is measured against the simulation interval; for example, 150 s into a 600
            // s interval gives 0.25.
            double progress = epochDuration.Seconds / this.ScenarioSimulation.Simulation.SimulationParameters.Interval.Width.Seconds;
            this.OnOutputProgressChanged(this, new OutputProgressChangedEventArgs(progress, currentTime, epochDuration, this.progressEstimator.ElapsedTime, this.progressEstimator.TimeLeft, false));
        }

        protected override void DisposeModel()
        {
            // The source is cancelled before it is disposed so that a running walk sees the
            // request and stops.
            this.tokenSource?.Cancel();
            this.tokenSource?.Dispose();
            this.ScenarioSimulation?.Dispose();

            base.DisposeModel();
        }
    }
}
