/*
 * Backs a screen-recording ribbon tab: it maps the tab's quality, frame rate and output folder
 * selections onto a ScreenCaptureProviderBase, and exposes start, stop, pause/resume, folder and
 * install/update commands whose CanExecute checks read the provider's CurrentState. One shared
 * instance is handed out by GetInstance, which swaps in a new provider or parent window when the
 * host changes and first stops an active recording on the old provider. Starting a recording
 * launches a background task that polls the provider once a second. If recording ends without
 * OnStopRecording having set expectedRecordingToStop, the task switches to the UI dispatcher to
 * focus the tab, post a host validation message and enter the error state until the next mouse
 * click on the tab. Starting also logs a usage entry built from the provider assembly's name and
 * version and the host's version.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Controls.Ribbon;
using System.Runtime.Versioning;
using System.ComponentModel;

using Melmevo.DataSource;
using Melmevo.Core.Win;
using Melmevo.Charts;
using Melmevo.DataTypes;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Video;
using Melmevo.ScreenCapture.Common;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using VBOXTestSuite.RibbonSupport;
using VBOXTestSuite.Dialogs;
using Melmevo.Licensing;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Melmevo.Core.Updater;
using System.Reflection;

namespace VBOXTestSuite.ScreenCaptureExtension
{
    /// <summary>
    /// View model for the screen capture tab, which records the user's screen to a video file
    /// using the selected quality and frame rate.
    /// </summary>
    internal class ScreenCaptureViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance returned by GetInstance; null until the first call and again after the
        /// static Dispose.
        /// </summary>
        private static ScreenCaptureViewModel instance;

        /// <summary>
        /// Set by OnStopRecording and cleared by OnStartRecording; the monitoring task reads it
        /// from a worker thread to tell a requested stop from an unexpected one.
        /// </summary>
        private bool expectedRecordingToStop = false;

        /// <summary>
        /// Provider that the commands and properties delegate to; GetInstance replaces it when the
        /// host changes, and it may be null, which the CanExecute checks and several getters allow
        /// for.
        /// </summary>
        private ScreenCaptureProviderBase screenCaptureProvider;

        /// <summary>
        /// Window whose screen is recorded; its HostWindowViewModel receives validation messages
        /// and supplies the host version.
        /// </summary>
        private Window parentWindow;

        /// <summary>
        /// Host shutdown action passed to the install dialog; null when the window has no
        /// HostWindowViewModel.
        /// </summary>
        private Action callBackWhenShuttingDownOnInstall;

        /// <summary>
        /// Registration code passed to the usage logger when a recording starts.
        /// </summary>
        public const string SoftwareRegistrationCode = "VBOX Test Suite";

        /// <summary>
        /// Not assigned in this class, yet NotifyOfUnexpectedRecordingEnd focuses it, selects it
        /// and attaches a handler to it, so it has to be set before a recording can end
        /// unexpectedly.
        /// </summary>
        public VideoAreaRibbonTab ribbonTab;

        /// <summary>
        /// Third-party component list built in the constructor and handed unchanged to the
        /// install/update dialog.
        /// </summary>
        private readonly List<DependencyItem> dependencies;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Quality Properties

        /// <summary>
        /// Maps each localized preset label to its quality number; SelectedQuality and
        /// InitialiseQuality look it up in both directions.
        /// </summary>
        public Dictionary<string, int> QualityPresets
        {
            get
            {
                return qualityPresets;
            }
            set
            {
                qualityPresets = value;
                PropertyChanged.Raise(this, "QualityPresets", false);
            }
        }

        /// <summary>
        /// Each preset pairs a localized label with a quality from 1 to 100; the labels become
        /// dictionary keys, so two presets with the same label text would make Dictionary.Add throw
        /// in InitialiseQualityPresets.
        /// </summary>
        private readonly Tuple<string, int> Maximum = new Tuple<string, int>(Properties.Resources.Maximum, 100);

        private readonly Tuple<string, int> VeryHigh = new Tuple<string, int>(Properties.Resources.VeryHigh, 75);

        private readonly Tuple<string, int> High = new Tuple<string, int>(Properties.Resources.High, 50);

        private readonly Tuple<string, int> Medium = new Tuple<string, int>(Properties.Resources.Medium, 25);

        private readonly Tuple<string, int> Low = new Tuple<string, int>(Properties.Resources.Low, 10);

        private readonly Tuple<string, int> VeryLow = new Tuple<string, int>(Properties.Resources.VeryLow, 5);

        private readonly Tuple<string, int> Minimum = new Tuple<string, int>(Properties.Resources.Minimum, 1);

        public Dictionary<string, int> qualityPresets;

        /// <summary>
        /// Filled by InitialiseFps with rates from MAX_FPS down to MIN_FPS, kept as text to match
        /// the text-valued SelectedFrameRate.
        /// </summary>
        public List<string> FrameRatePresets
        {
            get
            {
                return frameRatePresets;
            }
            set
            {
                frameRatePresets = value;
                PropertyChanged.Raise(this, "FrameRatePresets", false);
            }
        }

        /// <summary>
        /// Set only after an unexpected recording end that found a host view model, and cleared by
        /// the next mouse click on the ribbon tab.
        /// </summary>
        public bool IsInErrorState { get; private set; } = false;

        private List<string> frameRatePresets;

        /// <summary>
        /// Bounds into which every frame rate written to the provider is clamped, both when
        /// building the preset list and in SelectedFrameRate.
        /// </summary>
        public const int MAX_FPS = 30;

        public const int MIN_FPS = 6;

        /// <summary>
        /// Step between generated frame rate presets, counted down from MAX_FPS.
        /// </summary>
        private const int fpsInterval = 5;

        /// <summary>
        /// Reported by SelectedFrameRate only when there is no provider.
        /// </summary>
        private const int DEFAULT_FPS = 30;

        private const int MAX_CHARACTERS_IN_PATH_TO_DISPLAY = 40;

        /// <summary>
        /// Cached by InstallOrUpdateButtonLabel on its first read, so the label reflects
        /// IsInstalled as it was at that moment for the life of this instance.
        /// </summary>
        private string installOrUpdateButtonLabel;

        /// <summary>
        /// Returns the single shared view model, creating it on first use; later calls keep its
        /// presets and commands but rebind it to the given provider and window.
        /// </summary>
        public static ScreenCaptureViewModel GetInstance(ScreenCaptureProviderBase screenCaptureProvider, Window parentWindow)
        {
            if (instance == null)
            {
                instance = new ScreenCaptureViewModel(screenCaptureProvider, parentWindow);
            }
            else
            {
                if (!ReferenceEquals(instance.screenCaptureProvider, screenCaptureProvider))
                {
                    // It's a different host. Dispose properly of old service provider instance if appropriate.
                    if (instance.CanStopRecording())
                    {
                        // Only a recording or paused provider is stopped; this also sets
                        // expectedRecordingToStop, which the monitoring task checks before
                        // reporting an unexpected end.
                        instance.OnStopRecording();
                    }
                    instance.screenCaptureProvider = screenCaptureProvider;
                }

                if (!ReferenceEquals(instance.parentWindow, parentWindow))
                {
                    // The host window may be re-instantiated, e.g. after grabbing in split mode & then returning via 'Home' tab -> 'VBOX Test Suite' button.
                    // Therefore, be prepared for 'parentWindow' to change.
                    instance.parentWindow = parentWindow;
                }
            }

            return instance;
        }

        /// <summary>
        /// Only drops the shared reference so the next GetInstance builds a fresh view model; the
        /// provider itself is not stopped or released here.
        /// </summary>
        public static void Dispose()
        {
            instance = null;
        }

        /// <summary>
        /// Presets are built first because InitialiseQuality reads QualityPresets; the shutdown
        /// callback is null when there is no window or its DataContext is not a
        /// HostWindowViewModel.
        /// </summary>
        public ScreenCaptureViewModel(ScreenCaptureProviderBase screenCaptureProvider, Window parentWindow)
        {
            this.screenCaptureProvider = screenCaptureProvider;  //the provider is passed as a constructor argument so the implementation is decoupled from the provider. So this extension will work with any provider implementation

            InitialiseQualityPresets();

            // The plugin has to pass a reference of the host's shut down action to the Install/Update extension dialog, so that the host software can be shut down if user elects to install.
            HostWindowViewModel hostWindowViewModel = parentWindow?.DataContext as HostWindowViewModel;
            this.callBackWhenShuttingDownOnInstall = hostWindowViewModel != null ?
                                                     new Action(hostWindowViewModel.VBTSShuttingDownByForce) :
                                                     null;

            // Without an installed engine, parentWindow stays unset and no frame rate or quality
            // is chosen; a later GetInstance call with a non-null window assigns it, since the
            // stored one is then null.
            if (IsInstalled)
            {
                this.parentWindow = parentWindow;
                InitialiseFps();
                InitialiseQuality();
            }

            dependencies = new List<DependencyItem>
            {
                new DependencyItem("Captura, Screna, ManagedBass, Captura.Webcam (modified)", @"The MIT License",@"https://github.com/aporter-dev/Captura/blob/v8.0.0/licenses/Captura,%20Screna,%20ManagedBass.txt","","Alan Porter"),
                new DependencyItem("CommandLineParser", @"The MIT License", @"https://github.com/commandlineparser/commandline/blob/v2.2.1/License.md","", "Luca Moretti & Contributors"),
                new DependencyItem("CroppingAdorner", @"Code Project Open License (CPOL)",  @"https://www.codeproject.com/info/cpol10.aspx",@"https://www.codeproject.com/Articles/23158/A-Photoshop-like-Cropping-Adorner-for-WPF", "dpwriter"),
                new DependencyItem("FFmpeg", @"GPL Version 3", @"https://www.gnu.org/licenses/gpl-3.0.en.html", @"https://git.ffmpeg.org/gitweb/ffmpeg.git/tree/0a155c57bd8eb92ccaf7f5857dc6ab276d235846", ""),
                new DependencyItem("Inno", @"Inno Setup License", @"http://www.jrsoftware.org/files/is/license.txt", "", @"Peter Hale, Kees Brand"),
                new DependencyItem("MouseKeyHook", @"Product Specific License", @"https://github.com/ipetrov/globalmousekeyhook/blob/v5.4/LICENSE.txt", "", "Igor Petrov"),
                new DependencyItem("ModernUI", @"Microsoft Public License (Ms-PL)", @"https://github.com/firstfloorsoftware/mui/blob/1.0.9/LICENSE.md", "", "First Floor Software"),
                new DependencyItem("MUI.Extended.Toolkit", @"The MIT License", @"https://github.com/tbaker-dev/mui.extended.toolkit/blob/3.3-upgrade/LICENSE", "", "Tom Baker"),
                new DependencyItem("Newtonsoft.Json", @"MIT license", @"https://github.com/hwalsh/Newtonsoft.Json/blob/11.0.2/LICENSE.md", "", "Henry Walsh"),
                new DependencyItem("Ninject", @"Apache License, Version 2.0", @"https://raw.githubusercontent.com/ninject/ninject/3.3.4/LICENSE.txt", "", ""),
                new DependencyItem("Ookii.Dialogs", @"Product Specific License", @"http://www.vendor.example/Updates/SharedExtensions/ScreenCapture/3rdPartyLicenses/OokiiDialogsLicense.txt", "", "Erik Lund"),
                new DependencyItem("SharpAvi", @"The MIT License", @"https://github.com/oivanov/SharpAvi/blob/v2.1.1/LICENSE.md", "", "Oleg Ivanov"),
                new DependencyItem("SharpDX", @"Product Specific License", @"http://sharpdx.org/License.txt", "", "Marc Dubois"),
                new DependencyItem("System.IO.Abstractions", @"MIT license",@"https://github.com/System-IO-Abstractions/System.IO.Abstractions/blob/v2.1.0.234/LICENSE", "", "Neil Forbes")
            };
        }

        /// <summary>
        /// Sets the selected Quality preset from the value stored in the provider.
        /// </summary>
        private void InitialiseQuality()
        {
            // e.g. stored 40 matches no preset, so Medium is selected and the SelectedQuality
            // setter writes 25 back to the provider; stored 50 selects the High label and writes
            // nothing.
            int storedQuality = screenCaptureProvider.Quality;
            if (QualityPresets.ContainsValue(storedQuality))
            {
                // If the stored quality is a preset, set to the corresponding preset.
                SelectedQuality = QualityPresets.First(x => x.Value == storedQuality).Key;
            }
            else
            {
                // Otherwise, fall back to the medium preset.
                SelectedQuality = Medium.Item1.ToString();
            }
        }

        private void InitialiseFps()
        {
            // (30 - 6) / 5 = 4.8 rounds up to 5 intervals; the loop runs i = 0..5 and gives 30,
            // 25, 20, 15, 10, then 6, because 30 - 25 = 5 is raised to MIN_FPS.
            int numberOfIntervals = (int)Math.Ceiling((MAX_FPS - MIN_FPS)/(double)fpsInterval);
            List<string> frameRates = new List<string>(numberOfIntervals);

            for (int i = 0; i <= numberOfIntervals; i++)
            {
                frameRates.Add(Math.Max(MIN_FPS, MAX_FPS - (i * fpsInterval)).ToString());
            }

            FrameRatePresets = frameRates;

            // Clamps the provider's stored rate, e.g. 3 becomes 6 and 60 becomes 30; the setter
            // then writes the clamped value back when it differs.
            int selectedFrameRate = Math.Min(MAX_FPS, Math.Max(MIN_FPS, screenCaptureProvider.FramesPerSecond));
            SelectedFrameRate = selectedFrameRate.ToString();
        }

        /// <summary>
        /// Initialise the dictionary of quality presets.
        /// </summary>
        private void InitialiseQualityPresets()
        {
            // Builds a new dictionary and assigns it through the property so bound controls are
            // notified.
            Dictionary<string, int> presets = new Dictionary<string, int>(9);
            presets.Add(Maximum.Item1, Maximum.Item2);
            presets.Add(VeryHigh.Item1, VeryHigh.Item2);
            presets.Add(High.Item1, High.Item2);
            presets.Add(Medium.Item1, Medium.Item2);
            presets.Add(Low.Item1, Low.Item2);
            presets.Add(VeryLow.Item1, VeryLow.Item2);
            presets.Add(Minimum.Item1, Minimum.Item2);

            QualityPresets = presets;
        }

        /// <summary>
        /// Reads straight from the provider, falling back to Medium's 25 when there is none; the
        /// setter clamps into 1..100 before writing to the provider, e.g. 0 becomes 1 and 150
        /// becomes 100.
        /// </summary>
        public int Quality
        {
            get
            {
                if(screenCaptureProvider != null)
                {
                    return screenCaptureProvider.Quality;
                }
                else
                {
                    return Medium.Item2;
                }

            }

            set
            {
                screenCaptureProvider.Quality = Math.Min(100, Math.Max(1, value));
                PropertyChanged.Raise(this, "Quality", false);
            }
        }

        /// <summary>
        /// Gets the quality key from the quality for the combobox.
        /// If the stored quality value does not match any of the presets,
        /// then the key of "error" will be used to represent the invalid quality.
        /// </summary>
        public string SelectedQuality
        {
            // Reverse lookup of the current quality: 50 gives the High label, while a value set
            // outside the presets, e.g. 40, gives "error", which matches no key, so the setter
            // ignores it if it is bound back.
            get
            {
                int cachedQuality = Quality;
                if (QualityPresets.ContainsValue(cachedQuality))
                {
                    return QualityPresets.First(x => x.Value == cachedQuality).Key;
                }
                else
                {
                    return "error";
                }
            }

            set
            {
                // Null or unknown labels are ignored, and a label whose quality already equals
                // Quality writes nothing and raises no change.
                if (value != null && QualityPresets.ContainsKey(value))
                {
                    int quality = QualityPresets[value];
                    if(quality != Quality)
                    {
                        Quality = quality;
                        PropertyChanged.Raise(this, "SelectedQuality", false);
                    }
                }
            }
        }

        /// <summary>
        /// Computed from provider state rather than stored, so the UI learns of changes only
        /// through the notifications raised when the start command's CanExecute changes.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return screenCaptureProvider != null &&
                       screenCaptureProvider.CurrentState == ScreenRecorderState.Paused;
            }
        }

        /// <summary>
        /// True only when a provider exists and reports an engine; a null provider yields false.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                return (screenCaptureProvider?.HasEngine == true);
            }
        }

        public string InstallOrUpdateButtonLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(installOrUpdateButtonLabel))
                {
                    return installOrUpdateButtonLabel;
                }

                return installOrUpdateButtonLabel =
                    (!IsInstalled
                        ? Properties.Resources.DownloadAndInstall
                        : Properties.Resources.CheckForUpdates);
            }
        }

        /// <summary>
        /// True whenever recording cannot start: any provider state other than Stopped, and also
        /// the case of no provider.
        /// </summary>
        public bool RecordingStarted
        {
            get
            {
                return !StartRecordingCommand.CanExecute(null);
            }
        }

        public string SelectedFrameRate
        {
            get
            {
                // With no provider, the default of 30 is shown.
                int selectedFrameRate = (screenCaptureProvider != null ? screenCaptureProvider.FramesPerSecond:DEFAULT_FPS);
                return selectedFrameRate.ToString();
            }

            set
            {
                // Compares against the provider's current rate as text, then parses and clamps,
                // e.g. "45" is stored as 30; non-numeric text makes int.Parse throw
                // FormatException.
                if (value != null && value != SelectedFrameRate)
                {
                    screenCaptureProvider.FramesPerSecond = Math.Min(MAX_FPS, Math.Max(MIN_FPS, int.Parse(value)));
                    PropertyChanged.Raise(this, "SelectedFrameRate", false);
                }
            }
        }

        public string FileOutputPath
        {
            get
            {
                // Resolves the folder in order: the provider's path if it exists, then the user's
                // Videos folder, then the personal documents folder, then the process's current
                // directory; an exception or a blank result at each step moves on to the next.
                bool haveEncouneredError = false;

                string path = screenCaptureProvider?.FileOutputPath;

                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                {
                    // Try to get default video folder.
                    try
                    {
                        path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                        haveEncouneredError = false;
                    }
                    catch
                    {
                        haveEncouneredError = true;
                    }

                    // Try to get personal documents folder.
                    if (haveEncouneredError || String.IsNullOrWhiteSpace(path))
                    {
                        try
                        {
                            path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            haveEncouneredError = false;
                        }
                        catch
                        {
                            haveEncouneredError = true;
                        }
                    }

                    // As a last resort, use the current directory.
                    if (haveEncouneredError || String.IsNullOrWhiteSpace(path))
                    {
                        path = Directory.GetCurrentDirectory();
                    }

                    // The fallback is written back to the provider, so this getter has a side
                    // effect, and later reads use that folder directly while it exists.
                    if (screenCaptureProvider != null)
                    {
                        screenCaptureProvider.FileOutputPath = path;
                    }
                }
                return path;
            }

            // Unlike the selection setters, this raises no change notification;
            // OnSelectOuputFolder raises it itself.
            private set
            {
                screenCaptureProvider.FileOutputPath = value;
            }
        }

        private MelmevoCommand selectOutputFolderCommand;

        /// <summary>
        /// Returns a command for selecting the output folder.
        /// </summary>
        public MelmevoCommand SelectOutputFolderCommand
        {
            get
            {
                if (selectOutputFolderCommand == null)
                {
                    // Passes the execute method in OnSelectOuputFolder() and the clause
                    // bool value to determine if the command can execute CanSelectOutputFolder(), to a new command.
                    selectOutputFolderCommand = new MelmevoCommand(param => OnSelectOuputFolder(), param => CanSelectOutputFolder());
                }
                return selectOutputFolderCommand;
            }
        }

        /// <summary>
        /// Folder choice is allowed only while the provider is stopped, so this command cannot
        /// change the output path mid-recording.
        /// </summary>
        private bool CanSelectOutputFolder()
        {
            return screenCaptureProvider != null && screenCaptureProvider.CurrentState == ScreenRecorderState.Stopped;
        }

        /// <summary>
        /// Starts the dialog at the current folder, which may trigger the fallback search; a
        /// cancelled dialog or a path that does not exist leaves the setting untouched.
        /// </summary>
        public void OnSelectOuputFolder()
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.InitialDirectory = FileOutputPath;
            bool? result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                string path = dlg.FileName;
                if (Directory.Exists(path))
                {
                    FileOutputPath = dlg.FileName;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileOutputPath"));
                }
            }
        }

        private MelmevoCommand openOutputFolderCommand;

        /// <summary>
        /// Returns a command for opening the output folder.
        /// </summary>
        public MelmevoCommand OpenOutputFolderCommand
        {
            get
            {
                if (openOutputFolderCommand == null)
                {
                    // Returns a command to open the OutputFolder
                    openOutputFolderCommand = new MelmevoCommand(param => OnOpenOutputFolder(), param => CanOpenOutputFolder());
                }
                return openOutputFolderCommand;
            }
        }

        /// <summary>
        /// Hands the folder path to Process.Start so the shell opens it; the command enables this
        /// only when the folder exists.
        /// </summary>
        private void OnOpenOutputFolder()
        {
            System.Diagnostics.Process.Start(FileOutputPath);
        }

        private bool CanOpenOutputFolder()
        {
            // Reading FileOutputPath here can itself write a fallback folder into the provider
            // each time this check runs.
            return screenCaptureProvider != null && Directory.Exists(FileOutputPath);
        }

        private MelmevoCommand startRecordingCommand;

        /// <summary>
        /// Returns a command for starting a recording.
        /// </summary>
        public MelmevoCommand StartRecordingCommand
        {
            get
            {
                if (startRecordingCommand == null)
                {
                    // Passes the execute method in OnStartRecording() and the clause
                    // bool value to determine if the command can execute CanStartRecording(), to a new command.
                    startRecordingCommand = new MelmevoCommand(param => OnStartRecording(), param => CanStartRecording());
                    // RecordingStarted and IsPaused derive from provider state, so they are
                    // re-announced whenever the start command reports that its CanExecute changed.
                    startRecordingCommand.CanExecuteChanged += (sender, args) =>
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RecordingStarted"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPaused"));
                    };
                }
                return startRecordingCommand;
            }
        }

        /// <summary>
        /// Recording can start only from Stopped; a provider in Failed must leave that state first.
        /// </summary>
        private bool CanStartRecording()
        {
            return screenCaptureProvider != null && screenCaptureProvider.CurrentState == ScreenRecorderState.Stopped;
        }

        private void OnStartRecording()
        {
            // Cleared before starting, so a stop requested during an earlier recording does not
            // hide an unexpected end of this one.
            expectedRecordingToStop = false;

            LogRecordingStarted();

            // Records the monitor that holds the host window, at that screen's full pixel bounds;
            // this needs parentWindow to have been assigned.
            System.Windows.Forms.Screen targetScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this.parentWindow).Handle);
            screenCaptureProvider.TargetScreen = targetScreen;
            screenCaptureProvider.CaptureResolution = new ValueTuple<int, int>(targetScreen.Bounds.Width, targetScreen.Bounds.Height);
            this.screenCaptureProvider.StartRecording(string.Empty);

            // The monitor runs on a worker thread after StartRecording returns and polls the
            // provider, so the UI thread never blocks waiting for the recording to end.
            Task.Factory.StartNew(() =>
            {
                MonitorRecordingStateAndNotifyOnUnexpectedEnd();
            });
        }

        /// <summary>
        /// Two polling phases, each checking once a second: wait until the provider reaches
        /// Recording, Paused or Failed, or a stop is requested, then wait while it stays Recording
        /// or Paused. For example, a provider that goes straight to Failed leaves the first loop,
        /// skips the second and is reported as an unexpected end.
        /// </summary>
        private void MonitorRecordingStateAndNotifyOnUnexpectedEnd()
        {
            // Wait for recording to start.
            while (!expectedRecordingToStop && screenCaptureProvider.CurrentState != ScreenRecorderState.Recording && screenCaptureProvider.CurrentState != ScreenRecorderState.Paused && screenCaptureProvider.CurrentState != ScreenRecorderState.Failed)
            {
                Thread.Sleep(1000);
            }

            // While recording, check to see if recording has stopped.
            while (screenCaptureProvider.CurrentState == ScreenRecorderState.Recording || screenCaptureProvider.CurrentState == ScreenRecorderState.Paused)
            {
                Thread.Sleep(1000);
            }

            if (!expectedRecordingToStop)
            {
                // Both calls go through the dispatcher because they touch WPF elements and command
                // state owned by the UI thread.
                Helper.ApplicationCurrentDispatcher.Invoke(() => NotifyOfUnexpectedRecordingEnd());

                Helper.ApplicationCurrentDispatcher.Invoke(() => CommandManager.InvalidateRequerySuggested()); // Forces IsEnabled states of WPF UI to update post-execute
            }
        }

        /// <summary>
        /// Runs on the UI thread; it focuses and selects the tab and posts the message on the host,
        /// and the attached handler undoes the error state on the next click.
        /// </summary>
        private void NotifyOfUnexpectedRecordingEnd()
        {
            // Navigate to screen capture ribbon tab.
            ribbonTab.Focus();

            /* Add mouse handler to remove error message on focus change from Screen Capture. */
            ErrorNotificationDismissalHandler = new MouseButtonEventHandler(MouseButtonEventHandler);
            // handledEventsToo is true, so a click anywhere in the tab dismisses the message even
            // when a child control has already handled the MouseDown.
            ribbonTab.AddHandler(UIElement.MouseDownEvent, ErrorNotificationDismissalHandler, true);

            /* Show unexpected file end warning. */
            HostWindowViewModel hostWindowViewModel = parentWindow?.DataContext as HostWindowViewModel;
            if (hostWindowViewModel != null)
            {
                // When no host view model is found, the tab is still selected, but no message is
                // shown and the error state stays off.
                IsInErrorState = true;

                hostWindowViewModel.ValidationMessages.Add(new ValidationMessage(Properties.Resources.ScreenCaptureEndedUnexpectedly, true, null, ""));

                PropertyChanged.Raise(this, "IsInErrorState", false);
            }

            ribbonTab.IsSelected = true;
        }

        /// <summary>
        /// Kept in a field so the handler can later remove the same delegate instance it was added
        /// with.
        /// </summary>
        private MouseButtonEventHandler ErrorNotificationDismissalHandler;

        /// <summary>
        /// Upon a mouse click, dismiss the notification.
        /// </summary>
        private void MouseButtonEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Removing itself makes the dismissal one-shot; it also clears the host's whole
            // validation message list, not only the entry added for the failed recording.
            ribbonTab.RemoveHandler(UIElement.MouseDownEvent, ErrorNotificationDismissalHandler);

            IsInErrorState = false;

            HostWindowViewModel hostWindowViewModel = parentWindow?.DataContext as HostWindowViewModel;
            if (hostWindowViewModel != null)
            {
                hostWindowViewModel.ValidationMessages?.Clear();
            }

            PropertyChanged.Raise(this, "IsInErrorState", false);
        }

        /// <summary>
        /// Re-announces both selections so bound controls reread values held by the provider, which
        /// this class does not track itself.
        /// </summary>
        internal void ForceUIRequeryOfSelectedFrameRateAndSelectedQuality()
        {
            /* UI is not aware of 'screenCaptureProvider.FramesPerSecond' and is only updated via 'OnStartRecording()' which does not occur if there is an unexpected end to recording. */
            PropertyChanged.Raise(this, "SelectedFrameRate", false);
            PropertyChanged.Raise(this, "SelectedQuality", false);
        }

        private MelmevoCommand stopRecordingCommand;

        /// <summary>
        /// Returns a command for stopping a recording.
        /// </summary>
        public MelmevoCommand StopRecordingCommand
        {
            get
            {
                return stopRecordingCommand ??
                       (stopRecordingCommand = new MelmevoCommand(param => OnStopRecording(), param => CanStopRecording()));
            }
        }

        /// <summary>
        /// Stop is enabled for both a running and a paused recording.
        /// </summary>
        private bool CanStopRecording()
        {
            return screenCaptureProvider != null &&
                   (screenCaptureProvider.CurrentState == ScreenRecorderState.Paused ||
                    screenCaptureProvider.CurrentState == ScreenRecorderState.Recording);
        }

        private void OnStopRecording()
        {
            // Set before calling the provider, so the monitoring task already sees the stop as
            // expected whenever its next poll observes the state change.
            expectedRecordingToStop = true;

            this.screenCaptureProvider.StopRecording();
        }

        private MelmevoCommand pauseResumeRecordingCommand;

        /// <summary>
        /// Returns a command for pausing or resuming a recording.
        /// </summary>
        public MelmevoCommand PauseResumeRecordingCommand
        {
            get
            {
                return pauseResumeRecordingCommand ??
                       (pauseResumeRecordingCommand =
                        new MelmevoCommand(
                            param => OnPauseResumeRecording(),
                            param => CanPauseResumeRecording()));
            }
        }

        private bool CanPauseResumeRecording()
        {
            return screenCaptureProvider != null &&
                   (screenCaptureProvider.CurrentState == ScreenRecorderState.Paused ||
                    screenCaptureProvider.CurrentState == ScreenRecorderState.Recording);
        }

        /// <summary>
        /// Toggles on the current state; any state other than Recording or Paused is ignored, and
        /// CanPauseResumeRecording already excludes those.
        /// </summary>
        private void OnPauseResumeRecording()
        {
            switch (screenCaptureProvider.CurrentState)
            {
                case ScreenRecorderState.Recording:
                    OnPauseRecording();

                    break;

                case ScreenRecorderState.Paused:
                    OnResumeRecording();

                    break;
            }
        }

        private void OnPauseRecording()
        {
            this.screenCaptureProvider.PauseRecording();
        }

        private void OnResumeRecording()
        {
            this.screenCaptureProvider.ResumeRecording();
        }

        private MelmevoCommand installOrUpdateCommand;

        /// <summary>
        /// Returns a command for a 'Download/Install' or 'Update' of the capture engine.
        /// </summary>
        public MelmevoCommand InstallOrUpdateCommand
        {
            get
            {
                return installOrUpdateCommand ??
                       (installOrUpdateCommand =
                        new MelmevoCommand(
                            param => OnInstallOrUpdate(),
                            param => CanInstallOrUpdate()));
            }
        }

        /// <summary>
        /// Allowed with no provider at all, or when nothing is recording, including after a
        /// failure.
        /// </summary>
        private bool CanInstallOrUpdate()
        {
            return screenCaptureProvider == null ||
                   screenCaptureProvider.CurrentState == ScreenRecorderState.Stopped ||
                   screenCaptureProvider.CurrentState == ScreenRecorderState.Failed;
        }

        /// <summary>
        /// Opens the install/update dialog with the dependency list, the provider's assembly when
        /// there is a provider (otherwise null), and the host's shutdown callback, which may be
        /// null.
        /// </summary>
        private void OnInstallOrUpdate()
        {
            DialogService.MyInstance.ShowDialog(this,
                     new ExtensionInstallationDialogViewModel("Screen Capture",
                        Properties.Resources.ScreenCaptureInstallPreamble,
                        dependencies,
                        string.Empty,
                        CheckForUpdates.Product.ImportablePlugin,
                        screenCaptureProvider != null ? Assembly.GetAssembly(screenCaptureProvider.GetType()) : null,
                        callBackWhenShuttingDownOnInstall));
        }

        #endregion  // Quality Properties

        #region Software Usage Logging Components

        private string hostVersion = null;

        /// <summary>
        /// Cached after the first lookup; with no host view model the value becomes "err", and
        /// since that is not blank it stays cached even if a host appears later.
        /// </summary>
        public string HostVersion
        {
            get
            {
                // Return quickly if set.
                if (!string.IsNullOrWhiteSpace(hostVersion))
                {
                    return hostVersion;
                }

                HostWindowViewModel hostWindowViewModel = this.parentWindow?.DataContext as HostWindowViewModel;
                hostVersion = hostWindowViewModel == null ? "err" : hostWindowViewModel.Version;
                return hostVersion;
            }
        }

        private string assemblyNameWithoutNamespace = null;

        /// <summary>
        /// Last namespace segment of the provider type, e.g. "A.B.C" gives "C"; a namespace with no
        /// dot gives LastIndexOf -1, so Substring(0) returns it whole.
        /// </summary>
        private string AssemblyNameWithoutNamespace
        {
            get
            {
                if (string.IsNullOrWhiteSpace(assemblyNameWithoutNamespace))
                {
                    // Take the last segment of the provider's namespace.
                    // Assumption: assembly is named as per the namespace.
                    assemblyNameWithoutNamespace = screenCaptureProvider.GetType().Namespace.Substring(screenCaptureProvider.GetType().Namespace.LastIndexOf('.') + 1);
                }
                return assemblyNameWithoutNamespace;
            }
        }

        private System.Version assemblyVersion = null;

        /// <summary>
        /// Built from the provider assembly file's product version with each "*" replaced by "0",
        /// e.g. "2.1.*" becomes 2.1.0; it raises a change only once, on the first read, and the
        /// usage log pairs it with HostVersion as "2.1.0 / err" when no host is found.
        /// </summary>
        public System.Version AssemblyVersion
        {
            get
            {
                if (assemblyVersion == null)
                {
                    Assembly assemblyOfProviderImplementation = screenCaptureProvider.GetType().Assembly;
                    assemblyVersion = new System.Version(FileVersionInfo.GetVersionInfo(assemblyOfProviderImplementation.Location).ProductVersion.Replace("*", "0"));
                    PropertyChanged.Raise(this, "AssemblyVersion", false);
                }
                return assemblyVersion;
            }
        }

        /// <summary>
        /// Logs that screen capture recording has been started, including the provider name and version and the host version.
        /// </summary>
        private void LogRecordingStarted()
        {
            // Log that screen capture recording has been started.
            SoftwareUsageLogger.Instance.Log(SoftwareRegistrationCode,
                    AssemblyNameWithoutNamespace,
                    AssemblyVersion?.ToString() + " / " + HostVersion);
        }
        #endregion  // Software Usage Logging Components
    }
}
