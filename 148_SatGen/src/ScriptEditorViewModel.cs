/*
 * Keeps a scenario's list of script wrappers in sync with the edited scenario and sends the
 * selected script's text through the import step, feeding the results into the timeline and an
 * output log. Add, remove and clear calls change EditedScenario.Scripts, then RefreshScripts
 * rebuilds the ScriptItem wrappers and moves the selection. A timer is given ValidateContentAsync
 * as its action; RequestPreview schedules it, and changes to simulation location, output SimTime
 * or a reloaded scenario call RequestPreview while the editor is in Script mode. Parsing runs on a
 * worker task, and the flag set around it keeps the start-position lines from being rewritten
 * until it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

internal class ScriptEditorViewModel : ScenarioEditorViewModel
{
    #region Private members

    /// <summary>
    /// The regex in MatchCoordinateLine needs whitespace after the command, so this name does not
    /// match lines that begin with the longer StartLongitudeCommand.
    /// </summary>
    private const string StartLatitudeCommand = "GEODETIC_START";
    private const string StartLongitudeCommand = "GEODETIC_START_VEL";

    private readonly ImportViewModel _importViewModel;
    private readonly SimulationTimelineViewModel _timelineViewModel;
    private readonly OutputViewModel _outputViewModel;
    private readonly AppSettings _appSettings;
    /// <summary>
    /// Built in the constructor with ValidateContentAsync as its action; RequestPreview is the only
    /// place it is scheduled.
    /// </summary>
    private readonly CoefficientTimer _onModifiedScriptChanged;

    /// <summary>
    /// ScriptItem wrappers rebuilt by RefreshScripts; each one has ScriptPropertyChanged attached
    /// until the next rebuild.
    /// </summary>
    private IEnumerable<ScriptItem> _scripts;
    private ScriptOutputLog _scriptOutput;
    private bool _autoPreview;
    /// <summary>
    /// True from the start of ValidateContentAsync until its worker task ends;
    /// UpdateGeodeticsStartAndGeodeticsStartVel returns early while it is set.
    /// </summary>
    private bool _isHandlingScriptModification;
    #endregion Private members

    #region Events

    public event EventHandler<ScriptItem> ScriptChanged;
    public event EventHandler RunStarted;
    public event EventHandler<SatGenScriptParsedOutput> ScriptParsed;

    #endregion Events

    public ScriptEditorViewModel(
        SimulationModel simulationModel,
        ImportViewModel importViewModel,
        SimulationTimelineViewModel timelineViewModel,
        OutputViewModel outputViewModel,
        AppSettings appSettings) : base(simulationModel)
    {
        _importViewModel = importViewModel;
        _timelineViewModel = timelineViewModel;
        _outputViewModel = outputViewModel;
        _appSettings = appSettings;

        // The 500 and the name are passed straight to CoefficientTimer; the callback receives a
        // CancellationTokenSource that ValidateContentAsync ignores.
        _onModifiedScriptChanged = new CoefficientTimer(
            "ScriptPreview",
            500,
            new CoefficientTimer.TimedAction(ValidateContentAsync, null),
            null,
            null,
            null);

        AutoPreview = true;
        // ScriptOutput is created before RefreshScripts runs, because the ScriptChanged handlers
        // it raises may read the log.
        ScriptOutput = new ScriptOutputLog();

        RefreshScripts(null);

        // Both subscriptions are removed in DisposeVM.
        outputViewModel.ParameterPropertyChanged += OutputViewModel_ParameterPropertyChanged;
        _appSettings.PropertyChanged += AppSettings_PropertyChanged;
    }

    #region Properties

    public IEnumerable<ScriptItem> Scripts => _scripts;

    public ScriptItem SelectedScript
    {
        // Returns the first item flagged IsSelected, or null when the list is empty or not built
        // yet.
        get => Scripts?.FirstOrDefault(_ => _.IsSelected);
        set
        {
            // A null value is ignored, so the selection cannot be cleared through this setter.
            // Otherwise every item is deselected first, so only one item stays selected.
            if (value != null)
            {
                Scripts.ForEach(_ => _.IsSelected = false);
                value.IsSelected = true;
                OnPropertyChangedUI();
            }
        }
    }

    public bool AutoPreview
    {
        get => _autoPreview;
        set
        {
            _autoPreview = value;
            OnPropertyChangedUI();
        }
    }

    public ScriptOutputLog ScriptOutput
    {
        get => _scriptOutput;
        private set
        {
            _scriptOutput = value;
            OnPropertyChangedUI();
        }
    }

    #region Private Properties

    private Geodetic StartPosition
    {
        get => _appSettings.ScriptStartPosition;
        set
        {
            // Writes to the settings and saves them only when the position actually changes, which
            // avoids a save on every parse that gives the same start.
            if (_appSettings.ScriptStartPosition == value)
            {
                return;
            }

            _appSettings.ScriptStartPosition = value;
            _appSettings.Save();
        }
    }

    #endregion Private Properties

    #endregion Properties

    #region Methods

    public void AddScript(Script script = null)
    {
        Script newScript = script ?? new Script();

        EditedScenario.Scripts.Add(newScript);

        RefreshScripts(newScript);

        // Only a blank script created here gets start lines written into it. A script passed in,
        // including the one from RefreshEditedScenario, keeps its text.
        if (script == null)
        {
            UpdateGeodeticsStartAndGeodeticsStartVel();
        }
    }

    public void RemoveScript(Script script = null)
    {
        // With no argument, removes the script whose ScriptNum matches the current selection.
        script ??= EditedScenario.Scripts.FirstOrDefault(_ => _.ScriptNum == SelectedScript?.ScriptNum);

        if (script != null)
        {
            Script nextScript = null;
            int selectedIndex = EditedScenario.Scripts.IndexOf(script);
            // Selection moves to the previous script. With scripts [A, B, C], removing B selects
            // A. Removing A leaves nextScript null, and RefreshScripts then falls back to the
            // first remaining script, B.
            if (selectedIndex > 0 && EditedScenario.Scripts.Count > 1)
            {
                nextScript = EditedScenario.Scripts[selectedIndex - 1];
            }

            EditedScenario.Scripts.Remove(script);
            RefreshScripts(nextScript);
        }
    }

    public void ClearScripts()
    {
        EditedScenario.Scripts.Clear();
        RefreshScripts(null);
    }

    public void RefreshScripts(Script script = null)
    {
        // Detaches the handler from the old wrappers so they stop raising ScriptChanged once they
        // are replaced.
        if (_scripts != null)
        {
            foreach (ScriptItem oldScript in Scripts)
            {
                oldScript.PropertyChanged -= ScriptPropertyChanged;
            }
        }

        // The number to reselect is read before _scripts is replaced, because SelectedScript reads
        // the old list. An explicit script takes priority over the current selection.
        long? scriptNum = script?.ScriptNum ?? SelectedScript?.ScriptNum;
        _scripts = EditedScenario.Scripts.Select(_ => new ScriptItem(_)).ToList();

        // If the remembered number no longer exists, for example after its script was removed, the
        // first script is selected instead.
        ScriptItem selectedScript = Scripts.FirstOrDefault(_ => _.ScriptNum == scriptNum);
        if (selectedScript != null)
        {
            selectedScript.IsSelected = true;
        }
        else if (Scripts.Any())
        {
            Scripts.First().IsSelected = true;
        }

        foreach (ScriptItem newScript in Scripts)
        {
            newScript.PropertyChanged += ScriptPropertyChanged;
        }

        OnPropertyChangedUI(nameof(Scripts));
        OnPropertyChangedUI(nameof(SelectedScript));

        // ScriptChanged fires after every rebuild that leaves something selected, even when the
        // selection did not change.
        if (SelectedScript != null)
        {
            ScriptChanged?.Invoke(this, SelectedScript);
        }
    }

    public void RequestPreview(TimeSpan? delay = null)
    {
        _onModifiedScriptChanged?.Schedule(delay);
    }

    private void ValidateContentAsync(CancellationTokenSource _)
    {
        // With nothing selected, nothing is parsed and the busy state is left untouched.
        if (SelectedScript == null)
        {
            return;
        }

        ScriptOutput.Clear();
        RunStarted?.Invoke(this, EventArgs.Empty);
        _isHandlingScriptModification = true;
        simulation.IsBusy = true;

        // The import runs on a thread-pool task, so the log, timeline and events below are updated
        // off the calling thread.
        Task.Run(() =>
        {
            SatGenScriptParsedOutput output = null;

            try
            {
                // output is passed by reference and can still be null if ImportScript throws;
                // ScriptParsed is raised with it in that case too.
                bool success = _importViewModel.ImportScript(SelectedScript.Contents, _outputViewModel.OutputParameters, out output);

                // Errors take priority over the success flag. Each error becomes its own log
                // entry, with its line shifted by one.
                if (output.Errors.Length > 0)
                {
                    foreach (SatGenScriptParsingError error in output.Errors)
                    {
                        ScriptOutput.Add(ScriptStatus.Error, error.Message, error.Line + 1);
                    }
                }
                else if (success)
                {
                    // Storing the parsed start goes through StartPosition, which saves the
                    // settings only on a change.
                    StartPosition = output.StartingPosition;

                    // The timeline is cleared before the script's events are replayed, so results
                    // from a previous parse do not pile up.
                    _timelineViewModel.ResetTimeline();

                    foreach (SatGenScriptTimelineEvent timelineEvent in output.Timeline)
                    {
                        if (timelineEvent.ElapsedTime != null)
                        {
                            // A negative Prn applies the change to every satellite of that
                            // constellation at the event's elapsed time. If eight satellites are
                            // there, eight changes are added, each with the same Selected and
                            // Attenuation.
                            if (timelineEvent.SatelliteTimelineChange.Prn < 0)
                            {
                                foreach (SatelliteAtPositionViewModel satellite in _timelineViewModel.GetSatellitesAtPosition(timelineEvent.ElapsedTime)[timelineEvent.SatelliteTimelineChange.ConstellationType])
                                {
                                    SatelliteTimelineChange timelineChange = new SatelliteTimelineChange(
                                        timelineEvent.SatelliteTimelineChange.ConstellationType,
                                        satellite.Prn,
                                        timelineEvent.SatelliteTimelineChange.Selected,
                                        timelineEvent.SatelliteTimelineChange.Attenuation);

                                    _timelineViewModel.AddChangeAtElapsedTime(timelineEvent.ElapsedTime.Value, timelineChange, false);
                                }
                            }
                            else
                            {
                                _timelineViewModel.AddChangeAtElapsedTime(timelineEvent.ElapsedTime.Value, timelineEvent.SatelliteTimelineChange, false);
                            }
                        }
                        else if (timelineEvent.WaypointID != null)
                        {
                            _timelineViewModel.AddChangeAtWaypoint(timelineEvent.WaypointID.Value, timelineEvent.SatelliteTimelineChange, false);
                        }
                    }

                    // The timeline is refreshed once, after all changes have been added.
                    _timelineViewModel.ForceTimelineRefresh();

                    StringBuilder timeAndDistanceOutput = new StringBuilder();
                    timeAndDistanceOutput.AppendLine($"Total distance: {output.TotalDistance:F4}m");
                    timeAndDistanceOutput = timeAndDistanceOutput.AppendLine($"Total time:     {output.TotalTime:F4}s");

                    if (output.Warnings.Length > 0)
                    {
                        timeAndDistanceOutput.AppendLine().AppendLine("Warnings:");
                        foreach (SatGenScriptParsingError error in output.Warnings)
                        {
                            // Warning lines are written as stored, with no shift, unlike the error
                            // entries above.
                            timeAndDistanceOutput.AppendLine($"- [{error.Line}] {error.Message}");
                        }
                    }

                    ScriptOutput.Add(ScriptStatus.OK, timeAndDistanceOutput.ToString());
                }
                else
                {
                    ScriptOutput.Add(ScriptStatus.Error, "Unknown validation error");
                }
            }
            catch (Exception ex)
            {
                ScriptOutput.Add(ScriptStatus.Error, ex.ToString());
            }
            finally
            {
                simulation.IsBusy = false;
                _isHandlingScriptModification = false;

                ScriptParsed?.Invoke(this, output);
            }
        });
    }

    /// <summary>
    /// This method updates the contents string of the selected script with the current latitude and longitude values of the starting position.
    /// If the start commands are not present in the script, they will be inserted.
    /// </summary>
    private void UpdateGeodeticsStartAndGeodeticsStartVel()
    {
        // Skipped while a parse is running, so the start lines are not rewritten during that time.
        if (SelectedScript == null || _isHandlingScriptModification)
        {
            return;
        }

        List<string> scriptLinesList = new List<string>();
        int startLineIndex = -1;
        int startVelocityLineIndex = -1;
        // Splits on Environment.NewLine only, so a line ending that differs from the platform's
        // leaves a line unsplit.
        var scriptLines = SelectedScript.Contents.Split(Environment.NewLine, StringSplitOptions.None);

        for (int i = 0; i < scriptLines.Length; i++)
        {
            string str = scriptLines[i];
            (string Literal, string Comment)? startMatch = MatchCoordinateLine(str, StartLatitudeCommand);

            if (startMatch.HasValue)
            {
                // Keeps the matched command, its indentation and any text before the number, and
                // replaces the rest of the line with the current latitude.
                scriptLinesList.Add(startMatch.Value.Literal + startMatch.Value.Comment + GetStartPositionComponentString(StartPosition.Latitude));
                startLineIndex = i;
                continue;
            }

            (string Literal, string Comment)? startVelMatch = MatchCoordinateLine(str, StartLongitudeCommand);

            if (startVelMatch.HasValue)
            {
                scriptLinesList.Add(startVelMatch.Value.Literal + startVelMatch.Value.Comment + GetStartPositionComponentString(StartPosition.Longitude));
                startVelocityLineIndex = i;
            }
            else
            {
                scriptLinesList.Add(str);
            }
        }

        // Only the longitude line exists: latitude is inserted at its index, which pushes the
        // longitude line down by one. Both indexes are then set, so the next two blocks are
        // skipped.
        if (startLineIndex < 0 && startVelocityLineIndex >= 0)
        {
            startLineIndex = startVelocityLineIndex;
            startVelocityLineIndex = startLineIndex + 1;

            scriptLinesList.Insert(startLineIndex, StartLatitudeCommand + " " + GetStartPositionComponentString(StartPosition.Latitude));
        }

        // Only the latitude line exists: longitude is inserted directly after it.
        if (startVelocityLineIndex < 0 && startLineIndex >= 0)
        {
            startVelocityLineIndex = startLineIndex + 1;

            scriptLinesList.Insert(startVelocityLineIndex, StartLongitudeCommand + " " + GetStartPositionComponentString(StartPosition.Longitude));
        }

        // Neither line exists: both are placed at the top, latitude first.
        if (startLineIndex < 0 && startVelocityLineIndex < 0)
        {
            startLineIndex = 0;
            startVelocityLineIndex = 1;

            scriptLinesList.Insert(startLineIndex, StartLatitudeCommand + " " + GetStartPositionComponentString(StartPosition.Latitude));
            scriptLinesList.Insert(startVelocityLineIndex, StartLongitudeCommand + " " + GetStartPositionComponentString(StartPosition.Longitude));
        }
        // Assigning Contents raises a Contents change on the wrapper, which ScriptPropertyChanged
        // ignores, so this rewrite does not start a preview.
        SelectedScript.Contents = string.Join(Environment.NewLine, scriptLinesList);
    }

    private string GetStartPositionComponentString(double value)
    {
        // The en-US culture keeps a period as the decimal separator whatever the user's locale is.
        return value.ToDegrees().ToString(new CultureInfo("en-US"));
    }

    internal static (string Literal, string Comment)? MatchCoordinateLine(string line, string command)
    {
        // literal captures leading whitespace, the command and the whitespace after it. comment
        // captures any run of characters that are not digits, signs or periods. For "
        // GEODETIC_START 45.1", literal is "  GEODETIC_START " and comment is empty.
        Match match = Regex.Match(line, "^(?<literal>\\s*" + command + "\\s+)(?<comment>[^-+.\\d]*)");
        if (match != null && match.Groups.TryGetValue("literal", out Group literal))
        {
            if (match.Groups.TryGetValue("comment", out Group comment))
            {
                return (literal.Value, comment.Value);
            }
        }

        return null;
    }
    #endregion Methods

    #region Event handling

    /// <summary>
    /// Only a change to the output's SimTime triggers a preview, and only in Script mode.
    /// </summary>
    private void OutputViewModel_ParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (EditedScenario.EditorMode != EditorMode.Script)
        {
            return;
        }

        if (e.PropertyName == "SimTime")
        {
            RequestPreview();
        }
    }

    private void AppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (EditedScenario.EditorMode != EditorMode.Script)
        {
            return;
        }

        base.OnSimulationPropertyChanged(sender, e);

        // A change to the reference station connection rewrites the selected script's start lines
        // from the stored start position.
        if (e.PropertyName == "IsReferenceStationConnected")
        {
            UpdateGeodeticsStartAndGeodeticsStartVel();
        }
    }

    private void ScriptPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is ScriptItem script)
        {
            switch (e.PropertyName)
            {
                // Contents edits do nothing here, so typing does not itself schedule a preview.
                case nameof(ScriptItem.Contents):
                    break;
                // Entering or leaving modification clears the log before the listeners are told.
                case nameof(ScriptItem.IsModifying):
                    {
                        ScriptOutput?.Clear();
                        ScriptChanged?.Invoke(this, script);
                    }
                    break;
                default:
                    {
                        ScriptChanged?.Invoke(this, script);
                    }
                    break;
            }
        }
    }

    protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (EditedScenario.EditorMode != EditorMode.Script)
        {
            return;
        }

        base.OnSimulationPropertyChanged(sender, e);

        switch (e.PropertyName)
        {
            // Any of these three location settings starts a new preview of the selected script.
            case "SelectedLocationPoint":
            case "SelectedCrossTrack":
            case "SelectedAlongTrack":
                if (SelectedScript != null)
                {
                    RequestPreview();
                }
                break;
        }
    }

    #endregion Event handling

    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();

        // A scenario with no scripts gets one blank script. Because it is passed in, no start
        // lines are written into it here.
        if (EditedScenario.Scripts.Count == 0)
        {
            AddScript(new Script());
        }
        else
        {
            // Existing scripts are rewrapped and previewed only in Script mode.
            if (EditedScenario.EditorMode == EditorMode.Script)
            {
                RefreshScripts();

                if (SelectedScript != null)
                {
                    RequestPreview();
                }
            }
        }
    }

    protected override void DisposeVM()
    {
        // Detaches the handlers attached in the constructor.
        _appSettings.PropertyChanged -= AppSettings_PropertyChanged;
        _outputViewModel.ParameterPropertyChanged -= OutputViewModel_ParameterPropertyChanged;

        base.DisposeVM();
    }
}
