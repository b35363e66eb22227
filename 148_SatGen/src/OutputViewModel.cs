/*
 * Connects the scenario editor to the output service so a user can validate the edited scenario,
 * then queue it or generate it, and control running outputs. Scenario edits schedule a refresh
 * through a coefficient timer, which rebuilds the output parameters from the service and carries
 * over the user's existing settings. The parameters setter moves the change subscription to the
 * new object and disposes the old one. Output service events are re-raised with this view model as
 * sender, and queue changes trigger a new output file name. Every handler attached in the
 * constructor is detached in DisposeVM.
 */
using Melmevo.Core;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Properties = Melmevo.SatGen.Properties;

/// <summary>
/// Editor page for output settings, bound to the currently edited scenario inherited from
/// ScenarioEditorViewModel.
/// </summary>
internal class OutputViewModel : ScenarioEditorViewModel
{
    private readonly ScenarioRouteViewModel2 _routeViewModel;
    private readonly OutputService _outputService;
    private readonly AlmanacService _almanacService;
    /// <summary>
    /// Delays and coalesces hardware refreshes: each RequestRefresh schedules one run of
    /// OutputService__distributor_RefreshHardware.
    /// </summary>
    private readonly CoefficientTimer _distributor;
    private OutputParameters _outputParameters;
    private PortViewModel _outputPort;
    private readonly ICommand _addScenarioToQueueCommand;
    private readonly ICommand _generateScenarioCommand;
    private readonly ICommand _playPauseSimulationCommand;
    private readonly ICommand _stopSimulationCommand;
    private readonly ICommand _removeSimulationCommand;
    private readonly ICommand _removeFinishedSimulationsCommand;

    /// <summary>
    /// Re-raises changes of the current parameters object, and also fires when that object is
    /// replaced.
    /// </summary>
    public event EventHandler<PropertyChangedEventArgs> ParameterPropertyChanged;
    public OutputViewModel(SimulationModel model, ScenarioRouteViewModel2 routeViewModel, OutputService outputService, AlmanacService almanacService) : base(model)
    {
        _routeViewModel = routeViewModel;
        _outputService = outputService;
        _almanacService = almanacService;

        // The timer must exist before RequestRefresh runs, or the initial refresh would be skipped
        // by its null check.
        _distributor = new CoefficientTimer(StringLookup.LookupString(31216), ResourceArrays.GetDouble(11), new CoefficientTimer.TimedAction(OutputService__distributor_RefreshHardware, null), null, null, null);
        RequestRefresh();

        _addScenarioToQueueCommand = new RelayCommand(AddToQueue, CanAddToQueue);
        _generateScenarioCommand = new RelayCommand(StartOutput, CanStartOutput);
        _playPauseSimulationCommand = new RelayCommand(PlayPause, CanPlayPause);
        _stopSimulationCommand = new RelayCommand(Stop, CanStop);
        _removeSimulationCommand = new RelayCommand(Remove, CanRemove);
        _removeFinishedSimulationsCommand = new RelayCommand(RemoveFinished, CanRemoveFinished);

        // Any change to the output queue reassigns the output file name, so the next output does
        // not reuse a queued name.
        model.OutputQueue.CollectionChanged += ComPortSelectionViewModel_CollectionChanged;
        _outputService.PropertyChanged += _outputService_PropertyChanged;

        // Each output event is forwarded through the matching public event below; DisposeVM
        // removes every one of these subscriptions.
        _outputService.OutputQueued += new EventHandler<OutputQueuedEventArgs>(_outputService_OutputQueued);
        _outputService.OutputStarted += new EventHandler<OutputStartedEventArgs>(_outputService_OutputStarted);
        _outputService.OutputPropertyChanged += new EventHandler<PropertyChangedEventArgs>(_outputService_OutputPropertyChanged);
        _outputService.OutputBeforeProgress += new EventHandler<OutputBeforeProgressEventArgs>(_outputService_OutputBeforeProgress);
        _outputService.OutputProgressChanged += new EventHandler<OutputProgressChangedEventArgs>(_outputService_OutputProgressChanged);
        _outputService.OutputCompleted += new EventHandler<OutputCompletedEventArgs>(_outputService_OutputCompleted);
        _outputService.OutputError += new EventHandler<OutputErrorEventArgs>(_outputService_OutputError);
    }

    private void ComPortSelectionViewModel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OutputFileManager.AssignOutputFileName(EditedScenario);
    }

    /// <summary>
    /// Only IsOutputting is passed on to the UI; other service property changes are ignored here.
    /// </summary>
    private void _outputService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(OutputService.IsOutputting))
        {
            OnPropertyChangedUI(nameof(OutputService.IsOutputting));
        }
    }

    public BaseOutput ActiveOutput => _outputService.ActiveOutput;

    public event EventHandler<OutputStartedEventArgs> OutputStarted;

    public event EventHandler<OutputBeforeProgressEventArgs> OutputBeforeProgress;

    public event EventHandler<OutputProgressChangedEventArgs> OutputProgressChanged;

    public event EventHandler<PropertyChangedEventArgs> OutputPropertyChanged;

    public event EventHandler<OutputCompletedEventArgs> OutputCompleted;

    public event EventHandler<OutputErrorEventArgs> OutputError;

    /// <summary>
    /// Setting the port has no equality check, so each assignment notifies the UI and pushes the
    /// serial port to the service again; a null view model sets a null port.
    /// </summary>
    public PortViewModel OutputPort
    {
        get => _outputPort;
        set
        {
            _outputPort = value;
            OnPropertyChangedUI(nameof(OutputPort));
            _outputService.OutputPort = _outputPort?.GetSerialPort();
        }
    }

    /// <summary>
    /// Replaces the parameters object; reassigning the same instance is a no-op, so nothing is
    /// disposed by mistake.
    /// </summary>
    public OutputParameters OutputParameters
    {
        get => _outputParameters;
        set
        {
            if (_outputParameters == value)
            {
                return;
            }

            // Compared before the swap; for example, replacing one instance with another of the
            // same class gives false, while null to an instance gives true.
            var typeChanged = _outputParameters?.GetType() != value?.GetType();
            if (!(_outputParameters is null))
            {
                _outputParameters.PropertyChanged -= _outputParameters_PropertyChanged;
                // The old parameters are disposed here, which is why the refresh copies their
                // settings before assigning new ones.
                _outputParameters.Dispose();
            }
            _outputParameters = value;
            OnPropertyChangedUI(nameof(OutputParameters));
            // Listeners get the property name when the parameter class changed and an empty name
            // when only the instance changed, so they can tell a new kind of parameters from a
            // refreshed one.
            ParameterPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(typeChanged ? nameof(OutputParameters) : string.Empty));
            if (!(_outputParameters is null))
            {
                _outputParameters.PropertyChanged += _outputParameters_PropertyChanged;
            }
        }
    }

    private void _outputParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {

        ParameterPropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Reading this getter can change the scenario: if the current mode is not supported by the
    /// device, it is reset to the first supported mode, and an empty list would make First throw.
    /// </summary>
    public OutputMode[] AvailableOutputModes
    {
        get
        {
            var availableOutputModes = OutputFileManager.GetSupportedOutputModes(EditedScenario.OutputDevice);
            if (!availableOutputModes.Contains(EditedScenario.OutputMode))
            {
                EditedScenario.OutputMode = availableOutputModes.First();
            }
            return availableOutputModes;
        }
    }

    public ReadOnlyDictionary<ConstellationType, IReadOnlyList<SignalType>> AvailableSignals => SignalPlanner.FilterSignalsForDevice(EditedScenario.OutputDevice, EditedScenario.Signals);

    /// <summary>
    /// Like AvailableOutputModes, reading this may change the scenario: an unsupported quantization
    /// becomes the last available one, or the default value when none are available.
    /// </summary>
    public Quantization[] AvailableQuantizations
    {
        get
        {
            var availableQuantizations = OutputFileManager.GetAvailableQuantizations(EditedScenario.OutputDevice, EditedScenario.Signals);
            if (!availableQuantizations.Contains(EditedScenario.Quantization))
            {
                EditedScenario.Quantization = availableQuantizations.Any() ? availableQuantizations.Last() : default;
            }
            return availableQuantizations;
        }
    }

    public ICommand AddScenarioToQueueCommand => _addScenarioToQueueCommand;
    public ICommand GenerateScenarioCommand => _generateScenarioCommand;
    public ICommand PlayPauseSimulationCommand => _playPauseSimulationCommand;
    public ICommand StopSimulationCommand => _stopSimulationCommand;
    public ICommand RemoveSimulationCommand => _removeSimulationCommand;
    public ICommand RemoveFinishedSimulationsCommand => _removeFinishedSimulationsCommand;

    /// <summary>
    /// Collects every validation failure into one bulleted error dialog; a confirmation is asked
    /// for first on long trajectories without a dongle, and declining it ends validation at once.
    /// </summary>
    private bool CanProceedToGenerateScenario(Scenario editedScenario, OutputParameters outputParameters, bool showErrors = true)
    {
        // This prompt is shown even when showErrors is false, since it does not depend on that
        // flag.
        if (_routeViewModel.GetTrajectoryDuration().TotalSeconds > ResourceArrays.GetDouble(12) && !DongleChecks.IsDongleConnected())
        {
            if (Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowConfirmation(Properties.Resources.Create_NoDongleOutputLimited) != Melmevo.SatGen.Core.MessageResult.Yes)
            {
                return false;
            }
        }

        var invalidScenarioList = new List<string>();

        // The trajectory checks form an else-if chain, so at most one trajectory message is
        // reported, the first that applies.
        if (!editedScenario.IsTrajectoryDefined)
        {
            invalidScenarioList.Add(Properties.Resources.Create_TrajectoryNotDefined);
        }
        else if (simulation.IsWaitingToGenerateRoute || simulation.IsGeneratingRoute)
        {
            invalidScenarioList.Add(Properties.Resources.Create_WaitForRouteToGenerate);
        }
        else if (simulation.IsGeneratingActiveSatelliteCount)
        {
            invalidScenarioList.Add(Properties.Resources.Create_WaitForActiveSatelliteCountToGenerate);
        }
        else if (simulation.EditedRoute is null && editedScenario.ImportedTrajectoryData?.HasTrajectory() != true)
        {
            invalidScenarioList.Add(Properties.Resources.Create_InvalidTrajectory);
        }

        // Only a single-location scenario needs an explicit positive length; for example, one
        // location with a zero length is rejected.
        if (editedScenario.Locations.Count == 1 && editedScenario.SimulationLength <= TimeSpan.Zero)
        {
            invalidScenarioList.Add(Properties.Resources.Create_InvalidSimulationLength);
        }

        if ((outputParameters) is LabSatOutputParameters)
        {
            // Constellations in use are derived from the selected signals, with each constellation
            // counted once even if several of its signals are chosen.
            var systemTimes = Signal.AllSignals.Where(x => editedScenario.Signals.Values.Contains(x.SignalType)).Select(x => x.ConstellationType).Distinct();
            foreach (var systemTime in systemTimes.Where(x => editedScenario.Almanacs[x] is null))
            {
                invalidScenarioList.Add(string.Format(Properties.Resources.Create_InvalidAlmanacForConstellation_Format, systemTime.ToLongName()));
            }

            foreach (var systemTime in systemTimes)
            {
                // The loading check applies only to constellations whose almanac mode is the
                // default value.
                if (editedScenario.AlmanacModes[systemTime] == default(AlmanacMode))
                {
                    if (_almanacService.AutoAlmanacsOutOfDate || _almanacService.IsLoadingAlmanacs[systemTime])
                    {
                        invalidScenarioList.Add(string.Format(Properties.Resources.Create_AlmanacStillLoading_Format, systemTime.ToLongName()));
                    }
                }
            }
            
            // Fails when every signal entry is zero, meaning no signal is selected.
            if (!editedScenario.Signals.Any(x => x.Value != 0))
            {
                invalidScenarioList.Add(Properties.Resources.Create_InvalidSignals);
            }
        }
        if (outputParameters is LabSat4RealTimeOutputParameters r)
        {
            // A missing device and a device whose serial number fails validation both produce the
            // same message.
            if (r.SelectedLabSat4RT is null || !LabSat4RealTimeOutputParameters.IsSerialNumberValid(r.SelectedLabSat4RT?.SerialNumber ?? string.Empty))
            {
                invalidScenarioList.Add(Properties.Resources.Create_InvalidLabSat4RTIPAddress);
            }
        }

        if (DongleChecks.IsStreamingDevice(editedScenario.OutputDevice) && !Melmevo.SatGen.ViewModelLocator.Features.Contains(Feature.SignalAirRendering))
        {
            invalidScenarioList.Add(Properties.Resources.Create_RealTimeDongleNotDetected);
        }

        // Serial-port parameters need a selected port; the OutputPort setter is what supplies it
        // to the service.
        if (outputParameters is ISerialPortOutputParameters && OutputPort is null)
        {
            invalidScenarioList.Add(Properties.Resources.Create_InvalidOutputPort);
        }

        // Messages are joined with newlines, each with a bullet; for example, an undefined
        // trajectory plus a missing port gives a two-line list.
        if (invalidScenarioList.Count > 0 && showErrors)
        {
            Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowError(string.Format(Properties.Resources.Create_ScenarioNotValidToGenerate_Format,
                string.Join(Environment.NewLine, invalidScenarioList.Select(x => $"• {x}"))));
            return false;
        }
        return true;
    }

    /// <summary>
    /// The null check makes calls a no-op until the constructor has assigned the timer.
    /// </summary>
    public void RequestRefresh()
    {
        if (_distributor is null)
        {
            return;
        }
        _distributor.Schedule(null);
    }

    /// <summary>
    /// Runs when the timer fires; the token source passed in is not used here.
    /// </summary>
    private void OutputService__distributor_RefreshHardware(CancellationTokenSource tokenSource)
    {
        if (_outputService is not null)
        {
            var newOutputParameters = _outputService.GetOutputParameters(EditedScenario);
            if (OutputParameters != null)
            {
                // Settings are copied from the old object before assignment because the setter
                // disposes that old object.
                newOutputParameters.ApplyExistingSettings(OutputParameters);
            }
            OutputParameters = newOutputParameters;
        }
    }

    /// <summary>
    /// The command enablement rules are delegated to the output service; the full validation runs
    /// only when the command executes.
    /// </summary>
    private bool CanAddToQueue(object arg)
    {
        return _outputService.CanAddToQueue(EditedScenario);
    }

    private void AddToQueue(object arg)
    {
        if (!CanProceedToGenerateScenario(EditedScenario, OutputParameters))
        {
            return;
        }
        // The queued output produced by the service is discarded here; queue changes are picked up
        // through the OutputQueued event instead.
        _outputService.AddToQueue(EditedScenario, OutputParameters, out _, false);
    }

    private bool CanStartOutput(object arg)
    {
        return _outputService.CanStartOutput();
    }

    /// <summary>
    /// Validation runs first, so an invalid scenario or a declined confirmation never reaches the
    /// service.
    /// </summary>
    private void StartOutput(object arg)
    {
        if (!CanProceedToGenerateScenario(EditedScenario, OutputParameters))
        {
            return;
        }
        _outputService.StartOutput(EditedScenario, OutputParameters);
    }

    /// <summary>
    /// Queue commands take the output item as their command parameter; anything that is not a
    /// BaseOutput is passed on as null.
    /// </summary>
    private bool CanPlayPause(object arg)
    {
        return _outputService.CanPlayPauseInQueue(arg as BaseOutput);
    }

    private void PlayPause(object arg)
    {
        _outputService.PlayPauseInQueue(arg as BaseOutput);
    }

    private bool CanStop(object arg)
    {
        return _outputService.CanStopOutput(arg as BaseOutput);
    }

    private void Stop(object arg)
    {
        _outputService.StopOutput(arg as BaseOutput);
    }

    private bool CanRemove(object arg)
    {
        return _outputService.CanRemoveFromQueue(arg as BaseOutput);
    }

    private void Remove(object arg)
    {
        _outputService.RemoveFromQueue(arg as BaseOutput);
    }

    private bool CanRemoveFinished(object arg)
    {
        return _outputService.CanRemoveFinishedFromQueue();
    }

    private void RemoveFinished(object arg)
    {
        _outputService.RemovedFinishedFromQueue();
    }

    /// <summary>
    /// After a feature change, bindings for three properties, whose names are looked up by number,
    /// are refreshed, because the features in effect alter what the editor can offer.
    /// </summary>
    protected override void OnFeaturesChanged(object sender, EventArgs e)
    {
        base.OnFeaturesChanged(sender, e);
        OnPropertyChangedUI(StringLookup.LookupString(32476));
        OnPropertyChangedUI(StringLookup.LookupString(32545));
        OnPropertyChangedUI(StringLookup.LookupString(32523));
    }

    /// <summary>
    /// A newly loaded or replaced scenario gets a fresh file name and new output parameters.
    /// </summary>
    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();
        OutputFileManager.AssignOutputFileName(EditedScenario);
        RequestRefresh();
    }

    /// <summary>
    /// Routes each scenario change to the work it needs: a file name change, a refresh of dependent
    /// lists, or a parameter refresh.
    /// </summary>
    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            case nameof(EditedScenario.Signals):
                OutputFileManager.AssignOutputFileName(EditedScenario);
                break;
            case nameof(EditedScenario.OutputDirectory):
                // The folder is stored per output device before the name is rebuilt, so the new
                // name uses the new folder.
                OutputFileManager.SetOutputFolder(EditedScenario.OutputDevice, EditedScenario.OutputDirectory);
                OutputFileManager.AssignOutputFileName(EditedScenario);
                break;
            // A device change affects the supported modes, quantizations and signals, and the
            // output parameters, so all are refreshed.
            case nameof(EditedScenario.OutputDevice):
                OnPropertyChangedUI(StringLookup.LookupString(31963));
                OnPropertyChangedUI(nameof(AvailableQuantizations));
                OnPropertyChangedUI(nameof(AvailableSignals));
                OutputFileManager.AssignOutputFileName(EditedScenario);
                RequestRefresh();
                break;
            // Matched by string literal rather than nameof, so a renamed property would no longer
            // match this case.
            case "GenerationMode":
                RequestRefresh();
                break;
            case nameof(EditedScenario.OutputMode):
                OnPropertyChangedUI(nameof(AvailableQuantizations));
                OnPropertyChangedUI(nameof(AvailableSignals));
                RequestRefresh();
                break;
            case nameof(EditedScenario.Quantization):
                OnPropertyChangedUI(nameof(AvailableSignals));
                RequestRefresh();
                break;
            // Length changes need new parameters only when the imported trajectory data has a
            // known type.
            case nameof(EditedScenario.SimulationLength):
                if (EditedScenario.ImportedTrajectoryData is not null &&
                    EditedScenario.ImportedTrajectoryData.DataType != ImportedTrajectoryData.ImportedDataType.Unknown)
                {
                    RequestRefresh();
                }
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Reassigns the name after queuing so the edited scenario does not keep the name just taken by
    /// the queue.
    /// </summary>
    private void _outputService_OutputQueued(object sender, OutputQueuedEventArgs e)
    {
        OutputFileManager.AssignOutputFileName(EditedScenario);
    }

    private void _outputService_OutputStarted(object sender, OutputStartedEventArgs e)
    {
        OutputStarted?.Invoke(this, e);
    }

    private void _outputService_OutputPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        OutputPropertyChanged?.Invoke(this, e);
    }

    private void _outputService_OutputBeforeProgress(object sender, OutputBeforeProgressEventArgs e)
    {
        OutputBeforeProgress?.Invoke(this, e);
    }

    private void _outputService_OutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
    {
        OutputProgressChanged?.Invoke(this, e);
    }

    private void _outputService_OutputCompleted(object sender, OutputCompletedEventArgs e)
    {
        OutputCompleted?.Invoke(this, e);
    }

    private void _outputService_OutputError(object sender, OutputErrorEventArgs e)
    {
        OutputError?.Invoke(this, e);
    }

    /// <summary>
    /// Detaches every handler attached in the constructor before base disposal, so the longer-lived
    /// service no longer calls into this disposed view model.
    /// </summary>
    protected override void DisposeVM()
    {
        simulation.OutputQueue.CollectionChanged -= ComPortSelectionViewModel_CollectionChanged;
        _outputService.PropertyChanged -= _outputService_PropertyChanged;

        _outputService.OutputQueued -= _outputService_OutputQueued;
        _outputService.OutputStarted -= _outputService_OutputStarted;
        _outputService.OutputPropertyChanged -= _outputService_OutputPropertyChanged;
        _outputService.OutputBeforeProgress -= _outputService_OutputBeforeProgress;
        _outputService.OutputProgressChanged -= _outputService_OutputProgressChanged;
        _outputService.OutputCompleted -= _outputService_OutputCompleted;
        _outputService.OutputError -= _outputService_OutputError;
        base.DisposeVM();
    }
}
