/*
 * Code-behind for a setup editor view that moves between setup pages in response to messenger
 * messages and pushes pending module settings when the user leaves certain pages. The module comes
 * from the ModuleSetup data context and is stored in the static VBox property, which the static
 * helpers share. The static currentPage field is also shared by every View instance. Page requests
 * arrive as strings, PageDefinitions or PageIds, and OnDisplayPageChanged maps each one to a
 * PageId. The CurrentPage setter then sets the preview mode, writes robot or CAN hub settings for
 * the page being left, and announces the new page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Melmevo.Utilities;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Microsoft.Win32;
using System.IO;
using Path = System.IO.Path;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
using System.Windows.Documents;
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Media;

namespace Melmevo.SetupUI.VBOX3iv2
{
    [CanResizeHostApplication(true, 1100, 825)]
    [MelmevoModuleUI(UnitType = new short[] { 15457, 15458, 15459, 15460, 15461 })]
    public partial class View : GenericEditControl, INotifyPropertyChanged
    {

        // Replaced on every DataContextChanged. It is null when the new data context is not a
        // ModuleSetup, so every static helper checks it or casts it before use.
        internal static IMelmevoModule VBox { get; private set; } = null;

        // Still holds the page being left while the CurrentPage setter runs, because it is only
        // overwritten at the end of that setter.
        private static PageId currentPage;
        // Passed to UpdateModeSettings when leaving the local coordinates sub-page. It is reset to
        // false on any page change made from a calibration-capable page.
        internal static bool LocalDatumSurveyRequired { get; set; } = false;

        // Raised with a null sender, after currentPage already holds the new value.
        public static event EventHandler CurrentPageChanged;

        // Defaults to true until OnLoaded binds it to the data context.
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty =
            DependencyProperty.Register("HasEverBeenConnectedToModule", typeof(bool), typeof(View),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty DisconnectCommandProperty =
            DependencyProperty.Register("DiscnnectCommand", typeof(ICommand), typeof(View),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));


        // Acts only when a module is present, is not writing to the unit, implements IAdasV2 and
        // its IAdas settings report HasChanged. In that case, mode None writes nothing and reports
        // settingsError. Any other mode starts the write on a background task and returns
        // adasChanged = true before the write finishes. Both out values are assigned on every
        // path.
        internal static void CheckForAdasChanges(out bool adasChanged, out bool settingsError)
        {
            IAdasV2 adasV2 = null;
            settingsError = false;

            if (VBox != null && !VBox.IsWritingToUnit && (adasV2 = VBox as IAdasV2) != null && (adasV2 as IAdas).Adas.HasChanged)
            {
                if (adasV2.AdasV2Mode == AdasV2Mode.None)
                {
                    adasChanged = false;
                    settingsError = true;
                }
                else
                {
                    adasChanged = true;
                    Task.Factory.StartNew(() =>
                    {
                        adasV2.WriteSettingsToUnit(true, null);
                    });
                }
            }
            else
            {
                adasChanged = false;
            }
        }

        // Writes on the calling thread; the CurrentPage setter calls this from a Task so the write
        // stays off the UI thread.
        internal static void CheckForCanHubChanges()
        {
            ICanHubV2 canHubV2;

            if (VBox != null && (canHubV2 = VBox as ICanHubV2) != null && canHubV2.IsWriteCanHubSettingsToVboxRequired)
            {
                canHubV2.WriteSettingsToUnit();
            }
        }

        // The Action<DialogResult> handler is registered with the token "IsImuIntegrationEnabled",
        // so only messages sent with that token reach it. The other handlers match on message type
        // alone.
        public View()
        {
            InitializeComponent();
            Messenger.Default.Register<RcfLoadedParam>(this,
                                                                  param => DisplayPage(GeneralPage));

            Messenger.Default.Register<string>(this, DisplayPage);

            Messenger.Default.Register<PageDefinition>(this,
                                                                  OnDisplayPageChanged);

            Messenger.Default.Register<PageId>(this, OnSubPageIdChanged);

            Messenger.Default.Register<(PageId, bool)>(this, OnPageEnableChanged);

            Messenger.Default.Register<Messages>(this,
                                                                   OnMessageReceived);

            Messenger.Default.Register<Action<System.Windows.Forms.DialogResult>>(this, "IsImuIntegrationEnabled", OnMessageReceived);

            Messenger.Default.Register<ShowUserPromptMessage>(this,
                                                   OnShowUserPrompt);

            DataContextChanged += View_DataContextChanged;
        }

        // The pass-by-noise check runs only when the module implements both IVBoxApi and
        // IPassByNoiseVersionCheckRequired, and it receives the module list from IVBoxApi.
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
            var moduleSetup = e.NewValue as ModuleSetup;
            VBox = moduleSetup?.Module;
            if (VBox is IVBoxApi vboxApi && VBox is IPassByNoiseVersionCheckRequired passByNoiseVersionCheck)
            {
                passByNoiseVersionCheck.CheckForPassByNoiseModules(vboxApi.Modules);
            }

        }

        // Unregisters the same message types the constructor registered, keyed to this instance.
        ~View()
        {
            Messenger.Default.Unregister<RcfLoadedParam>(this,
                                                                  param => DisplayPage(GeneralPage));

            Messenger.Default.Unregister<string>(this, DisplayPage);

            Messenger.Default.Unregister<PageDefinition>(this,
                                                                  OnDisplayPageChanged);

            Messenger.Default.Unregister<PageId>(this, OnSubPageIdChanged);

            Messenger.Default.Unregister<(PageId, bool)>(this, OnPageEnableChanged);

            Messenger.Default.Unregister<Messages>(this,
                                                                   OnMessageReceived);

            Messenger.Default.Unregister<ShowUserPromptMessage>(this,
                                                                OnShowUserPrompt);
        }


        [Description("True if we have ever made a successful connection with a Module")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get => (bool)GetValue(HasEverBeenConnectedToModuleProperty);
            set => SetValue(HasEverBeenConnectedToModuleProperty, value);
        }

        [Description("Disconnect from module command")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICommand DisconnectCommand
        {
            get => (ICommand)GetValue(DisconnectCommandProperty);
            set => SetValue(DisconnectCommandProperty, value);
        }
        
        
        // Bit set of enabled pages, changed by OnPageEnableChanged. Change notification fires only
        // when the value actually differs.
        public PageId PagesEnabled
        {
            get => pagesEnabled;
            private set
            {
                if (pagesEnabled != value)
                {
                    pagesEnabled = value;
                    RaisePropertyChanged();
                }
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        // Starts as int.MaxValue, so every bit below the sign bit is set before any enable or
        // disable message arrives.
        private PageId pagesEnabled = (PageId)int.MaxValue;

        // The first space-separated word picks the page, and any second word is an argument. For
        // example, "advancedrobot" shows AdvancedPage and then sends "robot", because Substring
        // drops the 8 characters of "advanced". Strings sent from here also reach this view's own
        // string handler, so they re-enter DisplayPage and match no case. Words matching no case
        // do nothing.
        private void DisplayPage(string data)
        {
            var pageSplit = data.Split(' ');
            switch (pageSplit[0])
            {
                case "adas":
                    DisplayPage(AdasPage);
                    return;
                case "gps":
                    {
                        DisplayPage(GpsPage);
                        Messenger.Default.Send("engineeringdiagnostics");
                        return;
                    }
                case "general":
                    DisplayPage(GeneralPage);
                    return;

                case "advancedlocalcoordinates":
                case "advancedrobot":
                case "advancedwheelspeeds":
                    {
                        DisplayPage(AdvancedPage);
                        Messenger.Default.Send(data.Substring("advanced".Length));
                        return;
                    }
                case nameof(ChannelsControl):
                    // Applies only when the argument parses as Cx or Cy and the module exposes
                    // IVBoxApi. If several modules match the port, the last one in the list sets
                    // SelectedExpander.
                    if(pageSplit.Length > 1 && Enum.TryParse(pageSplit[1], out CanPortType portType) && (portType == CanPortType.Cx || portType == CanPortType.Cy) && VBox as IVBoxApi is IVBoxApi vboxApi)
                    {
                        vboxApi.Modules.ForEach(m =>
                        {
                            if (IsModuleOnPort(m, portType))
                                ChannelsControl.SelectedExpander = (m.VbbId, (int)m.SerialNumber);
                        });
                    }
                        DisplayPage(ChannelsPage);
                    return;
                case nameof(CanControl):
                    // Forwards the argument as its own string message. Without a second word,
                    // nothing is sent and no page changes.
                    if (pageSplit.Length > 1)
                        Messenger.Default.Send(pageSplit[1]);
                    break;
            }
        }

        // Clears any preview before the page change. It also keeps the previous page so the ADAS
        // check can tell whether ADAS is being left.
        private void OnDisplayPageChanged(PageDefinition page)
        {
            SetPreviewModule(default(RecordId), ApiPreviewMode.None);

            var currentPageChanged = currentPage;
            // Each assignment runs the CurrentPage setter's leaving logic. An unmatched page only
            // shows a message and leaves CurrentPage unchanged.
            if (page == GeneralPage)
                CurrentPage = PageId.General;
            else if (page == ChannelsPage)
                CurrentPage = PageId.Channels;
            else if (page == LoggingPage)
                CurrentPage = PageId.Logging;
            else if (page == GpsPage)
                CurrentPage = PageId.Gps;
            else if (page == DualAntennaPage)
                CurrentPage = PageId.DualAntenna;
            else if (page == ImuPage)
                CurrentPage = PageId.Imu;
            else if (page == AdasPage)
                CurrentPage = PageId.Adas;
            else if (page == CanPage)
                CurrentPage = PageId.Can;
            else if (page == AdvancedPage)
                CurrentPage = PageId.Advanced;
            else if (page == Dsp03Page)
                CurrentPage = PageId.Dsp03;
            else
                System.Windows.MessageBox.Show("OnDisplayPageChanged unhandled page ID: " + page.Id + "  Name : " + page.Name);

            // The message box is shown on a background thread so it blocks that thread rather than
            // the UI. Afterwards, Dispatcher.Invoke sends the user back to the ADAS page on the UI
            // thread.
            if (currentPageChanged == PageId.Adas && CurrentPage != PageId.Adas)
            {
                CheckForAdasChanges(out var adasChanged, out var settingsError);
                if (settingsError)
                {
                    Task.Factory.StartNew(() =>
                    {
                        System.Windows.MessageBox.Show(BaseModulesResources.AdasSettingsError, SetupUI.VBOX3iv2.Properties.Resources.Information, System.Windows.MessageBoxButton.OK);
                        Dispatcher.Invoke(() =>
                                          {
                                              DisplayPage("adas");
                                          });
                    });
                }
            }

            var moduleSetup = DataContext as ModuleSetup;
            // The IMU and Advanced pages use the wheel-speed vehicle database, and every other
            // page uses the vehicle's own database. This only applies when the module implements
            // both interfaces.
            if (moduleSetup?.Module is IVehicleDataBase vehicleBase && moduleSetup.Module is IWheelSpeedInput wheelSpeedInput)
            {
                vehicleBase.VehicleEcuDataBaseInUse = page == ImuPage || page == AdvancedPage
                                                          ? wheelSpeedInput.WheelSpeedVehicleDataBase
                                                          : vehicleBase.VehicleDataBase;
            }

            // This view also receives the broadcast through OnSubPageIdChanged. That sets the same
            // value, which the setter ignores as unchanged.
            Messenger.Default.Send(CurrentPage);
        }

        private void OnMessageReceived(Messages message)
        {
            // Re-broadcasts the current page so that listeners refresh the calibration date. Other
            // message values are ignored.
            if (message == Messages.UpdateCalDateProperty)
            {
                Messenger.Default.Send(CurrentPage);
            }
        }

        // The reply defaults to OK and becomes Abort only when the IMU is in use and the user
        // answers No. Dispatcher.Invoke is synchronous, so the result is final before reply runs
        // on the sender's thread.
        private void OnMessageReceived(Action<DialogResult> reply)
        {
            DialogResult result = System.Windows.Forms.DialogResult.OK;
            Dispatcher.Invoke(() =>
            {
                if (DataContext is ModuleSetup moduleSetup && (moduleSetup.Module as IKalmanFilter)?.KalmanFilter?.IsImuInUse == true)
                {
                    if (System.Windows.MessageBox.Show(Properties.AdasResources.WarningImuIntegrationIsEnabled +
                                                    Environment.NewLine + Environment.NewLine +
                                                    BaseModulesResources.DoYouWantToContinue,
                                                    BaseModulesResources.Warning,
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Exclamation) ==
                        MessageBoxResult.No)
                        result = System.Windows.Forms.DialogResult.Abort;
                }                
            });
            reply?.Invoke(result);
        }

        private void OnShowUserPrompt(ShowUserPromptMessage message)
        {
            // Builds and shows the prompt on the UI thread. The callback, if any, also runs there,
            // with the converted result.
            Dispatcher.Invoke(new Action(() =>
            {
                UserPromptControl upc = new UserPromptControl()
                {
                    Header = message.Title,
                    Content = message.Content,
                    StandardButtons = ConvertUserPromptButtonsToQuaneniaUserButtons(message.Buttons),
                    StandardStatusImage = ConvertUserPromptImageToQuaneniaUserImage(message.Image),
                };
                
                // The hyperlink footer is added only when a URI string is given. Item2 holds the
                // link text, then the text before the link, then the text after it. Each
                // surrounding text gets a space on the side next to the link.
                if (!string.IsNullOrWhiteSpace(message.Hyperlink.Item1))
                {
                    var hyperlink = new Hyperlink(new Run(message.Hyperlink.Item2.Item1))
                                    {
                                        NavigateUri = new Uri(message.Hyperlink.Item1)
                                    };
                    hyperlink.Click += Hyperlink_Click;
                    upc.FooterImageSource = ImageProvider.Default.GetImageSource("SharedImageSourceKeys.Question");
                    upc.Footer = new TextBlock()
                                 {
                                     Inlines = {
                                                    new Run(PadWithSpaces(message.Hyperlink.Item2.Item2, false, true) ?? string.Empty),
                                                    hyperlink, 
                                                    new Run(PadWithSpaces(message.Hyperlink.Item2.Item3, true, false) ?? string.Empty)}
                                 };
                }
                var result = ConvertQuaneniaUserResultToUserPromptResult(ShowDialog(upc, "VBOX Setup"));
                if (message.Callback != null)
                {
                    message.Callback(result);
                }
            }));
        }

        // NaN means the width was never set, so the prompt gets a fixed 500 width instead of
        // sizing to its content.
        private UserPromptStandardResult ShowDialog(UserPromptControl userPromptControl, string title, Action<UserPromptWindow> initializeAction = null)
        {
            if (double.IsNaN(userPromptControl.Width))
            {
                userPromptControl.Width = 500;
            }

            Window owner = null;
                
            return UserPromptWindow.ShowDialog(userPromptControl, title, owner, initializeAction);
        }

        // Opens the link's absolute URI through the shell, and marks the event handled so it goes
        // no further.
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
            }
            e.Handled = true;
        }
        #region Setup Page Enabling


        // Lets other parts set a sub-page such as Robot directly, which runs the same setter logic
        // as a main page change.
        private void OnSubPageIdChanged(PageId id) => CurrentPage = id;

        // Sets or clears the given bits. For example, disabling a page ANDs PagesEnabled with the
        // complement of its bit and leaves the other bits as they are.
        private void OnPageEnableChanged((PageId id, bool enable) obj)
        {
            if (obj.enable)
                PagesEnabled |= obj.id;
            else
                PagesEnabled &= ~obj.id;
        }

        #endregion

        #region Current Page


        // All checks in the setter see the page being left, because currentPage is assigned last.
        public static PageId CurrentPage
        {
            get => currentPage;
            private set
            {
                if (currentPage != value)
                {
                    // True when the page being left is Advanced or one of its sub-pages. Entering
                    // Robot or AdvancedLocalCoordinates then sets the local position module to
                    // write-calibration preview, and any other target clears the preview.
                    if (IsCalibrationCapable())
                    {
                        if (value == PageId.Robot)
                        {
                            SetPreviewModule((VBox as IVBoxApi).LocalPositionId, ApiPreviewMode.WriteCalibration);
                        }
                        else if (value == PageId.AdvancedLocalCoordinates)
                        {
                            SetPreviewModule((VBox as IVBoxApi).LocalPositionId, ApiPreviewMode.WriteCalibration);
                        }
                        else
                        {
                            SetPreviewModule(default(RecordId), ApiPreviewMode.None);
                        }

                        // Robot settings are pushed only when leaving the local coordinates
                        // sub-page with changes. If the update fails and the user chooses not to
                        // continue, "advancedrobot" is posted to the UI dispatcher, so the redirect to
                        // the robot sub-page is not handled inside this setter.
                        if (currentPage == PageId.AdvancedLocalCoordinates && VBox is IRobotSetup robotSetupModule && robotSetupModule.HasChanged)
                        {
                            if (!robotSetupModule.UpdateModeSettings(true, LocalDatumSurveyRequired, false))
                            {
                                if (!robotSetupModule.ContinueWhenSelectionIncomplete())
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        Messenger.Default.Send("advancedrobot");
                                    }));
                                }
                            }
                        }

                        LocalDatumSurveyRequired = false;

                    }
                    else if (currentPage == PageId.Can)
                    {
                        // Reached only when leaving the CAN page, which is not
                        // calibration-capable. A pending CAN hub write then runs off the UI
                        // thread.
                        Task.Factory.StartNew(() => CheckForCanHubChanges());
                    }

                    currentPage = value;
                    CurrentPageChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }
        #endregion

        // Binds both properties to data context paths each time the view loads. OnUnloaded clears
        // these bindings again.
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            SetBinding(HasEverBeenConnectedToModuleProperty, "HasEverBeenConnectedToModule");
            SetBinding(DisconnectCommandProperty, "Disconnect");
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            BindingOperations.ClearBinding(this, HasEverBeenConnectedToModuleProperty);
            BindingOperations.ClearBinding(this, DisconnectCommandProperty);
        }

        #region Generic Editor Control Settings

        // Shows the progress bar before the base apply and hides it afterwards by passing "false".
        // Each step runs only if its command can execute.
        protected override void ApplyChanges()
        {
            if (GenericEditorCommands.ShowProgressBar.CanExecute(null, null))
                GenericEditorCommands.ShowProgressBar.Execute(null, null);

            base.ApplyChanges();

            if (GenericEditorCommands.ShowProgressBar.CanExecute("false", null))
                GenericEditorCommands.ShowProgressBar.Execute("false", null);
        }

        #endregion

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region General
        // When called from the setter, currentPage is still the page being left, so this tests the
        // old page.
        private static bool IsCalibrationCapable() => currentPage == PageId.Advanced ||
                                                     currentPage == PageId.Robot || currentPage == PageId.AdvancedImu || currentPage == PageId.AdvancedLocalCoordinates ||
                                                        currentPage == PageId.AdvancedWheelSpeeds;

        // Broadcast as an (id, mode) tuple. Passing default(RecordId) with None clears the
        // preview.
        public static void SetPreviewModule(RecordId id, ApiPreviewMode mode)
        {
            Messenger.Default.Send((id, mode));
        }

        // Cx matches the module whose VbbId is AutopilotOrPdm. Any other port value, which from
        // DisplayPage can only be Cy, needs an external module by the 35 check with exactly 32
        // channels.
        internal static bool IsModuleOnPort(IVBoxApiModule module, CanPortType portType) => portType == CanPortType.Cx
                                                                                             ? module.VbbId == RecordId.AutopilotOrPdm
                                                                                             : module.VbbId.IsExternalModule(module.UnitType, 35) && module.Channels.Count == 32;

        // Never returns null: a null text is concatenated as empty. For example, ("Click", false,
        // true) gives "Click ".
        internal static string PadWithSpaces(string text, bool addSpaceBefore, bool addSpaceAfter) => (addSpaceBefore ? " " : string.Empty) + text + (addSpaceAfter ? " " : string.Empty);

        // Maps matching button sets one-to-one; any other value maps to None.
        internal static UserPromptStandardButtons ConvertUserPromptButtonsToQuaneniaUserButtons(ShowUserPromptMessage.UserPromptButtons buttons)
        {
            switch (buttons)
            {
                case ShowUserPromptMessage.UserPromptButtons.Yes:
                    return UserPromptStandardButtons.Yes;
                case ShowUserPromptMessage.UserPromptButtons.No:
                    return UserPromptStandardButtons.No;
                case ShowUserPromptMessage.UserPromptButtons.YesNo:
                    return UserPromptStandardButtons.YesNo;
                case ShowUserPromptMessage.UserPromptButtons.OK:
                    return UserPromptStandardButtons.OK;
                case ShowUserPromptMessage.UserPromptButtons.Cancel:
                    return UserPromptStandardButtons.Cancel;
                case ShowUserPromptMessage.UserPromptButtons.OKCancel:
                    return UserPromptStandardButtons.OKCancel;
                default:
                    return UserPromptStandardButtons.None;
            }
        }

        // Maps the four named images; any other value maps to None, so no status image is shown.
        internal static UserPromptStandardImage ConvertUserPromptImageToQuaneniaUserImage(ShowUserPromptMessage.UserPromptImage image)
        {
            switch (image)
            {
                case ShowUserPromptMessage.UserPromptImage.Error:
                    return UserPromptStandardImage.Error;
                case ShowUserPromptMessage.UserPromptImage.Information:
                    return UserPromptStandardImage.Information;
                case ShowUserPromptMessage.UserPromptImage.Question:
                    return UserPromptStandardImage.Question;
                case ShowUserPromptMessage.UserPromptImage.Warning:
                    return UserPromptStandardImage.Warning;
                default:
                    return UserPromptStandardImage.None;
            }
        }

        // Only OK, Cancel, Yes and No are carried over; any other result, such as a closed window,
        // becomes None.
        internal static ShowUserPromptMessage.UserPromptResult ConvertQuaneniaUserResultToUserPromptResult(UserPromptStandardResult value)
        {
            switch (value)
            {
                case UserPromptStandardResult.OK:
                    return ShowUserPromptMessage.UserPromptResult.OK;
                case UserPromptStandardResult.Cancel:
                    return ShowUserPromptMessage.UserPromptResult.Cancel;
                case UserPromptStandardResult.Yes:
                    return ShowUserPromptMessage.UserPromptResult.Yes;
                case UserPromptStandardResult.No:
                    return ShowUserPromptMessage.UserPromptResult.No;
            }
            return ShowUserPromptMessage.UserPromptResult.None;
        }
        #endregion
    }
}
