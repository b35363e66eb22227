/*
 * Streams NMEA sentences to a serial port in real time, one trajectory sample per timer tick.
 * Start checks the scenario, opens and flushes the port, then calls Reset and Resume. Reset builds
 * the trajectory and a new AsyncTimer and rewinds outputTime. Resume starts the timer, whose
 * callback runs Update. Update writes GGA, then VTG and RMC if enabled, reports progress and
 * advances outputTime. At the end of the trajectory it either pauses or, with Repeat, starts over.
 * A ChannelPlan change on the parameters rebuilds the trajectory.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Text;

using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents a serial output for NMEA sentences, managing the state and lifecycle of the output process.
    /// </summary>
    /// <remarks>This class provides methods to initialise, start, pause, resume, and stop the output of NMEA
    /// sentences to a serial port. It also raises events to notify about errors, progress, and the start or completion of
    /// the output process. Ensure to handle these events appropriately to manage the output as needed.</remarks>
    public class NMEASerialOutput : BaseOutput<NMEASerialOutputParameters>
    {
        private SimulationState simulationState;
        /// <summary>
        /// A kinematic trajectory here is built and owned by this instance and disposed by it; any
        /// other trajectory is the simulation's own and is only referenced.
        /// </summary>
        private Trajectory trajectory;
        private bool running;
        /// <summary>
        /// Assigned only in Reset, and only when a trajectory exists, so Pause and Resume depend on
        /// Reset having run first.
        /// </summary>
        private AsyncTimer asyncTimer;
        /// <summary>
        /// Time of the next sample to send; it advances by one output period per Update and is
        /// rewound to the trajectory start by Reset.
        /// </summary>
        private GnssTime outputTime;
        private string previousOutput;

        public NMEASerialOutput(NMEASerialOutputParameters parameters)
            : base(parameters)
        {
            // The handler is removed again in DisposeModel.
            parameters.PropertyChanged += this.Parameters_PropertyChanged;
        }

        /// <inheritdoc/>
        public override bool IsLiveOutput => true;

        /// <inheritdoc/>
        public override SimulationState SimulationState => this.simulationState;

        /// <summary>
        /// Gets or sets whether the output is running.
        /// </summary>
        public bool Running
        {
            get => this.running;
            set
            {
                // An equal value returns early, so no redundant change notification is raised.
                if (this.running == value)
                {
                    return;
                }

                this.running = value;
                this.OnPropertyChanged(nameof(this.Running), recordChangedOnly: false);
            }
        }

        /// <summary>
        /// Gets the previous output, if any
        /// </summary>
        public string PreviousOutput
        {
            get => this.previousOutput;
            set
            {
                if (this.previousOutput == value)
                {
                    return;
                }

                this.previousOutput = value;
                this.OnPropertyChanged(nameof(this.PreviousOutput), recordChangedOnly: false);
            }
        }

        /// <summary>
        /// Initialise the NMEASerailOutput model, and the underlying <see cref="BaseScenarioSimulation"/>, and
        /// prepares for a call to the <see cref="Start"/> method.
        /// </summary>
        /// <returns>A boolean representing the success of the call. </returns>
        public override bool Initialise()
        {
            this.UpdateSimulationState(SimulationState.Initialising);

            string error;
            if (this.ScenarioSimulation != null)
            {
                if (this.ScenarioSimulation.IsDataValid(this, out error))
                {
                    return this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory != null;
                }

                // The state is set to Error only when no message came back. With a non-empty
                // message the state stays Initialising while the error event is raised.
                if (string.IsNullOrEmpty(error))
                {
                    this.UpdateSimulationState(SimulationState.Error);
                    error = Language.Default.EditableScenario_ERROR_UnknownError;
                }
            }
            else
            {
                this.UpdateSimulationState(SimulationState.Error);
                error = Language.Default.EditableScenario_ERROR_UnknownError;
            }

            this.OnOutputError(this, new OutputErrorEventArgs(error));
            return false;
        }

        /// <inheritdoc/>
        public override void Start()
        {
            string errorMessage = null;
            if (this.Initialise())
            {
                if (this.OutputParameters.SerialPort == null)
                {
                    this.UpdateSimulationState(SimulationState.Error);
                    errorMessage = Language.Default.LabSatOutput_ERROR_NoSerialPortSelected;
                }
                else
                {
                    try
                    {
                        // Both buffers are discarded right after opening so that stale bytes from
                        // earlier use are neither read nor sent.
                        this.OutputParameters.SerialPort.Open();
                        this.OutputParameters.SerialPort.DiscardInBuffer();
                        this.OutputParameters.SerialPort.DiscardOutBuffer();
                    }
                    catch
                    {
                        this.UpdateSimulationState(SimulationState.Error);
                        errorMessage = Language.Default.LabSatOutput_ERROR_NoSerialPortSelected;
                    }

                    // An exception from Open is swallowed above; this IsOpen test is what actually
                    // decides whether the start failed.
                    if (!this.OutputParameters.SerialPort.IsOpen)
                    {
                        this.UpdateSimulationState(SimulationState.Error);
                        errorMessage = Language.Default.LabSatOutput_ERROR_NoSerialPortSelected;
                    }
                    else
                    {
                        this.UpdateSimulationState(SimulationState.Running);
                        // Reset must run before Resume, because Resume starts the timer that Reset
                        // creates.
                        this.Reset();
                        this.Resume();
                    }
                }
            }
            else
            {
                this.UpdateSimulationState(SimulationState.Error);
                errorMessage = Language.Default.SerialOutput_ERROR_CouldNotInitialise;
            }

            // This event is raised on every path; the message is null only when the port opened
            // and output began.
            this.OnOutputStarted(new OutputStartedEventArgs(errorMessage));
        }

        /// <inheritdoc/>
        public override void Pause()
        {
            this.Running = false;
            this.asyncTimer.Stop();
        }

        /// <inheritdoc/>
        public override void Resume()
        {
            this.Running = true;
            // The timer period is the sample rate divided by the output rate and the speed; for
            // example, 1000 / 5 / 2 gives 100.
            this.asyncTimer.Start(this.OutputParameters.OutputSampleRateMs / this.OutputParameters.OutputRateHz / this.OutputParameters.OutputSpeed);
        }

        /// <inheritdoc/>
        public override void Stop()
        {
            this.asyncTimer?.Stop();
            if (this.OutputParameters.SerialPort != null)
            {
                // The port is closed and disposed here, so a later Start has to reopen it through
                // the parameters.
                this.OutputParameters.SerialPort.Close();
                this.OutputParameters.SerialPort.Dispose();
                GC.SuppressFinalize(this.OutputParameters.SerialPort);
            }

            this.UpdateSimulationState(SimulationState.Stopped);
            // Stop always reports Success with no file path, whether it was called by the user, by
            // Update when no port is set, or by DisposeModel.
            this.OnOutputCompleted(this, new OutputCompletedEventArgs(ClosingReason.Success, null));
            this.ScenarioSimulation?.CloseFileStreams();
        }

        /// <summary>
        /// Resets the output to the start of the trajectory.
        /// </summary>
        public void Reset()
        {
            // The running flag is saved before it is cleared so that a reset in mid-stream resumes
            // automatically, while a paused output stays paused.
            bool wasRunning = this.Running;
            this.Running = false;
            this.asyncTimer?.Stop();

            this.CreateTrajectory();

            if (this.trajectory != null)
            {
                this.outputTime = this.trajectory.Interval.Start;
                this.asyncTimer = new AsyncTimer(this.AsyncTimerCallback);
                // The first progress report shows zero elapsed time and the whole interval width
                // as remaining time.
                this.OnOutputProgressChanged(this, new OutputProgressChangedEventArgs(0, this.outputTime, GnssTimeSpan.Zero, TimeSpan.Zero, this.trajectory.Interval.Width.TimeSpan, true));
            }

            if (wasRunning)
            {
                this.Resume();
            }
        }

        private void CreateTrajectory()
        {
            Trajectory trajectory = this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory;
            // A kinematic trajectory is rebuilt from the route at OutputRateHz, so its sampling
            // matches the serial output rate; the copy this instance built earlier is disposed
            // first.
            if (trajectory is KinematicTracjectory kty)
            {
                this.trajectory?.Dispose();
                this.trajectory = new KinematicTracjectory(this.ScenarioSimulation.StartTime, kty.Route, this.OutputParameters.OutputRateHz);
            }
            else
            {
                this.trajectory = trajectory;
            }
        }

        /// <summary>
        /// Send an update to the serial port.
        /// </summary>
        /// <param name="trajectory">The trajectory to be output.</param>
        private void Update(Trajectory trajectory)
        {
            if (this.OutputParameters.SerialPort == null)
            {
                this.Stop();
                return;
            }

            // At the end, without Repeat, Pause clears Running, so Reset does not restart the
            // timer. With Repeat, Running is still true, so Reset resumes and this same call goes
            // on to send the first sample of the new trajectory.
            if (this.outputTime > trajectory.Interval.End)
            {
                if (!this.OutputParameters.Repeat)
                {
                    this.Pause();
                }

                this.Reset();
                trajectory = this.trajectory;
            }

            // One output period; for example, 1000 ms divided by 5 Hz gives 200 ms.
            GnssTimeSpan rate = new GnssTimeSpan(TimeSpan.FromMilliseconds(this.OutputParameters.OutputSampleRateMs / this.OutputParameters.OutputRateHz));
            // Sample index from elapsed time; for example, 1.4 s after start with a 200 ms period
            // gives 7. It is passed by reference to each line builder.
            int timeStep = (int)((this.outputTime - trajectory.Interval.Start) / rate);

            StringBuilder currentOutput = new StringBuilder();
            // Over the port the order is GGA, VTG, RMC, each followed by Environment.NewLine, and
            // a line that comes back empty is skipped.
            string ggaLine = trajectory.GetGGALine(ref timeStep, LeapSecondsHelper.GetLeapSeconds(), this.OutputParameters.GravitationalModel, this.OutputParameters.ElevationCutOff, this.OutputParameters.NumberOfSatellitesInGGAOutput);
            if (!string.IsNullOrEmpty(ggaLine))
            {
                this.OutputParameters.SerialPort.Write(ggaLine);
                this.OutputParameters.SerialPort.Write(Environment.NewLine);
                currentOutput.AppendLine(ggaLine);
            }

            if (this.OutputParameters.OutputVTGInNMEA)
            {
                string vtgLine = trajectory.GetVTGLine(ref timeStep, this.OutputParameters.GravitationalModel, this.OutputParameters.ElevationCutOff, this.OutputParameters.NumberOfSatellitesInGGAOutput);
                if (!string.IsNullOrEmpty(vtgLine))
                {
                    this.OutputParameters.SerialPort.Write(vtgLine);
                    this.OutputParameters.SerialPort.Write(Environment.NewLine);
                    currentOutput.Append(vtgLine);
                }
            }

            if (this.OutputParameters.OutputRMCInNMEA)
            {
                string rmcLine = trajectory.GetRMCLine(ref timeStep, LeapSecondsHelper.GetLeapSeconds(), this.OutputParameters.GravitationalModel, this.OutputParameters.ElevationCutOff, this.OutputParameters.NumberOfSatellitesInGGAOutput, this.OutputParameters.NumberOfSatellitesInRMCOutput);
                if (!string.IsNullOrEmpty(rmcLine))
                {
                    this.OutputParameters.SerialPort.Write(rmcLine);
                    this.OutputParameters.SerialPort.Write(Environment.NewLine);
                    currentOutput.Append(rmcLine);
                }
            }

            // Trim removes the trailing newline added after the GGA line before the text is
            // published.
            this.PreviousOutput = currentOutput.ToString().Trim();

            // Reports the fraction of the interval elapsed, plus the elapsed and remaining time
            // derived from outputTime.
            this.OnOutputProgressChanged(this, new OutputProgressChangedEventArgs((this.outputTime - trajectory.Interval.Start) / trajectory.Interval.Width, this.outputTime, this.outputTime - trajectory.Interval.Start, (this.outputTime - trajectory.Interval.Start).TimeSpan, (trajectory.Interval.End - this.outputTime).TimeSpan, false));
            // outputTime is advanced only after the progress report, so the report describes the
            // sample just sent.
            this.outputTime = this.outputTime + rate;
        }

        /// <summary>
        /// Update the model state and notifies observers of the state change.
        /// </summary>
        /// <param name="simulationState">The new model state.</param>
        private void UpdateSimulationState(SimulationState simulationState)
        {
            this.simulationState = simulationState;
            this.OnPropertyChanged(nameof(this.SimulationState), recordChangedOnly: false);
        }

        /// <summary>
        /// The event handler for a <see cref="PropertyChanged"/> event thrown from the output parameters.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Information encapsulating the event.</param>
        private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A channel plan change rebuilds the trajectory but leaves outputTime and the timer
            // unchanged.
            if (e.PropertyName == nameof(this.OutputParameters.ChannelPlan))
            {
                this.CreateTrajectory();
            }
        }

        protected override void DisposeModel()
        {
            // Stop runs first so that the timer and the port are shut down before the handler is
            // removed and the simulation is disposed.
            this.Stop();

            this.OutputParameters.PropertyChanged -= this.Parameters_PropertyChanged;
            this.ScenarioSimulation.Dispose();
            // Only a kinematic trajectory is disposed, because only that kind is created by this
            // instance.
            if (this.trajectory is KinematicTracjectory)
            {
                this.trajectory?.Dispose();
            }

            base.DisposeModel();
        }

        /// <summary>
        /// Sends the next update to the serial port.
        /// </summary>
        private void AsyncTimerCallback()
        {
            // The field is read on every tick, so a trajectory replaced by Reset or
            // CreateTrajectory takes effect on the next tick.
            this.Update(this.trajectory);
        }
    }
}
