/*
 * Backs a dialog where the user picks one of the given sessions, adds .vbo merge files and lines
 * each merge file up against that session on a speed-over-time chart by entering a leap time.
 * Added paths are queued in filesToLoad and loaded one at a time: LoadFiles opens the next file,
 * HandleLoadedFie checks it and keeps up to about two minutes of time and speed points, then calls
 * LoadFiles again until the queue is empty. DrawChart plots the middle half of the selected merge
 * file's time span, with the session data cut to the same window. AdjustMergeFileWithLeapTime
 * replots the merge series shifted by LeapTime, using the bounds that DrawChart stored. OK runs
 * the same load chain again through Reset with mergeFileData set, so the sessions are gathered in
 * MergeFileData and the dialog closes once the queue is empty.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.WPF.Utilities;
using Melmevo.SessionManager;
using Melmevo.DataSource;
using Melmevo.SessionManager.DataTables;
using Melmevo.Utilities;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.Charts;
using Melmevo.DataTypes.Win;

using VBOXTestSuite.Properties;
using Resources = VBOXTestSuite.Properties.Resources;

namespace VBOXTestSuite.Dialogs
{
    [DialogView(typeof(MergeFileSelectorWithLeapTime))]
    public class MergeFileSelectorWithLeapTimeViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// One entry per available session: Item1 and Item2 are copied from the constructor
        /// argument, and Item3 is a brush taken from the shared colour provider.
        /// </summary>
        private List<Tuple<string, string, Brush>> sessionNames;
        /// <summary>
        /// Points for each session, looked up by Item1; DrawChart plots Item3, and OnOK treats
        /// Item1 as a file path.
        /// </summary>
        private List<Tuple<string, string, List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint>>> sessionPoints;
        /// <summary>
        /// Null until the first successful file dialog; each entry holds the file path, its display
        /// label, its plot brush and the X value of its first loaded point.
        /// </summary>
        private ObservableCollection<Tuple<string, string, Brush, double>> mergeFiles;
        /// <summary>
        /// Loaded points for each merge file, keyed by path; HandleLoadedFie adds entries and
        /// OnCloseFile removes them.
        /// </summary>
        private Dictionary<string, List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint>> mergeFilePoints;
        /// <summary>
        /// Queue of paths still to open; LoadFiles takes from the front, so files load in the order
        /// they were queued.
        /// </summary>
        private List<string> filesToLoad;
        private string lastUsedDataFileDirectory;
        private string title;
        private bool isVideoMerge;
        /// <summary>
        /// Stays null while files are only being previewed; Reset makes it non-null, which switches
        /// HandleLoadedFie from checking and sampling files to just collecting the sessions.
        /// </summary>
        private List<IVideoSupportingSession> mergeFileData;
        /// <summary>
        /// Set by OnOK so that LoadFiles closes the dialog with a true result when the reload queue
        /// runs out.
        /// </summary>
        private bool closing;
        private string hostid;
        /// <summary>
        /// Shared by session and merge entries, so each new brush takes the next default colour in
        /// turn.
        /// </summary>
        private Melmevo.WPF.Utilities.DefaultColourProvider colourProvider = new Melmevo.WPF.Utilities.DefaultColourProvider();
        private string selectedSession;
        private string selectedMergeFile;
        private MelmevoCommand closeFileCommand;
        private MelmevoCommand cancelCommand;
        private MelmevoCommand okCommand;
        private MelmevoCommand addmergeFileCommand;
        private double leapTime;
        /// <summary>
        /// X bounds of the selected merge file's points, recorded by DrawChart and reused by
        /// AdjustMergeFileWithLeapTime so the shifted window matches the drawn one.
        /// </summary>
        private double lowestTime;
        private double highestTime;
        /// <summary>
        /// Null when no merge file is plotted, which makes AdjustMergeFileWithLeapTime return
        /// without drawing.
        /// </summary>
        private Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataSeries mergeFileSeries;
        private Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataSeries sessionFileSeries;
        private Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries> graphData = new Melmevo.DataTypes.Win.ObservableRangeCollection<IDataSeries>();

        /// <summary>
        /// Setting SelectedSession here runs DrawChart before any merge file exists, so the chart
        /// starts with the session's full data; isVideoMerge is only read later, so assigning it
        /// afterwards does not change that first draw.
        /// </summary>
        public MergeFileSelectorWithLeapTimeViewModel(string hostid, string Title, List<Tuple<string, string, List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint>>> SessionsAvailableWithTimeAndSpeed, string lastUsedDirectory = null, bool isVideoMerge = false)
        {
            this.hostid = hostid;
            lastUsedDataFileDirectory = lastUsedDirectory;
            sessionPoints = SessionsAvailableWithTimeAndSpeed;
            mergeFilePoints = new Dictionary<string, List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint>>();
            sessionNames = SessionsAvailableWithTimeAndSpeed.Select(d => new Tuple<string, string, Brush>(d.Item1, d.Item2, new SolidColorBrush(colourProvider.NextDefaultColor))).ToList();
            title = Title;
            SelectedSession = sessionNames.FirstOrDefault().Item1;
            this.isVideoMerge = isVideoMerge;
        }

        /// <summary>
        /// The caption depends on the mode fixed at construction.
        /// </summary>
        public string AddFileButtonCaption
        {
            get
            {
                if (isVideoMerge)
                    return Resources.VideoFiles;
                else
                    return Resources.MergeFiles;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public List<Tuple<string, string, Brush>> SessionNames
        {
            get
            {
                return sessionNames;
            }
        }

        public ObservableCollection<Tuple<string, string, Brush, double>> MergeFiles
        {
            get
            {
                return mergeFiles;
            }
        }

        public List<IVideoSupportingSession> MergeFileData
        {
            get
            {
                return mergeFileData;
            }
        }

        public string LastUsedDataFileDirectory
        {
            get
            {
                return lastUsedDataFileDirectory;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SelectedSession
        {
            get
            {
                return selectedSession;
            }
            set
            {
                // A new session sets the leap time back to zero before the redraw, because an
                // offset chosen against one session is not kept for another.
                if (selectedSession != value)
                {
                    leapTime = 0f;
                    PropertyChanged.Raise(this, "LeapTime");
                    selectedSession = value;
                    PropertyChanged.Raise(this, "SelectedSession");
                    DrawChart();
                }
            }
        }

        public string SelectedMergeFile
        {
            get
            {
                return selectedMergeFile;
            }
            set
            {
                // Picking another merge file likewise clears the leap time and redraws both series
                // with that file's window.
                if (selectedMergeFile != value)
                {
                    leapTime = 0f;
                    PropertyChanged.Raise(this, "LeapTime");
                    selectedMergeFile = value;
                    PropertyChanged.Raise(this, "SelectedMergeFile");
                    DrawChart();
                }
            }
        }

        public MelmevoCommand CloseFileCommand
        {
            get
            {
                if (closeFileCommand == null)
                {
                    closeFileCommand = new Melmevo.Core.Win.MelmevoCommand(OnCloseFile, CanCloseFile);
                }
                return closeFileCommand;
            }
        }

        /// <summary>
        /// Close is enabled only while a merge file is selected.
        /// </summary>
        private bool CanCloseFile(object parameter)
        {
            return !string.IsNullOrEmpty(selectedMergeFile);
        }

        /// <summary>
        /// Drops the selected file's points and list entry, then selects the last remaining file,
        /// which redraws the chart. When none remain, the merge series is cleared before selecting
        /// null, so DrawChart shows only the session and leap-time changes are ignored.
        /// </summary>
        private void OnCloseFile(object parameter)
        {
            mergeFilePoints.Remove(selectedMergeFile);
            var file = mergeFiles.FirstOrDefault(c => c.Item1 == selectedMergeFile);
            mergeFiles.Remove(file);
            if (mergeFiles.Count != 0)
            {
                SelectedMergeFile = mergeFiles[mergeFiles.Count - 1].Item1;
            }
            else
            {
                mergeFileSeries = null;
                SelectedMergeFile = null;
            }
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

        private void OnCancel(object parameter)
        {
            // Closes with a false result and leaves the loaded data untouched.
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
                }

                return okCommand;
            }
        }

        private void OnOK(object prm)
        {
            if(isVideoMerge)
            {
                // Item1 of the selected session is read as a file path; every merge file must sit
                // in that same folder, otherwise the warning is shown and the dialog stays open.
                var mainFileFolder = System.IO.Path.GetDirectoryName(sessionPoints.Find(c=>c.Item1 == selectedSession).Item1);
                if(MergeFiles.Select(c=>System.IO.Path.GetDirectoryName(c.Item1)).Any(c=>c != mainFileFolder))
                {
                    MessageBoxHelper.ShowMessage(Resources.VideoMergeFileLocationWarning, Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK);
                    return;
                }
            }

            // closing must be set before Reset so that the load chain ends by closing the dialog
            // instead of reselecting a merge file.
            closing = true;
            Reset();
        }

        private bool CanOK(object prm)
        {
            // OK needs at least one merge file; the list stays null until the first successful
            // file dialog.
            return mergeFiles != null && mergeFiles.Count != 0;
        }

        public MelmevoCommand AddmergeFileCommand
        {
            get
            {
                if (addmergeFileCommand == null)
                {
                    addmergeFileCommand = new Melmevo.Core.Win.MelmevoCommand(OnAddMergeFile, CanAddMergeFile);
                }

                return addmergeFileCommand;
            }
        }

        private bool CanAddMergeFile(object parameter)
        {
            return true;
        }

        private void OnAddMergeFile(object parameter)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            // The remembered folder is used only if it still exists.
            if (!string.IsNullOrEmpty(LastUsedDataFileDirectory))
            {
                if (System.IO.Directory.Exists(LastUsedDataFileDirectory))
                {
                    dialog.InitialDirectory = LastUsedDataFileDirectory;
                }
            }

            // Only .vbo files are offered, and multiselect lets several be queued at once.
            dialog.Filter = "(*vbo)|*vbo";
            if (dialog.ShowDialog() == true)
            {

                // The list is created on first use and announced, because bindings saw null until
                // now.
                if (mergeFiles == null)
                {
                    mergeFiles = new ObservableCollection<Tuple<string, string, Brush, double>>();
                    PropertyChanged.Raise(this, "MergeFiles");
                }

                // The next dialog opens in the folder of the first chosen file.
                lastUsedDataFileDirectory = System.IO.Path.GetDirectoryName(dialog.FileNames[0]);

                foreach (var fn in dialog.FileNames)
                {
                    // Paths already in the list are skipped, so choosing a listed file again does
                    // not load it a second time.
                    if (!mergeFiles.Any(c => c.Item1 == fn))
                    {
                        if (filesToLoad == null)
                        {
                            filesToLoad = new List<string>();
                        }

                        filesToLoad.Add(fn);
                    }
                }

                // Starts the one-at-a-time load of the queued paths.
                LoadFiles();
            }
        }

        /// <summary>
        /// Used by OnOK: it clears or creates mergeFileData, which puts HandleLoadedFie into
        /// collecting mode, and queues every listed merge file again so each one is opened afresh
        /// and handed back through MergeFileData.
        /// </summary>
        public void Reset()
        {
            if (mergeFileData != null)
                mergeFileData.Clear();
            else
                mergeFileData = new List<IVideoSupportingSession>();
            
            filesToLoad = mergeFiles.Select(c => c.Item1).ToList();
            LoadFiles();
        }

        /// <summary>
        /// Loads one queued file per call; HandleLoadedFie calls back here afterwards, so the files
        /// open one after another until the queue is empty. With an empty queue it either closes
        /// the dialog during OK or selects the last listed merge file, which redraws the chart.
        /// </summary>
        private async void LoadFiles()
        {
            if (filesToLoad.Count == 0)
            {
                if(closing)
                {
                    closing = false;
                    DialogService.MyInstance.CloseDialog(this, true);
                }
                else
                {
                    if (mergeFiles.Count != 0)
                    {
                        SelectedMergeFile = mergeFiles[mergeFiles.Count - 1].Item1;
                    }
                }
                
                return;
            }

            var file = filesToLoad[0];
            filesToLoad.RemoveAt(0);
            SessionBase session = await GetFileLoadService().OpenFileSessionAsync(hostid, file, null, null, false);
            //OpenFileSessionAsync adds the session to the sessions master,so we remove it immediately
            SessionsMaster.Instance.GetSessions(hostid).Remove(session);
            HandleLoadedFie(session);
        }

        private FileLoadService GetFileLoadService()
        {
            return new FileLoadService();
        }

        /// <summary>
        /// Sessions that are not IVideoSupportingSession are skipped without a message. Once Reset
        /// has run, each session is only collected; before that, it is checked and sampled for the
        /// chart. Every path through this method ends by calling LoadFiles, so the queue keeps
        /// emptying.
        /// </summary>
        private void HandleLoadedFie(SessionBase session)
        {
            if (session is IVideoSupportingSession)
            {
                if (mergeFileData != null)
                    mergeFileData.Add((IVideoSupportingSession)session);
                else
                {
                    // A file is rejected if it lacks a Speed or a Time channel or, for a video
                    // merge, if it has no AviFileBase; the user is told and loading moves on to
                    // the next file.
                    if ((isVideoMerge && string.IsNullOrEmpty(((IVideoSupportingSession)session).AviFileBase)) || !session.AvailableSessionLevelChannels.Any(c => c.StandardChannel == VBoxChannel.Speed)
                        || !session.AvailableSessionLevelChannels.Any(c => c.StandardChannel == VBoxChannel.Time))
                    {
                        if (isVideoMerge)
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show(string.Format(Resources.VideoSyncFile_FileHasNoVideoValidation, System.IO.Path.GetFileName(session.CurrentFileName)), Resources.VideoSync, System.Windows.MessageBoxButton.OK,
                             System.Windows.MessageBoxImage.Exclamation);
                        }
                        else
                            Xceed.Wpf.Toolkit.MessageBox.Show(string.Format(Resources.MergecFile_InvalidFile, System.IO.Path.GetFileName(session.CurrentFileName)), Resources.MergeFiles, System.Windows.MessageBoxButton.OK,
                         System.Windows.MessageBoxImage.Exclamation);

                        LoadFiles();
                        return;
                    }

                    List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint> mergeFileDataPoints = new List<Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint>();

                    //We need to take into account merging different length files
                    double? startingTime = null; //We assume there will only be 1 day in the files being merged
                    // Reads time and speed records in order and keeps each one until a point lies
                    // 120 or more after the first. For example, records every 0.1 from 1000 give
                    // points up to and including 1120, the first to reach the limit.
                    foreach (ChannelsRecord record in session.GetAllRecords(VBoxChannel.Time | VBoxChannel.Speed))
                    {
                        var time = record.GetUtcTimeIncludingDay();
                        var gpsSpeed = record.GetChannelValue(VBoxChannel.Speed).Value;
                        if (!startingTime.HasValue)
                            startingTime = time;
                        mergeFileDataPoints.Add(new Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint(time, gpsSpeed));
                        if (time - startingTime.Value >= 120) //We only take 2 mins of data
                            break;
                    }

                    // Files that yield no records are left out of both the list and the points
                    // map. A kept entry stores its first point's time as Item4, and its label adds
                    // the start and end times when a start time is known.
                    if (mergeFileDataPoints.Count != 0)
                    {
                        mergeFilePoints.Add(session.CurrentFileName, mergeFileDataPoints);
                        string timespan = session.StartTime.HasValue ? System.IO.Path.GetFileName(session.CurrentFileName) + " (" + session.StartTime.Value.ToString() + " - " + session.EndTime.Value.ToString() : System.IO.Path.GetFileName(session.CurrentFileName);
                        mergeFiles.Add(new Tuple<string, string, Brush, double>(session.CurrentFileName, timespan, new SolidColorBrush(colourProvider.NextDefaultColor), startingTime.Value));
                    }
                }

            }

            LoadFiles();
        }

        public bool IsVideoMerge { get { return isVideoMerge; } }

        /// <summary>
        /// Setting LeapTime only replots the merge series; changing the session or the merge file
        /// sets it back to zero.
        /// </summary>
        public double LeapTime
        {
            get
            {
                return leapTime;
            }
            set
            {
                if (leapTime != value)
                {
                    leapTime = value;
                    PropertyChanged.Raise(this, "LeapTime");
                    AdjustMergeFileWithLeapTime();
                }
            }
        }


        public ObservableRangeCollection<IDataSeries> GraphData
        {
            get
            {
                return graphData;
            }
            set
            {
                if (graphData != value)
                {
                    graphData = value;
                    PropertyChanged.Raise(this, "GraphData");
                }
            }
        }

        /// <summary>
        /// Rebuilds both series. With a merge file selected, the window is the middle half of its
        /// span: points from 1000 to 1120 give a span of 120 and a window from 1030 to 1090. The
        /// session series is cut to the same window so the two curves cover the same time; with no
        /// merge file, the whole session is drawn.
        /// </summary>
        private void DrawChart()
        {
            //Remove the data from the chart
            while (GraphData.Count != 0)
            {
                GraphData.RemoveAt(0);
            }
            double timeWindowStart, timeWindowEnd;
            if (selectedMergeFile != null)
            {
                // Relies on the points being in time order, as HandleLoadedFie adds them, so the
                // first and last give the bounds.
                var mergePoints = mergeFilePoints[selectedMergeFile];
                var mergeAdjustedMerge = mergeFiles.First(c => c.Item1 == selectedMergeFile);
                lowestTime = mergePoints[0].X;
                highestTime = mergePoints[mergePoints.Count - 1].X;
                double timeWindow = highestTime - lowestTime;
                timeWindowStart = lowestTime + (timeWindow / 4);
                timeWindowEnd = highestTime - (timeWindow / 4);


                mergeFileSeries = new Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataSeries(Guid.Empty, mergePoints.Where(c => c.X >= timeWindowStart && c.X <= timeWindowEnd).ToList())
                {
                    Color = ((SolidColorBrush)mergeAdjustedMerge.Item3).Color,
                    GraphIndex = 0,
                    IsHiddenFromLegend = true
                };

                GraphData.Add(mergeFileSeries);
            }
            else
            {
                timeWindowStart = double.MinValue;
                timeWindowEnd = double.MaxValue;
            }

            //add the big graph
            var selectedPoints = sessionPoints.First(c => c.Item1 == selectedSession).Item3;
            var selectedSessionName = SessionNames.First(c => c.Item1 == selectedSession);
            // The session series keeps the colour given to that session at construction;
            // AdjustMergeFileWithLeapTime later reuses this series unchanged.
            sessionFileSeries = new Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataSeries(Guid.Empty, selectedPoints.Where(c => c.X >= timeWindowStart && c.X <= timeWindowEnd).ToList())
            {
                Color = ((SolidColorBrush)selectedSessionName.Item3).Color,
                GraphIndex = 0,
                IsHiddenFromLegend = true
            };

            GraphData.Add(sessionFileSeries);
        }


        /// <summary>
        /// Redraws the merge series offset by leapTime while keeping the plotted window fixed: the
        /// source window moves back by leapTime, and each point moves forward by the same amount.
        /// With a window from 1030 to 1090 and a leapTime of 5, merge points from 1025 to 1085 are
        /// plotted at 1030 to 1090.
        /// </summary>
        private void AdjustMergeFileWithLeapTime()
        {
            //Remove the data series
            if (mergeFileSeries == null)
            {
                return;
            }

            while (GraphData.Count != 0)
            {
                GraphData.RemoveAt(0);
            }

            var mergePoints = mergeFilePoints[selectedMergeFile];
            var mergeAdjustedMerge = mergeFiles.First(c => c.Item1 == selectedMergeFile);
            double timeWindow = highestTime - lowestTime;
            double timeWindowStart = lowestTime + (timeWindow / 4) - leapTime;
            double timeWindowEnd = highestTime - (timeWindow / 4) - leapTime;

            mergeFileSeries = new Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataSeries(Guid.Empty, mergePoints.Where(c => c.X >= timeWindowStart && c.X <= timeWindowEnd).Select(d => new Melmevo.VBOXTestSuite.PluginBase.Graph.GraphDataPoint(d.X + leapTime, d.Y)).ToList())
            {
                Color = ((SolidColorBrush)mergeAdjustedMerge.Item3).Color,
                GraphIndex = 0,
                IsHiddenFromLegend = true
            };

            GraphData.Add(mergeFileSeries);
            // The session series from the last DrawChart is added back so both curves appear
            // again.
            GraphData.Add(sessionFileSeries);
        }

        /// <summary>
        /// Only drops the reference to the collected sessions, so MergeFileData returns null
        /// afterwards; the sessions themselves are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (mergeFileData != null)
            {
                mergeFileData = null;
            }
        }
    }
}
