/*
 * Hosts a VLC player inside a WPF user control. It drives the player from dependency properties
 * and public playback commands, and re-raises VLC's events as control events posted to the
 * dispatcher. Setting InstallationPath to an existing directory configures the player, subscribes
 * its Playing, Paused, Stopped and TimeChanged events and makes the container visible; until then,
 * changes to File, FileList and TimeInMilliSeconds do nothing. Work that cannot be done while
 * media plays is recorded in private flags, the player is paused, and MediaPlayer_Paused finishes
 * it: switching file, seeking, rewinding on Stop or moving through FileList near the end. A
 * transparent WinForms panel laid over the video re-raises mouse and drag events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.Core.Error;
using Melmevo.Core.Extensions;
using Melmevo.Core.Interfaces;
using Melmevo.WPF.Controls;
using Vlc.DotNet.Core;
using Application = System.Windows.Application;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Panel = System.Windows.Forms.Panel;
using UserControl = System.Windows.Controls.UserControl;

namespace Melmevo.WPF.VlcPlayer32
{
    public partial class VideoControl : UserControl, IVlcPlayer, IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Default null; InstallationPathChanged configures the player and shows or hides the
        /// container, so this must be set to an existing directory before File or FileList can take
        /// effect.
        /// </summary>
        public static readonly DependencyProperty InstallationPathProperty =
            DependencyProperty.Register(nameof(InstallationPath), typeof(string), typeof(VideoControl),
                new PropertyMetadata(null, InstallationPathChanged));

        /// <summary>
        /// Change callback routes to the instance FileListChanged, which selects the list's first
        /// entry as File.
        /// </summary>
        public static readonly DependencyProperty FileListProperty =
            DependencyProperty.Register(nameof(FileList), typeof(List<string>), typeof(VideoControl),
                new PropertyMetadata(null, FileListChanged));

        /// <summary>
        /// Change callback routes to the instance FileChanged, which starts, switches or stops
        /// playback.
        /// </summary>
        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register(nameof(File), typeof(string), typeof(VideoControl),
                new PropertyMetadata(null, FileChanged));

        /// <summary>
        /// Default 0; the change callback routes to the instance TimeChanged, which seeks now or
        /// defers the seek to the Playing or Paused handler.
        /// </summary>
        public static readonly DependencyProperty TimeInMilliSecondsProperty =
            DependencyProperty.Register(nameof(TimeInMilliSeconds), typeof(double), typeof(VideoControl),
                new PropertyMetadata(0d, TimeChanged));

        /// <summary>
        /// VLC options applied at initialisation and, with GpuAccelerationArgument appended, on
        /// every new file played by ThreadSafePlay and on every rebuild of the overlay panel.
        /// </summary>
        private static readonly string[] additionalParameters =
        {
            "--no-playlist-autostart"
        };

        #endregion

        #region Fields

        /// <summary>
        /// Set only by Play and cleared by Pause, GotoStart and the Stopped handler; it gates
        /// IsPlaying, the forwarding of time changes and the automatic pause in
        /// MediaPlayer_Playing.
        /// </summary>
        private bool playedIntentionally;
        /// <summary>
        /// Set by Stop when it pauses a playing video, so that MediaPlayer_Paused rewinds with
        /// GotoStart instead of raising Paused.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// True while a requested time waits to be applied, either by MediaPlayer_Playing once
        /// media starts or by MediaPlayer_Paused after a pause; while set, TimeChanged ignores new
        /// requests and time updates are not forwarded.
        /// </summary>
        private bool positionSetPending;
        /// <summary>
        /// True from a File change until the new file is played or rejected; it also makes a second
        /// FileChanged return early while the first is still posted.
        /// </summary>
        private bool fileChangePending;
        /// <summary>
        /// Set by the first Playing event; before that FileChanged never pauses to switch files.
        /// </summary>
        private bool playedOnce;
        private bool videoLoaded;
        /// <summary>
        /// Set together with positionSetPending when a seek pauses a playing video, so
        /// MediaPlayer_Paused resumes playback after applying the time.
        /// </summary>
        private bool continuePlayingAfterPauseAndSettingPosition = false;
        /// <summary>
        /// Marks a pause started by MediaPlayer_TimeChanged near the end of the media;
        /// MediaPlayer_Paused then runs MediaPlayer_EndReached instead of the normal pause
        /// handling.
        /// </summary>
        private bool endReachedPending;
        /// <summary>
        /// Set when the last file (or a lone file) finishes; the next Play restarts from the first
        /// list entry or from position zero, and any TimeChanged clears it.
        /// </summary>
        private bool endReached;
        /// <summary>
        /// True from an automatic pause in MediaPlayer_Playing until the Paused event, preventing
        /// repeated pause requests and suppressing time forwarding meanwhile.
        /// </summary>
        private bool pausing;

        #endregion

        #region Constructors

        public VideoControl()
        {
            // The container stays hidden until InstallationPathChanged finds a valid VLC
            // directory, and every change handler checks that visibility before touching the
            // player.
            this.LoadViewFromUri("/Melmevo.WPF.VlcPlayer32;component/videocontrol.xaml");
            container.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Properties

        public Vlc.DotNet.Wpf.VlcControl Player => player;

        /// <summary>
        /// Tri-state: true selects hardware decoding, false disables it and null adds no decoder
        /// preference.
        /// </summary>
        public bool? GPUAccelerated { get; set; } = true;

        /// <summary>
        /// Example: GPUAccelerated null matches neither branch and yields an empty string, which is
        /// still appended to the options array.
        /// </summary>
        public string GpuAccelerationArgument
        {
            get
            {
                if (GPUAccelerated == true)
                {
                    return "avcodec-hw=dxva2";
                }
                if (GPUAccelerated == false)
                {
                    return "avcodec-hw=none";
                }
                return string.Empty;
            }
        }

        public string InstallationPath
        {
            // To allow the VLC Library to be found when ran from Unit Tests, we need to pass the installation path to the VLC control on the Dispatcher Thread.
            get => (string)GetValue(InstallationPathProperty);
            // Dispatcher.Invoke is synchronous, so the change callback has finished by the time
            // the setter returns; when the Dispatcher is null the value is dropped.
            set => Dispatcher?.Invoke(() => SetValue(InstallationPathProperty, value));
        }

        public List<string> FileList
        {
            // To allow the files to play when ran from Unit Tests, we need to pass the file path to the VLC control on the Dispatcher Thread.
            get => (List<string>)GetValue(FileListProperty);
            // Same synchronous marshalling as InstallationPath; assigning a new list instance
            // fires FileListChanged, but changing the contents of the existing list does not.
            set => Dispatcher?.Invoke(() => SetValue(FileListProperty, value));
        }

        public string File
        {
            // To allow the files to play when ran from Unit Tests, we need to pass the file path to the VLC control on the Dispatcher Thread.
            get => (string)GetValue(FileProperty);
            set => Dispatcher?.Invoke(() => SetValue(FileProperty, value));
        }

        public double TimeInMilliSeconds
        {
            // To allow the files to play when ran from Unit Tests, we need to pass the time for the file position to the VLC control on the Dispatcher Thread.
            get => (double)GetValue(TimeInMilliSecondsProperty);
            // Setting the property runs TimeChanged, which performs the actual seek; MoveFront and
            // MoveBack rely on this.
            set => Dispatcher?.Invoke(() => SetValue(TimeInMilliSecondsProperty, value));
        }

        public bool VideoLoaded
        {
            get => videoLoaded;
            protected set => videoLoaded = value;
        }

        /// <summary>
        /// Requires playedIntentionally as well, so playback VLC starts without a call to Play,
        /// such as a file being loaded, counts as not playing.
        /// </summary>
        public bool IsPlaying => playedIntentionally && player.MediaPlayer.IsPlaying;
        /// <summary>
        /// Paused means media loaded, moved past position zero and not playing; a video stopped at
        /// the very start therefore reports false.
        /// </summary>
        public bool IsPaused => VideoLoaded && player.MediaPlayer != null && player.MediaPlayer.Position > 0 && !player.MediaPlayer.IsPlaying;

        /// <summary>
        /// Path last handed to Play(FileInfo, …) in ThreadSafePlay; a matching path resumes the
        /// loaded media instead of reopening it, and FileChanged uses it to ignore a re-selection
        /// of the playing file.
        /// </summary>
        private string lastPlayedFile = "";

        #endregion

        #region Interface Methods

        /// <summary>
        /// Seeks forward by timeInMs from the requested time; example: at 10000 ms with a 12000 ms
        /// length, a 5000 ms step gives 15000 and is ignored rather than clamped.
        /// </summary>
        public void MoveFront(double timeInMs)
        {
            var nTime = TimeInMilliSeconds + timeInMs;

            if (nTime <= player.MediaPlayer.Length)
            {
                TimeInMilliSeconds = nTime;

                // Posted after the seek request so listeners learn the new time; moveHandled true
                // tells them the move came from this control.
                Application.Current.Dispatcher.BeginInvoke(() => PositionChanged(this, File, (long)nTime,
                                                                        moveHandled: true));
            }
        }

        /// <summary>
        /// Example: at 3000 ms a 5000 ms step gives -2000, which fails the check and leaves the
        /// position unchanged instead of clamping to zero.
        /// </summary>
        public void MoveBack(double timeInMs)
        {
            var nTime = TimeInMilliSeconds - timeInMs;

            if (nTime >= 0)
            {
                TimeInMilliSeconds = nTime;

                Application.Current.Dispatcher.BeginInvoke(() => PositionChanged(this, File, (long)nTime,
                                                                        moveHandled: true));
            }
        }

        /// <summary>
        /// Marks playback as user-requested before anything starts, so MediaPlayer_Playing does not
        /// pause it again automatically.
        /// </summary>
        public void Play()
        {
            playedIntentionally = true;
            
            if (endReached)
            {
                endReached = false;
                
                // After the end of a list, switching back to the first entry lets FileChanged load
                // and play it; the method returns because ThreadSafePlay without a file would only
                // resume the finished media.
                if (FileList != null && FileList.Count > 0 && File != FileList.First())
                {
                    File = FileList.First();
                    return;
                }
                else
                {
                    // For a single file, or when the list is already on its first entry, rewinding
                    // is enough before resuming.
                    player.MediaPlayer.Position = 0f;
                }
            }

            ThreadSafePlay();
        }

        /// <summary>
        /// A playing video is paused first and rewound in MediaPlayer_Paused once the pause
        /// arrives; a video that is not playing is rewound at once. Neither path calls the player's
        /// own Stop, so the media stays loaded.
        /// </summary>
        public void Stop()
        {
            if (IsPlaying)
            {
                stopped = true;
                player.MediaPlayer.Pause();
            }
            else
            {
                GotoStart();
            }
        }

        public void Pause()
        {
            // Cleared before pausing so that a Playing event arriving later triggers the automatic
            // pause rather than counting as intentional playback.
            playedIntentionally = false;
            player.MediaPlayer.Pause();
        }

        #endregion

        /// <summary>
        /// Raised with the current File and time; moveHandled is true only for MoveFront and
        /// MoveBack, and a time of -1 signals a rewind from GotoStart.
        /// </summary>
        public event VideoPositionChangedDelegate PositionChanged;

        public event EventHandler Playing;
        public event EventHandler Paused;
        public event EventHandler Stopped;
        public event EventHandler EndOfVideoReached;
        /// <summary>
        /// These mouse and drag events are re-raised from the overlay panel with this control as
        /// sender; drag events pass the WinForms DragEventArgs, mouse events an empty EventArgs.
        /// </summary>
        public event EventHandler MouseDown;
        public event EventHandler MouseUp;
        public event EventHandler MouseMove;
        public event EventHandler DragOver;
        public event EventHandler DragDrop;
        public event EventHandler DragEnter;
        public event EventHandler DragLeave;

        /// <summary>
        /// Only the first list entry is selected here; later entries are reached through
        /// MediaPlayer_EndReached. An empty or null list sets File to null, which makes FileChanged
        /// stop any loaded video.
        /// </summary>
        protected virtual void FileListChanged()
        {
            if (container.Visibility == Visibility.Visible)
            {
                if (FileList != null && FileList.Count > 0)
                {
                    File = FileList[0];
                }
                else
                {
                    File = null;
                }
            }
        }

        /// <summary>
        /// Work is posted to the dispatcher at normal priority, with fileChangePending set at once
        /// so that repeated changes before the posted callback runs collapse into one.
        /// </summary>
        protected virtual void FileChanged()
        {
            if (container.Visibility == Visibility.Visible)
            {
                if (fileChangePending)
                {
                    return;
                }

                fileChangePending = true;

                Application.Current.Dispatcher?.BeginInvoke(() =>
                                                             {
                                                                 // A null, empty or non-existent path falls to the
                                                                 // else branch, which clears the pending flag and
                                                                 // stops a loaded video.
                                                                 if (!string.IsNullOrEmpty(File) && System.IO.File.Exists(File))
                                                                 {
                                                                     // Switching files while playing first pauses;
                                                                     // MediaPlayer_Paused sees fileChangePending and
                                                                     // replays the new File. Returning early for the same
                                                                     // file keeps the current playback and clears
                                                                     // fileChangePending.
                                                                     if (playedOnce && player.MediaPlayer.IsPlaying)
                                                                     {
                                                                         if (String.Equals(lastPlayedFile, File,
                                                                             StringComparison.InvariantCultureIgnoreCase))
                                                                         {
                                                                             fileChangePending = false;
                                                                             return;
                                                                         }

                                                                         // If the file has changed, the control will pause 
                                                                         // to allow cleaner updating of the corresponding data
                                                                         // Once the pause event is fired, it will recall the 
                                                                         // file changed, to allow the file to be played once 
                                                                         player.MediaPlayer.Pause();
                                                                         return;
                                                                     }

                                                                     // When nothing is playing the file is played
                                                                     // directly; a path equal to lastPlayedFile only
                                                                     // resumes, and a new path is opened with the current
                                                                     // options. The overlay panel is then rebuilt for the
                                                                     // new media.
                                                                     ThreadSafePlay(File);
                                                                     fileChangePending = false;
                                                                     AddInvisibleControlToListenForMouseEvents();
                                                                 }
                                                                 else
                                                                 {
                                                                     fileChangePending = false;
                                                                     if (videoLoaded)
                                                                     {
                                                                         player.MediaPlayer.Stop();
                                                                     }
                                                                 }
                                                             });
            }
        }

        /// <summary>
        /// Any explicit time change cancels an end-of-list state, so a following Play continues
        /// from the new time instead of restarting.
        /// </summary>
        protected virtual void TimeChanged()
        {
            endReached = false;

            if (container.Visibility == Visibility.Visible && !positionSetPending)
            {
                // Without a file, or while a file switch is queued, the time is kept for
                // MediaPlayer_Playing to apply once the new media starts.
                if (string.IsNullOrEmpty(File) || fileChangePending)
                {
                    positionSetPending = true;
                    return;
                }

                // sometimes the video player doesn't start with PositionZero (spooky ghosts moving the file when clicking?) so we have to restart and see if positioning works then..
                long length = player.MediaPlayer.Length;
                // A length of -1 means the player has no media yet; playing the file lets
                // MediaPlayer_Playing apply the stored time once playback begins.
                if (player.MediaPlayer.Length == -1 && !string.IsNullOrEmpty(File) &&
                    System.IO.File.Exists(File))
                {
                    positionSetPending = true;
                    ThreadSafePlay(File);
                }
                else if (TimeInMilliSeconds >= 0 && player.MediaPlayer.Length >= TimeInMilliSeconds)
                {
                    if (player.MediaPlayer.IsPlaying)
                    {
                        // Overriding the change Event - set the position after the video pauses
                        positionSetPending = true;
                        continuePlayingAfterPauseAndSettingPosition = true;
                        player.MediaPlayer.Pause();
                    }
                    else
                    {
                        // A paused or stopped player accepts the new time directly without waiting
                        // for any event.
                        player.MediaPlayer.Time = (long)TimeInMilliSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Runs at ContextIdle priority so the rebuild happens after pending dispatcher work. It
        /// removes the handlers from the first child control, clears all children, then adds a
        /// fresh transparent panel; the clearing keeps repeated calls from stacking panels or
        /// handlers.
        /// </summary>
        protected void AddInvisibleControlToListenForMouseEvents()
        {
            Application.Current.Dispatcher?.BeginInvoke(() =>
                                                         {
                                                             // Blocks the dispatcher thread for 50 ms before
                                                             // touching the player's child controls.
                                                             Thread.Sleep(50);
                                                             if (player.MediaPlayer.Controls.Count > 0)
                                                             {
                                                                 player.MediaPlayer.Controls[0].MouseDown -=
                                                                 Panel_MouseDown;
                                                                 player.MediaPlayer.Controls[0].MouseMove -=
                                                                 ClickPanel_MouseMove;
                                                                 player.MediaPlayer.Controls[0].MouseUp -=
                                                                 ClickPanel_MouseUp;
                                                                 player.MediaPlayer.Controls[0].DragDrop -=
                                                                 ClickPanel_DragDrop;
                                                                 player.MediaPlayer.Controls[0].DragOver -=
                                                                 ClickPanel_DragOver;
                                                                 player.MediaPlayer.Controls[0].DragEnter -=
                                                                 ClickPanel_DragEnter;
                                                                 player.MediaPlayer.Controls[0].DragLeave -=
                                                                 ClickPanel_DragLeave;
                                                                 player.MediaPlayer.Controls.Clear();
                                                             }

                                                             // Add invisible control to change the cursor even if it is over video 
                                                             Panel panel = new Panel
                                                                 {
                                                                     Dock = DockStyle.Fill,
                                                                     BackColor = Color.Transparent
                                                                 };
                                                             panel.MouseDown += Panel_MouseDown;
                                                             panel.MouseMove += ClickPanel_MouseMove;
                                                             panel.MouseUp += ClickPanel_MouseUp;
                                                             panel.DragEnter += ClickPanel_DragEnter;
                                                             panel.DragLeave += ClickPanel_DragLeave;
                                                             panel.DragDrop += ClickPanel_DragDrop;
                                                             panel.DragOver += ClickPanel_DragOver;

                                                             // Drops reach the panel only with AllowDrop set;
                                                             // otherwise the drag handlers above would not be
                                                             // raised.
                                                             panel.AllowDrop = true;

                                                             player.MediaPlayer.Controls.Add(panel);
                                                             // Options are reapplied here with the current GPU
                                                             // choice, so toggling GPUAccelerated takes effect on
                                                             // the next rebuild.
                                                             player.MediaPlayer.VlcMediaplayerOptions = additionalParameters.Append(GpuAccelerationArgument).ToArray();
                                                         },
                                                         DispatcherPriority.ContextIdle);
        }

        private void ClickPanel_DragLeave(object sender, EventArgs e)
        {
            // Each handler re-raises the WinForms event from this control so callers need not
            // reach into the player's child controls.
            DragLeave?.Invoke(this, e);
        }

        private void ClickPanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DragEnter?.Invoke(this, e);
        }

        private void ClickPanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DragOver?.Invoke(this, e);
        }

        private void ClickPanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DragDrop?.Invoke(this, e);
        }

        private void ClickPanel_MouseUp(object sender, MouseEventArgs e)
        {
            MouseUp?.Invoke(this, new EventArgs());
        }

        private void ClickPanel_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMove?.Invoke(this, new EventArgs());
        }

        private void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            MouseDown?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Disposal is only queued on the dispatcher, so the player may still exist when this
        /// method returns.
        /// </summary>
        public void Dispose()
        {
            Dispatcher?.InvokeAsync(() =>
                                    {
                                        player.MediaPlayer?.Dispose();
                                    });
        }

        #region Hooks

        /// <summary>
        /// Called from MediaPlayer_Paused after a near-end pause. If File is found in FileList and
        /// is not its last entry, the next entry becomes File and FileChanged plays it; otherwise
        /// endReached is set and EndOfVideoReached is raised.
        /// </summary>
        private void MediaPlayer_EndReached()
        {
            Application.Current.Dispatcher?.BeginInvoke(() =>
                                                         {
                                                             if (!String.IsNullOrEmpty(File) &&
                                                                 FileList != null)
                                                             {
                                                                 // A File that is not in the list gives -1 and is
                                                                 // treated like the last entry, ending playback.
                                                                 int currentFileIndex = FileList.IndexOf(File);

                                                                 if (currentFileIndex != -1 &&
                                                                     currentFileIndex < FileList.Count - 1)
                                                                 {
                                                                     File =
                                                                         FileList[currentFileIndex + 1];
                                                                     return;
                                                                 }
                                                             }

                                                             endReached = true;
                                                             EndOfVideoReached?.Invoke(this, null);
                                                         });
        }

        /// <summary>
        /// Runs on the player's event thread, so every interaction with the UI or the player's
        /// controls is sent through the application dispatcher.
        /// </summary>
        private void MediaPlayer_Playing(object sender, VlcMediaPlayerPlayingEventArgs e)
        {
            videoLoaded = true;
            playedOnce = true;

            if (Playing != null)
            {
                Application.Current.Dispatcher?.BeginInvoke(() => Playing(this, null));
            }

            // Playback that was not requested through Play, such as a newly loaded file, is paused
            // right away; pausing stops this from repeating for further Playing events before the
            // Paused event arrives.
            if (!playedIntentionally && !pausing)
            {
                pausing = true;
                // Invoke is synchronous here, so the pause request is issued before the deferred
                // seek below is queued.
                Application.Current.Dispatcher?.Invoke(() => player.MediaPlayer.Pause());
            }
            else
            {
                Application.Current.Dispatcher?.BeginInvoke(() => CommandManager.InvalidateRequerySuggested());
            }

            // Completes a seek deferred by TimeChanged while no media was loaded or a file switch
            // was pending.
            if (positionSetPending)
            {
                positionSetPending = false;
                Application.Current.Dispatcher?.BeginInvoke(() => player.MediaPlayer.Time = (long)TimeInMilliSeconds);
            }
        }

        /// <summary>
        /// Clears both flags so IsPlaying, IsPaused and FileChanged treat the player as empty until
        /// the next Playing event.
        /// </summary>
        private void MediaPlayer_Stopped(object sender, VlcMediaPlayerStoppedEventArgs e)
        {
            playedIntentionally = false;
            videoLoaded = false;
            Application.Current.Dispatcher?.BeginInvoke(() => Stopped?.Invoke(this, null));
            Application.Current.Dispatcher?.BeginInvoke(() => CommandManager.InvalidateRequerySuggested());
        }

        private void MediaPlayer_Paused(object sender, VlcMediaPlayerPausedEventArgs e)
        {
            // Clearing pausing first re-enables time forwarding and allows a later automatic
            // pause.
            pausing = false;

            // Order matters: a pending stop is handled before a pending end, and both replace the
            // normal Paused notification.
            if (stopped)
            {
                stopped = false;
                GotoStart();
            }
            else if (endReachedPending)
            {
                endReachedPending = false;
                MediaPlayer_EndReached();
            }
            else
            {
                Application.Current.Dispatcher?.BeginInvoke(() =>
                                                             {
                                                                 if (Paused != null)
                                                                 {
                                                                     Paused(this, null);
                                                                 }
                                                             });

                // Completes the file switch started in FileChanged: the paused player now starts
                // the new File.
                if (fileChangePending)
                {
                    fileChangePending = false;
                    Application.Current.Dispatcher?.BeginInvoke(() => ThreadSafePlay(File));
                }
                else if (positionSetPending)
                {
                    // Applies a seek deferred by TimeChanged; a time out of range leaves
                    // positionSetPending set, so later TimeChanged calls are ignored until a
                    // Playing event clears it.
                    Application.Current.Dispatcher?.BeginInvoke(() =>
                                                                 {
                                                                     if (TimeInMilliSeconds >= 0 && player.MediaPlayer.Length >= TimeInMilliSeconds)
                                                                     {
                                                                         player.MediaPlayer.Time =
                                                                         (long)TimeInMilliSeconds;
                                                                         positionSetPending = false;

                                                                         if (continuePlayingAfterPauseAndSettingPosition)
                                                                         {
                                                                             continuePlayingAfterPauseAndSettingPosition = false;
                                                                             ThreadSafePlay();
                                                                         }
                                                                     }
                                                                 });
                }

                Application.Current.Dispatcher?.BeginInvoke(() => CommandManager.InvalidateRequerySuggested());

                // Listeners are told the paused time only when no seek is still pending, so they
                // do not see a position about to be replaced.
                if (PositionChanged != null && !positionSetPending)
                {
                    Application.Current.Dispatcher?.BeginInvoke(() =>
                                                                 {
                                                                     PositionChanged(this, File, player.MediaPlayer.Time, false);
                                                                 });
                }
            }
        }

        /// <summary>
        /// Rewinds without stopping VLC: a list not on its first entry switches File to that entry,
        /// otherwise the position is reset and PositionChanged reports -1. Stopped is raised in
        /// both cases.
        /// </summary>
        private void GotoStart()
        {
            playedIntentionally = false;
            Application.Current.Dispatcher?.BeginInvoke(() =>
                                                         {
                                                             if (FileList != null && FileList.Count > 0 && File != FileList.First())
                                                             {
                                                                 File = FileList.First();
                                                             }
                                                             else
                                                             {
                                                                 player.MediaPlayer.Position = 0;
                                                                 if (PositionChanged != null)
                                                                 {
                                                                    PositionChanged(this, File, -1, false);
                                                                 }
                                                             }

                                                             Stopped?.Invoke(this, null);

                                                             CommandManager.InvalidateRequerySuggested();
                                                         });
        }

        /// <summary>
        /// Time updates are forwarded only during intentional playback and when no seek or
        /// automatic pause is in progress.
        /// </summary>
        private void MediaPlayer_TimeChanged(object sender, VlcMediaPlayerTimeChangedEventArgs e)
        {
            if (!positionSetPending && !pausing && playedIntentionally)
            {
                Application.Current?.Dispatcher?.BeginInvoke(() =>
                {
                    PositionChanged?.Invoke(this, File, e.NewTime, false);

                    // Fix for issue with VLC 2.x where it may not VLC may not give an End Reached if it can't
                    // find exact last frame

                    if (!endReachedPending && player.MediaPlayer.IsPlaying && player.MediaPlayer.Length - e.NewTime < 500)
                    {
                        endReachedPending = true;
                        player.MediaPlayer.Pause();
                    }
                });
            }
        }

        private void player_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // By adding on size changed, it will capture any full screen click events to allow the pause of a video
            AddInvisibleControlToListenForMouseEvents();
        }

        /// <summary>
        /// Invalid or missing paths hide the container, which disables all other property handlers.
        /// </summary>
        private static void InstallationPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoControl videoControl = (VideoControl)d;

            if (!String.IsNullOrEmpty(videoControl.InstallationPath) &&
                System.IO.Directory.Exists(videoControl.InstallationPath))
            {
                videoControl.container.Visibility = Visibility.Visible;
                // BeginInit and EndInit bracket the library directory and options so the player
                // initialises once with both. End of media is not subscribed; it is detected in
                // MediaPlayer_TimeChanged.
                videoControl.player.MediaPlayer.BeginInit();
                videoControl.player.MediaPlayer.VlcLibDirectory = new System.IO.DirectoryInfo(videoControl.InstallationPath);
                videoControl.player.MediaPlayer.VlcMediaplayerOptions = additionalParameters;
                videoControl.player.MediaPlayer.EndInit();
                videoControl.player.MediaPlayer.BackColor = Color.Black;
                videoControl.player.MediaPlayer.ImeMode = System.Windows.Forms.ImeMode.NoControl;
                videoControl.player.MediaPlayer.Location = new System.Drawing.Point(0, 0);
                // Handlers are added on every valid path change and never removed, so changing
                // InstallationPath twice subscribes them twice.
                videoControl.player.MediaPlayer.Playing += videoControl.MediaPlayer_Playing;
                videoControl.player.MediaPlayer.Paused += videoControl.MediaPlayer_Paused;
                videoControl.player.MediaPlayer.Stopped += videoControl.MediaPlayer_Stopped;
                videoControl.player.MediaPlayer.TimeChanged += videoControl.MediaPlayer_TimeChanged;
            }
            else
            {
                videoControl.container.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The as cast ignores any other DependencyObject type.
        /// </summary>
        private static void FileListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                                    => (d as VideoControl)?.FileListChanged();

        private static void FileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                                    => (d as VideoControl)?.FileChanged();

        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                                    => (d as VideoControl)?.TimeChanged();

        #endregion

        private readonly object playLock = new object();
        /// <summary>
        /// An empty file resumes the loaded media, as does a file equal to lastPlayedFile; any
        /// other path is opened with the base options plus the GPU argument and then recorded.
        /// </summary>
        private void ThreadSafePlay(string file = "")
        {
            // The lock makes the IsPlaying check and the Play call atomic, so two callers cannot
            // both find the player idle and start playback.
            lock (playLock)
            {
                // An already playing player is left as is, so requesting a new file while playing
                // has no effect here; FileChanged pauses first for that case.
                if (Player.MediaPlayer.IsPlaying) { return; }
                if (string.IsNullOrWhiteSpace(file) || file == lastPlayedFile)
                {
                    Player.MediaPlayer.Play();
                }
                else
                {
                    var fileInfo = new System.IO.FileInfo(file);
                    Player.MediaPlayer.Play(fileInfo, additionalParameters.Append(GpuAccelerationArgument).ToArray());
                    lastPlayedFile = file;
                }
            }
        }
    }
}
