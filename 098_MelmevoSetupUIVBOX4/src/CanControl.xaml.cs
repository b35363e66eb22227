using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Setup.VBox4;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls.Pages;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanControl.xaml
    /// </summary>
    public partial class CanControl : UserControl
    {
        internal const string Id = "CanControl";

        public static readonly DependencyProperty AdasCanProperty =
            DependencyProperty.Register(nameof(AdasCan),
                                        typeof(ObservableCollection<AdasV2CanGroup>),
                                        typeof(CanControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public CanControl()
        {
            InitializeComponent();
            // The path is resolved against the DataContext, so AdasCan follows the ADAS CAN output
            // list of whichever module is being set up.
            this.SetBinding(AdasCanProperty, new Binding("Module.Adas.CanOutputV2"));

            // Registering for Messages
            Messenger.Default.Register<PageId>(this, OnPageChanged);
            // Both handlers are named OnMessageReceived; the type argument picks the string or the
            // Messages overload.
            Messenger.Default.Register<string>(this, OnMessageReceived);
            Messenger.Default.Register<Messages>(this, OnMessageReceived);
        }

        ~CanControl()
        {
            Messenger.Default.Unregister<Messages>(this, OnMessageReceived);
            Messenger.Default.Unregister<string>(this, OnMessageReceived);
            // Unregisters in the reverse order of the constructor's registrations.
            Messenger.Default.Unregister<PageId>(this, OnPageChanged);
        }

        [Description("List of ADAS CAN")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObservableCollection<AdasV2CanGroup> AdasCan
        {
            get => (ObservableCollection<AdasV2CanGroup>)GetValue(AdasCanProperty);
            set => SetValue(AdasCanProperty, value);
        }

        private void OnMessageReceived(Messages message)
        {
            switch (message)
            {
                // A full refresh re-checks both the IMU and ADAS tabs. RefreshCanView only affects
                // the ADAS tab.
                case Messages.RefreshSetupScreenData:                    
                    CheckForImuCan();
                    CheckForAdasCan();
                    break;
                case Messages.RefreshCanView:
                    CheckForAdasCan();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Used to navigate to specific tabs
        /// </summary>
        private void OnMessageReceived(string data)
        {
            // Names must match exactly, case included. Any other string leaves the selected tab
            // unchanged.
            switch (data)
            {
                case "SettingsTabItem":
                    tabControl.SelectedItem = SettingsTabItem;
                    break;
                case "TxIdentifiersTabItem":
                    tabControl.SelectedItem = TxIdentifiersTabItem;
                    break;
                case "PassThroughTabItem":
                    tabControl.SelectedItem = PassThroughTabItem;
                    break;
                default:
                    break;
            }
        }

        private void OnPageChanged(PageId page)
        {
            // Entering the CAN page repeats both checks, because messages that arrived while
            // another page showed were ignored.
            if (page == PageId.Can)
            {
                CheckForImuCan();
                CheckForAdasCan();
            }
        }

        private void CheckForAdasCan()
        {
            // Only runs while the CAN page is current, so tabs never change behind another page.
            if (View.CurrentPage == PageId.Can)
            {
                // Runs synchronously on the thread that owns the control, since tab selection can
                // only be changed there and the message may come from elsewhere.
                this.Dispatcher.Invoke(() =>
                {
                    //Required to set the selected tab only if we are already in the ADAS CAN
                    //Example: The user is in the second unit Q setup screen and it does not have any ADAS and/or IMU CAN 
                    //They click this page, the selected tab should be Settings
                    if (tabControl.SelectedItem == NewAdasTxIdentifiersTabItem)
                    {
                        if (DataContext is ModuleSetup setup)
                        {
                            // The module must be both a ViewModel and IAdasV2. It is cast to IAdas
                            // to reach the Adas list. A null list and an empty list both fall back
                            // to Settings.
                            if (setup.Module is ViewModel viewModel && viewModel is IAdasV2 enhancedAdasModule)
                            {
                                if (((IAdas)enhancedAdasModule).Adas.CanOutputV2 == null || ((IAdas)enhancedAdasModule).Adas.CanOutputV2.Count == 0)
                                {
                                    tabControl.SelectedItem = SettingsTabItem;
                                }
                            }
                        }
                    }
                });
            }
        }

        private void CheckForImuCan()
        {
            if (View.CurrentPage == PageId.Can)
            {
                this.Dispatcher.Invoke(() =>
                {
                    //Required to set the selected tab only if we are already in the IMU CAN
                    //Example: The user is in the second unit Q setup screen and it does not have any ADAS and/or IMU CAN 
                    //They click this page, the selected tab should be Settings
                    if (tabControl.SelectedItem == ImuTxIdentifiersTabItem)
                    {
                        if (DataContext is ModuleSetup setup)
                        {
                            // A module without IImu leaves the tab alone. A null or empty IMU
                            // output list falls back to Settings.
                            if (setup.Module is ViewModel viewModel && viewModel is IImu imuModule)
                            {
                                if (imuModule.ImuCanOutput == null || imuModule.ImuCanOutput.Count == 0)
                                {
                                    tabControl.SelectedItem = SettingsTabItem;
                                }
                            }
                        }
                    }
                });
            }
        }
    }
}
