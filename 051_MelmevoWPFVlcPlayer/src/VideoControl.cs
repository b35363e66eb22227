/*
 * A WPF content control that hosts a player built for the process's bitness, which it loads at
 * runtime from a separate support assembly, and exposes playback state as dependency properties
 * and commands. On its first Loaded event it creates the commands and looks up the VLC install
 * path. If no usable install is found it shows a download prompt; otherwise it loads the support
 * assembly, extracts that assembly's embedded libraries, creates the player and forwards the
 * player's events. File, FileList and TimeInMilliSeconds flow both ways: setting them pushes the
 * value to the player, and the player's position reports write them back under a guard flag.
 * Unloading disposes the player and re-arms the Loaded handler, so the next load builds a new
 * player and reapplies the pending values.
 */
using Melmevo.Core;
using Melmevo.Core.Interfaces;
using Melmevo.Core.Win;
using Melmevo.WPF.VlcPlayer.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.WPF.VlcPlayer
{
    /// <summary>
    /// Wraps an IVlcPlayer as its Content and re-raises the player's input, drag and playback
    /// events with this control as the sender.
    /// </summary>
    public class VideoControl : ContentControl, IDisposable
    {
        /// <summary>
        /// Raised only after File and TimeInMilliSeconds have been updated from the player's
        /// report, so handlers read values that are already current.
        /// </summary>
        public event VideoPositionChangedDelegate PositionChanged;
        public event EventHandler VideoEndReached;
        /// <summary>
        /// Windows Forms drag types are used because the hosted player reports drag operations with
        /// Windows Forms DragEventArgs.
        /// </summary>
        public event System.Windows.Forms.DragEventHandler DragOver;
        public event System.Windows.Forms.DragEventHandler DragDrop;
        public event System.Windows.Forms.DragEventHandler DragEnter;
        public event EventHandler DragLeave;
        
#region API

        #region Properties

        /// <summary>
        /// Nullable so that null can be passed on to the player's GPUAccelerated, and the default
        /// is true. The value is copied to a new player on load, and later changes reach it through
        /// UseGpuAccelerationChanged.
        /// </summary>
        public static readonly DependencyProperty UseGpuAccelerationProperty =
            DependencyProperty.Register("UseGpuAcceleration", typeof(bool?), typeof(VideoControl), new PropertyMetadata(true, UseGpuAccelerationChanged));

        /// <summary>
        /// This and the other command properties stay null until the first Loaded event assigns
        /// them.
        /// </summary>
        public static readonly DependencyProperty PlayCommandProperty =
             DependencyProperty.Register("PlayCommand", typeof(MelmevoCommand), typeof(VideoControl), new PropertyMetadata(null));

        public static readonly DependencyProperty PauseCommandProperty =
            DependencyProperty.Register("PauseCommand", typeof(MelmevoCommand), typeof(VideoControl), new PropertyMetadata(null));

        public static readonly DependencyProperty StopCommandProperty =
            DependencyProperty.Register("StopCommand", typeof(MelmevoCommand), typeof(VideoControl), new PropertyMetadata(null));
        
        public static readonly DependencyProperty MoveOneStepForwardCommandProperty =
            DependencyProperty.Register("MoveOneStepForwardCommand", typeof(MelmevoCommand), typeof(VideoControl), new PropertyMetadata(null));

        public static readonly DependencyProperty MoveOneStepBackwardCommandProperty =
            DependencyProperty.Register("MoveOneStepBackwardCommand", typeof(MelmevoCommand), typeof(VideoControl), new PropertyMetadata(null));

        /// <summary>
        /// Changes are passed to the player by TimeChanged unless they come from the player's own
        /// position report.
        /// </summary>
        public static readonly DependencyProperty TimeInMilliSecondsProperty =
           DependencyProperty.Register("TimeInMilliSeconds", typeof(double), typeof(VideoControl), new PropertyMetadata(0d, TimeChanged));

        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(VideoControl), new PropertyMetadata(false));

        /// <summary>
        /// Changes made before the control has loaded are held in fileChangePending and applied
        /// later by LoadPlaybackProperties.
        /// </summary>
        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register("File", typeof(string), typeof(VideoControl), new PropertyMetadata(null, FileChanged));

        public static readonly DependencyProperty FileListProperty =
           DependencyProperty.Register("FileList", typeof(List<string>), typeof(VideoControl), new PropertyMetadata(null, FileListChanged));

        /// <summary>
        /// SetUpSupportAssembly compares this against the FileVersion of each extracted library,
        /// choosing the constant by process bitness, and overwrites a file whose version differs.
        /// </summary>
        private const string VlcAPIVersionNumber64Bit = "2.2.1.0";

        private const string VlcAPIVersionNumber32Bit = "2.2.1.0";

        /// <summary>
        /// Stays null when no install path is found, which is why each command predicate tests it.
        /// </summary>
        protected IVlcPlayer player;

        /// <summary>
        /// False until the first Loaded handler finishes. Until then, File and FileList changes
        /// only set fileChangePending.
        /// </summary>
        private bool initialised;
        private bool fileChangePending;

        /// <summary>
        /// True only while player_PositionChanged runs, so TimeChanged and FileChanged return early
        /// instead of sending the player's own values back to it.
        /// </summary>
        private bool fileAndPositionChangedByPlaying;

        /// <summary>
        /// Static, so the support assembly is loaded and its libraries extracted once per process
        /// and shared by every instance.
        /// </summary>
        protected static Assembly vlcSupportAssembly;

        private bool disposed;

        /// <summary>
        /// Sets the size of one frame step. With the default of 20 a step is 1000 / 20 = 50 ms.
        /// </summary>
        public double FPS { get; private set; } = 20;
       
        public bool? UseGpuAcceleration
        {
            get { return (bool?)GetValue(UseGpuAccelerationProperty); }
            set
            {
                // Invoke runs the set synchronously on the UI thread, so callers on other threads,
                // such as player callbacks, can assign this property.
                this.Dispatcher?.Invoke(() =>
                {
                    SetValue(UseGpuAccelerationProperty, value);
                });
            }
        }        

        public MelmevoCommand PlayCommand
        {
            get { return (MelmevoCommand)GetValue(PlayCommandProperty); }
            set { SetValue(PlayCommandProperty, value); }
        }

        public MelmevoCommand PauseCommand
        {
            get { return (MelmevoCommand)GetValue(PauseCommandProperty); }
            set { SetValue(PauseCommandProperty, value); }
        }

        public MelmevoCommand StopCommand
        {
            get { return (MelmevoCommand)GetValue(StopCommandProperty); }
            set { SetValue(StopCommandProperty, value); }
        }

        public MelmevoCommand MoveOneStepForwardCommand
        {
            get { return (MelmevoCommand)GetValue(MoveOneStepForwardCommandProperty); }
            set { SetValue(MoveOneStepForwardCommandProperty, value); }
        }

        public MelmevoCommand MoveOneStepBackwardCommand
        {
            get { return (MelmevoCommand)GetValue(MoveOneStepBackwardCommandProperty); }
            set { SetValue(MoveOneStepBackwardCommandProperty, value); }
        }

        /// <summary>
        /// Frame stepping is offered only while the player is paused.
        /// </summary>
        private bool CanMoveOneStepForward(object parameter)
        {
            return player != null && player.IsPaused;
        }

        private void MoveOneStepForward(object parameter)
        {
            // Moves by the length of one frame in milliseconds; at 20 FPS that is 50 ms.
            player.MoveFront(1000 / FPS);
        }

        private bool CanMoveOneStepBackward(object parameter)
        {
            return player != null && player.IsPaused;
        }

        private void MoveOneStepBackward(object parameter)
        {
            player.MoveBack(1000 / FPS);
        }

        private bool CanPlay(object parameter)
        {
            // The disposed check is needed because Dispose leaves the player reference in place.
            return !disposed && player != null && player.VideoLoaded && !player.IsPlaying;
        }

        private void OnPlay(object parameter)
        {
            player.Play();
            // IsPlaying is set here instead of being read from the player, so bindings see the
            // change at once.
            IsPlaying = true;
        }

        private bool CanPause(object parameter)
        {
            return !disposed && player != null && player.IsPlaying;
        }

        private void OnPause(object parameter)
        {
            player.Pause();
            IsPlaying = false;
        }

        private bool CanStop(object parameter)
        {
            // Stop is enabled while playing, or while paused away from the start; a player paused
            // at time 0 leaves Stop disabled.
            return !disposed && player != null && (player.IsPlaying || (player.IsPaused && TimeInMilliSeconds != 0));
        }

        private void OnStop(object parameter)
        {
            player.Stop();
            IsPlaying = false;
        }

        public double TimeInMilliSeconds
        {
            get
            {
                return (double)GetValue(TimeInMilliSecondsProperty);
            }
            set
            {
                SetValue(TimeInMilliSecondsProperty, value);
            }
        }

        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoControl vlcControl = (VideoControl)d;

            // Skips the update when the new time came from the player itself, which would
            // otherwise seek the player to the position it just reported.
            if (vlcControl.fileAndPositionChangedByPlaying)
            {
                return;
            }
            if (vlcControl.player != null)
            {
                vlcControl.player.TimeInMilliSeconds = vlcControl.TimeInMilliSeconds;
            }
        }

        /// <summary>
        /// A property which indicates whether the video is currently playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return (bool)GetValue(IsPlayingProperty);
            }
            set
            {
                Dispatcher?.Invoke(() =>
                {
                    SetValue(IsPlayingProperty, value);
                });
            }
        }

        /// <summary>
        /// The full path of a file to be opened or currently open
        /// </summary>
        public string File
        {
            get
            {
                return (string)GetValue(FileProperty);
            }
            set
            {
                Dispatcher?.Invoke(() =>
                {
                    SetValue(FileProperty, value);
                });
            }
        }

        private static void FileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoControl vlcControl = (VideoControl)d;

            if (vlcControl.fileAndPositionChangedByPlaying)
            {
                return;
            }
            // Before the first load there is no player, so the change is recorded and applied once
            // loading completes.
            if (!vlcControl.initialised)
            {
                vlcControl.fileChangePending = true;
                return;
            }
            if (vlcControl.player != null)
            {                                    
                vlcControl.player.File = vlcControl.File;
            }
            // CanPlay depends on player.VideoLoaded, so WPF is asked to re-evaluate every
            // command's CanExecute after a new file.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The full path of one or more files to be opened or currently open
        /// </summary>
        public List<string> FileList
        {
            get
            {
                return (List<string>)GetValue(FileListProperty);
            }
            set
            {
                Dispatcher?.Invoke(() =>
                {
                    SetValue(FileListProperty, value);
                });
            }
        }

        private static void FileListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VideoControl vlcControl = (VideoControl)d;

            // Like File, this is deferred before loading. LoadPlaybackProperties applies the
            // value later in that case.
            if (!vlcControl.initialised)
            {
                vlcControl.fileChangePending = true;
                return;
            }
            if (vlcControl.player != null)
            {
                vlcControl.player.FileList = vlcControl.FileList;
            }
        }

        #endregion //Properties

        /// <summary>
        /// All setup waits for Loaded, so constructing the control does no player or install work.
        /// </summary>
        public VideoControl()
        {
            Loaded += VideoControl_Initialised;
        }

        protected void VideoControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Marks the player disposed and sets fileChangePending, so the next load pushes File,
            // FileList and time into the new player.
            Dispose();
            fileChangePending = true;
            // Swapping the handlers means each Loaded is paired with one Unloaded, and an unload
            // followed by a reload rebuilds everything.
            Unloaded -= VideoControl_Unloaded; ;
            Loaded += VideoControl_Initialised;
        }

        protected void VideoControl_Initialised(object sender, RoutedEventArgs e)
        {            
            // Removed so that later Loaded events without an Unloaded in between do not create a
            // second player.
            Loaded -= VideoControl_Initialised;
            Unloaded += VideoControl_Unloaded;
            // New commands are created on each load, bound to this instance's handlers and
            // therefore to whichever player is current.
            PlayCommand = new Melmevo.Core.Win.MelmevoCommand(OnPlay, CanPlay);
            PauseCommand = new Melmevo.Core.Win.MelmevoCommand(OnPause, CanPause);
            StopCommand = new Melmevo.Core.Win.MelmevoCommand(OnStop, CanStop);
            MoveOneStepForwardCommand = new Melmevo.Core.Win.MelmevoCommand(MoveOneStepForward, CanMoveOneStepForward);
            MoveOneStepBackwardCommand = new Melmevo.Core.Win.MelmevoCommand(MoveOneStepBackward, CanMoveOneStepBackward);
            var is64Bit = Environment.Is64BitProcess;

            string installPath = Helper.GetInstallLocation("VLC media player", out bool versionIssue);

            // An install with a version problem is treated like a missing one and gets the
            // download prompt.
            if (versionIssue)
            {
                installPath = string.Empty;
            }
            if (string.IsNullOrEmpty(installPath))
            {
                SetContentToInstallPrompt(is64Bit);
            }
            else
            {
                // Must run before CreatePlayer, which instantiates its type from
                // vlcSupportAssembly.
                SetUpSupportAssembly(is64Bit);
                player = CreatePlayer(is64Bit);
                // GPU mode and install path are set before events are wired and before the player
                // is shown as Content.
                player.GPUAccelerated = UseGpuAcceleration;
                player.InstallationPath = installPath;
                SetUpPlayerEvents();
                Content = player;
                // Resets the flag left by an earlier unload, so the command predicates work again
                // with the new player.
                disposed = false;
            }

            // Set even when only the prompt is shown; later File changes then reach FileChanged
            // with a null player and only requery the commands.
            initialised = true;

            if (fileChangePending)
            {
                fileChangePending = false;

                LoadPlaybackProperties();
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Defers assigning the stored values until the inner player's own Loaded event. If the
        /// player is not a UserControl, nothing is applied.
        /// </summary>
        private void LoadPlaybackProperties()
        {
            if (player != null)
            {
                IVlcPlayer vlcPlayer = player;
                UserControl userControl = vlcPlayer as UserControl;

                if (userControl != null)
                {
                    userControl.Loaded += playerControl_Loaded;

                    void playerControl_Loaded(object sender, RoutedEventArgs e)
                    {
                        // One-shot: the local handler unsubscribes itself, so the values are
                        // applied once per load.
                        userControl.Loaded -= playerControl_Loaded;
                        // The time is assigned last, after the file it refers to.
                        player.FileList = FileList;
                        player.File = File;
                        player.TimeInMilliSeconds = TimeInMilliSeconds;
                    }
                }
            }
        }

        private void SetUpPlayerEvents()
        {            
            player.PositionChanged += player_PositionChanged;
            player.EndOfVideoReached += Player_EndOfVideoReached;
            player.MouseDown += Player_MouseDown;
            player.MouseMove += Player_MouseMove;
            player.MouseUp += Player_MouseUp;
            player.DragDrop += Player_DragDrop;
            player.DragOver += Player_DragOver;
            player.DragEnter += Player_DragEnter;
            player.DragLeave += Player_DragLeave;
        }

        /// <summary>
        /// Loads the bitness-specific support assembly and writes each of its resources whose name
        /// contains "lib" beside the entry assembly, skipping files that already exist with the
        /// expected version.
        /// </summary>
        private static void SetUpSupportAssembly(bool is64bit)
        {
            if (vlcSupportAssembly == null)
            {
                // In a 64-bit process this loads "Melmevo.WPF.VlcPlayer64.dll" from the entry
                // assembly's directory.
                vlcSupportAssembly = Assembly.LoadFile(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + string.Format("\\Melmevo.WPF.VlcPlayer{0}.dll", is64bit ? 64 : 32));
                foreach (string resourceName in vlcSupportAssembly.GetManifestResourceNames())
                {
                    // Only the first occurrence of "lib" counts. Substring(index + 4) drops "lib"
                    // and the one character after it, so "X.lib.foo.dll" yields "foo.dll".
                    int index = resourceName.IndexOf("lib");
                    if (index != -1)
                    {
                        string fileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + resourceName.Substring(index + 4);
                        bool copyFile = !System.IO.File.Exists(fileName);
                        bool versioniIssue = false;
                        if (!copyFile)
                        {
                            versioniIssue = FileVersionInfo.GetVersionInfo(fileName).FileVersion != (is64bit ? VlcAPIVersionNumber64Bit : VlcAPIVersionNumber32Bit);
                        }
                        // A library is written when it is missing or when its file version
                        // differs.
                        if (copyFile | versioniIssue)
                        {

                            Stream sourceStream = vlcSupportAssembly.GetManifestResourceStream(resourceName);
                            try
                            {
                                // FileMode.Create overwrites an existing file. Any exception
                                // during the copy is caught and ignored, and the loop moves on to
                                // the next resource.
                                FileStream targetStream = new FileStream(fileName, FileMode.Create);
                                sourceStream.CopyTo(targetStream);
                                targetStream.Close();
                                sourceStream.Close();
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived control can supply another download link; by default the link is
        /// chosen by process bitness.
        /// </summary>
        protected virtual string VlcDownloadUrl
        {
            get
            {
                if (!Environment.Is64BitProcess)
                {
                    return Properties.Resources.Vlc32BitDoanloadUrl;
                }
                return Properties.Resources.Vlc64BitDoanloadUrl;
            }
        }

        /// <summary>
        /// Replaces Content with a centred message, formatted with 64 or 32, and a "Download"
        /// hyperlink to VlcDownloadUrl.
        /// </summary>
        private void SetContentToInstallPrompt(bool is64bit)
        {
            StackPanel sp = new StackPanel() {  Orientation = Orientation.Vertical };
            TextBlock textbox = new TextBlock() { Text = string.Format(Properties.Resources.InstallationMessage, is64bit ? 64 : 32) };
            textbox.FontSize = 16;
            textbox.Foreground = Brushes.Gray;
            textbox.Margin = new Thickness(5);
            textbox.VerticalAlignment = VerticalAlignment.Center;
            textbox.HorizontalAlignment = HorizontalAlignment.Center;
            sp.Children.Add(textbox);
            TextBlock linkTextBlock = new TextBlock();
            Hyperlink lnk = new Hyperlink();
            // UriKind.Absolute requires the resource string to be an absolute URI; otherwise the
            // Uri constructor throws.
            lnk.NavigateUri = new Uri(this.VlcDownloadUrl, UriKind.Absolute);
            // A Hyperlink outside a navigation host does not navigate by itself, so the handler
            // opens the link.
            lnk.RequestNavigate += new RequestNavigateEventHandler(lnk_RequestNavigate);
            linkTextBlock.Margin = new Thickness(5);
            linkTextBlock.VerticalAlignment = VerticalAlignment.Center;
            linkTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            linkTextBlock.Inlines.Add(lnk);
            lnk.Inlines.Add("Download");
            sp.Children.Add(linkTextBlock);
            sp.VerticalAlignment = VerticalAlignment.Center;
            sp.HorizontalAlignment = HorizontalAlignment.Center;                        
            Content = sp;
        }

        /// <summary>
        /// The player type is looked up by name in the support assembly, e.g.
        /// "Melmevo.WPF.VlcPlayer64.VideoControl" in a 64-bit process, and is cast to IVlcPlayer.
        /// </summary>
        protected virtual IVlcPlayer CreatePlayer(bool is64Bit)
        {
            return (IVlcPlayer)vlcSupportAssembly.CreateInstance(string.Concat("Melmevo.WPF.VlcPlayer", is64Bit ? "64" : "32", ".VideoControl"));
        }

#endregion

#region Event observation

        private void Player_DragLeave(object sender, EventArgs e)
        {
            if (DragLeave != null)
            {
                DragLeave(this, e);
            }
        }

        private void Player_DragEnter(object sender, EventArgs e)
        {
            // The player passes Windows Forms DragEventArgs typed as EventArgs; the cast throws if
            // it gets any other type.
            System.Windows.Forms.DragEventArgs formsE = (System.Windows.Forms.DragEventArgs)e;

            if (DragEnter != null)
            {
                DragEnter(this, formsE);
            }
        }

        private void Player_DragOver(object sender, EventArgs e)
        {
            System.Windows.Forms.DragEventArgs formsE = (System.Windows.Forms.DragEventArgs)e;

            if (DragOver != null)
            {
                DragOver(this, formsE);
            }
        }

        private void Player_DragDrop(object sender, EventArgs e)
        {
            System.Windows.Forms.DragEventArgs formsE = (System.Windows.Forms.DragEventArgs)e;
            if (DragDrop != null)
            {
                DragDrop(this, formsE);
            }
        }

        private void Player_MouseUp(object sender, EventArgs e)
        {
            // Builds WPF mouse arguments with timestamp 0 and always the left button, whatever
            // button was used. The same object is raised as the preview event and then the
            // bubbling event, so Handled set in a preview handler carries over.
            MouseButtonEventArgs args = new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left);
            args.RoutedEvent = PreviewMouseUpEvent;
            this.RaiseEvent(args);
            args.RoutedEvent = MouseUpEvent;
            this.RaiseEvent(args);
        }

        private void Player_MouseMove(object sender, EventArgs e)
        {
            MouseEventArgs args = new MouseEventArgs(InputManager.Current.PrimaryMouseDevice, 0);
            args.RoutedEvent = PreviewMouseMoveEvent;
            this.RaiseEvent(args);
            args.RoutedEvent = MouseMoveEvent;
            this.RaiseEvent(args);
        }

        private void Player_MouseDown(object sender, EventArgs e)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left);
            args.RoutedEvent = PreviewMouseDownEvent;
            this.RaiseEvent(args);
            args.RoutedEvent = MouseDownEvent;
            this.RaiseEvent(args);
        }

        private void Player_EndOfVideoReached(object sender, EventArgs e)
        {
            // Clearing IsPlaying lets CanPlay succeed again. The event is raised with null
            // arguments.
            IsPlaying = false;
            if (VideoEndReached != null)
            {
                VideoEndReached(this, null);
            }
        }

        void lnk_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link to the shell through Process.Start, which opens it with the system's
            // default handler.
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Mirrors the player's file and time into the dependency properties, updating only the
        /// values that differ, then re-raises the report.
        /// </summary>
        private void player_PositionChanged(object sender, string file, long time, bool videoSteppingBackOrFront)
        {
            fileAndPositionChangedByPlaying = true;
            try
            {
                if (!string.Equals(File, file))
                {
                    this.File = file;
                }

                if (TimeInMilliSeconds != time)
                {
                    TimeInMilliSeconds = time;
                }

                if (PositionChanged != null)
                {
                    PositionChanged(this, file, time, videoSteppingBackOrFront);
                }
            }
            finally
            {
                // The finally block resets the guard even if a property callback or a
                // PositionChanged handler throws, so later user changes still reach the player.
                fileAndPositionChangedByPlaying = false;
            }
        }

        private static void UseGpuAccelerationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Until a player exists the new value is only stored, and it is copied to the player
            // at load time.
            VideoControl vlcControl = (VideoControl)d;
            if (vlcControl.player != null)
            {
                vlcControl.player.GPUAccelerated = (bool?)e.NewValue;
            }
        }

#endregion
        
#region Disposable

        #region Dispose
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before disposing the player, and the player reference is kept, so
            // the command predicates rely on this flag.
            disposed = true;
            if (player != null)
                player.Dispose();
        }
        #endregion

        #endregion
    }
}
