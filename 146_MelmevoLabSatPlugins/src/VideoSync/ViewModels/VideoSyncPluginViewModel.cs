/*
 * Plays the video files listed in a data log in step with GPS replay. A log is loaded either
 * through Browse, which runs asynchronously and completes through the LoadComplete event, or
 * through LoadDataFile, which loads synchronously. Both paths take the log's first UTC time as the
 * start, build a VideoChannel from the log's AVI file names and per-file start positions, and
 * broadcast VideoVboxLogFileLoaded. While replay runs, each GpsSample's time since the start is
 * compared with the player position, and the player seeks when the drift reaches 0.25 s;
 * Difference exposes the drift. ScenarioLoaded closes the channel and broadcasts a null log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.LabSat.Plugins.Messages;
using Melmevo.LabSat.Plugins.Model.APIParams;
using Melmevo.LabSat.Plugins.VideoSync.Messages;
using Melmevo.LabSat.Plugins.VideoSync.Views;
using Melmevo.WPF.Video;
using static Melmevo.FileRoutines.MelmevoDataFile.MelmevoDataFile;

namespace Melmevo.LabSat.Plugins.VideoSync.ViewModels
{
    /// <summary>
    /// The ViewModel for the VideoSyncPlugin View
    /// </summary>
    [Export]
    public partial class VideoSyncPluginViewModel : AbstractSubscriberPluginViewModel,
        IHandle<GpsSample>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set while a seek is pending, so that incoming samples do not start another seek until
        /// the timer clears it.
        /// </summary>
        private bool _seeking = false;
        /// <summary>
        /// Toggled by ReplayStarted and ReplayStopped; samples are ignored while it is false.
        /// </summary>
        protected bool _playing = false;

        /// <summary>
        /// Set by LoadVideo even when creating the channel failed, and cleared by ScenarioLoaded.
        /// </summary>
        private bool _fileLoaded;
        /// <summary>
        /// UTC time of the first log line; sample times are measured from this point.
        /// </summary>
        private TimeSpan _start;

        /// <summary>
        /// Created lazily on the first load and reused for later loads.
        /// </summary>
        private VideoPlayer _player;

        private string _logFileName;

        private bool _isBusy;

        /// <summary>
        /// The LogFileName property for the selected log file.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }

            set
            {
                _logFileName = value;
                NotifyOfPropertyChange(() => this.LogFileName);
            }
        }

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }

        /// <summary>
        /// Gets a value indicating whether this instance can browse.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can browse; otherwise, <c>false</c>.
        /// </value>
        public bool CanBrowse
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the Plugin for this View Model.
        /// </summary>
        /// <value>
        /// The plugin.
        /// </value>
        public VideoSyncPlugin Plugin { get; set; }

        /// <summary>
        /// The work runs on a thread-pool thread. The completion handler is attached before Load
        /// starts so that it receives the result, and it detaches itself afterwards.
        /// </summary>
        public void Browse()
        {
            ThreadPool.QueueUserWorkItem((state) => {
                IsBusy = true;
                LoadComplete += BrowseLoadComplete;
                Load(FileType.DataFile, false, null);
            });
        }

        /// <summary>
        /// Follows the same steps as BrowseLoadComplete, but loads synchronously. A null result or
        /// a log with no lines leaves everything unchanged.
        /// </summary>
        public void LoadDataFile(string fileName)
        {
            var parsedData = LoadSynchronously(fileName);
            if (parsedData != null
                && parsedData != null
                && parsedData.Details.LineCount > 0)
            {
                if (_player == null) _player = new VideoPlayer(true);
                if (_player.IsPlaying) _player.Stop();
                var init = parsedData.Data.UtcTime.FirstOrDefault();
                // FromSeconds treats the first UTC value as seconds, so 45000.5 gives a start of
                // 12:30:00.5.
                _start = TimeSpan.FromSeconds(init);

                VideoScreen screen = null;
                // When no view is attached yet, the channel is created without a screen.
                if((VideoSyncPluginView)GetView() != null)
                {
                    screen = ((VideoSyncPluginView)GetView()).VideoScreen;
                }

                // Without a WPF Application the video is loaded inline and OpacityShuffle is
                // skipped. Otherwise loading and the broadcast are marshalled to the UI thread.
                if(Application.Current == null)
                {
                    LoadVideo(parsedData, screen);
                    Messenger.Send(new VideoVboxLogFileLoaded(parsedData));
                }
                else
                {
                    Execute.OnUIThread(() =>
                    {
                        LoadVideo(parsedData, screen);
                        OpacityShuffle();
                        Messenger.Send(new VideoVboxLogFileLoaded(parsedData));
                    });
                }

            }
        }

        /// <summary>
        /// Detaching the handler even on an empty result ensures each Browse call leaves no
        /// subscription behind. IsBusy is cleared here, before the UI-thread work queued above has
        /// necessarily run.
        /// </summary>
        protected void BrowseLoadComplete(object sender, LoadCompleteEventArgs args)
        {
            if (args != null
                && args.ParsedData != null
                && args.ParsedData.Details.LineCount > 0)
            {
                if (_player == null) _player = new VideoPlayer(true);
                if (_player.IsPlaying) _player.Stop();
                var init = args.ParsedData.Data.UtcTime.FirstOrDefault();
                _start = TimeSpan.FromSeconds(init);

                VideoScreen screen = null;
                if ((VideoSyncPluginView)GetView() != null)
                {
                    screen = ((VideoSyncPluginView)GetView()).VideoScreen;
                }

                if (Application.Current == null)
                {
                    LoadVideo(args.ParsedData, screen);
                    Messenger.Send(new VideoVboxLogFileLoaded(args.ParsedData));
                }
                else
                {
                    Execute.OnUIThread(() =>
                    {
                        Action<ParsedData, VideoScreen> method = LoadVideo;
                        method(args.ParsedData, screen);
                        OpacityShuffle();
                        Messenger.Send(new VideoVboxLogFileLoaded(args.ParsedData));
                    });
                }

            }
            LoadComplete -= BrowseLoadComplete;
            IsBusy = false;
        }

        /// <summary>
        /// Closes any previous channel, ignoring close errors, builds a new channel with the file
        /// paths and start positions, and adds it to the player. Type-load failures are logged
        /// together with each loader exception; any other exception is logged as a warning and
        /// swallowed. In every case the file is then marked as loaded and LogFileName is updated.
        /// </summary>
        private void LoadVideo(ParsedData parsedData, VideoScreen screen)
        {
            try
            {
                if (_player == null) _player = new VideoPlayer(true);
                // If there was a file loaded then close the channel
                if (VideoChannel != null)
                {
                    try
                    {
                        _player.CloseChannel(VideoChannel);
                    }
                    catch { }
                }
                // A channel created without a screen is used when no view exists.
                VideoChannel = screen != null ? new VideoChannel(screen) : new VideoChannel();
                // set up the video files
                VideoChannel.FileNames = GetAviFilePaths(parsedData);
                VideoChannel.FilePositions = GetAviFileStartPositions(parsedData);
                _player.AddChannel(VideoChannel);
            }
            catch (TypeInitializationException ex)
            {
                Logger.ErrorException("Creating Video Channel", ex);
                var inner = ex.InnerException as ReflectionTypeLoadException;
                if (inner != null)
                {
                    Logger.ErrorException("Creating Video Channel", inner);
                    foreach (var exception in inner.LoaderExceptions)
                    {
                        Logger.ErrorException("Loader exception", exception);
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                Logger.ErrorException("Creating Video Channel", ex);
                foreach (var exception in ex.LoaderExceptions)
                {
                    Logger.ErrorException("Loader exception", exception);
                }
            }
            catch (Exception ex)
            {
                Logger.WarnException("Creating Video Channel", ex);
            }
            _fileLoaded = true;
            LogFileName = parsedData.Details.TheFile.Name;
        }

        private IEnumerable<string> GetAviFilePaths(ParsedData parsedData)
        {
            // AVI names are resolved against the log file's directory. A missing AviFiles block
            // gives an empty list.
            return parsedData.Data.AviFiles == null ? new string[] { } : parsedData.Data.AviFiles.Files.Select(f => Path.Combine(parsedData.Details.TheFile.DirectoryName, f)).ToArray();
        }

        /// <summary>
        /// Lazily yields one position for each distinct AVI index, in ascending index order: the
        /// file's sync point expressed against the log's elapsed time. Because this is an iterator,
        /// the calculation reruns each time the sequence is enumerated. Missing files, missing
        /// elapsed times or zero lines give an empty sequence.
        /// </summary>
        private IEnumerable<double> GetAviFileStartPositions(ParsedData parsedData)
        {
            if (parsedData.Data.AviFiles == null ||
                parsedData.Data.AviFiles.Files == null ||
                !parsedData.Data.AviFiles.Files.Any() ||
                parsedData.Details.LineCount <= 0 ||
                parsedData.CalculatedData.ElapsedTimeSeconds == null ||
                !parsedData.CalculatedData.ElapsedTimeSeconds.Any()) yield break;
            //working forwards from 0 returning the file index to 
            //the data file elapsed time minus the sync time in seconds.

            //Need to get all the Avi file indexes first and then map the return
            //value to them.

            var aviFileIndexes = parsedData.Data.AviFiles.FileIndex.Select(afi => (int)afi).Distinct().OrderBy(d => d).ToList();
            // lastAviIndex tracks the previous line's raw index; lastReturnedAviIndexIndex tracks
            // the rank of the last file that yielded a value.
            var lastAviIndex = -1;
            var lastReturnedAviIndexIndex = -1;
            var originTime = (double)parsedData.CalculatedData.ElapsedTimeSeconds.First();
            // FileIndex and SyncTime are read with indexes up to LineCount, so both must hold at
            // least that many entries.
            for (var i = 0; i < parsedData.Details.LineCount; i++)
            {
                var aviIndex = (int)parsedData.Data.AviFiles.FileIndex[i];
                var aviIndexIndex = aviFileIndexes.IndexOf(aviIndex);
                var previousAviIndex = lastAviIndex;
                lastAviIndex = aviIndex;
                // Later lines of a file that already yielded a position are skipped.
                if (aviIndexIndex == lastReturnedAviIndexIndex) continue;
                if (aviIndexIndex < 0) continue;
                // Fills in NaN for any file that never yielded a value. For indexes [0,1,2], if
                // file 1 had only negative sync times, then when index 2 follows index 1 one NaN
                // is yielded for rank 1, which keeps each position aligned with its file.
                if (aviIndex > previousAviIndex)
                {
                    //fill in blanks
                    for (var ii = lastReturnedAviIndexIndex + 1; ii < aviIndexIndex; ii++)
                        yield return double.NaN;
                }
                var aviSyncTime = (int)parsedData.Data.AviFiles.SyncTime[i];
                // A negative sync time does not update lastReturnedAviIndexIndex, so a later line
                // of the same file can still supply that file's position.
                if (aviSyncTime < 0) continue;
                var currentTime = (double)parsedData.CalculatedData.ElapsedTimeSeconds[i] - originTime;
                var position = currentTime - 0.001 * aviSyncTime;

                lastReturnedAviIndexIndex = aviIndexIndex;
                yield return position;
            }
        }

        private VideoChannel _videoChannel;

        public VideoChannel VideoChannel { get { return _videoChannel; } set { _videoChannel = value; NotifyOfPropertyChange(() => VideoChannel); } }

        public void Handle(GpsColdstarted message)
        {
            Coldstart();
        }

        /// <summary>
        /// Ignored until a file is loaded and replay is running, and samples with negative times
        /// are dropped. A sample 30.40 s after the start, with the player at 30.10, gives a drift
        /// of 0.30, which is at least 0.25, so the player seeks to 30.40. Smaller drifts only
        /// update Difference.
        /// </summary>
        public void Handle(GpsSample message)
        {
            if (!_fileLoaded || !_playing) return;
            var time = GetTime(message);
            if (time.Ticks < 0) return;
            var timeSinceStart = time.Subtract(_start);
            if (VideoChannel != null)
            {
                // The player position is rounded to two decimals before comparing.
                var difference = timeSinceStart.TotalSeconds - Math.Round(_player.Position, 2);
                if (!_seeking && Math.Abs(difference) >= 0.25)
                {
                    _seeking = true;
                    _player.Position = timeSinceStart.TotalSeconds;
                    Difference = timeSinceStart.TotalSeconds - Math.Round(_player.Position, 2);
                    // The single-argument Timer constructor passes the timer itself as state,
                    // which lets the callback dispose it. After 100 ms the callback resumes the
                    // channel if it stopped during the seek and clears _seeking.
                    var t = new Timer(self =>
                    {
                        if (!VideoChannel.IsPlaying && _seeking) VideoChannel.Play();
                        _seeking = false;
                        ((Timer)self).Dispose();
                    });
                    // Fires once, 100 ms from now, because a period of -1 disables repeats.
                    t.Change(100, -1);
                }
                else Difference = difference;
            }
        }

        /// <summary>
        /// Does nothing if no video was ever loaded. Otherwise it stops playback, clears the name
        /// and drift, closes the channel on the UI thread (ignoring errors), marks the file as
        /// unloaded, and broadcasts a null log.
        /// </summary>
        public void Handle(ScenarioLoaded message)
        {
            if (_player == null) return;
            if (_player.IsPlaying) _player.Stop();
            LogFileName = string.Empty;
            Difference = 0;
            Execute.OnUIThread(() =>
            {
                // If there was a file loaded then close the channel
                if (_player != null && VideoChannel != null)
                {
                    try
                    {
                        _player.CloseChannel(VideoChannel);
                    }
                    catch { }
                }
            });
            _fileLoaded = false;
            Messenger.Send(new VideoVboxLogFileLoaded(null));
        }

        private double _difference;

        public double Difference { get { return _difference; } set { _difference = value; NotifyOfPropertyChange(() => Difference); } }

        /// <summary>
        /// GpsColdstarted routes to Coldstart, which is empty in the base class. The replay lambdas
        /// set _playing and start or stop the player only when a channel exists.
        /// </summary>
        protected override void Register(IMessenger messenger)
        {
            messenger.Register<GpsSample>(this, Handle);
            messenger.Register<GpsColdstarted>(this, Handle);
            messenger.Register<ReplayStarted>(this, started =>
            {
                _playing = true;
                if (VideoChannel != null) {
                    _player.Play();
                    OpacityShuffle();
                }
            });
            messenger.Register<ReplayStopped>(this, started =>
            {
                _playing = false;
                if (VideoChannel != null) {
                    _player.Stop();
                    OpacityShuffle();
                }
            });
            messenger.Register<ScenarioLoaded>(this, Handle);
        }

        /// <summary>
        /// Sets the main window's opacity to 0 and restores it on the UI thread, so the final
        /// opacity is unchanged. It does nothing when there is no application or main window.
        /// </summary>
        protected static void OpacityShuffle()
        {
            Execute.OnUIThread(() =>
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    var w = Application.Current.MainWindow;
                    var o = w.Opacity;
                    w.Opacity = 0.0;
                    w.Opacity = o;
                }
            });
        }
    }
}
