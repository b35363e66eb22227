/*
 * Shows a local clock whose time comes from a stopwatch anchored to the system clock, and
 * resynchronises it through SNTP. The constructor restarts the process elevated when it is not
 * running as an administrator. Otherwise it anchors the clock, and once the window has loaded it
 * applies saved settings and starts two background loops. Synchronize grays the text and queries
 * the server; on success it re-anchors the clock and raises justSynced under grayLock, and
 * DisplayTime reads that flag under the same lock to redraw at once and ungray. Menu handlers
 * change the sync period, colour, topmost state, taskbar state and size, saving each change to
 * Settings, and syncEvent lets a sync request cut a sync wait short.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.DataTypes;
using Melmevo.Clock.Properties;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.Clock
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IDisposable
    {
        #region Fields

        /// <summary>
        /// Wait in milliseconds before retrying after a failed SNTP query.
        /// </summary>
        private const int syncRetryPeriod = 5000;
        private readonly double disabledTextOpacity = 0.5;
        /// <summary>
        /// Milliseconds between successful syncs; 3600000 is 60 minutes until OnLoaded replaces it
        /// from settings, and -1 makes the wait end only when syncEvent is set.
        /// </summary>
        private int syncPeriod = 3600000;
        /// <summary>
        /// Lead time in milliseconds for showing the next second: ceil(1000 / 120) = ceil(8.33) =
        /// 9.
        /// </summary>
        private readonly int averageDisplayLatency = (int)Math.Ceiling(1000.0 / 120.0);
        /// <summary>
        /// Auto-reset, so each Set releases one pending wait in Synchronize, and a Set while no
        /// wait is pending makes the next wait return at once.
        /// </summary>
        private readonly AutoResetEvent syncEvent = new AutoResetEvent(false);
        /// <summary>
        /// Held by both loops, so re-anchoring the clock and setting justSynced happen as one step
        /// relative to the display loop's read of the time and the flag.
        /// </summary>
        private readonly SyncLock grayLock = new SyncLock("Gray text lock", lockTimeout);
        private readonly SingleCallGuard disposeGuard = new SingleCallGuard();

        /// <summary>
        /// Local time at the instant the stopwatch was restarted; static and shared, and read by
        /// GetCurrentTime together with the stopwatch.
        /// </summary>
        private static DateTime startTime;
        private static readonly Stopwatch stopwatch = new Stopwatch();

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Check if we're running as admin. 
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // When not elevated, start a new copy through the runas verb with the same
                // arguments, each wrapped in quotes and separated by spaces: a b and c become "a
                // b" "c".
                if (!new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    // Restart the app running as an administrator.
                    var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location)
                    {
                        UseShellExecute = true,
                        Verb = "runas",
                        Arguments = Environment.GetCommandLineArgs().Skip(1).Select(arg => "\"" + arg + "\"").Aggregate(string.Empty, (newArgs, arg) => string.IsNullOrEmpty(newArgs) ? arg : newArgs + " " + arg)
                    };
                    try
                    {
                        Process.Start(startInfo);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // The elevation prompt was declined, so no elevated copy starts.
                    }
                    // Shut down whether or not the elevated copy started; returning skips
                    // InitializeComponent and the clock start-up for this instance.
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Initialise the WPF code.
            this.InitializeComponent();

            // Raises scheduling priority for the whole process, including both background loops.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;

            // Called before either loop starts, so no lock is taken here.
            InitializeClock();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, args) => this.Close()));
            this.Loaded += this.OnLoaded;
        }

        private bool grayedOut = false;
        /// <summary>
        /// Set by Synchronize after re-anchoring and cleared by DisplayTime after the forced
        /// redraw; both accesses happen inside grayLock.
        /// </summary>
        private bool justSynced = false;
        private const int lockTimeout = 10000;

        /// <summary>
        /// Gets or sets a value indicating whether the displayed time should be grayed out.
        /// </summary>
        public bool GrayedOut
        {
            get => grayedOut;
            set
            {
                grayedOut = value;
                var opacity = value ? disabledTextOpacity : 1.0;

                // Callers are the background loops, so the opacity change is posted to the UI
                // thread; the field updates at once and the visual follows later.
                Dispatcher.BeginInvoke(new Action(() => TimeTextBlock.Opacity = opacity), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        #endregion

        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so the settings load and the loops start only once.
            this.Loaded -= this.OnLoaded;

            // Posted at ApplicationIdle, so the settings are applied after pending higher-priority
            // dispatcher work.
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                   {
                                                       // Load the saved settings.
                                                       this.Left = Settings.Default.WindowPositionLeft;
                                                       this.Top = Settings.Default.WindowPositionTop;

                                                       this.Width = Settings.Default.WindowWidth;
                                                       this.Height = Settings.Default.WindowHeight;

                                                       TimeTextBlock.Foreground = new SolidColorBrush(Settings.Default.Color);

                                                       // Cleared first so the following assignment is a
                                                       // change even when Topmost is already true.
                                                       Topmost = false;
                                                       Topmost = Settings.Default.AlwaysOnTop;

                                                       ShowInTaskbar = Settings.Default.ShowInTaskbar;

                                                       var syncPeriodMinutes = Settings.Default.SyncPeriod;
                                                       // Minutes to milliseconds, e.g. 15 becomes 900000;
                                                       // zero or a negative value becomes -1, an indefinite
                                                       // wait.
                                                       syncPeriod = syncPeriodMinutes > 0 ? 60000 * syncPeriodMinutes : -1;

                                                       // Deselect any checked sync period menu items.
                                                       foreach (var menuItem in SyncPeriodContextMenu.Items.Cast<object>().Select(o => o as MenuItem).Where(m => m != null))
                                                           menuItem.IsChecked = false;

                                                       // Select the correct sync period menu item.
                                                       var selectedMenuItem = SyncPeriodContextMenu.Items.Cast<object>().Select(o => o as MenuItem).Where(m => m != null)
                                                                                                   .FirstOrDefault(t => BindingHelper.ConvertToDouble(t.Tag) == syncPeriodMinutes) ?? DefaultSyncPeriodMenuItem;
                                                       // Falls back to DefaultSyncPeriodMenuItem when no
                                                       // item's Tag equals the saved minutes.
                                                       selectedMenuItem.IsChecked = true;

                                                       // Removing before adding keeps a single subscription
                                                       // even if this code runs again.
                                                       LocationChanged -= this.OnWindowLocationChanged;
                                                       LocationChanged += this.OnWindowLocationChanged;

                                                       // Starts grayed, matching the grayed state
                                                       // Synchronize sets before its first query.
                                                       TimeTextBlock.Opacity = disabledTextOpacity;

                                                       // Both loops run forever on thread-pool threads and
                                                       // reach the window only through the dispatcher.
                                                       Task.Run(this.DisplayTime);
                                                       Task.Run(this.Synchronize);
                                                   }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void Synchronize()
        {
            Thread.CurrentThread.Name = "NTP synchroniser";
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // Each query times out after 2000 ms, and the client is reused across every iteration.
            using (var sntpClient = new SntpClient { UpdateLocalDateTime = true, Timeout = 2000 })
            {
                while (true)
                {
                    // Grays the text before every query; it stays gray through failed retries
                    // until DisplayTime clears it after a success.
                    this.GrayedOut = true;

                    var response = sntpClient.QueryServer();
                    if (response.Succeeded)
                    {
                        // Re-anchoring and raising justSynced under grayLock keeps DisplayTime
                        // from reading the new clock base without the flag.
                        using (var lockToken = this.grayLock.Lock())
                        {
                            // In case something changed the time settings, re-initialise the clock.
                            InitializeClock();
                            this.justSynced = true;
                        }
                        // Returns after syncPeriod or as soon as syncEvent is set by a sync
                        // request.
                        this.syncEvent.WaitOne(this.syncPeriod);
                    }
                    else
                    {
                        // Failed queries retry every 5 seconds, still cut short by syncEvent.
                        this.syncEvent.WaitOne(syncRetryPeriod);
                    }
                }
            }
        }

        private void DisplayTime()
        {
            Thread.CurrentThread.Name = "Time display";

            // lastTime is the whole-second start of the last displayed time; the loop shows the
            // next second about averageDisplayLatency ms before it begins.
            var currentTime = GetCurrentTime();
            var lastTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
            // True right after a display, so the next pass sleeps instead of showing the same
            // second twice.
            bool displayedBeforeThreshold = false;
            while (true)
            {
                // The lock is released by hand on both paths below, before any sleep.
                var locker = this.grayLock.Lock();
                currentTime = GetCurrentTime();
                if (justSynced)
                {
                    // This is after a big change to the clock (either sync response or recalibration.
                    // We should fake the last time change.
                    lastTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
                }
                // Milliseconds since lastTime; negative when a re-anchor moved the clock back.
                var millisecondsPartialSecond = (currentTime - lastTime).TotalMilliseconds;

                // Example: 995 ms past lastTime exceeds 1000 - 9 = 991, so the upcoming second is
                // shown now.
                if (displayedBeforeThreshold == false && (millisecondsPartialSecond > 1000 - averageDisplayLatency || millisecondsPartialSecond < 0 || this.justSynced))
                {
                    // Time to display.
                    lastTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
                    // Adding half a second rounds to the nearest second: 12:00:00.995 shows
                    // 12:00:01, while a forced redraw at 12:00:00.300 shows 12:00:00.
                    currentTime += TimeSpan.FromSeconds(0.5);

                    // Invoke blocks until the UI thread has set the text, all while grayLock is
                    // held.
                    this.Dispatcher.Invoke(() => this.TimeTextBlock.Text = currentTime.TimeOfDay.ToString("hh\\:mm\\:ss"), System.Windows.Threading.DispatcherPriority.Normal);

                    if (this.justSynced)
                    {
                        this.GrayedOut = false;
                        this.justSynced = false;
                    }

                    locker.Dispose();

                    displayedBeforeThreshold = true;
                    // Loops straight back so the sleep below is computed from a fresh reading.
                    continue;
                }
                locker.Dispose();
                displayedBeforeThreshold = false;

                // Sleep until about 9 ms before the next second: at 300 ms in, this is 991 - 300 =
                // 691. Just after a display (996 ms) the result is -5, which is at most 9, so 991
                // is added to give 986 and land near the following boundary.
                int sleepTime = 1000 - averageDisplayLatency - (int)millisecondsPartialSecond;
                if (sleepTime <= averageDisplayLatency)
                    sleepTime += 1000 - averageDisplayLatency;

                Thread.Sleep(sleepTime);
            }
        }

        private void OnSyncMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Wakes Synchronize for an immediate query.
            this.syncEvent.Set();
        }

        private void OnSyncPeriodMenuItemClick(object sender, RoutedEventArgs e)
        {
            var clickedMenuItem = sender as MenuItem;
            if (clickedMenuItem == null)
                return;

            // The Tag holds minutes, saved below as the same integer OnLoaded converts on
            // start-up.
            var minutes = (int)BindingHelper.ConvertToDouble(clickedMenuItem.Tag).Value;
            // Zero or less disables periodic sync. A running wait still uses the old
            // period until it ends.
            this.syncPeriod = minutes > 0 ? minutes * 60 * 1000 : -1;

            // Deselect every other menu item.
            foreach (var menuItem in ((MenuItem)clickedMenuItem.Parent).Items.Cast<object>().Select(o => o as MenuItem).Where(m => m != null))
                menuItem.IsChecked = false;
            // Only the clicked item stays checked among its parent's items.
            clickedMenuItem.IsChecked = true;

            Settings.Default.SyncPeriod = minutes;
            Settings.Default.Save();
        }

        private void OnColorMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The current brush colour seeds the dialog; on cancel it comes back unchanged, so the
            // brush is replaced with the same colour.
            var newColor = ShowColorPicker(((SolidColorBrush)TimeTextBlock.Foreground).Color);

            TimeTextBlock.Foreground = new SolidColorBrush(newColor);

            Settings.Default.Color = newColor;
            Settings.Default.Save();
        }

        private void OnAlwaysOnTopMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Toggled and then saved, so the setting mirrors the window's actual state.
            Topmost = !Topmost;

            Settings.Default.AlwaysOnTop = Topmost;
            Settings.Default.Save();
        }

        private void OnShowInTaskbarMenuItemClick(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = !ShowInTaskbar;

            Settings.Default.ShowInTaskbar = ShowInTaskbar;
            Settings.Default.Save();
        }

        private void OnResizeMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Shows the frame and enables the grip; the size is saved only after the drag ends,
            // through OnMainWindowSizeChanged.
            this.ResizeFrame.Visibility = Visibility.Visible;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;

            this.SizeChanged += this.OnMainWindowSizeChanged;
        }

        private void OnExitMenuItemClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        #endregion

        #region Initialisation

        private static void InitializeClock()
        {
            // Spins until DateTime.UtcNow changes value so the stopwatch restarts right at a tick
            // of the system clock; otherwise startTime could lag by up to one clock-resolution
            // interval.
            var initialUtcTime = DateTime.UtcNow;

            // Poll until the UTC time changes.
            DateTime newUtcTime;
            do
            {
                newUtcTime = DateTime.UtcNow;
            } while (newUtcTime == initialUtcTime);

            stopwatch.Restart();

            // Converted to local time once here, so offset changes reach the display only at the
            // next re-anchor.
            startTime = newUtcTime.ToLocalTime();
        }

        private static DateTime GetCurrentTime()
        {
            // Elapsed stopwatch time is added to the anchor, so between anchors the display
            // follows the stopwatch, not the system clock.
            return startTime + stopwatch.Elapsed;
        }

        #endregion

        #region Window Handling

        private void DragWindow(object sender, MouseEventArgs args)
        {
            // WPF's DragMove requires the left button to be held, so other moves are ignored.
            if (args.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the clock requests an immediate sync, like the sync menu item.
            this.syncEvent.Set();
        }

        private static Color ShowColorPicker(Color currentColor)
        {
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.AllowFullOpen = true;
                dialog.AnyColor = true;
                dialog.SolidColorOnly = true;
                dialog.FullOpen = true;
                var color = System.Drawing.Color.FromArgb(currentColor.A, currentColor.R, currentColor.G, currentColor.B);
                // A colour that isn't a known colour is placed in the custom palette, in the first
                // slot holding 0xFFFFFF or else in slot 0.
                if (!color.IsKnownColor)
                {
                    var index = dialog.CustomColors.ToList().IndexOf(0xFFFFFF);
                    if (index < 0)
                        index = 0;

                    var customColours = dialog.CustomColors.ToArray();
                    // Custom colours are packed as 0x00BBGGRR: R 0x12, G 0x34, B 0x56 becomes
                    // 0x563412.
                    customColours[index] = color.B << 16 | color.G << 8 | color.R;
                    dialog.CustomColors = customColours;
                }

                dialog.Color = color;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return (Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
                }
            }

            // Cancelling or closing the dialog leaves the colour unchanged.
            return currentColor;
        }

        private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // One-shot: the first size change starts the polling timer, and later changes during
            // the same drag don't start another.
            this.SizeChanged -= this.OnMainWindowSizeChanged;

            // Polls every 200 ms on a timer thread until the resize drag ends.
            var timer = new System.Timers.Timer(200) { AutoReset = true };
            timer.Elapsed += this.OnMouseTimerElapsed;
            timer.Start();
        }

        private void OnMouseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Shifting right by one drops the low bit, so the result is zero only when the high
            // currently-down bit is clear for key code 0x01.
            if ((NativeMethods.GetAsyncKeyState(0x01) >> 1) == 0)
            {
                var timer = (System.Timers.Timer)sender;
                timer.Elapsed -= this.OnMouseTimerElapsed;

                timer.Stop();
                timer.Dispose();

                // Timer callbacks run off the UI thread, so reading the size and hiding the frame
                // go through the dispatcher.
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    Settings.Default.WindowWidth = this.ActualWidth;
                    Settings.Default.WindowHeight = this.ActualHeight;
                    Settings.Default.Save();

                    this.ResizeFrame.Visibility = Visibility.Collapsed;
                    this.ResizeMode = ResizeMode.NoResize;
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            // Saves on every position change, including each step of a drag.
            Settings.Default.WindowPositionLeft = this.Left;
            Settings.Default.WindowPositionTop = this.Top;
            Settings.Default.Save();
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Gets a value indicating whether the object has already been disposed or not.
        /// </summary>
        public bool IsDisposed => this.disposeGuard.AlreadyCalled;

        /// <summary>
        /// Disposes of this object and its resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this object and its resources.
        /// </summary>
        /// <param name="disposing">True if we're actually disposing, false if we're just finalising.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard turns every call after the first into a no-op.
            if (this.disposeGuard.CheckAlreadyCalled())
                return;

            // Only syncEvent is released, and only on the path from Dispose().
            if (disposing)
            {
                // Dispose managed resources
                this.syncEvent?.Dispose();
            }
        }

        #endregion
    }
}
