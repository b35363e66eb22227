/*
 * Runs the main window's ribbon for a scenario editor. It turns commands into new, open, save,
 * editor-mode, language, update-check and dialog actions, hands the file work to the scenario
 * service, and keeps a recent-documents list in user settings. The constructor restores and prunes
 * that list, remembers the scenario's dynamics and altitude datum so kinematic mode can restore
 * them, wires the commands and the service and output events, then starts a background update
 * check. Successful opens and saves both update the recent list and the remembered folders. Every
 * command except About, Exit and Help is disabled while live output is active.
 */
using QuaneniaSoftware.Windows.DocumentManagement;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Properties = Melmevo.SatGen.Properties;

internal class MainViewModel : ScenarioEditorViewModel
{
    private readonly ScenarioRouteViewModel2 scenarioRouteViewModel;
    private readonly RouteMapViewModel routeMapViewModel;
    private readonly SimulationTimelineViewModel simulationTimelineViewModel;
    private readonly OutputViewModel outputViewModel;
    private readonly ScenarioService scenarioService;
    private readonly RecentDocumentManager documentManager;
    /// <summary>
    /// Keys are display names and values are culture names that SetLanguage hands to CultureInfo.
    /// </summary>
    private Dictionary<string, string> availableLanguages;
    /// <summary>
    /// True from the start of an update check until its background task ends; CanCheckForUpdates
    /// reads it so checks cannot overlap.
    /// </summary>
    private bool isUpdateBusy;
    private readonly ICommand newScenarioCommand;
    private readonly ICommand openScenarioCommand;
    private readonly ICommand saveScenarioCommand;
    private readonly ICommand saveScenarioAsCommand;
    private readonly ICommand checkForUpdatesCommand;
    private readonly ICommand aboutCommand;
    private readonly ICommand exitCommand;
    private readonly ICommand setEditorModeCommand;
    private readonly ICommand advancedCommand;
    private readonly ICommand helpCommand;

    public MainViewModel(SimulationModel simulationModel, ScenarioRouteViewModel2 scenarioRouteViewModel, RouteMapViewModel routeMapViewModel, SimulationTimelineViewModel simulationTimelineViewModel, OutputViewModel outputViewModel, ScenarioService scenarioService)
        : base(simulationModel)
    {
        this.scenarioRouteViewModel = scenarioRouteViewModel;
        this.routeMapViewModel = routeMapViewModel;
        this.simulationTimelineViewModel = simulationTimelineViewModel;
        this.outputViewModel = outputViewModel;
        this.scenarioService = scenarioService;

        this.availableLanguages = new Dictionary<string, string>
            {
                { "GB English", "en" },
                { "USA English", "en-US" },
                { "Deutsch", "de" },
                { "Russian", "ru" },
                { "中文", "zh-Hans" }
            };

        // Both limits on the recent-documents manager are set to the same count of 16.
        this.documentManager = new RecentDocumentManager
            {
                MaxDocumentCount = 16,
                MaxFilteredDocumentCount = 16
            };

        // Settings hold the recent list as one serialised string; a blank value means nothing is
        // stored yet, so deserialisation is skipped.
        string serializedDocumentManager = Properties.Settings.Default.DocumentManager;
        if (!string.IsNullOrWhiteSpace(serializedDocumentManager))
        {
            // A malformed stored value throws XamlParseException; catching it lets startup go on
            // with the list as the manager left it instead of failing.
            try
            {
                this.documentManager.Deserialize(serializedDocumentManager);
            }
            catch (System.Windows.Markup.XamlParseException)
            {
                // Ignore any deserialize issue.
            }
        }

        // Drops entries whose files have gone since the last run and sets display names before the
        // list is first exposed.
        this.DocumentManagerRefresh();

        // Seeds the values the EditorMode setter restores when leaving kinematic mode, so the
        // first switch back uses the loaded scenario's settings.
        this.SatGenSimulationModel.PreviouslySelectedDynamics = this.EditedScenario.Dynamics;
        this.SatGenSimulationModel.PreviouslySelectedAltitudeDatum = this.EditedScenario.AltitudeDatum;

        // Commands built with a predicate follow it for CanExecute; About, Exit and Help have none
        // and stay runnable.
        this.newScenarioCommand = new RelayCommand(this.NewScenario, this.CanCloseScenario);
        this.openScenarioCommand = new RelayCommand(this.TryOpenScenario, this.CanOpenScenario);
        this.saveScenarioCommand = new RelayCommand(this.SaveScenario, this.CanSaveScenario);
        this.saveScenarioAsCommand = new RelayCommand(this.SaveScenarioAs, this.CanSaveScenarioAs);
        this.checkForUpdatesCommand = new RelayCommand(this.CheckForUpdates, this.CanCheckForUpdates);
        this.aboutCommand = new RelayCommand(this.AboutAction);
        this.exitCommand = new RelayCommand(this.Exit);
        this.setEditorModeCommand = new RelayCommand(this.SetEditorMode, this.CanSetEditorMode);
        this.advancedCommand = new RelayCommand(this.OpenAdvancedPage, this.CanOpenAdvancedPage);
        this.helpCommand = new RelayCommand(this.OpenHelpPage);

        // Open and save failures are reported through these events, which log and show the error;
        // the bool results only drive the success path.
        this.scenarioService.OpenScenarioFailed += this.ScenarioService_OpenFailed;
        this.scenarioService.SaveScenarioFailed += this.ScenarioService_SaveFailed;

        // Both sources report IsActive changes: PropertyChanged refreshes IsEnabled and
        // IsRealTimeSimulationActive, OutputPropertyChanged only the latter.
        this.outputViewModel.PropertyChanged += this.OutputViewModel_PropertyChanged;
        this.outputViewModel.OutputPropertyChanged += this.OutputViewModel_OutputPropertyChanged;

        // Passing false marks this startup check as automatic; a ribbon click passes a non-bool
        // parameter and counts as manual.
        this.CheckForUpdatesCommand.Execute(false);
    }

    public RecentDocumentManager DocumentManager => this.documentManager;

    public EditorMode EditorMode
    {
        get => this.EditedScenario.EditorMode;

        set
        {
            if (this.EditedScenario.EditorMode == value)
            {
                return;
            }

            // With locations present, the user must confirm, and the route and timeline are
            // cleared; answering anything but Yes leaves the mode unchanged.
            if (this.EditedScenario.Locations.Count > 0)
            {
                if (Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowConfirmation(string.Format(Properties.Resources.Ribbon_ChangeEditorModeWarning, value)) == MessageResult.Yes)
                {
                    this.routeMapViewModel.ResetScenario(true);
                    this.simulationTimelineViewModel.ResetTimeline();
                }
                else
                {
                    return;
                }
            }

            // The old mode is kept so that leaving kinematic mode can still be detected after the
            // scenario's mode is overwritten.
            EditorMode oldEditorMode = this.EditedScenario.EditorMode;
            this.EditedScenario.EditorMode = value;
            this.OnPropertyChangedUI(nameof(this.EditorMode), InvokeMode.Async);
            // Entering kinematic mode stashes dynamics and datum, then forces Static and None;
            // leaving it restores them. Example: TrackMode to KinematicMode stores the current
            // dynamics, and a later switch to SpeedDistanceMode puts them back. Switches between
            // two non-kinematic modes touch neither value.
            if (this.EditedScenario.EditorMode == EditorMode.KinematicMode)
            {
                this.SatGenSimulationModel.PreviouslySelectedDynamics = this.EditedScenario.Dynamics;
                this.EditedScenario.Dynamics = Dynamics.Static;
                this.SatGenSimulationModel.PreviouslySelectedAltitudeDatum = this.EditedScenario.AltitudeDatum;
                this.EditedScenario.AltitudeDatum = Melmevo.Geodetics.GravitationalModel.None;
            }
            else if (oldEditorMode == EditorMode.KinematicMode)
            {
                this.EditedScenario.Dynamics = this.SatGenSimulationModel.PreviouslySelectedDynamics;
                this.EditedScenario.AltitudeDatum = this.SatGenSimulationModel.PreviouslySelectedAltitudeDatum;
            }
        }
    }

    public Dictionary<string, string> AvailableLanguages => this.availableLanguages;

    public string Language
    {
        get => Properties.Settings.Default.Language;

        set
        {
            // Comparing with the stored setting avoids reapplying the current culture and saving
            // settings again.
            if (value == Properties.Settings.Default.Language)
            {
                return;
            }

            this.SetLanguage(value);
            // Raised even if SetLanguage logged and returned early, so a bound control re-reads
            // the setting, which is unchanged in that case.
            this.OnPropertyChangedUI(nameof(this.Language), InvokeMode.Async);
        }
    }

    /// <summary>
    /// Used as the CanExecute predicate for most commands, so they stay off while live output runs.
    /// </summary>
    public bool IsEnabled => this.IsRealTimeSimulationActive == false;

    public bool IsRealTimeSimulationActive => SerialPortFinder.IsLiveOutputActive(this.outputViewModel);

    public ICommand NewScenarioCommand => this.newScenarioCommand;

    public ICommand OpenScenarioCommand => this.openScenarioCommand;

    public ICommand SaveScenarioCommand => this.saveScenarioCommand;

    public ICommand SaveScenarioAsCommand => this.saveScenarioAsCommand;

    public ICommand CheckForUpdatesCommand => this.checkForUpdatesCommand;

    public ICommand AboutCommand => this.aboutCommand;

    public ICommand ExitCommand => this.exitCommand;

    public ICommand SetEditorModeCommand => this.setEditorModeCommand;

    public ICommand AdvancedCommand => this.advancedCommand;

    public ICommand HelpCommand => this.helpCommand;

    public event EventHandler? ScenarioReloaded;

    public void OpenScenario(string path)
    {
        // Bookkeeping only happens when the service reports success; failures come back through
        // OpenScenarioFailed.
        if (this.scenarioService.OpenScenario(path))
        {
            this.documentManager.NotifyDocumentOpened(new Uri(path));

            this.DocumentManagerRefresh();
            Properties.Settings.Default.DocumentManager = this.documentManager.Serialize();

            // The open folder always follows the opened file, but the save folder is taken over
            // only when the stored one no longer exists, so a valid earlier save location is kept.
            string openDir = Path.GetDirectoryName(path);
            bool saveDirExists = Directory.Exists(Properties.Settings.Default.SaveScenarioFolder);
            Properties.Settings.Default.OpenScenarioFolder = openDir;
            if (saveDirExists == false)
            {
                Properties.Settings.Default.SaveScenarioFolder = openDir;
            }

            // One Save persists the recent list and both folders together.
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// Saves in place when the scenario's file exists; a new or deleted file falls back to the Save
    /// As dialog. Returns false on a cancelled dialog or a failed save, and NewScenario and
    /// TryOpenScenario abort on that.
    /// </summary>
    public bool SaveScenario()
    {
        string scenarioPath = this.EditedScenario.FilePath;
        if (File.Exists(scenarioPath))
        {
            return this.SaveScenario(scenarioPath);
        }
        else
        {
            return this.SaveScenarioAs(Properties.Resources.File_SaveScenarioDialogTitle);
        }
    }

    /// <summary>
    /// Does the same recent-list bookkeeping as OpenScenario, but always moves the save folder to
    /// this file's directory.
    /// </summary>
    private bool SaveScenario(string path)
    {
        bool success = this.scenarioService.SaveScenario(path);
        if (success)
        {
            this.documentManager.NotifyDocumentOpened(new Uri(path));

            this.DocumentManagerRefresh();
            Properties.Settings.Default.DocumentManager = this.documentManager.Serialize();
            Properties.Settings.Default.SaveScenarioFolder = Path.GetDirectoryName(path);
            Properties.Settings.Default.Save();

            // The auto-save is flushed only after the explicit save has succeeded.
            this.routeMapViewModel.FlushAutoSave();
        }

        return success;
    }

    /// <summary>
    /// The dialog starts with the scenario name, a .json default extension and the last save
    /// folder; Cancel returns false without saving.
    /// </summary>
    private bool SaveScenarioAs(string title)
    {
        Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = title,
            FileName = EditedScenario.Name,
            Filter = Properties.Resources.File_ScenarioFileFilter,
            DefaultExt = ".json",
            InitialDirectory = Properties.Settings.Default.SaveScenarioFolder
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            return this.SaveScenario(saveFileDialog.FileName);
        }

        return false;
    }

    #region EditedScenario Event Handlers

    /// <summary>
    /// After the base reload, re-seeds the remembered dynamics and datum from the newly loaded
    /// scenario so a later kinematic round trip restores its values, not those of the previous
    /// scenario.
    /// </summary>
    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();
        this.SatGenSimulationModel.PreviouslySelectedDynamics = this.EditedScenario.Dynamics;
        this.SatGenSimulationModel.PreviouslySelectedAltitudeDatum = this.EditedScenario.AltitudeDatum;
        this.ScenarioReloaded?.Invoke(this, EventArgs.Empty);
    }

    protected override void EditedScenario_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        // A new file path with no unsaved changes is treated as a reload, so listeners get
        // ScenarioReloaded; with pending changes no event is raised. The return skips the check
        // below either way.
        if (e.PropertyName == nameof(this.EditedScenario.FilePath))
        {
            if (!this.EditedScenario.IsChanged)
            {
                this.ScenarioReloaded?.Invoke(this, EventArgs.Empty);
            }

            return;
        }

        if (e.PropertyName == nameof(this.EditedScenario))
        {
            this.OnPropertyChangedUI(nameof(this.EditedScenario), InvokeMode.Async);
        }
    }

    #endregion EditedScenario Event Handlers

    /// <summary>
    /// EditorMode reads through EditedScenario, so both are announced whenever everything is
    /// refreshed.
    /// </summary>
    protected override void RaiseAllOnPropertyChangedUI()
    {
        base.RaiseAllOnPropertyChangedUI();
        this.OnPropertyChangedUI(nameof(this.EditedScenario), InvokeMode.Async);
        this.OnPropertyChangedUI(nameof(this.EditorMode), InvokeMode.Async);
    }

    #region Event Handlers

    /// <summary>
    /// Detaches the output view model handlers before the base cleanup runs.
    /// </summary>
    protected override void DisposeVM()
    {
        this.outputViewModel.OutputPropertyChanged -= this.OutputViewModel_OutputPropertyChanged;
        this.outputViewModel.PropertyChanged -= this.OutputViewModel_PropertyChanged;
        base.DisposeVM();
    }

    #endregion Event Handlers

    #region Commands

    // Real time simulation mode switch still allow to work with ribbon
    private bool CanCloseScenario(object param) => this.IsEnabled;

    private bool CanOpenScenario(object param) => this.IsEnabled;

    private bool CanSaveScenario(object param) => this.IsEnabled;

    private bool CanSaveScenarioAs(object param) => this.IsEnabled;

    private bool CanSetEditorMode(object param) => this.IsEnabled;

    private bool CanOpenAdvancedPage(object param) => this.IsEnabled;

    /// <summary>
    /// Also blocked while a check is still running.
    /// </summary>
    private bool CanCheckForUpdates(object param) => this.IsEnabled && this.isUpdateBusy is false;

    private void NewScenario(object param)
    {
        // Cancel aborts; Yes saves first and aborts if the save failed or its dialog was
        // cancelled; any other answer discards the changes.
        if (this.EditedScenario.IsChanged)
        {
            MessageResult result = Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowQuestion(Properties.Resources.MessageBox_UnsavedChanges);
            switch (result)
            {
                case MessageResult.Cancel:
                    return;

                case MessageResult.Yes:
                    if (!this.SaveScenario())
                    {
                        return;
                    }
                    break;
            }
        }

        // The new scenario gets its default start time and length from the application settings.
        this.scenarioService.NewScenario(Melmevo.SatGen.ViewModelLocator.Settings.DefaultScenarioSimulationTime, Melmevo.SatGen.ViewModelLocator.Settings.DefaultScenarioSimulationLength);
    }

    private void TryOpenScenario(object param)
    {
        // 1. Check if running instance has unsaved changes
        if (this.EditedScenario.IsChanged)
        {
            var confirm = Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowQuestion(Properties.Resources.MessageBox_UnsavedChanges);
            switch (confirm)
            {
                case MessageResult.Cancel:
                    return; // stop after Cancel

                case MessageResult.Yes:
                    if (!this.SaveScenario())
                    {
                        return; // also stop after Cancel if they chose to save
                    }
                    break;
            }
            // No is just ignored, we continue without saving
        }

        // A DocumentReference parameter (a recent-list entry) supplies the path; any other
        // parameter yields an empty string, which fails the File.Exists check below and opens the
        // dialog.
        string scenarioPath = (param as DocumentReference)?.Location.OriginalString ?? String.Empty;

        // A recent entry whose file has vanished also ends up at the dialog instead of failing.
        if (File.Exists(scenarioPath) == false)
        {
            // 1. Create OpenDialogueBox
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Title = Properties.Resources.File_OpenScenarioDialogTitle,
                Filter = Properties.Resources.File_ScenarioFileFilter,
                InitialDirectory = Properties.Settings.Default.OpenScenarioFolder
                    ?? Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        @"Melmevo\SatGen")
            };

            // 2. Ask user to select the new file
            if (dialog.ShowDialog() == true)
            {
                scenarioPath = dialog.FileName;
            }
            else
            {
                return; // User cancelled the dialog
            }
        }

        // Guards against an empty path reaching OpenScenario.
        if (!string.IsNullOrEmpty(scenarioPath))
        {
            this.OpenScenario(scenarioPath);
        }
    }

    private void SaveScenario(object param)
    {
        this.SaveScenario();
    }

    private void SaveScenarioAs(object param)
    {
        this.SaveScenarioAs(Properties.Resources.File_SaveScenarioAsDialogTitle);
    }

    private void CheckForUpdates(object param)
    {
        // Set on the calling thread before the task starts so CanCheckForUpdates turns false at
        // once.
        this.isUpdateBusy = true;
        Task.Run(async () =>
        {
            try
            {
                // A bool parameter picks manual or automatic; anything else, such as null from a
                // button, counts as manual.
                bool isManualCheck = param is bool flag ? flag : true;
                UpdateChecker updateChecker = new UpdateChecker(isManualCheck);
                await updateChecker.CheckForUpdatesAsync(null);
                await updateChecker.ShowReleaseNotesAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a failed check never reaches the UI
                // thread.
                RLLogger.GetLogger().LogMessage(ex.ToString());
            }
            finally
            {
                // The flag was set before the task started and is cleared here once both calls
                // complete. Until then, CanCheckForUpdates keeps the command disabled.
                this.isUpdateBusy = false;
            }
        });
    }

    private void AboutAction(object param)
    {
        // Shown modally and owned by the main window.
        AboutView aboutView = new AboutView(new AboutViewModel())
        {
            Owner = Application.Current.MainWindow
        };
        aboutView.ShowDialog();
    }

    private void Exit(object param)
    {
        Application.Current.MainWindow.Close();
    }

    private void SetEditorMode(object param)
    {
        if (param is EditorMode editorMode)
        {
            this.EditorMode = editorMode;
        }
    }

    private void OpenAdvancedPage(object param)
    {
        // The atmosphere settings view works on this view model's simulation and is shown modally.
        AdvancedView advancedView = new AdvancedView
        {
            DataContext = new AtmosphereSettingsViewModel(this.simulation),
            Owner = Application.Current.MainWindow
        };

        advancedView.ShowDialog();
    }

    private void OpenHelpPage(object param)
    {
        Help? helpPage = null;
        // Each known editor mode maps to one help page; any other mode leaves helpPage null, and
        // nothing opens.
        switch (this.EditorMode)
        {
            case EditorMode.TrackMode:
                helpPage = Help.WaypointEditor;
                break;

            case EditorMode.KinematicMode:
                helpPage = Help.FormulaEditor;
                break;

            case EditorMode.SpeedDistanceMode:
                helpPage = Help.SpeedAndDistanceEditor;
                break;
        }
        if (helpPage is not null)
        {
            SerialPortFinder.OpenHelpLink(helpPage.Value);
        }
    }

    #endregion Commands

    #region Methods

    /// <summary>
    /// Item1 is the scenario path and Item2 the exception. The log line puts the full exception
    /// text into the message template; the message box uses the same template with empty detail,
    /// trims the leftover whitespace and passes the exception separately.
    /// </summary>
    private void ScenarioService_OpenFailed(object? sender, Melmevo.Utilities.EventArgs<System.ValueTuple<string, Exception>> e)
    {
        string fileName = Path.GetFileName(e.Parameter.Item1);
        // CAL-87 (flagged as duplicate of CAL-86): Message boxes now show filename only rather than full path
        string logMessage = string.Format(Properties.Resources.MessageBox_ErrorOpeningScenario, fileName, e.Parameter.Item2.ToString());
        RLLogger.GetLogger().LogMessage(logMessage);
        Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowError(string.Format(Properties.Resources.MessageBox_ErrorOpeningScenario, fileName, string.Empty).Trim(), e.Parameter.Item2);
    }

    /// <summary>
    /// Same pattern as ScenarioService_OpenFailed, using the save-error template.
    /// </summary>
    private void ScenarioService_SaveFailed(object? sender, Melmevo.Utilities.EventArgs<System.ValueTuple<string, Exception>> e)
    {
        string fileName = Path.GetFileName(e.Parameter.Item1);

        string logMessage = string.Format(Properties.Resources.MessageBox_ErrorSavingScenario, fileName, e.Parameter.Item2.ToString());
        RLLogger.GetLogger().LogMessage(logMessage);
        Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowError(string.Format(Properties.Resources.MessageBox_ErrorSavingScenario, fileName, string.Empty).Trim(), e.Parameter.Item2);
    }

    private void DocumentManagerRefresh()
    {
        // Iterates a snapshot so entries can be removed from Documents inside the loop.
        IDocumentReference[] documents = this.documentManager.Documents.ToArray();
        for (int i = 0; i < documents.Length; ++i)
        {
            IDocumentReference document = documents[i];
            // Example: an entry for a file named route.json that still exists gets the name route;
            // if the file is gone, the entry is dropped.
            if (File.Exists(document.Location.OriginalString) == false)
            {
                // Remove documents that no longer exist.
                this.documentManager.Documents.Remove(document);
            }
            else
            {
                // Show the document name without its file extension.
                document.Name = Path.GetFileNameWithoutExtension(document.Location.ToString());
            }
        }
    }

    /// <summary>
    /// Blank or unknown culture names are logged and ignored, leaving the current culture and the
    /// stored setting unchanged.
    /// </summary>
    private void SetLanguage(string language)
    {
        const string warning = "There is no culture information available for this user interface language.";

        if (string.IsNullOrWhiteSpace(language))
        {
            RLLogger.GetLogger().LogMessage(warning);
            return;
        }

        CultureInfo cultureInfo;
        try
        {
            cultureInfo = new CultureInfo(language);
        }
        catch (CultureNotFoundException)
        {
            RLLogger.GetLogger().LogMessage(warning + language);
            return;
        }

        // The culture change runs on the UI dispatcher; from another thread it is invoked
        // synchronously at ApplicationIdle priority.
        if (System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            InternalSetCulture(cultureInfo);
        }
        else
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => InternalSetCulture(cultureInfo), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
    }

    /// <summary>
    /// Changes only the UI culture: CurrentCulture is captured and restored around the localisation
    /// manager's change so number and date formatting stay as they were, then the culture name is
    /// persisted.
    /// </summary>
    internal static void InternalSetCulture(CultureInfo cultureInfo)
    {
        CultureInfo currentCultureInfo = CultureInfo.CurrentCulture;
        Infralution.Localization.Wpf.CultureManager.UICulture = cultureInfo;
        CultureInfo.CurrentCulture = currentCultureInfo;

        Properties.Settings.Default.Language = cultureInfo.ToString();
        Properties.Settings.Default.Save();
    }

    private void OutputViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Live output starting or stopping flips IsEnabled, so both dependent properties are
        // re-announced.
        if (e.PropertyName == "IsActive")
        {
            this.OnPropertyChangedUI(nameof(this.IsEnabled), InvokeMode.Async);
            this.OnPropertyChangedUI(nameof(this.IsRealTimeSimulationActive), InvokeMode.Async);
        }
    }

    private void OutputViewModel_OutputPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the live-output flag is refreshed from this source.
        if (e.PropertyName == "IsActive")
        {
            this.OnPropertyChangedUI(nameof(this.IsRealTimeSimulationActive), InvokeMode.Async);
        }
    }

    #endregion Methods
}
