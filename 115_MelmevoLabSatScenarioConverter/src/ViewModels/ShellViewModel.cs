/*
 * Drives the converter window. Choosing a source file sets the source type, its description and
 * the allowed target formats, and the destination folder is kept apart from the source folder.
 * Convert then runs the matching converter for each selected file, either inline or on a
 * BackgroundWorker. SourcePath must be set before SelectedFiles, because the file list is filtered
 * against the source path's extension. Progress of -1 means idle, and worker progress events move
 * it from 0 to 100, which also drives the taskbar value and the time estimate. Quiet suppresses
 * the message boxes for unattended runs.
 */
namespace Melmevo.LabSatScenarioConverter.ViewModels
{
    using Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Shell;
    using Caliburn.Micro;
    using Melmevo.LabSat;
    using Melmevo.LabSat.Implementation;
    using Melmevo.WPF.Controls;

    public class ShellViewModel : PropertyChangedBase
    {
        private string destinationPath;
        private ScenarioType destinationType;
        private string sourcePath;
        private string sourceDescription;
        private ScenarioType sourceType;
        /// <summary>
        /// Set after the first triple-constellation notice so later LS3 selections in the same
        /// session don't repeat it.
        /// </summary>
        private bool tripleConstellationWarningShown;
        /// <summary>
        /// Set once the LS4D notice has appeared, so it is shown at most once per view model.
        /// </summary>
        private bool ls4WarningShown;
        /// <summary>
        /// Captured just after the worker starts. TimeRemaining extrapolates from the time elapsed
        /// since then.
        /// </summary>
        private DateTime startedAt;
        private BackgroundWorker worker;
        private bool canSelectDestinationType = true;
        /// <summary>
        /// -1 marks that no conversion is running. DisplayProgress hides the bar for any value
        /// outside 0..100.
        /// </summary>
        private int progress = -1;
        private string progressMessage = "0%";
        /// <summary>
        /// Backing list for SelectedFiles, which WorkerDoWork iterates. The setter refills this
        /// instance rather than replacing it.
        /// </summary>
        private readonly List<string> selectedFiles = new List<string>();
        #region Properties

        public bool CanBrowseDestinationPath => !WorkerInProgress;

        public bool CanBrowseSourcePath => !WorkerInProgress;

        public bool CanCancel => worker != null && WorkerInProgress;

        /// <summary>
        /// True whenever files are selected, and otherwise only for an existing source file with
        /// both paths filled in. When files are selected, neither path is checked here.
        /// </summary>
        public bool CanConvert => SelectedFiles.Count > 0 ||
            (!string.IsNullOrWhiteSpace(SourcePath) &&
                     !string.IsNullOrWhiteSpace(DestinationPath) &&
                     File.Exists(SourcePath));

        public string DestinationPath
        {
            get => destinationPath;
            // The new folder is compared as an exact string with the source file's folder, because
            // LS4 and LS3W use ini files of the same name. A match is rejected by storing null.
            // Resetting Progress to -1 hides a finished progress bar.
            set
            {
                destinationPath = value;
                if (!string.IsNullOrWhiteSpace(value) && value == Path.GetDirectoryName(sourcePath))
                {
                    if (!Quiet)
                    {
                        MessageBox.Show("Destination path must be different from the source path as both LS4 and LS3W formats use ini files with the same name.  Please select a different destination path", "NOTE", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                    }

                    destinationPath = null;
                }

                Progress = -1;
                NotifyOfPropertyChange(() => DestinationPath);
                NotifyOfPropertyChange(() => CanConvert);
            }
        }

        public ScenarioType DestinationType
        {
            get => destinationType;
            set
            {
                // Skipping an unchanged value avoids a redundant change notification.
                if (value == destinationType)
                {
                    return;
                }

                destinationType = value;
                NotifyOfPropertyChange(() => DestinationType);
            }
        }

        /// <summary>
        /// Targets offered for the current SourceType. LabSat, LS2 and LS3 convert among each other
        /// and to LS3W, LS4 converts only to LS3W, and any other source gets an empty list. The
        /// SourceType setter raises a change for this property so the list refreshes.
        /// </summary>
        public ScenarioType[] DestinationTypes
        {
            get
            {
                switch (SourceType)
                {
                    case ScenarioType.LabSat:
                        return new[] { ScenarioType.LabSat2, ScenarioType.LabSat3, ScenarioType.LabSat3W };
                    case ScenarioType.LabSat2:
                        return new[] { ScenarioType.LabSat, ScenarioType.LabSat3, ScenarioType.LabSat3W };
                    case ScenarioType.LabSat3:
                        return new[] { ScenarioType.LabSat, ScenarioType.LabSat2, ScenarioType.LabSat3W };
                    case ScenarioType.LabSat4:
                        return new[] { ScenarioType.LabSat3W };
                    default:
                        return Array.Empty<ScenarioType>();
                }
            }
        }

        public bool CanSelectDestinationType
        {
            // The stored flag is combined with !WorkerInProgress, so the choice locks during a
            // conversion without the flag itself changing.
            get => canSelectDestinationType && !WorkerInProgress;
	        set { canSelectDestinationType = value; NotifyOfPropertyChange(() => CanSelectDestinationType); }
        }

        public Visibility DisplayProgress => Progress < 0 || Progress > 100 ? Visibility.Collapsed : Visibility.Visible;

        public int Progress
        {
            get => progress;
            set
            {
                // Every value computed from progress is re-notified here, because none of them has
                // its own setter.
                progress = value;
                NotifyOfPropertyChange(() => Progress);
                NotifyOfPropertyChange(() => TaskBarProgress);
                NotifyOfPropertyChange(() => DisplayProgress);
                NotifyOfPropertyChange(() => TimeRemaining);
            }
        }

        public string ProgressMessage
        {
            get => progressMessage;
            set
            {
                progressMessage = value;
                NotifyOfPropertyChange(() => ProgressMessage);
            }
        }

        public TaskbarItemProgressState ProgressState => WorkerInProgress ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.None;

        public string SourcePath
        {
            get => sourcePath;
            // Order matters here. Is3Constellation is set before the extension switch, and its
            // setter overwrites the CanSelectDestinationType = true just above. As a result, a
            // triple-constellation LS3 folder leaves the destination locked.
            set
            {
                sourcePath = value;
                Progress = -1;
                CanSelectDestinationType = true;
                Is3Constellation = CheckPathContains3ConstellationFiles(SourcePath);
                if (!string.IsNullOrEmpty(SourcePath))
                {
                    // Matching ignores case via ToUpper. An unrecognised extension leaves
                    // SourceType and SourceDescription as they were.
                    switch (Path.GetExtension(SourcePath)?.ToUpper())
                    {
                        case ".BIN":
                            SourceType = ScenarioType.LabSat;

                            SourceDescription = "LabSat 1 GPS only";
                            break;
                        case ".LS2":
                            SourceType = ScenarioType.LabSat2;
                            SourceDescription = ReadDescriptionFromHeader();

                            break;
                        case ".LS3":
                            // The path becomes the alphabetically first .LS3 file in the same
                            // folder: choosing b.ls3 next to a.ls3 stores a.ls3. If none is found,
                            // the chosen file is kept. Writing the field directly avoids
                            // re-entering this setter.
                            sourcePath = Directory.EnumerateFiles(Path.GetDirectoryName(value)).
                                                   Where(f => Path.GetExtension(f)?.ToUpper() == ".LS3").
                                                   OrderBy(f => f).
                                                   FirstOrDefault() ?? value;
                            SourceType = ScenarioType.LabSat3;
                            SourceDescription = ReadDescriptionFromHeader();
                            // Triple-constellation data forces LS3W as the destination, and the
                            // one-time notice tells the user why.
                            if (Is3Constellation)
                            {
                                if (!tripleConstellationWarningShown)
                                {
                                    if (!Quiet)
                                    {
                                        MessageBox.Show("LabSat 3 Triple Constellation files can only be converted to LabSat 3 Wideband format", "LabSat Scenario Converter", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }

                                    tripleConstellationWarningShown = true;
                                }

                                SourceType = ScenarioType.LabSat3;
                                SourceDescription = "1 bit GPSL1 + GLONASSL1 + Beidou";
                                DestinationType = ScenarioType.LabSat3W;
                            }
                            break;
                        case ".LS4":
                            CanSelectDestinationType = false;
                            // ReadLS4IniFile returns an error message or null. On success, its
                            // channel count and sample width form the description, so channels 2
                            // and samples 4 give "4-bit 2-channel".
                            var error = global::Melmevo.LabSatScenarioConverter.Models.Ls4ToLs3wConverter.
                                ReadLS4IniFile(sourcePath,
                                               out var channels,
                                               out var samples);
                            if (error != null)
                            {
                                if (!Quiet)
                                {
                                    MessageBox.Show(error, "LabSat Scenario Converter",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                                }

                                // The source is cleared on failure. A following SelectedFiles
                                // assignment then finds no sourcePath and keeps nothing.
                                sourcePath = null;
                                SourceDescription = null;
                            }
                            else
                            {
                                SourceType = ScenarioType.LabSat4;
                                DestinationType = ScenarioType.LabSat3W;
                                SourceDescription = $"{samples}-bit {channels}-channel";
                            }

                            // Repeats the DestinationPath folder check, since the source may be
                            // picked after the destination. Clearing goes through the setter so
                            // its notifications fire.
                            if (!string.IsNullOrWhiteSpace(sourcePath) && Path.GetDirectoryName(sourcePath) == DestinationPath)
                            {
                                if (!Quiet)
                                {
                                    MessageBox.Show("Destination path must be different from the source path as both LS4 and LS3W formats use ini files with the same name.  Please select a different destination path", "NOTE", MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);
                                }

                                DestinationPath = null;
                            }
                            break;
                    }
                }

                NotifyOfPropertyChange(() => SourcePath);
                NotifyOfPropertyChange(() => CanConvert);
            }
        }

        public List<string> SelectedFiles
        {
            get => selectedFiles;
            // Keeps only files whose upper-cased extension matches sourcePath's. With no
            // sourcePath the list is simply emptied and no change is raised. Every LS4 file is
            // counted, but it is added only if its ini reads without error.
            set
            {
                selectedFiles.Clear();

                if (sourcePath != null)
                {
                    var ext = Path.GetExtension(sourcePath).ToUpper();
                    var selectedCount = 0;
                    foreach (var file in value)
                    {
                        var fileExt = Path.GetExtension(file).ToUpper();
                        if (fileExt != ext)
                        {
                            continue;
                        }

                        switch (fileExt)
                        {
                            case ".BIN":
                            case ".LS2":
                            case ".LS3":
                            case ".LS3W":
                            default:
                                selectedCount++;
                                selectedFiles.Add(file);
                                break;
                            case ".LS4":
                                selectedCount++;
                                var error = global::Melmevo.LabSatScenarioConverter.Models.Ls4ToLs3wConverter.
                                    ReadLS4IniFile(file,
                                                   out var channels,
                                                   out var samples);
                                if (error == null)
                                {
                                    if (!ls4WarningShown)
                                    {
                                        // The notice appears only when an .LS4D file with the same
                                        // base name sits next to the LS4.
                                        var dataFile = Path.ChangeExtension(file, "LS4D");
                                        if (File.Exists(dataFile))
                                        {
                                            if (!Quiet)
                                            {
                                                MessageBox.Show("External data will be lost during conversion.", "LabSat Scenario Converter", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }

                                            ls4WarningShown = true;
                                        }
                                    }

                                    selectedFiles.Add(file);
                                }

                                break;
                        }
                    }

                    // The summary appears only when more than one file was counted and some were
                    // dropped. For example, three picked .LS4 files with one bad ini give "1 files
                    // can't be converted".
                    if (!Quiet && selectedCount > 1 && selectedFiles.Count < selectedCount)
                    {
                        MessageBox.Show($"{value.Count - selectedFiles.Count} files can't be converted", "LabSat Scenario Converter",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                    }

                    NotifyOfPropertyChange(() => SelectedFiles);
                }
            }
        }

        /// <summary>
        /// Any extension other than .LS3 returns false at once. An LS3 path, or one with no
        /// extension, is judged by the alphabetically first .LS3 in its folder: the result is true
        /// when that file's byte at offset 0x17 equals 6. The stream is opened read-only and
        /// released by the using block.
        /// </summary>
        private bool CheckPathContains3ConstellationFiles(string path)
        {
            var ext = Path.GetExtension(path)?.ToUpper();
            if (!string.IsNullOrEmpty(ext) &&
                ext != ".LS3")
            {
                return false;
            }

            var firstFile = Directory.EnumerateFiles(Path.GetDirectoryName(path)).
                                  Where(f => Path.GetExtension(f)?.ToUpper() == ".LS3").
                                  OrderBy(f => f).
                                  FirstOrDefault();

            if (File.Exists(firstFile))
            {
                using (var stream = new FileStream(firstFile, FileMode.Open, FileAccess.Read))
                {
                    stream.Seek(0x17L, SeekOrigin.Begin);
                    if (stream.ReadByte() == 6)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string SourceDescription
        {
            get => sourceDescription;
            set
            {
                if (value == sourceDescription)
                {
                    return;
                }

                sourceDescription = value;
                NotifyOfPropertyChange(() => SourceDescription);
            }
        }

        public ScenarioType SourceType
        {
            get => sourceType;
            set
            {
                if (value == sourceType)
                {
                    return;
                }

                sourceType = value;
                NotifyOfPropertyChange(() => SourceType);
                NotifyOfPropertyChange(() => DestinationTypes);
            }
        }

        /// <summary>
        /// Scales the percentage to 0..1 for the taskbar. While idle, -1 gives -0.01, and
        /// ProgressState is then None.
        /// </summary>
        public double TaskBarProgress => Progress / 100.0;

        /// <summary>
        /// Linear extrapolation: the total time is elapsed * 100 / Progress, and the elapsed time
        /// is subtracted. At 25% after 60 s this gives 240 - 60 = 180 s, shown as 00:03:00 in the
        /// constant "c" format.
        /// </summary>
        public string TimeRemaining =>
            Progress <= 0 ?
                "--:--:--" :
                Progress >= 100 ?
                    "00:00:00" : TimeSpan.FromSeconds((int)(((DateTime.Now - startedAt).TotalSeconds * (100.0 / Progress)) - (DateTime.Now - startedAt).TotalSeconds)).ToString("c");

        /// <summary>
        /// Reads the file version of the running assembly from its location on disk.
        /// </summary>
        public string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// False before the first asynchronous run and after it completes. A blocking Convert never
        /// assigns worker.
        /// </summary>
        public bool WorkerInProgress => worker != null && worker.IsBusy;

        private bool quiet;

        /// <summary>
        /// When true, message boxes are skipped and an existing output file is deleted without
        /// asking.
        /// </summary>
        public bool Quiet
        {
            get => quiet; 
            set => quiet = value;
        }

        private bool is3Constellation;

        /// <summary>
        /// Setting this also sets CanSelectDestinationType to the opposite value, so true locks the
        /// destination choice and false unlocks it.
        /// </summary>
        public bool Is3Constellation
        {
            get => is3Constellation; 
            set
            {
                is3Constellation = value;
                CanSelectDestinationType = !value;
                NotifyOfPropertyChange(() => Is3Constellation);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A cancelled dialog (null or false result) leaves the path unchanged. A chosen folder
        /// goes through the DestinationPath setter and its source-folder check.
        /// </summary>
        public void BrowseDestinationPath()
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog().GetValueOrDefault())
            {
                DestinationPath = folderBrowserDialog.FileName;
            }
        }

        /// <summary>
        /// SourcePath is assigned before SelectedFiles because the list is filtered by the source's
        /// extension. FilterIndex is 1-based, so 5 preselects the combined filter.
        /// </summary>
        public void BrowseSourcePath()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "LabSat scenario (*.bin)|*.bin|LabSat 2 scenario (*.ls2)|*.ls2|LabSat 3 scenario (*.ls3)|*.ls3|LabSat 4 scenario (*.LS4)|*.LS4|All LabSat files (*.bin, *.ls2, *.ls3, *.LS4)|*.bin;*.ls2;*.ls3;*.LS4",
                FilterIndex = 5
            };

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                SourcePath = dialog.FileName;
                SelectedFiles = dialog.FileNames.ToList();
            }
        }

        public void Cancel()
        {
            // Only sets CancellationPending. Stopping is left to the running converter, which
            // holds the worker through ConverterBase.
            worker.CancelAsync();
        }

        public void Convert(bool blocking = false)
        {
            // The overwrite prompt applies only when DestinationPath names an existing file.
            // Answering No abandons the whole call.
            if (File.Exists(DestinationPath))
            {
                if (Quiet || MessageBox.Show("Output file exists.  Overwrite?", "Overwrite?", MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    File.Delete(DestinationPath);
                }
                else
                {
                    return;
                }
            }

            // Blocking mode runs the work on the calling thread with a null sender. Converters
            // therefore get no BackgroundWorker, and no progress or completion handler runs.
            if (blocking)
            {
                WorkerDoWork(null, new DoWorkEventArgs(null));
            }
            else
            {
                // A new worker is created for every run, so handlers from a previous run are never
                // attached to it.
                worker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };

                worker.DoWork += WorkerDoWork;

                worker.ProgressChanged += (o, e) =>
                {
                    Progress = e.ProgressPercentage;
                    // A report of 0 leaves the previous percentage text in place.
                    if (e.ProgressPercentage > 0)
                    {
                        ProgressMessage = $"{e.ProgressPercentage:D}%";
                    }
                };

                // BackgroundWorker raises this on the starting thread's synchronization context,
                // which lets bound properties be set directly. Progress goes to 100 while the
                // final notice shows, then back to -1 to hide the bar.
                worker.RunWorkerCompleted += (o, e) =>
                {
                    Progress = 100;
                    NotifyOfPropertyChange(() => Progress);
                    if (!Quiet)
                    {
                        // An error takes precedence over cancellation when the message is chosen.
                        MessageBox.Show(Application.Current.MainWindow, e.Error != null ? $"Conversion failed: {e.Error.Message}" : e.Cancelled ? "Conversion cancelled" : "Conversion complete");
                    }

                    Progress = -1;
                    NotifyOfPropertyChange(() => WorkerInProgress);
                    NotifyOfPropertyChange(() => ProgressState);

                    NotifyOfPropertyChange(() => CanBrowseSourcePath);
                    NotifyOfPropertyChange(() => CanBrowseDestinationPath);
                    NotifyOfPropertyChange(() => CanSelectDestinationType);
                    NotifyOfPropertyChange(() => CanCancel);
                };

                worker.RunWorkerAsync();

                // Set after RunWorkerAsync returns. TimeRemaining reads it only once Progress is
                // above 0.
                startedAt = DateTime.Now;

                Progress = 0;

                // WorkerInProgress and the Can* properties are computed from worker.IsBusy, so
                // they are re-notified by hand here and again on completion.
                NotifyOfPropertyChange(() => WorkerInProgress);
                NotifyOfPropertyChange(() => ProgressState);

                NotifyOfPropertyChange(() => CanBrowseSourcePath);
                NotifyOfPropertyChange(() => CanBrowseDestinationPath);
                NotifyOfPropertyChange(() => CanSelectDestinationType);
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        protected void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            IConverter converter = null;
            var backgroundWorker = sender as BackgroundWorker;

            // With nothing selected, the single existing source file is added to SelectedFiles
            // itself, so it stays in the list after the run.
            if (SelectedFiles.Count == 0 &&
                File.Exists(sourcePath))
            {
                SelectedFiles.Add(sourcePath);
            }

            // SourceType and DestinationType don't change inside the loop, so every file gets the
            // same converter class. An unsupported pair leaves converter null, and the file is
            // skipped. Each Convert finishes before the next file starts.
            foreach (var file in SelectedFiles)
            {
                switch (SourceType)
                {
                    // A LabSat 1 source always goes to IfToIqConverter, whatever the destination.
                    case ScenarioType.LabSat:
                        converter = new IfToIqConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);

                        break;
                    case ScenarioType.LabSat2:
                        switch (DestinationType)
                        {
                            case ScenarioType.LabSat:
                                converter = new IqToIfConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                                break;
                            case ScenarioType.LabSat3:
                                converter = new Ls2ToLs3Converter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                                break;
                            case ScenarioType.LabSat3W:
                                converter = new Ls2Ls3ToLs3wConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);

                                break;
                        }

                        break;
                    case ScenarioType.LabSat3:
                        switch (DestinationType)
                        {
                            case ScenarioType.LabSat:
                                converter = new IqToIfConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                                break;
                            case ScenarioType.LabSat2:
                                // LS3 to LS2 reuses Ls2ToLs3Converter, which is given both types
                                // as arguments.
                                converter = new Ls2ToLs3Converter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                                break;
                            case ScenarioType.LabSat3W:
                                converter = new Ls2Ls3ToLs3wConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                                break;
                        }

                        break;
                    case ScenarioType.LabSat4:
                        if (DestinationType == ScenarioType.LabSat3W)
                        {
                            converter = new Ls4ToLs3wConverter(SourceType, file, DestinationType, DestinationPath, backgroundWorker, e);
                        }

                        break;
                }

                converter?.Convert();
            }
        }

        /// <summary>
        /// LS2 and LS3 headers are both read through LabSat2Scenario. For LS3, the alphabetically
        /// first .LS3 file in the folder is used. A missing file gives an empty string, and so does
        /// any ChannelMode not listed below.
        /// </summary>
        private string ReadDescriptionFromHeader()
        {
            var path = SourceType == ScenarioType.LabSat3 ?
                           Directory.EnumerateFiles(Path.GetDirectoryName(SourcePath)).
                                     Where(f => Path.GetExtension(f)?.ToUpper() == ".LS3").
                                     OrderBy(f => f).
                                     FirstOrDefault() :
                           SourcePath;

            if (!File.Exists(path))
            {
                return string.Empty;
            }

            var ls2Scenario = new LabSat2Scenario(null, path);

            var channelMode = string.Empty;
            // The text is the bit depth plus the band of the channel in use. For example,
            // DoubleBitA gives "2 bit" followed by channel A's band, and combined mode names both
            // bands.
            switch (ls2Scenario.ChannelMode)
            {
                case ChannelMode.SingleBitA:
                    channelMode = $"1 bit {ls2Scenario.RecorderUserConfiguration.ChannelABand}";
                    break;
                case ChannelMode.DoubleBitA:
                    channelMode = $"2 bit {ls2Scenario.RecorderUserConfiguration.ChannelABand}";
                    break;
                case ChannelMode.SingleBitB:
                    channelMode = $"1 bit {ls2Scenario.RecorderUserConfiguration.ChannelBBand}";
                    break;
                case ChannelMode.DoubleBitB:
                    channelMode = $"2 bit {ls2Scenario.RecorderUserConfiguration.ChannelBBand}";
                    break;
                case ChannelMode.SingleBitCombined:
                    channelMode = $"1 bit {ls2Scenario.RecorderUserConfiguration.ChannelABand} + {ls2Scenario.RecorderUserConfiguration.ChannelBBand}";
                    break;
                case ChannelMode.SingleBitWithDio:
                    channelMode = $"1 bit {ls2Scenario.RecorderUserConfiguration.ChannelABand} + DIO";
                    break;
            }

            ls2Scenario.Close();
            return channelMode;
        }
        #endregion
    }
}
