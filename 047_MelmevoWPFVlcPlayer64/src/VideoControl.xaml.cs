/*
 * Hosts a VLC media player inside a WPF user control and drives it through dependency properties:
 * once InstallationPath names an existing directory the player is set up and shown, and File,
 * FileList, TimeInMilliSeconds, PlaybackRate and the overlay properties are then pushed to it from
 * their change callbacks. Most transitions go through a pause: Stop, seeking while playing,
 * switching files while playing and nearing the end each set a pending flag and call Pause, and
 * MediaPlayer_Paused reads those flags in a fixed order to finish the job. Loading media starts
 * VLC playback, and MediaPlayer_Playing pauses it again unless Play was called, so
 * playedIntentionally decides whether a loaded file keeps running. VLC callbacks queue their work
 * on the application dispatcher before touching properties or raising the control's own events. A
 * transparent WinForms panel laid over the video forwards mouse and drag input as the control's
 * events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melmevo.WPF.VlcPlayer64
{
    using System;
    using System.Threading;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Melmevo.Core.Interfaces;
    using Vlc.DotNet.Core;
    using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
    using DragEventHandler = System.Windows.Forms.DragEventHandler;
    using Application = System.Windows.Application;
    using UserControl = System.Windows.Controls.UserControl;
    using Panel = System.Windows.Forms.Panel;
    using MessageBox = System.Windows.MessageBox;
    using Point = System.Drawing.Point;

    /// <summary>
    /// Interaction logic for VideoControl.xaml
    /// </summary>
    public partial class VideoControl : UserControl, IVlcPlayer, IDisposable
    {
        /// <summary>
        /// Folder holding the VLC libraries; the player stays hidden, and the File, FileList and
        /// time callbacks do nothing, until this names an existing directory.
        /// </summary>
        public static readonly DependencyProperty InstallationPathProperty =
          DependencyProperty.Register("InstallationPath",
                                      typeof(string),
                                      typeof(VideoControl),
                                      new PropertyMetadata(
                                      null,
                                      InstallationPathChanged));


        /// <summary>
        /// Options sent with every new file load; ThreadSafePlay copies this array into a new list
        /// each time, so the GPU argument added per call never builds up here.
        /// </summary>
        static string[] additionalParameters =
        {
            "--no-playlist-autostart",
        };

        /// <summary>
        /// True after Play and false after Pause, Stop, GotoStart or a VLC stop;
        /// MediaPlayer_Playing pauses any playback begun while this is false, which is how a file
        /// can be loaded without running.
        /// </summary>
        private bool playedIntentionally;
        /// <summary>
        /// Set by Stop before it pauses, so that the next Paused callback rewinds through GotoStart
        /// instead of raising Paused.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// A seek that could not be applied yet; it is completed by MediaPlayer_Playing or
        /// MediaPlayer_Paused, which read TimeInMilliSeconds at that moment, so later seeks made
        /// while pending are not lost.
        /// </summary>
        private bool positionSetPending;
        /// <summary>
        /// A file switch waiting for the current playback to pause; MediaPlayer_Paused clears it
        /// and starts the new File.
        /// </summary>
        private bool fileChangePending;
        /// <summary>
        /// Becomes true on the first Playing callback and stays true; before that FileChanged loads
        /// a new file directly instead of pausing first.
        /// </summary>
        private bool playedOnce;
        /// <summary>
        /// True from a Playing callback until a Stopped callback; FileChanged only stops VLC for an
        /// empty or missing file when this is set.
        /// </summary>
        private bool videoLoaded;
        /// <summary>
        /// Set together with positionSetPending when a seek interrupts playback, so
        /// MediaPlayer_Paused resumes after setting the time.
        /// </summary>
        private bool continuePlayingAfterPauseAndSettingPosition;
        /// <summary>
        /// Set when playback is within 500 ms of the end; the resulting pause is turned into
        /// end-of-video handling instead of a normal Paused event.
        /// </summary>
        private bool endReachedPending;
        /// <summary>
        /// True after the last file ended; Play then restarts from the first list file or position
        /// 0, and any new time value clears it.
        /// </summary>
        private bool endReached;
        /// <summary>
        /// Defaults to true, so hardware decoding is requested unless a caller sets false or null.
        /// </summary>
        private bool? gpuAccelerated = true;

        /// <summary>
        /// The player is hidden until InstallationPathChanged finds a valid library folder.
        /// </summary>
        public VideoControl()
        {
            this.InitializeComponent();
            // Hidden state is the signal every property callback checks before using the player.
            this.player.Visibility = Visibility.Hidden;
        }

        #region DependencyProperties

        /// <summary>
        /// Setting this to an existing directory runs InstallationPathChanged, which configures the
        /// player and wires the VLC event handlers.
        /// </summary>
        public string InstallationPath
        {
            get => (string)GetValue(InstallationPathProperty);
            set => SetValue(InstallationPathProperty, value);
        }

        /// <summary>
        /// Read only when a new file is loaded, so a change applies to the next file rather than
        /// the one already playing.
        /// </summary>
        public bool? GPUAccelerated
        {
            get => this.gpuAccelerated;
            set => this.gpuAccelerated = value;
        }

        /// <summary>
        /// Maps the three states of GPUAccelerated to a decoder option appended to each new file
        /// load.
        /// </summary>
        private string GpuAccelerationArgument
        {
            get
            {
                if (GPUAccelerated == true)
                {
                    return "avcodec-hw=dxva2";
                }
                else if (GPUAccelerated == false)
                {
                    return "avcodec-hw=none";
                }
                else
                {
                    // For null no hardware mode is chosen and an empty string entry is added to
                    // the option list.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Configures the VLC player for the new library folder and subscribes the Playing, Paused,
        /// Stopped and TimeChanged handlers that the rest of the control depends on.
        /// </summary>
        private static void InstallationPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var videoControl = (VideoControl)d;

            // Null, empty or non-existent paths leave the player hidden, which disables playback
            // through the property callbacks.
            if (!string.IsNullOrEmpty(videoControl.InstallationPath)
                && Directory.Exists(videoControl.InstallationPath))
            {
                videoControl.player.Visibility = Visibility.Visible;
                // The library directory must be assigned between BeginInit and EndInit so the
                // player is initialised with it.
                videoControl.player.MediaPlayer.BeginInit();
                videoControl.player.MediaPlayer.VlcLibDirectory = new DirectoryInfo(videoControl.InstallationPath);
                videoControl.player.MediaPlayer.EndInit();
                videoControl.player.MediaPlayer.BackColor = Color.Black;
                videoControl.player.MediaPlayer.ImeMode = ImeMode.NoControl;
                videoControl.player.MediaPlayer.Location = new Point(0, 0);

                // A File or FileList set before this point is not loaded here; only a later change
                // to those properties starts playback.
                videoControl.player.MediaPlayer.Playing += videoControl.MediaPlayer_Playing;
                videoControl.player.MediaPlayer.Paused += videoControl.MediaPlayer_Paused;
                videoControl.player.MediaPlayer.Stopped += videoControl.MediaPlayer_Stopped;
                videoControl.player.MediaPlayer.TimeChanged += videoControl.MediaPlayer_TimeChanged;
            }
            else
            {
                // Hiding the player again makes the other property callbacks return early.
                videoControl.player.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a list of files to play in the order they should be played.
        /// </summary>
        public List<string> FileList
        {
            // Only assigning a different list raises FileListChanged; adding items to the current
            // list does not.
            get => (List<string>)this.GetValue(FileListProperty);
            set => this.SetValue(FileListProperty, value);
        }

        public static readonly DependencyProperty FileListProperty =
            DependencyProperty.Register(
                name: "FileList",
                propertyType: typeof(List<string>),
                ownerType: typeof(VideoControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: FileListChanged));

        private string lastPlayedFile = "";

        /// <summary>
        /// Switches File to the first entry of the new list, or clears it for a null or empty list,
        /// which then runs FileChanged; later entries are reached through MediaPlayer_EndReached.
        /// </summary>
        private static void FileListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var videoControl = ((VideoControl)d);

            // Before the library folder is valid the list is stored but File is left untouched.
            if (videoControl.player.Visibility == Visibility.Visible)
            {
                if (videoControl.FileList != null && videoControl.FileList.Count > 0)
                {
                    videoControl.File = videoControl.FileList[0];
                }
                else
                {
                    videoControl.File = null;
                }
            }
        }

        /// <summary>
        /// Assigning the same path again does not raise FileChanged, so reloading one file requires
        /// a different value in between.
        /// </summary>
        public string File
        {
            get => (string)this.GetValue(FileProperty);
            set => this.SetValue(FileProperty, value);
        }

        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register(
                name: "File",
                propertyType: typeof(string),
                ownerType: typeof(VideoControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: FileChanged));

        /// <summary>
        /// Loads the new File, waiting for a pause first if something is already playing, or stops
        /// VLC when File is empty or names no existing file.
        /// </summary>
        private static void FileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (VideoControl)d;

            if (ctl.player.Visibility != Visibility.Visible)
            {
                return;
            }

            // While a switch is already waiting for its pause, further changes are skipped here;
            // the Paused handler still reads File when it runs, so the latest value is the one
            // loaded.
            if (ctl.fileChangePending)
            {
                return;
            }

            // The work is queued on the dispatcher, so File is read again when it runs rather than
            // taken from the change arguments.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!string.IsNullOrEmpty(ctl.File) && System.IO.File.Exists(ctl.File))
                {
                    // Switching while playing pauses first; MediaPlayer_Paused sees
                    // fileChangePending and calls ThreadSafePlay with the new File.
                    if (ctl.playedOnce && ctl.player.MediaPlayer.IsPlaying)
                    {
                        ctl.fileChangePending = true;
                        ctl.player.MediaPlayer.Pause();
                    }
                    else
                    {
                        // Starts loading directly; MediaPlayer_Playing then pauses it unless Play
                        // was called, and applies any pending seek.
                        ctl.ThreadSafePlay(ctl.File);

                        // A new load may replace the player's child controls, so the
                        // mouse-catching panel is set up again.
                        ctl.AddInvisibleControlToListenForMouseEvents();
                    }
                }
                else
                {
                    if (ctl.videoLoaded)
                    {
                        ctl.player.MediaPlayer.Stop();
                    }
                }
            }));
        }

        /// <summary>
        /// Requested playback position; setting it seeks the player, and MoveFront and MoveBack
        /// adjust it by an offset.
        /// </summary>
        public double TimeInMilliSeconds
        {
            get => (double)this.GetValue(TimeInMilliSecondsProperty);
            set => this.SetValue(TimeInMilliSecondsProperty, value);
        }

        public static readonly DependencyProperty TimeInMilliSecondsProperty =
            DependencyProperty.Register(
                name: nameof(TimeInMilliSeconds),
                propertyType: typeof(double),
                ownerType: typeof(VideoControl),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0.0,
                    propertyChangedCallback: TimeChanged));

        /// <summary>
        /// The time changed callback.
        /// </summary>
        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Chooses between seeking now, seeking after a pause, or remembering the seek until
            // media is loaded.
            var ctl = ((VideoControl)d);

            // Any new position means playback is no longer at the end, so Play will not rewind.
            ctl.endReached = false;

            if (ctl.player.Visibility != Visibility.Visible)
            {
                return;
            }

            // A seek is already waiting; it will read the current TimeInMilliSeconds when applied,
            // so nothing more is needed.
            if (ctl.positionSetPending)
            {
                return;
            }

            if (string.IsNullOrEmpty(ctl.File) || ctl.fileChangePending)
            {
                // No file yet, or a switch in progress: the seek is kept and applied by
                // MediaPlayer_Playing once the next file plays.
                ctl.positionSetPending = true;
            }
            else
            {
                // A Length of -1 is taken here to mean no media is loaded yet; loading the file
                // leads to MediaPlayer_Playing, which applies the time and pauses unless Play was
                // called.
                if (ctl.player.MediaPlayer.Length == -1 && !string.IsNullOrEmpty(ctl.File) && System.IO.File.Exists(ctl.File))
                {
                    ctl.positionSetPending = true;

                    ctl.ThreadSafePlay(ctl.File);

                }
                else
                {
                    // Out-of-range values are ignored, for example 90000 ms on a 60000 ms video,
                    // or any negative time.
                    if (ctl.TimeInMilliSeconds >= 0 && ctl.player.MediaPlayer.Length >= ctl.TimeInMilliSeconds)
                    {
                        // A running video is paused first; MediaPlayer_Paused then sets the time
                        // and, because of continuePlayingAfterPauseAndSettingPosition, resumes
                        // playback.
                        if (ctl.player.MediaPlayer.IsPlaying)
                        {
                            ctl.positionSetPending = true;
                            ctl.continuePlayingAfterPauseAndSettingPosition = true;
                            ctl.player.MediaPlayer.Pause();
                        }
                        else
                        {
                            // When the player is not running the time is written directly.
                            ctl.player.MediaPlayer.Time = (long)ctl.TimeInMilliSeconds;
                        }
                    }
                }
            }
        }

        public float PlaybackRate
        {
            get => (float)this.GetValue(PlaybackRateProperty);
            set => this.SetValue(PlaybackRateProperty, value);
        }

        public static DependencyProperty PlaybackRateProperty =
            DependencyProperty.Register(
            name: nameof(PlaybackRate),
            propertyType: typeof(float),
            ownerType: typeof(VideoControl),
            typeMetadata: new PropertyMetadata(
                defaultValue: 1.0f,
                propertyChangedCallback: PlaybackRateChanged));

        /// <summary>
        /// Passes the new rate straight to VLC; the value is converted with Convert.ToSingle, and
        /// the player must already exist.
        /// </summary>
        private static void PlaybackRateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is VideoControl control))
            {
                return;
            }

            var newValue = Convert.ToSingle(e.NewValue);
            control.player.MediaPlayer.Rate = newValue;
        }

        public string OverlayText
        {
            get => (string)GetValue(OverlayTextProperty);
            set => SetValue(OverlayTextProperty, value);
        }

        public static DependencyProperty OverlayTextProperty =
            DependencyProperty.Register(
            name: nameof(OverlayText),
            propertyType: typeof(string),
            ownerType: typeof(VideoControl),
            typeMetadata: new PropertyMetadata(
                defaultValue: string.Empty,
                propertyChangedCallback: OverlayTextChanged));

        /// <summary>
        /// Text shown by the VLC marquee overlay; a null value is sent as an empty string.
        /// </summary>
        private static void OverlayTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is VideoControl control))
            {
                return;
            }

            var newValue = e.NewValue == null ? string.Empty : e.NewValue as string;
            control.player.MediaPlayer.Video.Marquee.Text = newValue;
        }

        public bool DisplayOverlay
        {
            get => (bool)GetValue(DisplayOverlayProperty);
            set => SetValue(DisplayOverlayProperty, value);
        }

        public static DependencyProperty DisplayOverlayProperty =
            DependencyProperty.Register(
            name: nameof(DisplayOverlay),
            propertyType: typeof(bool),
            ownerType: typeof(VideoControl),
            typeMetadata: new PropertyMetadata(
                defaultValue: false,
                propertyChangedCallback: DisplayOverlayChanged));

        /// <summary>
        /// Turns the marquee overlay on or off; it returns early when the player is not yet
        /// available.
        /// </summary>
        private static void DisplayOverlayChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is VideoControl control) || control.player == null)
            {
                return;
            }

            bool newValue = (bool)e.NewValue;
            control.player.MediaPlayer.Video.Marquee.Enabled = newValue;
        }

        public bool VideoLoaded => this.videoLoaded;

        /// <summary>
        /// Requires playedIntentionally, so the short playback VLC does while a file loads before
        /// MediaPlayer_Playing pauses it does not count as playing.
        /// </summary>
        public bool IsPlaying => this.playedIntentionally && this.player.MediaPlayer.IsPlaying;

        /// <summary>
        /// Position must be past 0, so a loaded video resting at its start is not reported as
        /// paused; with a null MediaPlayer the comparison is false.
        /// </summary>
        public bool IsPaused => this.videoLoaded && this.player.MediaPlayer?.Position > 0 && !this.player.MediaPlayer.IsPlaying;

        /// <summary>
        /// Moves the video forward by a specified time in milliseconds.
        /// </summary>
        /// <param name="timeInMs">The time in milliseconds to move the video forward.</param>
        public void MoveFront(double timeInMs)
        {
            // For example TimeInMilliSeconds 10000 and timeInMs 5000 give 15000, applied only if
            // the video Length is at least 15000; otherwise nothing changes.
            var nTime = this.TimeInMilliSeconds + timeInMs;

            if (nTime <= this.player.MediaPlayer.Length)
            {
                this.TimeInMilliSeconds = nTime;

                // The last argument is true here, while position reports driven by VLC pass false;
                // the report is queued so it follows the TimeChanged seek.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() => { this.PositionChanged?.Invoke(this, File, (long)nTime, true); }));
            }
        }

        /// <summary>
        /// Move the video backward by a specified number of milliseconds.
        /// </summary>
        /// <param name="timeInMs">The number of milliseconds to move the video backward.</param>
        public void MoveBack(double timeInMs)
        {
            // For example 3000 minus 5000 gives -2000, which is below zero and ignored, so the
            // position does not move to the start.
            var nTime = this.TimeInMilliSeconds - timeInMs;

            if (nTime >= 0)
            {
                this.TimeInMilliSeconds = nTime;
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() => { this.PositionChanged?.Invoke(this, File, (long)nTime, true); }));
            }
        }

        /// <summary>
        /// Marks playback as wanted, then resumes or restarts; after the last file ended it first
        /// goes back to the first list file or position 0.
        /// </summary>
        public void Play()
        {
            this.playedIntentionally = true;

            if (endReached)
            {
                endReached = false;

                // Returning after assigning File lets FileChanged load that file; because
                // playedIntentionally is already true, MediaPlayer_Playing lets it keep running.
                if (FileList != null && FileList.Any() && File != FileList[0])
                {
                    File = FileList[0];
                    return;
                }
                else
                {
                    player.MediaPlayer.Position = 0;
                }
            }

            // No argument means resume the current media, unless VLC is already playing.
            this.ThreadSafePlay();
        }

        /// <summary>
        /// When running, stopping is done as a pause plus the stopped flag, and MediaPlayer_Paused
        /// then calls GotoStart; otherwise GotoStart runs directly.
        /// </summary>
        public void Stop()
        {
            if (this.IsPlaying)
            {
                stopped = true;
                this.player.MediaPlayer.Pause();
            }
            else
            {
                GotoStart();
            }
        }

        /// <summary>
        /// Clearing playedIntentionally first means a Playing callback that arrives later will
        /// pause again rather than continue.
        /// </summary>
        public void Pause()
        {
            this.playedIntentionally = false;
            this.player.MediaPlayer.Pause();
        }


        /// <summary>
        /// Disposes the VLC player before its WPF host.
        /// </summary>
        public void Dispose()
        {
            this.player.MediaPlayer?.Dispose();
            this.player.Dispose();
        }


        /// <summary>
        /// Guards ThreadSafePlay so the check of IsPlaying and the start of playback happen
        /// together.
        /// </summary>
        private readonly object playLock = new object();

        /// <summary>
        /// Starts playback unless VLC is already playing: with no file or the last loaded file it
        /// resumes, otherwise it loads the file with the extra options and records it.
        /// </summary>
        private void ThreadSafePlay(string file = "")
        {
            lock (this.playLock)
            {
                if (this.player.MediaPlayer.IsPlaying)
                {
                    return;
                }

                // lastPlayedFile starts as an empty string, so the first named file always goes
                // through the loading branch.
                if (string.IsNullOrWhiteSpace(file) || string.Equals(file, this.lastPlayedFile))
                {
                    this.player.MediaPlayer.Play();
                }
                else
                {
                    // A fresh list per call, with the GPU option from GpuAccelerationArgument
                    // added last.
                    var additionalParams = additionalParameters.ToList();
                    additionalParams.Add(GpuAccelerationArgument);

                    var fi = new FileInfo(file);
                    this.player.MediaPlayer.Play(fi, additionalParams.ToArray());

                    this.lastPlayedFile = file;
                }
            }
        }

        public event VideoPositionChangedDelegate PositionChanged;

        public event EventHandler Playing;

        public event EventHandler Paused;

        public event EventHandler Stopped;

        public event EventHandler EndOfVideoReached;

        public event EventHandler MouseDown;

        public event EventHandler MouseUp;

        public event EventHandler MouseMove;

        public event EventHandler DragOver;

        public event EventHandler DragDrop;

        public event EventHandler DragEnter;

        public event EventHandler DragLeave;

        /// <summary>
        /// Reached from MediaPlayer_Paused when the near-end pause completes; it advances to the
        /// next list file, or marks the end and raises EndOfVideoReached.
        /// </summary>
        void MediaPlayer_EndReached()
        {
            Application.Current.Dispatcher.BeginInvoke(
             new Action(
                 () =>
                 {
                     if (!string.IsNullOrEmpty(File) && FileList != null)
                     {
                         // For FileList [a, b, c] and File b, index 1 is below 2 so File becomes
                         // c; with File c, index 2 is not below 2, so endReached is set instead.
                         var index = FileList.IndexOf(File);

                         // A File not in the list (index -1) counts as the end.
                         if (index != -1 && index < FileList.Count - 1)
                         {
                             File = FileList[index + 1];
                             return;
                         }
                     }

                     endReached = true;
                     EndOfVideoReached?.Invoke(this, null);
                 }));
        }

        /// <summary>
        /// Handles the MediaPlayer_Playing event of the VLC player.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// This method is fired when the video player starts playing the video.
        /// It marks the video as loaded and played once, raises the Playing event, pauses the video if it was not played intentionally,
        /// and sets the video time if positionSetPending is true.
        /// </remarks>
        private void MediaPlayer_Playing(object sender, VlcMediaPlayerPlayingEventArgs e)
        {
            // Every Playing callback marks media as loaded and sets playedOnce for good.
            this.videoLoaded = true;
            this.playedOnce = true;

            if (this.Playing != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.Playing(this, null)));
            }

            // Playback begun only to load media, without a Play call, is paused straight away.
            if (!this.playedIntentionally)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.player.MediaPlayer.Pause(); }));
            }
            else
            {
                // Lets WPF commands re-check whether they can run now that playback has started.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
            }

            // A seek stored while no file was loaded is applied now that the media is running.
            if (this.positionSetPending)
            {
                this.positionSetPending = false;

                Application.Current.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                            {
                                this.player.MediaPlayer.Time = (long)this.TimeInMilliSeconds;
                            }));
            }
        }

        /// <summary>
        /// Any VLC stop clears both playback flags, so the next Play or File change starts from a
        /// fresh load.
        /// </summary>
        void MediaPlayer_Stopped(object sender, VlcMediaPlayerStoppedEventArgs e)
        {
            this.playedIntentionally = false;

            this.videoLoaded = false;

            Application.Current.Dispatcher.BeginInvoke(
                                                    new Action(
                                                        () =>
                                                        {
                                                            if (this.Stopped != null)
                                                            {
                                                                this.Stopped(this, null);
                                                            }
                                                        }));
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
        }

        /// <summary>
        /// Completes whatever transition caused the pause, checking stop first, then end of video,
        /// then a file switch or pending seek; a plain pause just raises Paused.
        /// </summary>
        void MediaPlayer_Paused(object sender, VlcMediaPlayerPausedEventArgs e)
        {
            if (this.stopped)
            {
                stopped = false;
                GotoStart();
                return;
            }

            // The near-end pause set by MediaPlayer_TimeChanged is turned into end handling, and
            // no Paused event is raised for it.
            if (this.endReachedPending)
            {
                this.endReachedPending = false;
                this.MediaPlayer_EndReached();
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(
                        () =>
                            {
                                if (this.Paused != null)
                                {
                                    this.Paused(this, null);
                                }
                            }));

            // The file switch and the pending seek are exclusive here; a seek stored during a
            // switch is left for MediaPlayer_Playing after the new file starts.
            if (fileChangePending)
            {
                this.fileChangePending = false;

                Application.Current.Dispatcher.BeginInvoke(
                 new Action(
                         () =>
                             {
                                 this.ThreadSafePlay(this.File);
                             }));
            }
            else
            {
                if (this.positionSetPending)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                     new Action(
                             () =>
                                 {
                                     // If the requested time is out of range, positionSetPending
                                     // stays set and the seek remains waiting.
                                     if (this.TimeInMilliSeconds >= 0 && this.player.MediaPlayer.Length >= this.TimeInMilliSeconds)
                                     {
                                         this.player.MediaPlayer.Time = (long)this.TimeInMilliSeconds;

                                         this.positionSetPending = false;

                                         if (this.continuePlayingAfterPauseAndSettingPosition)
                                         {
                                             this.continuePlayingAfterPauseAndSettingPosition = false;

                                             // Resumes the current media after a seek that had
                                             // interrupted playback.
                                             this.ThreadSafePlay();
                                         }
                                     }
                                 }));
                }
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));

            // Reports the time at which playback paused, with false as the last argument.
            if (this.PositionChanged != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                 new Action(() => { this.PositionChanged(this, File, player.MediaPlayer.Time, false); }));
            }
        }

        /// <summary>
        /// Rewinds to the start of the first list file, or position 0 in the current file, and
        /// raises Stopped; playback is left not intentional, so a newly loaded first file stays
        /// paused.
        /// </summary>
        private void GotoStart()
        {
            this.playedIntentionally = false;

            Application.Current.Dispatcher.BeginInvoke(
                                                    new Action(
                                                        () =>
                                                            {
                                                                if (FileList != null && FileList.Any() && File != FileList[0])
                                                                {
                                                                    // Switching File lets FileChanged load the first
                                                                    // file; no PositionChanged is raised on this branch.
                                                                    File = FileList[0];
                                                                }
                                                                else
                                                                {
                                                                    player.MediaPlayer.Position = 0;

                                                                    if (this.PositionChanged != null)
                                                                    {
                                                                        // A time of -1 is reported here for the rewind.
                                                                        this.PositionChanged(this, File, -1, false);
                                                                    }
                                                                }

                                                                if (this.Stopped != null)
                                                                {
                                                                    this.Stopped(this, null);
                                                                }
                                                                // Runs in both branches so commands re-check their
                                                                // state after the rewind.
                                                                CommandManager.InvalidateRequerySuggested();
                                                            }));
        }

        /// <summary>
        /// Forwards each VLC time update and catches the last 500 ms of a playing video to start
        /// end-of-video handling.
        /// </summary>
        private void MediaPlayer_TimeChanged(object sender, VlcMediaPlayerTimeChangedEventArgs e)
        {
            {
                Application.Current.Dispatcher.BeginInvoke(
                 new Action(
                         () =>
                             {
                                 this.PositionChanged?.Invoke(this, File, e.NewTime, false);

                                 // For example Length 60000 and NewTime 59600 leave 400 ms, below
                                 // 500, so playback is paused with endReachedPending set; the flag
                                 // prevents a second pause from later updates.
                                 if (!this.endReachedPending && player.MediaPlayer.IsPlaying && player.MediaPlayer.Length - e.NewTime < 500)
                                 {
                                     this.endReachedPending = true;
                                     this.player.MediaPlayer.Pause();
                                 }
                             }));
            }
        }

        /// <summary>
        /// The overlay panel is rebuilt whenever the player is resized.
        /// </summary>
        private void player_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AddInvisibleControlToListenForMouseEvents();
        }

        /// <summary>
        /// Replaces the player's child controls with one transparent panel filling the video area,
        /// whose mouse and drag events are forwarded as the control's events.
        /// </summary>
        private void AddInvisibleControlToListenForMouseEvents()
        {
            Application.Current.Dispatcher.BeginInvoke(
                                                    new Action(
                                                        () =>
                                                            {
                                                                // Runs at ApplicationIdle priority and then blocks
                                                                // the dispatcher thread for 200 ms before touching
                                                                // the child controls.
                                                                Thread.Sleep(200);

                                                                // Handlers are removed only from the first child
                                                                // before all children are cleared, so repeated calls
                                                                // leave one panel with one set of handlers.
                                                                if (player.MediaPlayer.Controls.Count > 0)
                                                                {
                                                                    player.MediaPlayer.Controls[0].MouseDown -= this.Panel_MouseDown;
                                                                    player.MediaPlayer.Controls[0].MouseMove -= this.ClickPanel_MouseMove;
                                                                    player.MediaPlayer.Controls[0].MouseUp -= this.ClickPanel_MouseUp;
                                                                    player.MediaPlayer.Controls[0].DragDrop -= this.ClickPanel_DragDrop;
                                                                    player.MediaPlayer.Controls[0].DragOver -= this.ClickPanel_DragOver;
                                                                    player.MediaPlayer.Controls[0].DragEnter -= this.ClickPanel_DragEnter;
                                                                    player.MediaPlayer.Controls[0].DragLeave -= this.ClickPanel_DragLeave;
                                                                    player.MediaPlayer.Controls.Clear();
                                                                }

                                                                Panel panel;
                                                                player.MediaPlayer.Controls.Add(
                                                                    panel = new Panel
                                                                    {
                                                                        Dock = DockStyle.Fill,

                                                                        // Colour is required so mouse clicks are detectable. Transparent background allows the video beneath to be shown.
                                                                        BackColor = Color.Transparent
                                                                    });
                                                                panel.MouseDown += new MouseEventHandler(this.Panel_MouseDown);
                                                                panel.MouseMove += new MouseEventHandler(this.ClickPanel_MouseMove);
                                                                panel.MouseUp += new MouseEventHandler(this.ClickPanel_MouseUp);
                                                                panel.DragEnter += new DragEventHandler(this.ClickPanel_DragEnter);
                                                                panel.DragLeave += new EventHandler(this.ClickPanel_DragLeave);
                                                                panel.DragDrop += new DragEventHandler(this.ClickPanel_DragDrop);
                                                                panel.DragOver += new DragEventHandler(this.ClickPanel_DragOver);
                                                                panel.PreviewKeyDown += ClickPanel_PreviewKeyDown;
                                                                // Needed for the panel to receive DragEnter,
                                                                // DragOver and DragDrop at all.
                                                                panel.AllowDrop = true;
                                                            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Shows a message box with the text "OK" for each key press on the overlay panel.
        /// </summary>
        private void ClickPanel_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            MessageBox.Show("OK");
        }

        /// <summary>
        /// Handles the drag leave event of the click panel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ClickPanel_DragLeave(object sender, EventArgs e)
        {
            // Raised with this control as the sender; the WinForms event data is passed on
            // unchanged.
            this.DragLeave?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when the drag-and-drop operation is entered.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ClickPanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            this.DragEnter?.Invoke(this, e);
        }

        /// <summary>
        /// Handles the drag over event of the click panel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ClickPanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            this.DragOver?.Invoke(this, e);
        }

        private void ClickPanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The WinForms DragEventArgs is passed through, so handlers can read the dropped data
            // from it.
            this.DragDrop?.Invoke(this, e);
        }

        private void ClickPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Mouse events carry no data here: a new empty EventArgs replaces the WinForms mouse
            // arguments, so button and position are not passed on.
            this.MouseUp?.Invoke(this, new System.EventArgs());
        }

        private void ClickPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.MouseMove?.Invoke(this, new System.EventArgs());
        }

        private void Panel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.MouseDown?.Invoke(this, new System.EventArgs());
        }
    }
}
