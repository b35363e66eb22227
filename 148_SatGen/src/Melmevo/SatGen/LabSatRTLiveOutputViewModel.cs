/*
 * Connects the UI to a live real-time output. Most properties read from or write to the
 * LabSatRealTimeOutput taken from the shared timeline view model, and their setters raise UI
 * notifications for the properties that depend on them. The constructor starts a background loop
 * that samples CPU usage into a short rolling window, subscribes to change events on the output
 * and on the view model, and restores the per-constellation attenuation-link flags from settings.
 * A change to the constellations or satellite count limits starts a background refresh of the
 * visible satellite lists, which replaces any refresh still running through a shared token source.
 * Attenuation-link flags are kept in step with the matching satellite group in both directions and
 * saved on each change, while DisposeVM stops the loop, cancels the refresh and unhooks every
 * handler.
 */
using Melmevo.SatGen.Core;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.Threading;

namespace Melmevo.SatGen;

partial class LabSatRTLiveOutputViewModel : ProgressContextViewModel
{
    #region Constants

    private const int RealTimeCpuUsageUpdateInterval = 1000;

    #endregion

    #region Fields

    /// <summary>
    /// The live output, cast from the timeline view model's edited output; the count limit setters
    /// write to it and the status properties read from it.
    /// </summary>
    protected readonly LabSatRealTimeOutput output;
    private readonly SimulationTimelineViewModel viewModel;
    private readonly IApplicationService applicationService;

    /// <summary>
    /// Cancelled only in DisposeVM; the CPU sampling loop checks it before each pass.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Kept so DisposeVM can wait for the sampling loop to end after cancelling it.
    /// </summary>
    private readonly Task requestPerformanceCounterTask;

    /// <summary>
    /// With displayBufferLevel, throttles how often a new buffer level is taken from the output: a
    /// change is accepted only after the interval since this time has passed.
    /// </summary>
    private DateTime lastBufferLevelTimestamp;
    private int displayBufferLevel;

    /// <summary>
    /// Rolling window holding the newest CPU samples, at most three after each pass; it is replaced
    /// by a new list rather than trimmed in place.
    /// </summary>
    private List<double> cpuUsages;

    /// <summary>
    /// Every SatCountLimitMode value, filled once in the constructor.
    /// </summary>
    private readonly SatCountLimitMode[] avalivableSatCountLimitModes;

    /// <summary>
    /// One-shot timer that runs UpdatePreviewOutput; OnOutputProgressChanged stops it whenever real
    /// progress advances.
    /// </summary>
    private readonly System.Timers.Timer previewOutputTimer;

    /// <summary>
    /// Every group in this list has OnSatGroupPropertyChanged attached; the SatelliteGroups setter
    /// moves the handler when the list is replaced.
    /// </summary>
    private BindingList<SatelliteGroup> satelliteGroups;
    private int selectedSatelliteGroupIndex;

    /// <summary>
    /// Per-constellation link flags, loaded from settings in the constructor and written back by
    /// the matching properties.
    /// </summary>
    private bool gpsAttenuationsLinked;
    private bool galileoAttenuationsLinked;
    private bool glonassAttenuationsLinked;
    private bool beiDouAttenuationsLinked;
    private bool navicAttenuationsLinked;
    private bool sbasAttenuationsLinked;

    /// <summary>
    /// Source of the satellite list refresh now running, or null when none is; a new refresh
    /// cancels it and waits up to one second for the field to clear.
    /// </summary>
    private CancellationTokenSource liveViewSatListTokenSource;

    private readonly bool canChangeSatCountLimitMode;

    private readonly ICommand resetSatCountLimitCommand;
    private readonly ICommand linkAttenuationSliderCommand;

    #endregion

    #region Properties

    public ConnectionStatus ConnectionStatus => output.ConnectionStatus;

    public int BufferUnderrunCount => output.BufferUnderrunCount;

    public bool ShowBufferLevel => EditedScenario.OutputDevice == OutputDevice.USBRealTime;

    /// <summary>
    /// Shows the throttled displayBufferLevel, not the live output value, clamped to the range from
    /// 0 to a resource limit.
    /// </summary>
    public int BufferLevel => Math.Clamp(displayBufferLevel, 0, ResourceArrays.GetInt32(11));

    /// <summary>
    /// Averages up to three recent samples, clamps the result and truncates it to int; cpuUsages
    /// must hold a sample before this is read, because Average throws on an empty sequence.
    /// </summary>
    public int CpuUsage => (int)Math.Clamp(cpuUsages.Average(), ResourceArrays.GetDouble(0), ResourceArrays.GetDouble(3));

    public IEnumerable<SatCountLimitMode> AvailableSatCountLimitModes => avalivableSatCountLimitModes;

    public SatCountLimitMode SatCountLimitMode
    {
        get => output.SatCountLimitMode;
        // The mode decides which parts of the UI are enabled, so the three properties derived from
        // it are announced again after the output takes the new value.
        set
        {
            output.SatCountLimitMode = value;
            OnPropertyChangedUI(nameof(TotalSatCountEnabled));
            OnPropertyChangedUI(nameof(AutomaticSatCountLimit));
            OnPropertyChangedUI(nameof(IsManualSatelliteSelectionAllowed));
        }
    }

    /// <summary>
    /// True for Automatic and ClassicUI, false for any other mode.
    /// </summary>
    public bool TotalSatCountEnabled => SatCountLimitMode switch
    {
        SatCountLimitMode.Automatic or SatCountLimitMode.ClassicUI => true,
        _ => false
    };

    public int AutomaticSatCountLimit
    {
        get => output.AutomaticSatCountLimit;
        // After the output takes the new automatic limit, GpsSatCountLimit is announced again so
        // the UI reads it back from the output.
        set
        {
            output.AutomaticSatCountLimit = value;
            OnPropertyChangedUI(nameof(GpsSatCountLimit));
        }
    }

    public int GpsSatCountLimit
    {
        get => output.GpsSatCountLimit;
        // Writes straight to the output, then raises the presence property, which is computed from
        // the output; the other constellation limit setters follow the same pattern.
        set
        {
            output.GpsSatCountLimit = value;
            OnPropertyChanged(nameof(IsGpsPresent), false);
        }
    }

    public int GalileoSatCountLimit
    {
        get => output.GalileoSatCountLimit;
        set
        {
            output.GalileoSatCountLimit = value;
            OnPropertyChanged(nameof(IsGalileoPresent), false);
        }
    }

    public int GlonassSatCountLimit
    {
        get => output.GlonassSatCountLimit;
        set
        {
            output.GlonassSatCountLimit = value;
            OnPropertyChanged(nameof(IsGlonassPresent), false);
        }
    }

    public int BeiDouSatCountLimit
    {
        get => output.BeiDouSatCountLimit;
        set
        {
            output.BeiDouSatCountLimit = value;
            OnPropertyChanged(nameof(IsBeiDouPresent), false);
        }
    }

    public int NavicSatCountLimit
    {
        get => output.NavicSatCountLimit;
        set
        {
            output.NavicSatCountLimit = value;
            OnPropertyChanged(nameof(IsNavicPresent), false);
        }
    }

    public int SbasSatCountLimit
    {
        get => output.SbasSatCountLimit;
        set
        {
            output.SbasSatCountLimit = value;
            OnPropertyChanged(nameof(IsSbasPresent), false);
        }
    }

    /// <summary>
    /// Presence is asked of the output on each read, so the UI sees a change only when one of these
    /// names is announced.
    /// </summary>
    public bool IsGpsPresent => output.IsConstellationPresent(ConstellationType.GPS);
    public bool IsGalileoPresent => output.IsConstellationPresent(ConstellationType.Galileo);
    public bool IsGlonassPresent => output.IsConstellationPresent(ConstellationType.GLONASS);
    public bool IsBeiDouPresent => output.IsConstellationPresent(ConstellationType.BeiDou);
    public bool IsNavicPresent => output.IsConstellationPresent(ConstellationType.NavIC);
    public bool IsSbasPresent => output.IsConstellationPresent(ConstellationType.SBAS);

    public BindingList<SatelliteGroup> SatelliteGroups
    {
        get => satelliteGroups;
        // Unhooks the handler from every group of the old list before hooking every group of the
        // new one, so a replaced list stops feeding link changes back here.
        private set
        {
            if (value == satelliteGroups)
            {
                return;
            }

            if (satelliteGroups is not null)
            {
                foreach (var satelliteGroup in satelliteGroups)
                {
                    satelliteGroup.PropertyChanged -= OnSatGroupPropertyChanged;
                }
            }

            satelliteGroups = value;

            foreach (var satelliteGroup in satelliteGroups)
            {
                satelliteGroup.PropertyChanged += OnSatGroupPropertyChanged;
            }

            OnPropertyChangedUI(nameof(SatelliteGroups));
        }
    }

    public int SelectedSatelliteGroupIndex
    {
        get => selectedSatelliteGroupIndex;
        set
        {
            if (value == selectedSatelliteGroupIndex)
            {
                return;
            }

            selectedSatelliteGroupIndex = value;
            OnPropertyChangedUI(nameof(SelectedSatelliteGroupIndex));
        }
    }

    /// <summary>
    /// Pushes the flag to the first GPS group, saves it and then notifies. The early return on an
    /// equal value ends the round trip: if the group raises its own change,
    /// OnSatGroupPropertyChanged sets this property again with the same value.
    /// </summary>
    public bool GpsAttenuationsLinked
    {
        get => gpsAttenuationsLinked;
        set
        {
            if (value == gpsAttenuationsLinked)
            {
                return;
            }

            gpsAttenuationsLinked = value;

            // FirstOrDefault: when there is no GPS group, the flag is still stored and saved.
            var gpsSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.GPS);

            if (gpsSatelliteGroup is not null)
            {
                gpsSatelliteGroup.AttenuationsLinked = value;
            }

            // Saved on each real change, so the constructor can restore it the next time.
            ViewModelLocator.Settings.GpsAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(GpsAttenuationsLinked));
        }
    }

    /// <summary>
    /// Same steps as GpsAttenuationsLinked, applied to the first Galileo group.
    /// </summary>
    public bool GalileoAttenuationsLinked
    {
        get => galileoAttenuationsLinked;
        set
        {
            if (value == galileoAttenuationsLinked)
            {
                return;
            }

            galileoAttenuationsLinked = value;

            var galileoSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.Galileo);

            if (galileoSatelliteGroup is not null)
            {
                galileoSatelliteGroup.AttenuationsLinked = value;
            }

            ViewModelLocator.Settings.GalileoAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(GalileoAttenuationsLinked));
        }
    }

    /// <summary>
    /// Same steps as GpsAttenuationsLinked, applied to the first GLONASS group.
    /// </summary>
    public bool GlonassAttenuationsLinked
    {
        get => glonassAttenuationsLinked;
        set
        {
            if (value == glonassAttenuationsLinked)
            {
                return;
            }

            glonassAttenuationsLinked = value;

            var glonassSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.GLONASS);

            if (glonassSatelliteGroup is not null)
            {
                glonassSatelliteGroup.AttenuationsLinked = value;
            }

            ViewModelLocator.Settings.GlonassAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(GlonassAttenuationsLinked));
        }
    }

    /// <summary>
    /// Same steps as GpsAttenuationsLinked, applied to the first BeiDou group.
    /// </summary>
    public bool BeiDouAttenuationsLinked
    {
        get => beiDouAttenuationsLinked;
        set
        {
            if (value == beiDouAttenuationsLinked)
            {
                return;
            }

            beiDouAttenuationsLinked = value;

            var beiDouSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.BeiDou);

            if (beiDouSatelliteGroup is not null)
            {
                beiDouSatelliteGroup.AttenuationsLinked = value;
            }
            
            ViewModelLocator.Settings.BeiDouAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(BeiDouAttenuationsLinked));
        }
    }

    /// <summary>
    /// Same steps as GpsAttenuationsLinked, applied to the first NavIC group.
    /// </summary>
    public bool NavicAttenuationsLinked
    {
        get => navicAttenuationsLinked;
        set
        {
            if (value == navicAttenuationsLinked)
            {
                return;
            }

            navicAttenuationsLinked = value;

            var navicSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.NavIC);

            if (navicSatelliteGroup is not null)
            {
                navicSatelliteGroup.AttenuationsLinked = value;
            }
            
            ViewModelLocator.Settings.NavicAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(NavicAttenuationsLinked));
        }
    }

    /// <summary>
    /// Same steps as GpsAttenuationsLinked, applied to the first SBAS group.
    /// </summary>
    public bool SbasAttenuationsLinked
    {
        get => sbasAttenuationsLinked;
        set
        {
            if (value == sbasAttenuationsLinked)
            {
                return;
            }

            sbasAttenuationsLinked = value;

            var sbasSatelliteGroup = SatelliteGroups.FirstOrDefault(satGroup => satGroup.ConstellationType == ConstellationType.SBAS);

            if (sbasSatelliteGroup is not null)
            {
                sbasSatelliteGroup.AttenuationsLinked = value;
            }

            ViewModelLocator.Settings.SbasAttenuationsLinked = value;
            ViewModelLocator.Settings.Save();

            OnPropertyChangedUI(nameof(SbasAttenuationsLinked));
        }
    }

    /// <summary>
    /// The null-conditional yields false while output is null, so manual selection is allowed only
    /// when the output exists and is in ClassicUI mode.
    /// </summary>
    public bool IsManualSatelliteSelectionAllowed => output?.SatCountLimitMode == SatCountLimitMode.ClassicUI;

    public bool CanChangeSatCountLimitMode => canChangeSatCountLimitMode;

    public ICommand ResetSatCountLimitCommand => resetSatCountLimitCommand;

    public ICommand LinkAttenuationSliderCommand => linkAttenuationSliderCommand;

    #endregion

    #region Constructors

    /// <summary>
    /// Takes the shared timeline view model from LabSatClassicViewModel.Instance; the cast of its
    /// edited output throws InvalidCastException if that output is of another type.
    /// </summary>
    public LabSatRTLiveOutputViewModel() : base(viewModel: LabSatClassicViewModel.Instance.ViewModel)
    {
        viewModel = LabSatClassicViewModel.Instance.ViewModel;
        applicationService = viewModel.ApplicationService;
        output = (LabSatRealTimeOutput)viewModel.EditedOutput;

        canChangeSatCountLimitMode = LabSatClassicViewModel.Instance.CanChangeSatelliteCountLimitMode; // Grab this property value because it might change during the output lifetime.

        // Enum.GetValues returns a new array of every defined mode, sorted by underlying value.
        avalivableSatCountLimitModes = Enum.GetValues<SatCountLimitMode>();

        resetSatCountLimitCommand = new WPF.Utilities.RelayCommand(DoResetSatCountLimit);
        linkAttenuationSliderCommand = new WPF.Utilities.RelayCommand(DoLinkAttenuationSlider);

        // Must exist before the sampling loop starts, because the loop checks it on its first
        // pass.
        cancellationTokenSource = new CancellationTokenSource();

        // Must be created before RequestPerformanceCounterAsync is called: the method runs
        // synchronously up to its first await, so the first sample is added while the constructor
        // is still running.
        cpuUsages = [];

        // We run this task throughout the setup, so that even before simulation finished preparation we can display the cpu usage in the classic UI.
        requestPerformanceCounterTask = RequestPerformanceCounterAsync();

        // The returned task is discarded, and the constructor does not wait for loading to finish.
        _ = StartLoadingAsync();

        // With AutoReset false, each Start raises Elapsed once, about 100 ms later.
        previewOutputTimer = new System.Timers.Timer(100.0)
        {
            AutoReset = false
        };

        previewOutputTimer.Elapsed += UpdatePreviewOutput;

        lastBufferLevelTimestamp = DateTime.Now;
        // Seeds the throttled value so BufferLevel shows the current level before any change event
        // arrives.
        displayBufferLevel = output.BufferLevel;

        // Both subscriptions are removed in DisposeVM.
        output.PropertyChanged += OnOutputPropertyChanged;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;

        // Assigned through the setter so that every group gets OnSatGroupPropertyChanged.
        SatelliteGroups = viewModel.SatelliteGroups;

        // Restore last known values.
        gpsAttenuationsLinked = ViewModelLocator.Settings.GpsAttenuationsLinked;
        // These fields are set directly rather than through the properties, so nothing is saved
        // back here and the groups' own AttenuationsLinked values are left as they are.
        galileoAttenuationsLinked = ViewModelLocator.Settings.GalileoAttenuationsLinked;
        glonassAttenuationsLinked = ViewModelLocator.Settings.GlonassAttenuationsLinked;
        beiDouAttenuationsLinked = ViewModelLocator.Settings.BeiDouAttenuationsLinked;
        navicAttenuationsLinked = ViewModelLocator.Settings.NavicAttenuationsLinked;
        sbasAttenuationsLinked = ViewModelLocator.Settings.SbasAttenuationsLinked;
    }

    #endregion

    #region Private

    /// <summary>
    /// Samples CPU usage until cancellationTokenSource is cancelled. For example, samples 10, 20,
    /// 30 and 40 leave 20, 30 and 40 in the window, and CpuUsage then averages 30. Cancellation is
    /// checked only between passes and the delay is not given the token, so DisposeVM's Wait can
    /// last up to one delay.
    /// </summary>
    private async Task RequestPerformanceCounterAsync()
    {
        while (!cancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                cpuUsages.Add(applicationService.GetCurrentCpuUsage());

                if (cpuUsages.Count > 3)
                {
                    // Keeps only the newest three samples by building a new list from TakeLast(3).
                    cpuUsages = [.. cpuUsages.TakeLast(3)];
                }

                OnPropertyChangedUI(nameof(CpuUsage));
            }
            catch
            {
                // We don't want to display a useless exception when performance counter cannot be retrieved, just silence the exception and attempt to retrieve again.
            }

            // ConfigureAwait(false): passes after the first continue on a thread-pool thread.
            await Task.Delay(ResourceArrays.GetInt32(65)).ConfigureAwait(false);
        }
    }

    private async void StartMonitoring()
    {
        await RequestPerformanceCounterAsync();
    }

    // Retrieve the live satellite lists in a background thread using a custom cancellation token.
    // Change notifications are raised in the UI thread.
    private void UpdateVisibleSatellites()
    {
        // The whole refresh runs on the thread pool, so the caller returns at once.
        _ = Task.Run(async () =>
        {
            // The start time limits the wait for the previous refresh to about one second.
            var start = DateTime.Now;
            var satelliteGroupsChanged = false;

            // Any ListChanged event on the group list sets this flag, and the polling loop exits
            // on its next check.
            void OnSatelliteGroupsListChanged(object sender, ListChangedEventArgs args) => satelliteGroupsChanged = true;

            if (liveViewSatListTokenSource is not null)
            {
                // Cancels the running refresh; that refresh sees the request on its next loop
                // check, then disposes its source and clears the shared field.
                await liveViewSatListTokenSource.CancelAsync();

                // Wait for the previous retrieval to release its token source.
                while (liveViewSatListTokenSource is not null && DateTime.Now - start < TimeSpan.FromSeconds(1))
                {
                    await Task.Delay(250);
                }
            }

            // The new source cancels itself after 10 seconds, so a refresh polls for at most about
            // that long unless it is replaced or the list changes.
            liveViewSatListTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            // Local copy, so the loop and the cleanup keep using this instance even after a newer
            // refresh replaces the shared field.
            var tokenSource = liveViewSatListTokenSource;

            SatelliteGroups.ListChanged += OnSatelliteGroupsListChanged;

            await Task.Delay(ResourceArrays.GetInt32(11));

            // Ends on cancellation (by a newer refresh, by DisposeVM or by the 10-second timeout)
            // or when the group list changes.
            while (tokenSource is not null && !tokenSource.IsCancellationRequested)
            {
                if (satelliteGroupsChanged)
                {
                    break;
                }

                // Both reads are made off the UI thread; only the group updates are marshalled to
                // it.
                var signalsAndLevels = output.GetSignalsAndLevels();
                var visibleSatellites = output.GetVisibleSatellites();

                // Each group's lists are updated on the UI thread at the given priority, looked up
                // by the group's constellation type; the loop waits for this before it delays and
                // polls again.
                await applicationService.BeginInvoke(() =>
                {
                    SatelliteGroups.ForEach(satGroup => satGroup.UpdateSatelliteLists(visibleSatellites[satGroup.ConstellationType], signalsAndLevels.Item1, signalsAndLevels.Item2, forceRefresh: false));

                    OnPropertyChangedUI(nameof(CpuUsage));
                    OnPropertyChangedUI(StringLookup.LookupString(28026));
                }, OperationPriority.SatListRetrievalFromSimulationData);

                await Task.Delay(ResourceArrays.GetInt32(85));
            }

            SatelliteGroups.ListChanged -= OnSatelliteGroupsListChanged;

            tokenSource?.Dispose();

            // Clears the shared field only if no newer refresh has put its own source there; the
            // wait at the start of a new refresh watches for this null.
            if (liveViewSatListTokenSource == tokenSource)
            {
                liveViewSatListTokenSource = null;
            }
        });
    }

    /// <summary>
    /// Resets the automatic limit to a resource default through the property, so the output is
    /// updated and GpsSatCountLimit is announced again.
    /// </summary>
    private void DoResetSatCountLimit(object o) => AutomaticSatCountLimit = ResourceArrays.GetInt32(78);

    /// <summary>
    /// Toggles the link flag of the selected group's constellation; an index out of range makes
    /// ElementAtOrDefault return null, which matches no case, so nothing happens.
    /// </summary>
    private void DoLinkAttenuationSlider(object o)
    {
        switch (SatelliteGroups.ElementAtOrDefault(SelectedSatelliteGroupIndex)?.ConstellationType)
        {
            case ConstellationType.GPS:
                GpsAttenuationsLinked = GpsAttenuationsLinked == false;
                break;
            case ConstellationType.Galileo:
                GalileoAttenuationsLinked = GalileoAttenuationsLinked == false;
                break;
            case ConstellationType.GLONASS:
                GlonassAttenuationsLinked = GlonassAttenuationsLinked == false;
                break;
            case ConstellationType.BeiDou:
                BeiDouAttenuationsLinked = BeiDouAttenuationsLinked == false;
                break;
            case ConstellationType.NavIC:
                NavicAttenuationsLinked = NavicAttenuationsLinked == false;
                break;
            case ConstellationType.SBAS:
                SbasAttenuationsLinked = SbasAttenuationsLinked == false;
                break;
        }
    }

    /// <summary>
    /// Copies a group's AttenuationsLinked into the matching property, which saves it and pushes it
    /// to the first group of that constellation; other property names are ignored. A sender that is
    /// not a SatelliteGroup, or a constellation outside the six handled, throws.
    /// </summary>
    private void OnSatGroupPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(SatelliteGroup.AttenuationsLinked))
        {
            var satelliteGroup = sender as SatelliteGroup ?? throw new ArgumentException(nameof(sender), nameof(sender));

            switch (satelliteGroup.ConstellationType)
            {
                case ConstellationType.GPS:
                    GpsAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                case ConstellationType.Galileo:
                    GalileoAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                case ConstellationType.GLONASS:
                    GlonassAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                case ConstellationType.BeiDou:
                    BeiDouAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                case ConstellationType.NavIC:
                    NavicAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                case ConstellationType.SBAS:
                    SbasAttenuationsLinked = satelliteGroup.AttenuationsLinked;
                    break;
                default:
                    throw new Exception(nameof(satelliteGroup.ConstellationType) + satelliteGroup.ConstellationType.ToLongName());
            }
        }
    }

    /// <summary>
    /// Routes output changes: constellation and limit changes restart the satellite list refresh,
    /// TotalSatCount announces its dependent properties again, and BufferLevel updates the
    /// throttled display value.
    /// </summary>
    private void OnOutputPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(LabSatRealTimeOutput.EnabledConstellations):
            case nameof(LabSatRealTimeOutput.SatCountLimitMode):
            case nameof(LabSatRealTimeOutput.AutomaticSatCountLimit):
            case nameof(LabSatRealTimeOutput.GpsSatCountLimit):
            case nameof(LabSatRealTimeOutput.GalileoSatCountLimit):
            case nameof(LabSatRealTimeOutput.GlonassSatCountLimit):
            case nameof(LabSatRealTimeOutput.BeiDouSatCountLimit):
            case nameof(LabSatRealTimeOutput.NavicSatCountLimit):
            case nameof(LabSatRealTimeOutput.SbasSatCountLimit):
                UpdateVisibleSatellites();
                break;
            case nameof(BaseOutput.TotalSatCount):
                OnPropertyChangedUI(nameof(TotalSatCount));
                OnPropertyChangedUI(nameof(OutputDuration));
                OnPropertyChangedUI(StringLookup.LookupString(19198));
                OnPropertyChangedUI(StringLookup.LookupString(19151));
                OnPropertyChangedUI(StringLookup.LookupString(19167));
                OnPropertyChangedUI(StringLookup.LookupString(19246));
                break;
            case nameof(LabSatRealTimeOutput.BufferLevel):
                var timestamp = DateTime.Now;

                // Don't block the main thread when the underlying value may change too often.
                if (timestamp - lastBufferLevelTimestamp >= TimeSpan.FromMilliseconds(ResourceArrays.GetDouble(11)))
                {
                    // A change that arrives within the interval after the last accepted one is
                    // dropped, so displayBufferLevel can lag behind the output until the next
                    // change is accepted.
                    lastBufferLevelTimestamp = timestamp;

                    displayBufferLevel = output.BufferLevel;
                }
                break;
        }
    }

    /// <summary>
    /// When the timeline view model replaces its group list, the handlers are moved through the
    /// setter and the satellite list refresh starts again.
    /// </summary>
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(SimulationTimelineViewModel.SatelliteGroups))
        {
            SatelliteGroups = viewModel.SatelliteGroups;

            UpdateVisibleSatellites();
        }
    }

    /// <summary>
    /// Compares the output's whole-second progress with progressStarted and rebuilds the header
    /// only when the value has grown, so events that repeat the same second do no expensive work.
    /// </summary>
    protected override void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs args)
    {
        base.OnOutputProgressChanged(sender, args);

        var outputMinutes = output.GetSimulationProgressWholeSeconds(args.SimulatedTimeFromStart);

        if (outputMinutes > progressStarted)
        {
            // Stops any pending preview so a predicted header cannot overwrite the real one set
            // below.
            previewOutputTimer?.Stop();

            progressStarted = outputMinutes;

            // Accurate time is very expensive to calculate, so avoid calling it multiple times.
            var time = output.GetAccurateSimulationTime(args.SimulatedTime);
            // The elapsed time comes from the same whole-second value just stored in
            // progressStarted.
            var elapsedTimeFromStart = TimeSpan.FromSeconds(outputMinutes);

            SetHeader(time, elapsedTimeFromStart);
        }
    }

    /// <summary>
    /// Order matters: the sampling loop is cancelled and waited for, then the refresh is cancelled,
    /// the event handlers are removed, and the group list is emptied before the base class
    /// disposes.
    /// </summary>
    protected override void DisposeVM()
    {
        cancellationTokenSource.Cancel();

        requestPerformanceCounterTask.Wait();

        // Kill the current set of running retrievals future calculations.
        if (liveViewSatListTokenSource is not null)
        {
            liveViewSatListTokenSource.Cancel();
            liveViewSatListTokenSource.Dispose();
        }

        viewModel.PropertyChanged -= OnViewModelPropertyChanged;

        output.PropertyChanged -= OnOutputPropertyChanged;

        // Assigning an empty list through the setter unhooks OnSatGroupPropertyChanged from every
        // current group.
        SatelliteGroups = [];

        base.DisposeVM();
    }

    // Show the predicted progress before the real value actually changes if a delay has been detected.
    private void UpdatePreviewOutput(object sender, ElapsedEventArgs args)
    {
        // Rounded seconds by which the output's simulation time is ahead of UtcNow. For example,
        // 3.6 s ahead gives 4, and the header shows "-4" followed by a looked-up suffix; a value
        // not above the resource threshold shows zero elapsed time.
        var predictedProgress = Math.Round((output.SimulationTime - DateTime.UtcNow).TotalSeconds);

        if (predictedProgress > ResourceArrays.GetDouble(0))
        {
            var time = output.SimulationTime;
            var elapsedTimeFromStart = $"-{(int)predictedProgress}{StringLookup.LookupString(20423)}";

            SetHeader(time, elapsedTimeFromStart);
        }
        else
        {
            SetHeader(output.SimulationTime, TimeSpan.Zero);
        }
    }

    #endregion
}
