using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.SatGen;
using Melmevo.Utilities;
using System.IO;
using System.ComponentModel;
using System.IO.Ports;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    public partial class OutputService : BaseSatGenService
    {
        #region Fields

        private readonly AlmanacService almanacService;
        private readonly TrajectoryService trajectoryService;
        private bool isQueuePlaying = false;
        private BaseOutput activeOutput;
        private SerialPort outputPort;

        #endregion

        #region Instantiation

        public OutputService(SimulationModel simulationModel, AlmanacService almanacService, TrajectoryService trajectoryService)
            : base(simulationModel)
        {
            this.almanacService = almanacService;
            this.trajectoryService = trajectoryService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets all outputs in the queue.
        /// </summary>
        public ObservableRangeCollection<BaseOutput> OutputQueue
        {
            get
            {
                return SimulationModel.OutputQueue;
            }
        }

        /// <summary>
        /// Gets the output that is currently active.
        /// </summary>
        public BaseOutput ActiveOutput
        {
            get
            {
                return activeOutput;
            }
            set
            {
                // Assigning the same output again returns early, so its handlers are not attached
                // twice and it is not disposed while still active.
                if (activeOutput == value)
                    return;

                //remove handlers from current output
                if (activeOutput != null)
                {
                    activeOutput.Started -= new EventHandler<OutputStartedEventArgs>(OnOutputStarted);
                    activeOutput.PropertyChanged -= new PropertyChangedEventHandler(OnOutputPropertyChanged);
                    activeOutput.BeforeProgress -= new EventHandler<OutputBeforeProgressEventArgs>(OnOutputBeforeProgress);
                    activeOutput.ProgressChanged -= new EventHandler<OutputProgressChangedEventArgs>(OnOutputProgressChanged);
                    activeOutput.Completed -= new EventHandler<OutputCompletedEventArgs>(OnOutputCompleted);
                    activeOutput.Error -= new EventHandler<OutputErrorEventArgs>(OnOutputError);

                    // The outgoing output is always disposed when it is replaced or cleared. Any
                    // code that still holds a reference to it, such as the queue, must not restart
                    // it.
                    activeOutput.Dispose();
                }

                //update variable
                activeOutput = value;
                // The change is raised after the handlers are detached from the old output but
                // before they are attached to the new one.
                OnPropertyChanged(nameof(ActiveOutput), false);
                OnPropertyChanged(nameof(IsOutputting), false);

                //add handlers to current output
                if (activeOutput != null)
                {
                    activeOutput.Started += new EventHandler<OutputStartedEventArgs>(OnOutputStarted);
                    activeOutput.PropertyChanged += new PropertyChangedEventHandler(OnOutputPropertyChanged);
                    activeOutput.BeforeProgress += new EventHandler<OutputBeforeProgressEventArgs>(OnOutputBeforeProgress);
                    activeOutput.ProgressChanged += new EventHandler<OutputProgressChangedEventArgs>(OnOutputProgressChanged);
                    activeOutput.Completed += new EventHandler<OutputCompletedEventArgs>(OnOutputCompleted);
                    activeOutput.Error += new EventHandler<OutputErrorEventArgs>(OnOutputError);
                }
            }
        }

        public SerialPort OutputPort
        {
            get
            {
                return outputPort;
            }
            set
            {
                outputPort = value;
                OnPropertyChanged(nameof(OutputPort), false);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that occurs when an output item is queued.
        /// </summary>
        public event EventHandler<OutputQueuedEventArgs> OutputQueued;

        /// <summary>
        /// Event that occurs when an output has been started.
        /// </summary>
        public event EventHandler<OutputStartedEventArgs> OutputStarted;

        /// <summary>
        /// Event that occurs before progress of an output is updated.
        /// </summary>
        public event EventHandler<OutputBeforeProgressEventArgs> OutputBeforeProgress;

        /// <summary>
        /// Event that occurs when progress of an output is updated.
        /// </summary>
        public event EventHandler<OutputProgressChangedEventArgs> OutputProgressChanged;

        /// <summary>
        /// Event that occurs when the property of an output has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> OutputPropertyChanged;

        /// <summary>
        /// Event that occurs when an output has completed.
        /// </summary>
        public event EventHandler<OutputCompletedEventArgs> OutputCompleted;

        /// <summary>
        /// Event that occurs when an error occurs while running an output.
        /// </summary>
        public event EventHandler<OutputErrorEventArgs> OutputError;

        #endregion

        #region Methods

        /// <summary>
        /// Checks if a scenario could be added to the queue.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <returns><c>True</c> if the scenario can be added.</returns>
        public bool CanAddToQueue(Scenario scenario)
        {
            // Only modes ordered before Repeat in the OutputMode enum can be queued, so Repeat and
            // any later mode always run directly and are never queued.
            return scenario.OutputMode < OutputMode.Repeat;
        }

        public bool CanPlayPauseInQueue(BaseOutput queuedOutput)
        {
            if (queuedOutput != null)
            {
                if (ActiveOutput == null || ActiveOutput == queuedOutput)
                {
                    //allow play/pause for an output if it hasn't completed
                    if (queuedOutput.SimulationState < SimulationState.Completed)
                        return true;
                    else
                        return false;
                }

                return false;
            }
            else
            {
                var outputs = OutputQueue.Select(output => output.SimulationState).ToArray();

                //if there are any outputs that have not been completed start the queue from this point
                if (outputs.Any(ss => ss < SimulationState.Completed))
                    return true;

                return false;
            }
        }

        public void PlayPauseInQueue(BaseOutput queuedOutput)
        {
            //validate parameters
            if (!CanPlayPauseInQueue(queuedOutput))
                return;

            if (queuedOutput != null)
            {
                var startFromIndex = this.OutputQueue.IndexOf(x => x == queuedOutput);
                var firstIncompleteIndex = OutputQueue.IndexOf(x => x.SimulationState < SimulationState.Completed);

                //if the queue had any outputs that have finished, move this output to the first incomplete index
                if (firstIncompleteIndex >= 0 && firstIncompleteIndex < startFromIndex)
                {
                    var move = OutputQueue[startFromIndex];
                    OutputQueue.RemoveAt(startFromIndex);
                    OutputQueue.Insert(firstIncompleteIndex, move);
                }

                //set this output as the active output, begin simulation
                ActiveOutput = queuedOutput;
                switch (queuedOutput.SimulationState)
                {
                    case SimulationState.New:
                        queuedOutput.Start();
                        break;
                    case SimulationState.Starting:
                    case SimulationState.Running:
                        queuedOutput.Pause();
                        break;
                    case SimulationState.Paused:
                        queuedOutput.Resume();
                        break;
                    case SimulationState.Error:
                        {
                            queuedOutput.Start();
                            break;
                        }
                }
            }
            else //if nothing is started in the queue, begin queue and use default behaviours
            {
                // The flag is set before the state switch so that the OnOutputCompleted handler
                // carries on to the next output.
                isQueuePlaying = true;

                //try to identify an active output
                queuedOutput = ActiveOutput;
                if (queuedOutput != null)
                {
                    switch (queuedOutput.SimulationState)
                    {
                        case SimulationState.New:
                            queuedOutput.Start();
                            break;
                        case SimulationState.Starting:
                        case SimulationState.Running:
                            queuedOutput.Pause();
                            break;
                        case SimulationState.Paused:
                            queuedOutput.Resume();
                            break;
                        case SimulationState.Error:
                            {
                                queuedOutput.Start();
                                break;
                            }
                    }

                    //done
                    return;
                }

                //if an active output could not be determined, try to find the first incomplete output to start from
                queuedOutput = OutputQueue.FirstOrDefault(ss => ss.SimulationState < SimulationState.Starting);
                if (queuedOutput != null)
                {
                    ActiveOutput = queuedOutput;
                    queuedOutput.Start();
                }
            }
        }

        public bool CanRemoveFromQueue(BaseOutput queuedOutput)
        {
            if (queuedOutput != null)
            {
                var simulationState = queuedOutput.SimulationState;

                // Outputs from Starting through Completing are in flight and cannot be removed,
                // while New, Error, Completed and later states can be.
                return !(simulationState >= SimulationState.Starting && simulationState <= SimulationState.Completing);
            }
            else
            {
                if (OutputQueue.Any())
                    return OutputQueue.All(ss => ss.SimulationState < SimulationState.Starting);
                else
                    return false;
            }
        }

        /// <summary>
        /// Removes the specified queued output.
        /// </summary>
        /// <param name="queuedOutput">The output to remove.</param>
        public void RemoveFromQueue(BaseOutput queuedOutput)
        {
            if (!CanRemoveFromQueue(queuedOutput))
                return;

            //if a specific output is being referenced, remove only that item from the queue
            if (queuedOutput != null)
            {
                //if the output has not been completed, confirm that it should be removed
                if (queuedOutput.SimulationState < SimulationState.Completed && ViewModelLocator.Messenger.ShowConfirmation(ViewModelLocator.Localisation.GetString("Queue_Confirm_Remove")) != MessageResult.Yes)
                    return;

                //remove from queue
                OutputQueue.Remove(queuedOutput);
            }
            else //if no specific output is being referenced, prefer options to clear the queue entirely
            {
                //if any outputs have not been completed, confirm that it should be removed
                if (OutputQueue.Any(ss => ss.SimulationState < SimulationState.Completed) && ViewModelLocator.Messenger.ShowConfirmation(ViewModelLocator.Localisation.GetString("Queue_Confirm_ClearQueue")) != MessageResult.Yes)
                    return;

                //no need for further validation, clear the queue and disable default behaviours for play/pause in the queue
                OutputQueue.Clear();
                // Queue play is turned off so that a later completion event does not look for a
                // next output in the now empty queue.
                isQueuePlaying = false;
            }
        }

        public bool CanRemoveFinishedFromQueue()
        {
            return OutputQueue.Any(ss => ss.SimulationState >= SimulationState.Completed);
        }

        public void RemovedFinishedFromQueue()
        {
            if (!CanRemoveFinishedFromQueue())
                return;

            // The matches are copied into an array first, because removing items while enumerating
            // the live collection would throw.
            var completedOutputs = OutputQueue.Where(ss => ss.SimulationState >= SimulationState.Completed).ToArray();
            for (var i = 0; i < completedOutputs.Length; i++)
            {
                var move = completedOutputs[i];
                OutputQueue.Remove(move);
            }
        }

        /// <summary>
        /// Checks whether a new output can be started.
        /// </summary>
        public bool CanStartOutput()
        {
            var output = ActiveOutput;
            if (output == null)
                return true;

            // A new output can only start when the active output is not active. The inactive one
            // is then replaced, which disposes it.
            return !output.IsActive;
        }

        /// <summary>
        /// Starts an output using the scenario and output parameters.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <param name="outputParameters">The output parameters.</param>
        public void StartOutput(Scenario scenario, OutputParameters outputParameters)
        {
            if (!CanStartOutput())
                return;

            BaseOutput output;

            //determine whether an output can be added to the queue
            if (CanAddToQueue(scenario))
            {
                // A queued output is started directly here as well. Setting isQueuePlaying makes
                // the outputs after it run once it completes.
                AddToQueue(scenario, outputParameters, out output, true);
                isQueuePlaying = true;
            }
            else //start output directly and upload usage metrics
            {
                output = CreateOutput(scenario, outputParameters);
                // Metrics are only logged for outputs that run directly. Outputs that go through
                // the queue are not logged here.
                ViewModelLocator.Metrics.Log();
            }

            //start simulation
            if (output != null)
            {
                ActiveOutput = output;
                // ActiveOutput is read back through the property so that the output being started
                // is the one that now has the handlers attached.
                ActiveOutput?.Start();
            }
        }

        public bool CanStopOutput(BaseOutput queuedOutput)
        {
            if (queuedOutput != null)
            {
                // Only the active output can be stopped. Stopping any other queued output is
                // refused.
                if (queuedOutput == ActiveOutput)
                    return queuedOutput.CanBeStopped;
                else
                    return false;
            }
            else
            {
                return ActiveOutput?.CanBeStopped ?? false;
            }
        }

        /// <summary>
        /// Stops the specified output part-way through.
        /// </summary>
        /// <param name="queuedOutput">The output to be stopped.</param>
        public void StopOutput(BaseOutput queuedOutput)
        {
            if (!CanStopOutput(queuedOutput))
                return;

            if (queuedOutput != null)
            {
                queuedOutput.Stop();
            }
            else
            {
                ActiveOutput?.Stop();
                // Stopping with no specific output also ends queue play, so the completion of this
                // output does not start the next one. Stopping one specific output leaves queue
                // play running.
                isQueuePlaying = false;
            }
        }

        public OutputParameters GetOutputParameters(Scenario scenario)
        {
            // The plain parameters object is the fallback for any device or mode not listed.
            // CreateOutput then finds no matching case and throws NotSupportedException for it.
            OutputParameters result = new OutputParameters(scenario);
            switch (scenario.OutputDevice)
            {
                case OutputDevice.LabSatPro:
                case OutputDevice.LabSatPlus:
                    {
                        result = new LabSatOutputParameters(scenario);
                        break;
                    }
                case OutputDevice.LabSatRT:
                    {
                        result = new LabSatRealTimeOutputParameters(scenario);
                        break;
                    }
                case OutputDevice.LabSat4RT:
                    {
                        result = new LabSat4RealTimeOutputParameters(scenario);
                        break;
                    }
                case OutputDevice.NMEA:
                    {
                        switch (scenario.OutputMode)
                        {
                            case OutputMode.File:
                                {
                                    result = new NMEAFileOutputParameters(scenario);
                                    break;
                                }
                            case OutputMode.Serial:
                                {
                                    result = new NMEASerialOutputParameters(scenario);
                                    break;
                                }
                        }
                        break;
                    }
                case OutputDevice.KML:
                    {
                        result = new KMLFileOutputParameters(scenario);
                        break;
                    }
                case OutputDevice.CSV:
                    {
                        result = new CSVFileOutputParameters(scenario);
                        break;
                    }
                case OutputDevice.TunnelSat:
                    {
                        switch (scenario.OutputMode)
                        {
                            case OutputMode.File:
                                {
                                    result = new TunnelSatFileOutputParameters(scenario);
                                    break;
                                }
                            case OutputMode.RealTime:
                                {
                                    result = new TunnelSatOutputParameters(scenario);
                                    break;
                                }
                        }
                        break;
                    }
            }

            return result;
        }

        private BaseOutput CreateOutput(Scenario scenario, OutputParameters outputParameters)
        {
            // A new ScenarioSimulation is attached to the caller's parameters object before any
            // copy is made, so the copies made below are taken after it is set.
            outputParameters.ScenarioSimulation = new ScenarioSimulation(scenario);

            BaseOutput result = null;
            switch (scenario.OutputDevice)
            {
                case OutputDevice.LabSatPro:
                case OutputDevice.LabSatPlus:
                    {
                        if (outputParameters is LabSatOutputParameters labSatOutputParameters)
                        {
                            result = new LabSatFileOutput(labSatOutputParameters);
                        }
                        break;
                    }
                case OutputDevice.LabSatRT:
                    {
                        if (outputParameters is LabSatRealTimeOutputParameters labSatOutputParameters)
                        {
                            result = new LabSatRealTimeOutput(labSatOutputParameters);
                        }
                        break;
                    }
                case OutputDevice.LabSat4RT:
                    {
                        if (outputParameters is LabSat4RealTimeOutputParameters labSatOutputParameters)
                        {
                            result = new LabSatRealTimeOutput(labSatOutputParameters);
                        }
                        break;
                    }
                case OutputDevice.NMEA:
                    {
                        switch (scenario.OutputMode)
                        {
                            case OutputMode.File:
                                {
                                    if (outputParameters is NMEAFileOutputParameters nmeaOutputParameters)
                                    {
                                        // The file-based outputs receive a new parameters object
                                        // built from the given one instead of the caller's
                                        // instance. The serial, real-time and Repeat outputs use
                                        // the caller's instance as it is.
                                        nmeaOutputParameters = new NMEAFileOutputParameters(nmeaOutputParameters);
                                        result = new NMEAFileOutput(nmeaOutputParameters);
                                    }
                                    break;
                                }
                            case OutputMode.Serial:
                                {
                                    if (outputParameters is NMEASerialOutputParameters nmeaOutputParameters)
                                    {
                                        result = new NMEASerialOutput(nmeaOutputParameters);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                case OutputDevice.KML:
                    {
                        if (outputParameters is KMLFileOutputParameters kmlFileOutputParameters)
                        {
                            kmlFileOutputParameters = new KMLFileOutputParameters(kmlFileOutputParameters);
                            result = new KMLFileOutput(kmlFileOutputParameters);
                        }
                        break;
                    }
                case OutputDevice.CSV:
                    {
                        if (outputParameters is CSVFileOutputParameters csvTemp)
                        {
                            csvTemp = new CSVFileOutputParameters(csvTemp);
                            result = new CSVFileOutput(csvTemp);
                        }
                        break;
                    }
                case OutputDevice.TunnelSat:
                    {
                        switch (scenario.OutputMode)
                        {
                            case OutputMode.File:
                                {
                                    if (outputParameters is TunnelSatFileOutputParameters tunnelSatTemp)
                                    {
                                        tunnelSatTemp = new TunnelSatFileOutputParameters(tunnelSatTemp);
                                        result = new TunnelSatFileOutput(tunnelSatTemp);
                                    }
                                    break;
                                }
                            case OutputMode.RealTime:
                                {
                                    if (outputParameters is TunnelSatOutputParameters tunnelSatTemp)
                                    {
                                        result = new TunnelSatOutput(tunnelSatTemp);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }

            // The port is assigned to the caller's parameters object after the output has been
            // created. An output that copied its parameters receives the port only if that copy
            // shares this object's state.
            if (outputParameters is ISerialPortOutputParameters portOutput)
            {
                portOutput.SerialPort = OutputPort;
            }

            // A device and mode combination that is not supported, or parameters of the wrong
            // type, produce a null result, which becomes a NotSupportedException instead of a null
            // output.
            return result ?? throw new NotSupportedException();
        }

        /// <summary>
        /// Occurs after an output has been started. Passes the event on to external listeners, and handles errors.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="OutputStartedEventArgs"/>.</param>
        private void OnOutputStarted(object sender, OutputStartedEventArgs e)
        {
            //if the output started successfully, invoke handlers
            if (e.Success)
            {
                OutputStarted?.Invoke(sender, e);
            }
            else
            {
                // A failed start with no error message key is not reported, and the output stays
                // active in that case.
                if (!String.IsNullOrEmpty(e.ErrorMessageKey))
                {
                    RLLogger.GetLogger().LogMessage("OutputStarted: " + e.ErrorMessageKey);
                    ViewModelLocator.Messenger.ShowError(ViewModelLocator.Localisation.GetString(e.ErrorMessageKey) ?? e.ErrorMessageKey);
                    // Clearing the active output detaches its handlers and disposes it, so no
                    // completion event follows and queue play does not move on to the next output.
                    ActiveOutput = null;
                }
            }
        }

        /// <summary>
        /// Occurs when a property of the active output is updated. Passes the event on to external listeners.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/>.</param>
        private void OnOutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //pass event on to listeners
            OutputPropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs before progress of the active output is updated. Passes the event on to external listeners.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="OutputBeforeProgressEventArgs"/>.</param>
        private void OnOutputBeforeProgress(object sender, OutputBeforeProgressEventArgs e)
        {
            //pass event on to listeners
            OutputBeforeProgress?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when progress of the active output changes. Passes the event on to external listeners.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="OutputProgressChangedEventArgs"/>.</param>
        private void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
        {
            //pass event on to listeners
            OutputProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs after the active output has completed. Passes the event on to external listeners.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="OutputCompletedEventArgs"/>.</param>
        private void OnOutputCompleted(object sender, OutputCompletedEventArgs e)
        {
            //pass event on to listeners
            OutputCompleted?.Invoke(this, e);

            //reset busy state
            SimulationModel.IsBusy = false;

            //display a notification that the file was written if the output completed normally
            if (e.Reason == ClosingReason.None && ActiveOutput?.BaseOutputParameters.OutputMode == OutputMode.File)
            {
                // The folder is turned into a Uri only when it is not empty. GetDirectoryName
                // returns null or empty for a root path or a bare file name.
                string filePathFolder = Path.GetDirectoryName(e.OutputFilePath);
                ViewModelLocator.Messenger.ShowNotification(ViewModelLocator.Localisation.GetString("Output_Notification_FileSuccess"),
                    string.Format(ViewModelLocator.Localisation.GetString("Output_Notification_FileSuccess_Details_Format"), e.OutputFilePath),
                    null, //icon?
                    !String.IsNullOrEmpty(filePathFolder) ? new Uri(filePathFolder) : null,
                    null, //undo
                    null); //asset?
            }
            
            //clear and dispose of the active output
            var completedOutput = ActiveOutput;
            // Setting the property to null unhooks the handlers and disposes the completed output.
            // The local reference is kept only for the queue search below, not for further use of
            // the output.
            ActiveOutput = null;

            //if play/pause in the queue is enabled, start the next output
            if (isQueuePlaying)
            {
                // The search only looks at outputs from the completed one onward, so New or Error
                // outputs placed before it in the queue are not picked up automatically. If the
                // completed output has already been removed from the queue, SkipWhile skips
                // everything and the queue stops.
                var firstIncomplete = OutputQueue.SkipWhile(ss => ss != completedOutput).FirstOrDefault(ss => ss.SimulationState < SimulationState.Starting);
                if (firstIncomplete != null)
                {
                    ActiveOutput = firstIncomplete;
                    // Starting the next output inside the completion handler chains the whole
                    // queue from one completion to the next.
                    ActiveOutput.Start();
                }
                else
                {
                    //disable default behaviours for play/pause in the queue, there are no more outputs to play
                    isQueuePlaying = false;
                }
            }

        }

        /// <summary>
        /// Occurs when one or more errors occur in the active output. Passes the event on to external listeners.
        /// </summary>
        /// <param name="sender">The <see cref="BaseOutput"/>.</param>
        /// <param name="e">The <see cref="OutputErrorEventArgs"/>.</param>
        private void OnOutputError(object sender, OutputErrorEventArgs e)
        {
            //pass event on to listeners
            OutputError?.Invoke(this, e);

            //reset busy state
            SimulationModel.IsBusy = false;

            //clear active output
            ActiveOutput = null;
        }

        #endregion

        #region BaseSatGenService Members

        /// <summary>
        /// Clears the active output.
        /// </summary>
        protected override void DisposeService()
        {
            //clear active output
            ActiveOutput = null;

            //dispose of all outputs in the queue
            foreach (var output in OutputQueue)
            {
                // The active output is already disposed by the assignment above. If it is also in
                // the queue, it is disposed a second time here.
                output.Dispose();
            }

            //pass event on
            base.DisposeService();
        }

        #endregion
    }
}
