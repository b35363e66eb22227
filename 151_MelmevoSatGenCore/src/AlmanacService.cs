/*
 * Keeps the edited scenario's GNSS almanacs in step with its time and output mode. Almanac files
 * come from an AlmanacLibrary whose downloader depends on the scenario's provider. Each file is
 * parsed into a fresh Constellation and stored on the scenario. A load raises per-constellation
 * loading flags first, then fetches and applies each requested constellation on a background task,
 * and finally reports through AlmanacLoaded or AlmanacLoadingFailed plus property-change
 * notifications. Changes to the scenario's simulation time, output mode or provider start a reload
 * or swap the library.
 */
using Melmevo.Almanacs;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SatGen.Core;

public partial class AlmanacService : BaseSatGenService
{
    #region Members
    /// <summary>
    /// Replaced whenever the scenario's AlmanacProvider changes, so later loads use the matching
    /// downloader.
    /// </summary>
    private AlmanacLibrary almanacLibrary;
    /// <summary>
    /// UTC time of the last load pass. It is set after every pass, whether or not its
    /// constellations succeeded, and AutoAlmanacsOutOfDate compares against it.
    /// </summary>
    private DateTime almanacTime;
    /// <summary>
    /// Output mode seen at the previous OutputMode change, kept so the handler can tell whether
    /// Live was entered or left.
    /// </summary>
    private OutputMode scenarioOutputMode;
    /// <summary>
    /// Per-constellation flag that is true while a load pass still has that constellation pending;
    /// it is written both before the background task starts and from inside it.
    /// </summary>
    private readonly Dictionary<ConstellationType, bool> _isLoadingAlmanacs = [];
    #endregion

    public AlmanacService(SimulationModel simulationModel) : base(simulationModel)
    {
        this.almanacLibrary = CreateAlmanacLibrary(EditedScenario.AlmanacProvider);
        this.scenarioOutputMode = EditedScenario.OutputMode;
    }

    #region Public properties
    /// <summary>
    /// Built afresh on each read from the user's Personal folder plus the RLN and Almanacs
    /// subfolders.
    /// </summary>
    public string DefaultAlmanacPath
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RLN", "Almanacs");
    #endregion

    #region Public events
    public event EventHandler<EventArgs<ConstellationType>>? AlmanacLoaded;
    public event EventHandler<EventArgs<ConstellationType>>? AlmanacLoadingFailed;
    #endregion

    #region Public properties
    /// <summary>
    /// In Live mode the almanac is stale once it is more than 2.5 hours old: with now at 12:00 UTC,
    /// an almanacTime of 09:00 is before 09:30, so this is true. In any other mode it is stale
    /// unless it equals SimulationTime exactly.
    /// </summary>
    public bool AutoAlmanacsOutOfDate
        => EditedScenario.OutputMode == OutputMode.Live 
            ? this.almanacTime < DateTime.UtcNow - TimeSpan.FromHours(2.5)
            : this.almanacTime != EditedScenario.SimulationTime;

    /// <summary>
    /// Wraps the live dictionary without copying, so a held wrapper sees later flag changes; each
    /// read makes a new wrapper.
    /// </summary>
    public ReadOnlyDictionary<ConstellationType, bool> IsLoadingAlmanacs
        => new(this._isLoadingAlmanacs);
    #endregion

    #region Public methods
    public void AddAlmanacFileToHistory(ConstellationType constellationType, string almanacPath)
        => EditedScenario.AddAlmanacFileToHistory(constellationType, almanacPath);

    public void ApplyPendingChanges()
        => LoadAlmanacs();

    public bool SetAlmanac(ConstellationType constellationType, Almanac? almanac)
        => EditedScenario.SetAlmanac(constellationType, almanac);

    /// <summary>
    /// Converts the scenario's simulation time to GNSS time with leap seconds and parses the file
    /// into a new Constellation, passing every scenario constellation to the loader. A parse
    /// failure stores a null almanac. An empty path returns false without touching the scenario.
    /// </summary>
    public bool SetAlmanacFile(ConstellationType constellationType, string almanacPath)
    {
        Constellation constellation = Constellation.Create(constellationType);
        if (string.IsNullOrEmpty(almanacPath))
            return false;

        GnssTime simulationTime = GnssTime.FromUtc(EditedScenario.SimulationTime, LeapSecondsHelper.GetLeapSeconds());
        bool success = constellation.LoadAlmanac(
            almanacPath,
            ref simulationTime,
            [.. EditedScenario.Constellations.Values]
        );

        return SetAlmanac(constellationType, success ? constellation.Almanac : null);
    }

    /// <summary>
    /// Does nothing when the mode is unchanged. Auto starts a background load for this
    /// constellation only. Manual reloads the first history entry, if there is one. Any other mode
    /// is just stored.
    /// </summary>
    public void SetAlmanacMode(ConstellationType constellationType, AlmanacMode almanacMode)
    {
        if (EditedScenario.AlmanacModes[constellationType] == almanacMode)
            return;
        EditedScenario.SetAlmanacMode(constellationType, almanacMode);

        switch (almanacMode)
        {
            case AlmanacMode.Auto: LoadAlmanacs(constellationType); break;
            case AlmanacMode.Manual:
                string previousAlmanac = EditedScenario.AlmanacHistory[constellationType].FirstOrDefault(default(string)!)!;
                if (!string.IsNullOrEmpty(previousAlmanac))
                    SetAlmanacFile(constellationType, previousAlmanac);
                break;
        }
    }

    /// <summary>
    /// Targets the current UTC time in Live mode and the scenario's simulation time otherwise, with
    /// no way to cancel.
    /// </summary>
    public void LoadAlmanacs(ConstellationType? constellationType = null, bool forceDownload = false)
    {
        var almanacDate = EditedScenario.OutputMode == OutputMode.Live ? DateTime.UtcNow : EditedScenario.SimulationTime;
        this.LoadAlmanacs(almanacDate, CancellationToken.None, constellationType, forceDownload);
    }

    public void LoadAlmanacsForDate(DateTime utcTime, ConstellationType? constellationType = null, bool forceDownload = false)
        => this.LoadAlmanacs(utcTime, CancellationToken.None, constellationType, forceDownload);

    /// <summary>
    /// Returns at once and does the loading on a thread-pool task. With no constellation given,
    /// only those in Auto mode are processed; a named constellation is processed whatever its mode.
    /// </summary>
    internal void LoadAlmanacs(DateTime utcTime, CancellationToken token, ConstellationType? constellationType = null, bool forceDownload = false)
    {
        ConstellationType[] constellationTypesToProcess = constellationType is null
            ? [.. SatellitesService.GetConstellationTypes().Where(ct => EditedScenario.AlmanacModes[ct] == AlmanacMode.Auto)]
            : [constellationType.Value];

        // Store result of each download
        Dictionary<ConstellationType, bool> pLoadedAlmanacs = [];
        // Every known constellation's flag is reset here, so those outside this pass are marked
        // idle, and each starts with a result of true.
        foreach (ConstellationType ct in SatellitesService.GetConstellationTypes())
        {
            this._isLoadingAlmanacs[ct] = constellationTypesToProcess.Contains(ct);
            pLoadedAlmanacs[ct] = true;
        }
        this.OnPropertyChanged();

        Task.Run(() =>
        {
            foreach (ConstellationType ct in constellationTypesToProcess)
            {
                // The time is checked against the clock as each constellation comes up. In Live
                // mode a time older than 2.5 hours fails the constellation without downloading,
                // and in other modes so does any time unequal to SimulationTime.
                if (token.IsCancellationRequested || !this.AlmanacTimeAcceptableForOutputMode(utcTime))
                {
                    pLoadedAlmanacs[ct] = false;
                    this.UpdateIsLoadingAlmanacs(ct, loaded: false, cancellationToken: token);
                    continue;
                }

                // An empty path from the library means no file was obtained and counts as a
                // failure.
                string localAlmanacPath = this.almanacLibrary.GetAlmanac(ct, utcTime, forceDownload, false);
                if (string.IsNullOrEmpty(localAlmanacPath))
                {
                    pLoadedAlmanacs[ct] = false;
                    this.UpdateIsLoadingAlmanacs(ct, loaded: false, cancellationToken: token);
                    continue;
                }

                pLoadedAlmanacs[ct] = this.SetAlmanacFile(ct, localAlmanacPath);
            }

            // Recorded even when some or all constellations failed.
            this.almanacTime = utcTime;

            // Reports each processed constellation again with its stored result and no token, so
            // that result alone picks the event; constellations already reported as failed inside
            // the loop are reported a second time here.
            foreach (ConstellationType ct in constellationTypesToProcess)
                this.UpdateIsLoadingAlmanacs(ct, pLoadedAlmanacs[ct], null);
        });
    }
    #endregion

    #region Private methods
    /// <summary>
    /// A ThirdParty provider selects the third-party downloader and any other value selects the
    /// server downloader; local storage uses default options.
    /// </summary>
    private static AlmanacLibrary CreateAlmanacLibrary(AlmanacProvider almanacProvider) =>
        new(almanacProvider == AlmanacProvider.ThirdParty
            ? new AlmanacThirdPartyDownloader()
            : new AlmanacServerDownloader(),
            default(AlmanacLocalStorageOptions)
        );

    private bool AlmanacTimeAcceptableForOutputMode(in DateTime almanacTime)
        => EditedScenario.OutputMode == OutputMode.Live 
            ? almanacTime >= DateTime.UtcNow - TimeSpan.FromHours(2.5) 
            : almanacTime == EditedScenario.SimulationTime;

    /// <summary>
    /// Clears the flag before raising events, so handlers already see the constellation as idle. A
    /// null token skips the cancellation check, while a cancelled token turns even a successful
    /// load into AlmanacLoadingFailed.
    /// </summary>
    private void UpdateIsLoadingAlmanacs(ConstellationType constellationType, bool loaded, CancellationToken? cancellationToken)
    {
        this._isLoadingAlmanacs[constellationType] = false;
        OnPropertyChanged();
        OnPropertyChanged(nameof(AutoAlmanacsOutOfDate));

        if (loaded && (cancellationToken is null || !cancellationToken.Value.IsCancellationRequested))
            this.AlmanacLoaded?.Invoke(this, new(constellationType));
        else
            this.AlmanacLoadingFailed?.Invoke(this, new(constellationType));
    }
    #endregion

    #region Event handlers
    protected override void OnEditedScenarioPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        base.OnEditedScenarioPropertyChanged(sender, e);

        switch (e.PropertyName)
        {
            case nameof(Scenario.SimulationTime):
                this.LoadAlmanacs();
                break;
            case nameof(Scenario.OutputMode):
                // Reloads only when switching into or out of Live, because only then does the
                // target time move between the clock and SimulationTime. The stored mode has to be
                // updated after this comparison, not before.
                if (this.scenarioOutputMode == OutputMode.Live || EditedScenario.OutputMode == OutputMode.Live)
                    this.LoadAlmanacs();
                this.scenarioOutputMode = EditedScenario.OutputMode;
                break;
            case nameof(Scenario.AlmanacProvider):
                // Only the downloader changes; no reload is started.
                this.almanacLibrary = CreateAlmanacLibrary(EditedScenario.AlmanacProvider);
                break;
        }
    }

    protected override void DisposeService()
    {
        this.SimulationModel.PropertyChanged -= OnSimulationModelPropertyChanged;
        base.DisposeService();
    }
    #endregion
}
