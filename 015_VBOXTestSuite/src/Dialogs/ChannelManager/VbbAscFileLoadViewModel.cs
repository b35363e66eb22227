/*
 * Lets the user pick one CAN FD DBC file per bus for every vbb session in a caller-supplied
 * dictionary of asc file mappings. It starts loading each mapping's asc files and reports averaged
 * load progress. It also shows, for the selected vbb file, how many signals match on each bus and
 * how many are selected. The constructor snapshots each mapping, selects the first vbb file, seeds
 * both DBC lists from user settings and existing mappings, calls Load on every mapping, then
 * registers for signals-refreshed and file-progress messages. Any change to the chosen DBC or the
 * selection is written straight into the shared mappings. OK commits every mapping and stores the
 * recent DBC lists; Cancel calls Cancel on every mapping. Both unregister from the messenger
 * before closing the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource.CanFd;
using static Melmevo.FileRoutines.AscFile2;
using Melmevo.SessionManager;
using Melmevo.SessionManager.Sessions.Messages;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using VBOXTestSuite.Properties;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace VBOXTestSuite.Dialogs.ChannelManager
{
    #region Class:  VbbAscFileLoadViewModel

    /// <summary>
    /// The DialogView attribute names VbbAscFileLoadDialog as the view for this view model.
    /// </summary>
    [DialogView(typeof(VbbAscFileLoadDialog))]
    public class VbbAscFileLoadViewModel : INotifyPropertyChanged, IDisposable
    {
        private const string DbcFileExtension = ".dbc";
        #region Class Variables 

        /// <summary>
        /// One FileDisplay per key of the mapping dictionary, in dictionary order; exposed to the
        /// view as AvailableVbbFiles.
        /// </summary>
        private List<FileDisplay> availableSessions;
        /// <summary>
        /// Its FileFullPath is the key most members use to index ascFilemapping, so it must be one
        /// of that dictionary's keys; it stays null only when the dictionary is empty.
        /// </summary>
        private FileDisplay selectedvbbFile;

        /// <summary>
        /// Chosen DBC for bus 1; assigning it through CanFD1DbcFile pushes its path into every
        /// mapping's DBC1File.
        /// </summary>
        private FileDisplay canFD1DbcFile;
        /// <summary>
        /// Recent DBC list for bus 1, where index 0 is an empty-path entry and real files start at
        /// index 1, most recent first.
        /// </summary>
        private List<FileDisplay> canFD1Files;

        private FileDisplay canFD2DbcFile;

        private List<FileDisplay> canFD2Files;

        /// <summary>
        /// The dictionary passed to the constructor, held by reference, so null entries replaced
        /// and DBC paths written here are seen by the caller.
        /// </summary>
        private Dictionary<string, AscFileMapping> ascFilemapping;

        private bool editingMode;

        private MelmevoCommand okCommand;
        private MelmevoCommand cancelCommand;

        private MelmevoCommand selectChannelsCommand;

        private MelmevoCommand loadCANFDDbcComamnd;
        /// <summary>
        /// Cached state of the bus 1 select-all box; null means the getter recomputes it from the
        /// current mapping on the next read.
        /// </summary>
        private bool? canFD1ImportAll;
        private bool? canFD2ImportAll;
        private string ascFileLoadprogressText;

        /// <summary>
        /// Rounded average of the per-file percentages in currentVbbFileAscLoadingProgressTracker.
        /// </summary>
        private int ascFileLoadProgress;

        private SemaphoreSlim loadLocker = new SemaphoreSlim(1);

        private bool ascFileLoadProgressing;

        /// <summary>
        /// Last reported percentage per asc file name, filled only for files of the selected vbb
        /// file.
        /// </summary>
        private Dictionary<string, double> currentVbbFileAscLoadingProgressTracker = new Dictionary<string, double>();
        private string matchingSignalMessageCAN1;
        private string selectedSignalMessageCAN1;
        private string selectedSignalMessageCAN2;
        private string matchingSignalMessageCAN2;

        #endregion //Class Variables            

        #region Constructor/Destructor

        /// <summary>
        /// Keys are copied with ToList so the loop walks a separate list while null entries are
        /// replaced in the dictionary. Each mapping snapshots its state so that a later Cancel can
        /// call Cancel on it.
        /// </summary>
        public VbbAscFileLoadViewModel(Dictionary<string, AscFileMapping> existingAscFileMappings)
        {
            existingAscFileMappings.Keys.ToList().ForEach(c =>
            {
                if (existingAscFileMappings[c] == null)
                {
                    existingAscFileMappings[c] = new AscFileMapping(c);
                }

                existingAscFileMappings[c].PersistCurrentStateToEnableCancellation();
            });
            ascFilemapping = existingAscFileMappings;
            availableSessions = existingAscFileMappings.Select(c => new FileDisplay(c.Key)).ToList();
            // With an empty dictionary FirstOrDefault gives null and the setter leaves the
            // selection unchanged.
            SelectedVbbFile = availableSessions.FirstOrDefault();
            SetupInitialAscFileLoad();
            // Weak registrations; Dispose removes both, and OK and Cancel call it before closing.
            WeakReferenceMessenger.Default.Register<SignalsRefreshedMessage>(this, AvailableSignalsUpdated);
            WeakReferenceMessenger.Default.Register<FilePerctageReadUpdateMessage>(this, FileLoadProgressHandler);
        }

        /// <summary>
        /// Reacts to every SignalsRefreshedMessage, whatever its sender, by recounting the selected
        /// file's signals.
        /// </summary>
        private void AvailableSignalsUpdated(object recipient, SignalsRefreshedMessage message)
        {
            RefreshDisplayOfChannelSelection();
        }


        /// <summary>
        /// A DBC from the existing mappings is used only when all non-null entries agree on exactly
        /// one path. For example, A, A, null gives [A], so A is chosen; A, B gives two paths, so
        /// null is passed and the first settings entry at index 1 is chosen instead. Because the
        /// CanFD1DbcFile setter writes its path into every mapping, mappings that disagreed all end
        /// up with the chosen file.
        /// </summary>
        private void SetupInitialAscFileLoad()
        {
            var dbc1File = UserLevelSettingsForAllPlugins.Settings.DBC1FileForVbb;
            var dbc2File = UserLevelSettingsForAllPlugins.Settings.DBC2FileForVbb;

            // Get common file from association and use it.
            var existingCan1File = ascFilemapping.Select(c => c.Value?.DBC1File).Distinct().Where(g => g != null).ToList();
            var existingCan2File = ascFilemapping.Select(c => c.Value?.DBC2File).Distinct().Where(g => g != null).ToList();

            PopulateCanDBC1File(existingCan1File.Count == 1 ? existingCan1File[0] : null, dbc1File);
            PopulateCanDBC2File(existingCan2File.Count == 1 ? existingCan2File[0] : null, dbc2File);

            // Fills only DBC paths that are still empty, then starts each mapping's load.
            foreach (var item in ascFilemapping.Values)
            {
                if (string.IsNullOrEmpty(item.DBC1File))
                {
                    if (!string.IsNullOrEmpty(CanFD1DbcFile?.FileFullPath))
                    {
                        item.DBC1File = CanFD1DbcFile?.FileFullPath;
                    }
                }

                if (string.IsNullOrEmpty(item.DBC2File))
                {
                    if (!string.IsNullOrEmpty(CanFD2DbcFile?.FileFullPath))
                    {

                        item.DBC2File = CanFD2DbcFile?.FileFullPath;
                    }
                }


                // Set once per mapping; with no mappings the busy flag stays false. Only
                // FileLoadProgressHandler clears it, when the averaged progress reaches 100.
                AscFileLoadProgressing = true;

                item.Load();
            }
        }

        #endregion //Constructor/Destructor

        #region Commands 

        /// <summary>
        /// Created on first access; CanOK returns true, so OK is always enabled.
        /// </summary>
        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new
                        Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
                }

                return okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs in this order: reorder the recent lists, save them to settings, commit every
        /// mapping, unregister, and close with a true result.
        /// </summary>
        private void OnOK(object parameter)
        {
            // Move this item to top in case it is already selected one.
            // Since min count is 2, avoid checking for index, it is never empty (reads with "None" entry initially).
            if (CANFD1Files.Count > 1 && canFD1DbcFile != null && CANFD1Files[1].FileFullPath != canFD1DbcFile.FileFullPath)
            {
                var existingFile = CANFD1Files.Find(c => c.FileFullPath == canFD1DbcFile.FileFullPath);

                if (existingFile != null)
                {
                    CANFD1Files.Remove(existingFile);
                    CANFD1Files.Insert(1, existingFile);
                }
            }

            if (CANFD2Files.Count > 1 && canFD2DbcFile != null && CANFD2Files[1].FileFullPath != canFD2DbcFile.FileFullPath)
            {
                var existingFile = CANFD2Files.Find(c => c.FileFullPath == canFD2DbcFile.FileFullPath);

                if (existingFile != null)
                {
                    CANFD2Files.Remove(existingFile);
                    CANFD2Files.Insert(1, existingFile);
                }
            }

            // Persist in settings.
            UserLevelSettingsForAllPlugins.Settings.DBC1FileForVbb = CANFD1Files.Where(c => !string.IsNullOrEmpty(c.FileFullPath)).Select(c => c.FileFullPath).Take(5).ToList();
            UserLevelSettingsForAllPlugins.Settings.DBC2FileForVbb = CANFD2Files.Where(c => !string.IsNullOrEmpty(c.FileFullPath)).Select(c => c.FileFullPath).Take(5).ToList();

            foreach (var x in ascFilemapping.Values)
            {
                x.Commit();
            }

            Dispose();
            DialogService.MyInstance.CloseDialog(this, true);
        }

        public MelmevoCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Melmevo.Core.Win.MelmevoCommand(OnCancel, CanCancel);
                }

                return cancelCommand;
            }
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Pairs with PersistCurrentStateToEnableCancellation in the constructor. It is also
        /// reached from FileLoadProgressHandler when an asc file fails to load.
        /// </summary>
        private void OnCancel(object parameter)
        {
            foreach (var item in ascFilemapping.Values)
            {
                item.Cancel();
            }

            Dispose();
            DialogService.MyInstance.CloseDialog(this, false);
        }

        /// <summary>
        /// The command parameter is the bus id string, "1" or "2", and it filters signals by BusId.
        /// </summary>
        public MelmevoCommand SelectChannelsCommand
        {
            get
            {
                if (selectChannelsCommand == null)
                {
                    selectChannelsCommand = new
                        Melmevo.Core.Win.MelmevoCommand(OnSelectChannels, CanOnSelectChannels);
                }

                return selectChannelsCommand;
            }
        }

        private void OnSelectChannels(object parameter)
        {
            // The key exists because availableSessions was built from this dictionary's keys.
            var selectedCurrentMapping = ascFilemapping[selectedvbbFile.FileFullPath];
            if (selectedCurrentMapping != null)
            {
                var busnumberPassed = (string)parameter;

                // Reset select all.
                if (busnumberPassed == "1")
                {
                    canFD1ImportAll = null;
                }
                else if (busnumberPassed == "2")
                {
                    canFD2ImportAll = null;
                }

                var canvm = new CANChannelSelectionViewModel(selectedCurrentMapping.AvailableSignalList.Where(c => c.BusId == (string)parameter));

                // Selections are copied back only when the child dialog returns true. Each signal
                // of that bus asks the child view model whether its CanFdFullSignal is selected.
                if (DialogService.MyInstance.ShowDialog(this, canvm) == true)
                {
                    selectedCurrentMapping.AvailableSignalList.Where(c => c.BusId == (string)parameter).ForEach(c =>
                    {
                        c.IsSelected = canvm.IsSelected(c.Signal as CanFdFullSignal);
                    });

                    RefreshDisplayOfChannelSelection();
                }
            }
        }

        /// <summary>
        /// For each bus, counts all signals with that BusId as matching and those that are also
        /// IsSelected as selected, then formats both with resource strings. A missing selection,
        /// mapping or signal list counts as 0. Raising the applicability and select-all properties
        /// makes the view re-read them, and a null select-all cache is recomputed on that read.
        /// </summary>
        private void RefreshDisplayOfChannelSelection()
        {
            var currentSelectedMapping = selectedvbbFile == null ? null : ascFilemapping[selectedvbbFile?.FileFullPath];

            MatchingSignalMessageCAN1 = string.Format(Resources.MatchingSignalMessage, currentSelectedMapping?.AvailableSignalList?.Count(c => c.BusId == "1") ?? 0);
            SelectedSignalMessageCAN1 = string.Format(Resources.SelectedSignalMessage, currentSelectedMapping?.AvailableSignalList?.Count(c => c.BusId == "1" && c.IsSelected) ?? 0);

            MatchingSignalMessageCAN2 = string.Format(Resources.MatchingSignalMessage, currentSelectedMapping?.AvailableSignalList?.Count(c => c.BusId == "2") ?? 0);
            SelectedSignalMessageCAN2 = string.Format(Resources.SelectedSignalMessage, currentSelectedMapping?.AvailableSignalList?.Count(c => c.BusId == "2" && c.IsSelected) ?? 0);

            this.PropertyChanged.Raise(this, nameof(this.Bus1Applicable));
            this.PropertyChanged.Raise(this, nameof(this.Bus2Applicable));

            this.PropertyChanged.Raise(this, nameof(this.CANFD1ImportAll));
            this.PropertyChanged.Raise(this, nameof(this.CANFD2ImportAll));
        }

        private bool CanOnSelectChannels(object parameter)
        {
            return true;
        }

        /// <summary>
        /// One command serves both buses: a parameter converting to 1 targets bus 1, and any other
        /// number targets bus 2.
        /// </summary>
        public MelmevoCommand LoadCANFDDbcComamnd
        {
            get
            {
                if (loadCANFDDbcComamnd == null)
                {
                    loadCANFDDbcComamnd = new Melmevo.Core.Win.MelmevoCommand(OnLoadCANFD1Dbc, canLoadCANFD1Dbc);
                }

                return loadCANFDDbcComamnd;
            }
        }

        private bool canLoadCANFD1Dbc(object parameter) => true;

        private void OnLoadCANFD1Dbc(object parameter)
        {
            var canFDBus = Convert.ToInt32(parameter);
            OpenFileDialog openDbcFileDialog = new OpenFileDialog();
            openDbcFileDialog.Multiselect = true;
            openDbcFileDialog.Filter = "(*.dbc)|*.dbc|(*.dbc)|*.dbc|(*.dbc)|*.dbc";

            // Multiselect is on, but only FileName, the first selected file, is used.
            if (openDbcFileDialog.ShowDialog() == true)
            {
                if (canFDBus == 1)
                {
                    PopulateCanDBC1File(openDbcFileDialog.FileName);
                }
                else
                {
                    PopulateCanDBC2File(openDbcFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// When the cache is null, it becomes true only if every enabled bus 1 signal is selected.
        /// All is true on an empty sequence, so a bus with no enabled signals reads true. Otherwise
        /// the cache stays null, false is returned, and the next read recomputes it. For example, 2
        /// of 3 enabled signals selected gives false.
        /// </summary>
        public bool CANFD1ImportAll
        {
            get
            {
                if (!this.canFD1ImportAll.HasValue)
                {
                    var currentMapping = this.ascFilemapping[selectedvbbFile.FileFullPath];
                    if (currentMapping != null)
                    {
                        if (currentMapping.AvailableSignalList?.Where(c => c.BusId == "1" && c.IsEnabled).All(c => c.IsSelected) == true)
                        {
                            this.canFD1ImportAll = true;
                        }
                    }
                }

                return this.canFD1ImportAll.GetValueOrDefault();
            }

            // Comparing bool? with bool means a null cache never equals the new value, so either
            // value is applied after a reset. true calls SelectAll for bus "1", false calls
            // SelectNone, then the counts refresh.
            set
            {
                if (this.canFD1ImportAll != value)
                {
                    this.canFD1ImportAll = value;

                    if (this.canFD1ImportAll.Value)
                    {
                        this.ascFilemapping[this.selectedvbbFile.FileFullPath]?.SelectAll("1");
                    }
                    else
                    {
                        this.ascFilemapping[this.selectedvbbFile.FileFullPath]?.SelectNone("1");
                    }

                    RefreshDisplayOfChannelSelection();
                }
            }
        }

        /// <summary>
        /// Same rules as CANFD1ImportAll, applied to signals whose BusId is "2".
        /// </summary>
        public bool CANFD2ImportAll
        {
            get
            {
                if (!this.canFD2ImportAll.HasValue)
                {
                    var currentMapping = this.ascFilemapping[selectedvbbFile.FileFullPath];
                    if (currentMapping != null)
                    {
                        if (currentMapping.AvailableSignalList?.Where(c => c.BusId == "2" && c.IsEnabled).All(c => c.IsSelected) == true)
                        {
                            this.canFD2ImportAll = true;
                        }
                    }
                }

                return this.canFD2ImportAll.GetValueOrDefault();
            }

            set
            {
                if (this.canFD2ImportAll != value)
                {
                    this.canFD2ImportAll = value;
                    if (this.canFD2ImportAll.Value)
                    {
                        this.ascFilemapping[this.selectedvbbFile.FileFullPath]?.SelectAll("2");
                    }
                    else
                    {
                        this.ascFilemapping[this.selectedvbbFile.FileFullPath]?.SelectNone("2");
                    }

                    RefreshDisplayOfChannelSelection();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns null when nothing is selected or the selected path is not a key of the mapping
        /// dictionary.
        /// </summary>
        public string AssociatedAscFiles
        {
            get
            {
                if (selectedvbbFile != null)
                {
                    if (ascFilemapping?.ContainsKey(selectedvbbFile.FileFullPath) == true)
                    {
                        return ascFilemapping[selectedvbbFile.FileFullPath].AscFileNamesAsText;
                    }
                }

                return null;
            }
        }

        public string AscFileLoadProgressText
        {
            get
            {
                return this.ascFileLoadprogressText;
            }
            set
            {
                if (this.ascFileLoadprogressText != value)
                {
                    this.ascFileLoadprogressText = value;
                    this.PropertyChanged.Raise(this, nameof(this.AscFileLoadProgressText));
                }
            }
        }

        /// <summary>
        /// The setter also rebuilds AscFileLoadProgressText from the percentage, so the text
        /// changes only when the rounded value does.
        /// </summary>
        public int AscFileLoadProgress
        {
            get
            {
                return this.ascFileLoadProgress;
            }
            set
            {
                if (this.ascFileLoadProgress != value)
                {
                    this.ascFileLoadProgress = value;
                    this.PropertyChanged.Raise(this, nameof(this.AscFileLoadProgress));
                    this.AscFileLoadProgressText = string.Format(Resources.vbbAscFileLoadingProgressText, this.ascFileLoadProgress);
                }
            }
        }

        public bool AscFileLoadProgressing
        {
            get
            {
                return this.ascFileLoadProgressing;
            }
            set
            {
                if (this.ascFileLoadProgressing != value)
                {
                    this.ascFileLoadProgressing = value;
                    this.PropertyChanged.Raise(this, nameof(this.AscFileLoadProgressing));
                }
            }
        }

        /// <summary>
        /// Returns the same dictionary the constructor received, with the edits made in this
        /// dialog.
        /// </summary>
        public Dictionary<string, AscFileMapping> AscFilemappings => ascFilemapping;

        public string MatchingSignalMessageCAN1
        {
            get => matchingSignalMessageCAN1;
            set
            {
                if (matchingSignalMessageCAN1 != value)
                {
                    matchingSignalMessageCAN1 = value;
                    this.PropertyChanged.Raise(this, nameof(this.MatchingSignalMessageCAN1));
                }
            }
        }

        public string SelectedSignalMessageCAN1
        {
            get => selectedSignalMessageCAN1;
            set
            {
                if (selectedSignalMessageCAN1 != value)
                {
                    selectedSignalMessageCAN1 = value;
                    this.PropertyChanged.Raise(this, nameof(this.SelectedSignalMessageCAN1));
                }
            }
        }

        public string SelectedSignalMessageCAN2
        {
            get => selectedSignalMessageCAN2;
            set
            {
                if (selectedSignalMessageCAN2 != value)
                {
                    selectedSignalMessageCAN2 = value;
                    this.PropertyChanged.Raise(this, nameof(this.SelectedSignalMessageCAN2));
                }
            }
        }

        public string MatchingSignalMessageCAN2
        {
            get => matchingSignalMessageCAN2;
            set
            {
                if (matchingSignalMessageCAN2 != value)
                {
                    matchingSignalMessageCAN2 = value;
                    this.PropertyChanged.Raise(this, nameof(this.MatchingSignalMessageCAN2));
                }
            }
        }

        /// <summary>
        /// PopulateCanDBC1File replaces this list with a ToList copy after inserting, so the
        /// CANFD1Files change notification hands the view a new list instance.
        /// </summary>
        public List<FileDisplay> CANFD1Files => canFD1Files;

        /// <summary>
        /// Assigning the empty-path entry sets every mapping's DBC1File to that entry's path. Any
        /// change also clears the select-all cache and recounts signals.
        /// </summary>
        public FileDisplay CanFD1DbcFile
        {
            get
            {
                return this.canFD1DbcFile;
            }
            set
            {
                if (this.canFD1DbcFile != value)
                {
                    this.canFD1DbcFile = value;
                    this.PropertyChanged.Raise(this, nameof(this.CanFD1DbcFile));
                    this.ascFilemapping.ForEach(c => c.Value.DBC1File = value?.FileFullPath);
                    this.canFD1ImportAll = null;
                    this.RefreshDisplayOfChannelSelection();
                }
            }
        }

        public List<FileDisplay> CANFD2Files => canFD2Files;

        public FileDisplay CanFD2DbcFile
        {
            get
            {
                return canFD2DbcFile;
            }
            set
            {
                if (this.canFD2DbcFile != value)
                {
                    this.canFD2DbcFile = value;
                    this.PropertyChanged.Raise(this, nameof(this.CanFD2DbcFile));
                    this.ascFilemapping.ForEach(c => c.Value.DBC2File = value?.FileFullPath);
                    this.canFD2ImportAll = null;
                    this.RefreshDisplayOfChannelSelection();
                }
            }
        }

        /// <summary>
        /// Recounts signals for the new file before raising AssociatedAscFiles, which reads the
        /// same mapping.
        /// </summary>
        public FileDisplay SelectedVbbFile
        {
            get
            {
                return selectedvbbFile;
            }
            set
            {
                if (selectedvbbFile != value)
                {
                    selectedvbbFile = value;
                    this.PropertyChanged.Raise(this, nameof(this.SelectedVbbFile));
                    RefreshDisplayOfChannelSelection();

                    this.PropertyChanged.Raise(this, nameof(AssociatedAscFiles));
                }
            }
        }

        /// <summary>
        /// Ignores progress for files that do not belong to the selected vbb file's mapping. The
        /// reported value is stored per file name and averaged across all tracked files; for
        /// example, two files at 40 and 100 give 70.
        /// </summary>
        private void FileLoadProgressHandler(object recipient, FilePerctageReadUpdateMessage message)
        {
            if (this.selectedvbbFile != null && this.ascFilemapping[this.selectedvbbFile.FileFullPath].AscFileNames.Contains(message.Filename))
            {
                currentVbbFileAscLoadingProgressTracker[message.Filename] = message.PercentageRead;
                this.AscFileLoadProgress = (int)Math.Round(this.currentVbbFileAscLoadingProgressTracker.Values.Average());
                // When a file reports 100, the first asc file carrying a LoadException triggers a
                // message box and cancels the whole dialog. Both run through the application
                // dispatcher.
                if (message.PercentageRead == 100)
                {
                    var loadExceptionAscFile = this.ascFilemapping[this.selectedvbbFile.FileFullPath].AscFiles.FirstOrDefault(c => c.LoadException != null);
                    if (loadExceptionAscFile != null)
                    {
                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                        {
                            MessageBoxHelper.ShowMessage(string.Format(Resources.AscFileInUseMessage, Path.GetFileName(loadExceptionAscFile.FileName)), Resources.AscFileInUseTitle, MessageBoxButton.OK);
                            this.OnCancel(null);
                        });
                    }
                }

                // At an average of 100, clears the busy flag and recounts signals.
                // InvalidateRequerySuggested on the dispatcher makes WPF re-query the commands'
                // CanExecute.
                if (this.AscFileLoadProgress == 100)
                {
                    this.AscFileLoadProgressing = false;

                    this.RefreshDisplayOfChannelSelection();
                    Helper.ApplicationCurrentDispatcher.Invoke(() => CommandManager.InvalidateRequerySuggested());
                }
            }
        }

        /// <summary>
        /// Delegates to the selected vbb file's mapping; it returns false only when the dictionary
        /// is null.
        /// </summary>
        public bool Bus1Applicable
        {
            get
            {
                if (this.ascFilemapping == null)
                {
                    return false;
                }

                return this.ascFilemapping[this.selectedvbbFile.FileFullPath].Bus1Applicable;
            }
        }

        public bool Bus2Applicable
        {
            get
            {
                if (this.ascFilemapping == null)
                {
                    return false;
                }

                return this.ascFilemapping[this.selectedvbbFile.FileFullPath].Bus2Applicable;
            }
        }

        public List<FileDisplay> AvailableVbbFiles => this.availableSessions;

        #endregion                        

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members  

        /// <summary>
        /// Guarantees the empty entry at index 0, then appends any settings paths. A given file
        /// name has its first existing match removed and a new entry inserted at index 1, which
        /// becomes the selection. For example, ["", A, E] with E gives ["", E, A]. Without a name,
        /// index 1 is selected if it exists, and the list change is raised either way.
        /// </summary>
        private void PopulateCanDBC1File(string dbcFilename, List<string> dbcFilesNamesSource = null)
        {
            if (this.canFD1Files == null)
            {
                this.canFD1Files = new List<FileDisplay>(1) { new FileDisplay(string.Empty) };
            }

            if (dbcFilesNamesSource != null)
            {
                dbcFilesNamesSource.ForEach(s =>
                {
                    this.canFD1Files.Add(new FileDisplay(s));
                });
            }

            if (!string.IsNullOrEmpty(dbcFilename))
            {
                var existingMatch = this.canFD1Files.FirstOrDefault(c => c.FileFullPath == dbcFilename);
                if (existingMatch != null)
                {
                    this.canFD1Files.Remove(existingMatch);
                }

                var item = new FileDisplay(dbcFilename);
                this.canFD1Files.Insert(1, item);
                this.canFD1Files = this.canFD1Files.ToList();
                this.CanFD1DbcFile = item;
            }
            else if (this.canFD1Files.Count > 1)
            {
                this.CanFD1DbcFile = this.canFD1Files[1];
            }

            this.PropertyChanged.Raise(this, nameof(this.CANFD1Files));
        }

        /// <summary>
        /// Same steps as PopulateCanDBC1File, applied to the bus 2 list and CanFD2DbcFile.
        /// </summary>
        private void PopulateCanDBC2File(string dbcFilename, List<string> dbcFilesNamesSource = null)
        {
            if (this.canFD2Files == null)
            {
                this.canFD2Files = new List<FileDisplay>(1) { new FileDisplay(string.Empty) };
            }

            if (dbcFilesNamesSource != null)
            {
                dbcFilesNamesSource.ForEach(s =>
                {
                    this.canFD2Files.Add(new FileDisplay(s));
                });
            }

            if (!string.IsNullOrEmpty(dbcFilename))
            {
                var existingMatch = this.canFD2Files.FirstOrDefault(c => c.FileFullPath == dbcFilename);
                if (existingMatch != null)
                {
                    this.canFD2Files.Remove(existingMatch);
                }

                var item = new FileDisplay(dbcFilename);

                this.canFD2Files.Insert(1, item);
                this.canFD2Files = this.canFD2Files.ToList();
                this.CanFD2DbcFile = item;
            }
            else if (this.canFD2Files.Count > 1)
            {
                this.CanFD2DbcFile = this.canFD2Files[1];
            }

            this.PropertyChanged.Raise(this, nameof(this.CANFD2Files));
        }

        /// <summary>
        /// Removes every messenger registration for this instance, so progress and signal messages
        /// stop reaching the dialog once OK or Cancel closes it.
        /// </summary>
        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    #endregion //Class:  VbbAscFileLoadViewModel
}
