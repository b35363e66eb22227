/*
 * Wraps one prepared scenario and runs it as a GNSS simulation, turning user settings and the
 * chosen output device into simulation parameters and then creating the simulation.
 * StartSimulation builds the parameters through CreateSimulationParameter, CreateOutput and
 * CreateConstellations, then assigns the Simulation property, which hooks the simulation's events.
 * Those handlers turn simulation and live-output events into this object's state, connection
 * status, buffer figures and forwarded events. Pause, Resume, Cancel and Save return at once and
 * do their work on thread-pool tasks. Swapping the simulation and pausing, resuming or cancelling
 * it are serialized on one lock. Completion or disposal sets Simulation to null, which unhooks and
 * disposes the running instance.
 */
using JetBrains.Annotations;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SatGen.Core;

internal sealed partial class ExecutableSimulation : BaseModel
{
    /// <summary>
    /// Resource keys handed back through errorMessageKey when an output cannot be created;
    /// StartSimulation logs the key it receives.
    /// </summary>
    private const string LabSat2NotFoundKey = "MessageBox_LabSat2NotFound";
    private const string LabSat4RTBusyKey = "MessageBox_LabSat4RTBusy";
    private const string InvalidOutputFilenameKey = "MessageBox_InvalidOutputFilename";
    private const int UpdateMinimumInterval = 2000;
    /// <summary>
    /// Milliseconds the underrun handler waits before it checks the live output again and sets the
    /// connection status.
    /// </summary>
    private const int AttemptReconnectTime = 10000;
    /// <summary>
    /// Serializes replacing the simulation with Pause, Resume and Cancel, so that none of them acts
    /// on an instance that is being disposed.
    /// </summary>
    private readonly SyncLock SimulationSyncLock = new("Simulation", SyncLockTimeout.Low);

    /// <summary>
    /// Starts with one free slot and is taken without waiting, so at most one underrun monitor runs
    /// at a time; underruns that arrive while the slot is held are dropped.
    /// </summary>
    private readonly SemaphoreSlim BufferMonitorSemaphoreSlim = new(1);

    private Simulation simulation;
    private GnssTime startTime;
    private SimulationState simulationState;
    private ConnectionStatus connectionStatus;
    private int bufferUnderrunCount;
    private int bufferLevel;

    public event EventHandler<BeforeSimulationProgressEventArgs> BeforeSimulationProgress;
    public event EventHandler<SimulationProgressChangedEventArgs> SimulationProgressChanged;
    public event EventHandler<SimulationCompletedEventArgs> SimulationCompleted;
    public event EventHandler<ErrorEventArgs> OutputError;

    public ExecutableSimulation([NotNull] Scenario scenario)
    {
        // StartTime is taken from the prepared scenario, so it reflects any changes that Prepare
        // made.
        Scenario = ScenarioService.Prepare(scenario);

        StartTime = OutputHelper.GetStartTime(Scenario);
    }

    /// <summary>
    /// The Scenario to be simulated.
    /// </summary>
    [NotNull]
    public Scenario Scenario { get; }

    /// <summary>
    /// Provides access to the simulation object, or null when no simulation is running.
    /// Setting a non-null simulation will cause this instance to subscribe to its events.
    /// </summary>
    internal Simulation Simulation
    {
        get => simulation;
        set
        {
            // Keeps the outgoing simulation's last state, so that after a swap to null the exposed
            // state stays at the final one (for example Completed or Error) and does not return to
            // NotStarted.
            SimulationState state = SimulationState.NotStarted;

            using (SimulationSyncLock.Lock())
            {
                // Assigning the current value does nothing, and no change notification is raised
                // for it; this includes null replacing null.
                if (value == simulation)
                {
                    return;
                }

                if (simulation != null)
                {
                    // The old run is cancelled, and the setter then spins until its worker stops,
                    // so no handler fires while the subscriptions below are being removed.
                    simulation.Cancel();

                    while (simulation.IsAlive)
                    {
                        Thread.Yield();
                    }

                    simulation.PropertyChanged -= OnSimulationPropertyChanged;
                    simulation.BufferUnderrun -= OnLiveSimulationBufferUnderrun;
                    simulation.BeforeProgress -= OnBeforeSimulationProgress;

                    simulation.SimulationParameters.PropertyChanged -= OnSimulationParameterPropertyChanged;
                    simulation.SimulationParameters.Output.Error -= OnOutputError;

                    // Live-output handlers exist only for live devices, so they are removed only
                    // when a live output is present, matching how they were added.
                    if (simulation.SimulationParameters.LiveOutput != null)
                    {
                        simulation.SimulationParameters.LiveOutput.PropertyChanged -= OnLiveOutputPropertyChanged;
                        simulation.SimulationParameters.LiveOutput.BufferLevelChanged -= OnLiveOutputBufferLevelChanged;
                    }

                    simulation.ProgressChanged -= OnSimulationProgressChanged;
                    simulation.Completed -= OnSimulationCompleted;

                    state = simulation.SimulationState;
                    // Disposal comes after unsubscribing and after reading the state, because the
                    // instance must not be touched once it is disposed.
                    simulation.Dispose();
                }

                simulation = value;

                if (simulation != null)
                {
                    simulation.PropertyChanged += OnSimulationPropertyChanged;
                    simulation.BufferUnderrun += OnLiveSimulationBufferUnderrun;
                    simulation.BeforeProgress += OnBeforeSimulationProgress;

                    simulation.SimulationParameters.PropertyChanged += OnSimulationParameterPropertyChanged;
                    simulation.SimulationParameters.Output.Error += OnOutputError;

                    // Reset live output info.
                    BufferUnderrunCount = 0;
                    // Counters and status start fresh for each new run; the status stays
                    // Connecting until a live-output event reports otherwise.
                    BufferLevel = 0;
                    ConnectionStatus = ConnectionStatus.Connecting;

                    if (simulation.SimulationParameters.LiveOutput != null)
                    {
                        simulation.SimulationParameters.LiveOutput.PropertyChanged += OnLiveOutputPropertyChanged;
                        simulation.SimulationParameters.LiveOutput.BufferLevelChanged += OnLiveOutputBufferLevelChanged;
                    }

                    simulation.ProgressChanged += OnSimulationProgressChanged;
                    simulation.Completed += OnSimulationCompleted;
                }
            }

            // Notification is raised outside the lock, so listeners that read the properties of
            // this object cannot block on it.
            OnPropertyChanged(nameof(Simulation), false);
            // Takes the new simulation's state, or, when the value is null, the captured state of
            // the disposed one.
            SimulationState = simulation?.SimulationState ?? state;
        }
    }

    /// <summary>
    /// Null when no simulation is running or when the output is not live.
    /// </summary>
    public ILiveOutput LiveOutput => simulation?.SimulationParameters.LiveOutput;

    /// <summary>
    /// Get or set the simulation start time.
    /// </summary>
    public GnssTime StartTime
    {
        get => startTime;
        private set
        {
            if (value == startTime)
            {
                return;
            }

            startTime = value;
            OnPropertyChanged(nameof(StartTime), false);
        }
    }

    /// <summary>
    /// Gets the <see cref="SimulationState"/>
    /// </summary>
    public SimulationState SimulationState
    {
        get => simulationState;
        private set
        {
            if (value == simulationState)
            {
                return;
            }

            simulationState = value;
            OnPropertyChanged(nameof(SimulationState), false);
        }
    }

    /// <summary>
    /// Gets the <see cref="Melmevo.SatGen.Core.ConnectionStatus"/>
    /// </summary>
    public ConnectionStatus ConnectionStatus
    {
        get => connectionStatus;
        private set
        {
            if (value == connectionStatus)
            {
                return;
            }

            connectionStatus = value;
            OnPropertyChanged(nameof(ConnectionStatus), false);
        }
    }

    /// <summary>
    /// Gets the buffer underrun count.
    /// </summary>
    public int BufferUnderrunCount
    {
        get => bufferUnderrunCount;
        set
        {
            if (value == bufferUnderrunCount)
            {
                return;
            }

            bufferUnderrunCount = value;
            OnPropertyChanged(nameof(BufferUnderrunCount), false);
        }
    }

    /// <summary>
    /// Gets the data buffer level.
    /// </summary>
    public int BufferLevel
    {
        get => bufferLevel;
        set
        {
            if (value == bufferLevel)
            {
                return;
            }

            bufferLevel = value;
            OnPropertyChanged(nameof(BufferLevel), false);
        }
    }

    /// <summary>
    /// Get the dictionary of constellation name and visible satellites.
    /// </summary>
    public ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> VisibleSats => simulation?.VisibleSats;

    public SatCountLimitMode SatCountLimitMode
    {
        // Without a running simulation the getter falls back to Automatic and the setter does
        // nothing; the per-constellation getters below fall back to 0 in the same case.
        get => simulation?.SimulationParameters.SatCountLimitMode ?? SatCountLimitMode.Automatic;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimitMode)
                {
                    return;
                }

                // Changes are written to the live parameters and saved to settings together, so
                // the next StartSimulation starts from the same value.
                simulationParameters.SatCountLimitMode = value;
                ViewModelLocator.Settings.SatCountLimitMode = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(SatCountLimitMode), false);
            }
        }
    }

    public int AutomaticSatCountLimit
    {
        get => simulation?.SimulationParameters.AutomaticSatCountLimit ?? ViewModelLocator.Settings.AutomaticSatCountLimit;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.AutomaticSatCountLimit)
                {
                    return;
                }

                simulationParameters.AutomaticSatCountLimit = value;
                ViewModelLocator.Settings.AutomaticSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(AutomaticSatCountLimit), false);
            }
        }
    }

    public int GpsSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.GPS] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.GPS])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.GPS] = value;
                ViewModelLocator.Settings.GpsSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(GpsSatCountLimit), false);
            }
        }
    }

    public int GalileoSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.Galileo] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.Galileo])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.Galileo] = value;
                ViewModelLocator.Settings.GalileoSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(GalileoSatCountLimit), false);
            }
        }
    }

    public int GlonassSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.Glonass] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.Glonass])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.Glonass] = value;
                ViewModelLocator.Settings.GlonassSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(GlonassSatCountLimit), false);
            }
        }
    }

    public int BeiDouSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.BeiDou] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.BeiDou])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.BeiDou] = value;
                ViewModelLocator.Settings.BeiDouSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(BeiDouSatCountLimit), false);
            }
        }
    }

    public int NavicSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.NavIC] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.NavIC])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.NavIC] = value;
                ViewModelLocator.Settings.NavicSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(NavicSatCountLimit), false);
            }
        }
    }

    public int SbasSatCountLimit
    {
        get => simulation?.SimulationParameters.SatCountLimits[ConstellationType.SBAS] ?? 0;
        set
        {
            if (simulation?.SimulationParameters is { } simulationParameters)
            {
                if (value == simulationParameters.SatCountLimits[ConstellationType.SBAS])
                {
                    return;
                }

                simulationParameters.SatCountLimits[ConstellationType.SBAS] = value;
                ViewModelLocator.Settings.SbasSatCountLimit = value;
                ViewModelLocator.Settings.Save();
                OnPropertyChanged(nameof(SbasSatCountLimit), false);
            }
        }
    }

    public bool StartSimulation(BaseOutput outputModel, out string errorMessageKey)
    {
        try
        {
            // State goes to Starting before any work is done, so the UI sees the attempt even when
            // building the parameters fails straight away.
            SimulationState = SimulationState.Starting;

            // Try to create a simulation parameter from user input.
            SimulationParams simulationParams = CreateSimulationParameter(outputModel, out errorMessageKey);

            // A null result means the output or the trajectory could not be built; the key is only
            // set by CreateOutput, so a failed trajectory leaves it empty.
            if (simulationParams == null)
            {
                RLLogger.GetLogger().LogMessage(errorMessageKey);
                SimulationState = SimulationState.Error;
                return false;
            }

            // Set the options for the simulation.
            simulationParams.SatCountLimitMode = (SatCountLimitMode)Enum.ToObject(typeof(SatCountLimitMode), ViewModelLocator.Settings.SatCountLimitMode);
            // Math.Max clamps stored limits to at least 1, so a saved value of 0 or -3 becomes 1
            // and no constellation is limited to zero satellites.
            simulationParams.AutomaticSatCountLimit = Math.Max(1, ViewModelLocator.Settings.AutomaticSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.GPS] = Math.Max(1, ViewModelLocator.Settings.GpsSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.Galileo] = Math.Max(1, ViewModelLocator.Settings.GalileoSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.Glonass] = Math.Max(1, ViewModelLocator.Settings.GlonassSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.BeiDou] = Math.Max(1, ViewModelLocator.Settings.BeiDouSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.NavIC] = Math.Max(1, ViewModelLocator.Settings.NavicSatCountLimit);
            simulationParams.SatCountLimits[ConstellationType.SBAS] = Math.Max(1, ViewModelLocator.Settings.SbasSatCountLimit);

            // Without a live output the automatic mode is overridden and the per-constellation
            // limits from settings apply.
            if (simulationParams.LiveOutput == null)
            {
                simulationParams.SatCountLimitMode = SatCountLimitMode.Manual;
            }

            // Create and start the simulation.
            using (SimulationSyncLock.Lock())
            {
                // Assigning through the property subscribes to the new simulation's events and
                // publishes its state.
                Simulation = Simulation.Create(simulationParams);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including the InvalidOperationException thrown by CreateOutput for an
            // unhandled device or mode, ends in the Error state with an empty message key.
            RLLogger.GetLogger().LogException(ex, true);
            SimulationState = SimulationState.Error;
            errorMessageKey = string.Empty;
            return false;
        }

        return true;
    }

    public void Save()
    {
        // Returns at once; the work runs on a thread-pool task that nobody awaits, so callers do
        // not see its exceptions.
        _ = Task.Run(CreateThreadSafeSave);
    }

    public void Pause()
    {
        // Pause, Resume and Cancel return at once in the same way; their work waits on the
        // simulation lock on a thread-pool task.
        _ = Task.Run(CreateThreadSafePause);
    }

    public void Resume()
    {
        _ = Task.Run(CreateThreadSafeResume);
    }

    public void Cancel()
    {
        _ = Task.Run(CreateThreadSafeCancel);
    }

    /// <summary>
    /// Helper method to generate the necessary simulation parameter in order to generate the simulation.
    /// Obtains the trajectory, the output media, creates the launch date and gets the visibility type.
    /// </summary>
    /// <param name="errorMessageKey">string</param>
    /// <returns>SimulationParams</returns>
    [CanBeNull]
    private SimulationParams CreateSimulationParameter([NotNull] BaseOutput outputModel, out string errorMessageKey)
    {
        // Calculate the leap seconds.
        LeapSeconds leapSeconds = LeapSecondsHelper.GetLeapSeconds();

        // Ensures the start time is updated in case of changes to the user interface.
        StartTime = OutputHelper.GetStartTime(Scenario);

        // Ensures the sim time in the scenario is updated.
        Scenario.SimulationTime = StartTime.UtcTime(leapSeconds);

        // The trajectory is built before the output, and both are built after StartTime is
        // refreshed, because the live outputs in CreateOutput are created with StartTime.
        Trajectory trajectory = CreateTrajectory(Scenario, outputModel);
        Output output = CreateOutput(Scenario, out errorMessageKey);

        if (trajectory is null || output is null)
        {
            return null;
        }

        // Get the list of signals to simulate for.
        SignalType[] signalTypes = Signal.Create(Scenario.Signals.Values).ToArray();

        // Remember simulation length may be adjusted by output model
        TimeSpan simulationLength = Scenario.Locations.Count > 1 ? trajectory.Interval.Width.TimeSpan : Scenario.SimulationLength;

        TimeSpan simulationPaddingBefore = TimeSpan.Zero;
        TimeSpan simulationPaddingAfter = TimeSpan.Zero;

        // Both padding values are zero, so the interval runs from the scenario's UTC start to that
        // start plus the length; a one-hour scenario gives [T, T+1h] in GNSS time.
        GnssTime start = GnssTime.FromUtc(Scenario.SimulationTime - simulationPaddingBefore, leapSeconds);
        GnssTime end = GnssTime.FromUtc(Scenario.SimulationTime + simulationLength + simulationPaddingAfter, leapSeconds);
        Range<GnssTime, GnssTimeSpan> interval = new(start, end);

        // Create the constellations for the simulation.
        IReadOnlyList<Constellation> constellations = CreateConstellations(signalTypes, in interval);

        // A true horizon gives no elevation mask (null); otherwise the mask is converted to
        // radians. Attenuation is 0 when it is turned off.
        double? elevationMask = !Scenario.TrueHorizon ? Scenario.ElevationMask.ToRadians() : null;
        double attenuation = Scenario.IsAttenuationEnabled ? Scenario.Attenuation : 0;

        SignalLevelMode signalLevelMode = Scenario.SignalLevelMode;

        IonosphericModel ionosphericModel = EarthHelper.CreateIonosphericModel(Scenario.IonosphericModel, Scenario.IonosphericModelParameters);

        TroposphericModel troposphericModel = EarthHelper.CreateTroposphericModel(Scenario.TroposphericModel, Scenario.TroposphericModelParameters);

        // Live outputs get an output advance and no slice span; other outputs get the minimum
        // slice span and no advance.
        if (output is ILiveOutput)
        {
            // LabSat 4 hardware has around 50ms of latency
            double latency = output is LabSat4RTOutput
                ? Scenario.OutputMode == OutputMode.DirectBufferAccumulation
                    ? -(ViewModelLocator.Settings.LabSat4RTUsePPSDelay ? ViewModelLocator.Settings.LabSat4RTPPSDelay : 0) * 1000 + 50
                    : 50
                : 0;
            return new SimulationParams(signalTypes, constellations, in interval, trajectory, output)
            {
                ElevationMask = elevationMask,
                Attenuation = attenuation,
                IonosphericModel = ionosphericModel,
                TroposphericModel = troposphericModel,
                LeapSeconds = leapSeconds,
                SignalLevelMode = signalLevelMode,
                SimulationPriority = SimulationPriority.Lowest,
                OutputAdvanceSeconds = latency
            };
        }

        return new SimulationParams(signalTypes, constellations, in interval, trajectory, output)
        {
            ElevationMask = elevationMask,
            Attenuation = attenuation,
            IonosphericModel = ionosphericModel,
            TroposphericModel = troposphericModel,
            LeapSeconds = leapSeconds,
            SignalLevelMode = signalLevelMode,
            SimulationPriority = SimulationPriority.Lowest,
            SliceSpan = GnssTimeSpan.FromMilliSeconds(Simulation.MinimumSliceTimeMilliseconds)
        };
    }

    private void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Simulation.SimulationState))
        {
            // Mirrors the simulation's state into this object so that listeners need to watch only
            // one source.
            SimulationState = simulation?.SimulationState ?? SimulationState.NotStarted;
        }
    }

    private void OnSimulationParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // A change made on the simulation side to the automatic limit is saved to settings; a
            // change of mode is only announced, not saved.
            case nameof(SimulationParams.AutomaticSatCountLimit):
                OnPropertyChanged(nameof(AutomaticSatCountLimit), false);
                ViewModelLocator.Settings.AutomaticSatCountLimit = AutomaticSatCountLimit;
                ViewModelLocator.Settings.Save();
                break;
            case nameof(SimulationParams.SatCountLimitMode):
                OnPropertyChanged(nameof(SatCountLimitMode), false);
                break;
            // A change to the limit dictionary does not say which entry changed, so all six
            // constellation properties are raised.
            case nameof(SimulationParams.SatCountLimits):
                OnPropertyChanged(nameof(GpsSatCountLimit), false);
                OnPropertyChanged(nameof(GalileoSatCountLimit), false);
                OnPropertyChanged(nameof(GlonassSatCountLimit), false);
                OnPropertyChanged(nameof(BeiDouSatCountLimit), false);
                OnPropertyChanged(nameof(NavicSatCountLimit), false);
                OnPropertyChanged(nameof(SbasSatCountLimit), false);
                break;
        }
    }

    private void OnBeforeSimulationProgress(object sender, BeforeSimulationProgressEventArgs e)
    {
        // The sender is passed on unchanged, so listeners receive the simulation, whereas
        // SimulationCompleted below sends this object.
        BeforeSimulationProgress?.Invoke(sender, e);
    }

    private void OnSimulationProgressChanged(object sender, SimulationProgressChangedEventArgs e)
    {
        SimulationProgressChanged?.Invoke(sender, e);
    }

    private void OnSimulationCompleted(object sender, SimulationCompletedEventArgs e)
    {
        // Live figures are reset before listeners are told, so a completion handler already reads
        // zero buffers and Disconnected.
        BufferUnderrunCount = 0;
        BufferLevel = 0;
        ConnectionStatus = ConnectionStatus.Disconnected;

        SimulationCompleted?.Invoke(this, e);

        // Clearing the property afterwards unhooks and disposes the finished simulation and keeps
        // its final state as SimulationState.
        Simulation = null;
    }

    private void OnOutputError(object sender, ErrorEventArgs e)
    {
        OutputError?.Invoke(sender, e);
    }

    /// <summary>
    /// async void because it is an event handler; it runs a single check of the connection 10
    /// seconds after an underrun.
    /// </summary>
    private async void OnLiveSimulationBufferUnderrun(object sender, EventArgs e)
    {
        // With Wait(0), a burst of underruns counts once: five underruns inside the 10-second
        // window raise BufferUnderrunCount by 1.
        if (!BufferMonitorSemaphoreSlim.Wait(0))
        {
            return;
        }

        ConnectionStatus = ConnectionStatus.Reconnecting;
        BufferUnderrunCount++;

        await Task.Delay(AttemptReconnectTime).ConfigureAwait(false);

        // After the wait the simulation may have been replaced or cleared, so the live output is
        // looked up again rather than captured beforehand.
        if (Simulation?.SimulationParameters.LiveOutput != null)
        {
            ConnectionStatus = Simulation.SimulationParameters.LiveOutput.IsAlive ? ConnectionStatus.Connected : ConnectionStatus.Connecting;
        }
        else
        {
            ConnectionStatus = ConnectionStatus.Disconnected;
        }

        try
        {
            BufferMonitorSemaphoreSlim.Release();
        }
        catch
        {
            // Ignore exception as the semaphore may have been disposed.
        }
    }

    private void OnLiveOutputPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only ILiveOutput instances are subscribed to this handler, so any other sender raises an
        // ArgumentException.
        if (sender is not ILiveOutput output)
        {
            throw new ArgumentException($"Invalid {nameof(ILiveOutput)} provider.", nameof(sender));
        }

        // IsReady true means the device is ready but not yet streaming (Connecting); IsAlive true
        // means data is flowing (Connected); a false value of either gives Disconnected.
        if (e.PropertyName == nameof(ILiveOutput.IsReady))
        {
            ConnectionStatus = output.IsReady ? ConnectionStatus.Connecting : ConnectionStatus.Disconnected;
        }
        else if (e.PropertyName == nameof(ILiveOutput.IsAlive))
        {
            ConnectionStatus = output.IsAlive ? ConnectionStatus.Connected : ConnectionStatus.Disconnected;
        }
    }

    private void OnLiveOutputBufferLevelChanged(object sender, int e)
    {
        BufferLevel = e;
    }

    [CanBeNull]
    private Output CreateOutput(
        [NotNull] Scenario scenario,
        [UsedImplicitly(ImplicitUseKindFlags.Assign)] out string errorMessageKey)
    {
        // Empty on success; it is set only on the paths that return null.
        errorMessageKey = string.Empty;

        IOutputFactory outputFactory = ViewModelLocator.Get<IOutputFactory>();

        switch (scenario.OutputDevice)
        {
            case OutputDevice.LabSat3:
            case OutputDevice.LabSat3W:
            case OutputDevice.LabSat4:
                // File-based devices fail early with the filename key instead of letting the
                // factory reject a bad path.
                if (!OutputHelper.VerifyFileName(scenario.OutputFilePath))
                {
                    errorMessageKey = InvalidOutputFilenameKey;
                    return null;
                }

                return outputFactory.GetSimulationOutput(scenario);
            case OutputDevice.File_LabSat3_Plus:
                if (!OutputHelper.VerifyFileName(scenario.OutputFilePath))
                {
                    errorMessageKey = InvalidOutputFilenameKey;
                    return null;
                }

                return outputFactory.GetSimulationOutput(scenario);
            case OutputDevice.LabSatRT:
                switch (scenario.OutputMode)
                {
                    // For LabSatRT, a LabSatException in either mode is reported as the device not
                    // found; any other mode throws, and StartSimulation catches that.
                    case OutputMode.BulkImport:
                        try
                        {
                            return outputFactory.GetSimulationOutput(scenario);
                        }
                        catch (LabSatException)
                        {
                            errorMessageKey = LabSat2NotFoundKey;
                            return null;
                        }
                    // Buffer accumulation passes StartTime to the factory, so the device is tied
                    // to the same start that CreateSimulationParameter has just refreshed.
                    case OutputMode.DirectBufferAccumulation:
                        try
                        {
                            return outputFactory.GetSimulationOutput(scenario, StartTime);
                        }
                        catch (LabSatException)
                        {
                            errorMessageKey = LabSat2NotFoundKey;
                            return null;
                        }
                    default:
                        throw new InvalidOperationException($"Unhandled {nameof(OutputMode)} value: {scenario.OutputMode}");
                }
            case OutputDevice.LabSat4RT:
                switch (scenario.OutputMode)
                {
                    case OutputMode.BulkImport:
                        try
                        {
                            return outputFactory.GetSimulationOutput(scenario);
                        }
                        catch (LabSatException)
                        {
                            // For LabSat4RT, a LabSatException is reported as the device being
                            // busy instead of missing.
                            errorMessageKey = LabSat4RTBusyKey;
                            return null;
                        }
                    case OutputMode.DirectBufferAccumulation:
                        try
                        {
                            // The start is moved earlier by the PPS delay, read here as
                            // seconds, only in buffer accumulation mode. Bulk import uses the
                            // scenario's own start.
                            GnssTime adjustedStartTime = StartTime;
                            if (ViewModelLocator.Settings.LabSat4RTUsePPSDelay)
                            {
                                adjustedStartTime -= new GnssTimeSpan(TimeSpan.FromSeconds(ViewModelLocator.Settings.LabSat4RTPPSDelay));
                            }
                            return outputFactory.GetSimulationOutput(scenario, adjustedStartTime);
                        }
                        catch (LabSatException)
                        {
                            errorMessageKey = LabSat4RTBusyKey;
                            return null;
                        }
                    default:
                        throw new InvalidOperationException($"Unhandled {nameof(OutputMode)} value: {scenario.OutputMode}");
                }
            case OutputDevice.SdCard_File_LabSat_3:
                if (!OutputHelper.VerifyFileName(scenario.OutputFilePath))
                {
                    errorMessageKey = InvalidOutputFilenameKey;
                    return null;
                }

                return outputFactory.GetSimulationOutput(scenario);
            case OutputDevice.GnssReceiverIndependent:
                // Receiver-independent output supports only the two export modes; any other mode
                // throws.
                if (scenario.OutputMode == OutputMode.FileExport || scenario.OutputMode == OutputMode.BulkExport)
                {
                    return outputFactory.GetSimulationOutput(scenario);
                }
                throw new InvalidOperationException($"Unhandled {nameof(OutputMode)} value: {scenario.OutputMode}");
            case OutputDevice.Network:
            case OutputDevice.Serial:
                // Network and serial outputs need no filename, so they go straight to the factory.
                return outputFactory.GetSimulationOutput(scenario);
            case OutputDevice.File:
                // Include the export from settings page here as it contains the same file
                // definitions. The only difference is that we don't have a physical
                // LabSat3 unit/SDCard.
                if (scenario.OutputMode == OutputMode.FileExport && !OutputHelper.VerifyFileName(scenario.OutputFilePath))
                {
                    errorMessageKey = InvalidOutputFilenameKey;
                    return null;
                }

                return outputFactory.GetSimulationOutput(scenario);
            default:
                throw new InvalidOperationException($"Unhandled {nameof(OutputDevice)} value: {scenario.OutputDevice}");
        }
    }

    private IReadOnlyList<Constellation> CreateConstellations(IEnumerable<SignalType> signalTypes, in Range<GnssTime, GnssTimeSpan> interval)
    {
        // Create the list of constellations to simulate for.
        IReadOnlyList<Constellation> constellations = Constellation.Create(signalTypes);

        foreach (Constellation constellation in constellations)
        {
            // Constellations with no almanac in the scenario are left as Create returned them.
            if (Scenario.Almanacs[constellation.ConstellationType] is { } almanac)
            {
                // The start is copied to a local variable because UpdateAlmanacForTime takes it by
                // ref, and interval is a read-only in parameter.
                GnssTime start = interval.Start;
                almanac.UpdateAlmanacForTime(ref start);
                constellation.Almanac = almanac;
            }
        }

        return constellations;
    }

    /// <summary>
    /// Disposes native, managed and COM Resources.
    /// </summary>
    protected override void DisposeModel()
    {
        // The simulation is cleared first, so it is cancelled, unhooked and disposed before the
        // scenario and the semaphore it may still use go away.
        Simulation = null;

        Scenario.Dispose();

        // An underrun handler that is still waiting may later call Release on the disposed
        // semaphore; it catches that exception.
        BufferMonitorSemaphoreSlim.Dispose();

        base.DisposeModel();
    }

    private void CreateThreadSafePause()
    {
        // Takes the same lock as the Simulation setter, so the command reaches either the old
        // instance before the swap or the new one after it; with no simulation it does nothing.
        using (SimulationSyncLock.Lock())
        {
            simulation?.Pause();
        }
    }

    private void CreateThreadSafeResume()
    {
        // Resume takes the same lock for the same reason; with no simulation it does nothing.
        using (SimulationSyncLock.Lock())
        {
            simulation?.Resume();
        }
    }

    private void CreateThreadSafeCancel()
    {
        // Only requests cancellation; the instance is cleared later, through OnSimulationCompleted
        // or by assigning the property.
        using (SimulationSyncLock.Lock())
        {
            simulation?.Cancel();
        }
    }
}
