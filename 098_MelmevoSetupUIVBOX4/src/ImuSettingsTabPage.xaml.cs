/*
 * Keeps the IMU settings tab's layout in step with calibration-mode messages from the MVVM Light
 * messenger. A message whose old mode is lever arm or roof mount saves the state of the two
 * expanders and the scroll position, collapses both expanders and scrolls to the bottom. A switch
 * from angular rate bias to one of those modes restores the saved state. It also checks the
 * use-IMU checkbox with the view model before changing the Kalman filter setting.
 */
using QuaneniaSoftware.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for ImuSettingsTabPage.xaml
    /// </summary>
    public partial class ImuSettingsTabPage : UserControl
    {
        /// <summary>
        /// Expander states saved before collapsing; the constructor replaces the (true, true)
        /// default with the states loaded from XAML.
        /// </summary>
        private (bool imuSettingsExpanded, bool imuOffsetsExpanded) IsExpanded { get; set; } = (true, true);
        /// <summary>
        /// Scroll position to restore; null means nothing is pending, and it is reset to null after
        /// a restore.
        /// </summary>
        private double? VerticalScrollOffset = null;

        public ImuSettingsTabPage()
        {
            InitializeComponent();
            IsExpanded = (imuSettingsExpander.IsExpanded, imuOffsetsExpander.IsExpanded);
            // Messages are matched by tuple type, so any sender publishing this tuple reaches
            // OnCalibrationModeChanged; the finaliser removes the same registration.
            Messenger.Default.Register<(CalibrationType oldMode, CalibrationType newMode)>(this, OnCalibrationModeChanged);
        }

        ~ImuSettingsTabPage()
        {
            Messenger.Default.Unregister<(CalibrationType oldMode, CalibrationType newMode)>(this, OnCalibrationModeChanged);
        }

        private void OnCalibrationModeChanged((CalibrationType oldMode, CalibrationType newMode) mode)
        {
            // Only the old mode selects the branch: leaving lever arm or roof mount saves and
            // collapses whatever the new mode is, while a restore needs old mode angular rate bias
            // and new mode lever arm or roof mount.
            switch (mode.oldMode)
            {
                case CalibrationType.AngularRateBias:
                    if (mode.newMode == CalibrationType.LeverArm || mode.newMode == CalibrationType.RoofMount)
                    {

                        // The expanders and scroll viewer are touched only through the dispatcher,
                        // which runs this work on the UI thread.
                        Dispatcher.Invoke(() =>
                            {
                                imuSettingsExpander.IsExpanded = IsExpanded.imuSettingsExpanded;
                                imuOffsetsExpander.IsExpanded = IsExpanded.imuOffsetsExpanded;
                                if (VerticalScrollOffset != null)
                                {
                                    // The 100 ms wait runs on a pool thread, so the UI thread
                                    // stays free to lay out the expanded content before scrolling.
                                    Task.Factory.StartNew(() =>
                                    {
                                        Thread.Sleep(100);//It needs to wait for the expander to be expanded fully
                                        Dispatcher.Invoke(() => imuSettingsScrollBar.ScrollToVerticalOffset(VerticalScrollOffset.Value));
                                        VerticalScrollOffset = null;
                                    });
                                }
                            });
                    }
                    break;
                case CalibrationType.LeverArm:
                case CalibrationType.RoofMount:
                    Dispatcher.Invoke(() =>
                    {
                        // State is captured before collapsing, so a later restore gets the user's
                        // layout rather than the collapsed one.
                        IsExpanded = (imuSettingsExpander.IsExpanded, imuOffsetsExpander.IsExpanded);
                        VerticalScrollOffset = imuSettingsScrollBar.VerticalOffset;
                        imuSettingsExpander.IsExpanded = false;
                        imuOffsetsExpander.IsExpanded = false;

                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(100);//It needs to wait for the expander to be collapsed fully
                            Dispatcher.Invoke(() => imuSettingsScrollBar.ScrollToBottom());
                        });
                    });
                    break;
            }
        }

        private void UseImuCheckBox_StatusChanged(object sender, RoutedEventArgs e)
        {
            // Acts only when the sender is a toggle button whose data context is a ViewModel
            // implementing both IKalmanFilter and IRobotSetup.
            if (sender is System.Windows.Controls.Primitives.ToggleButton tb && tb.DataContext is ViewModel viewModel && viewModel is IKalmanFilter viewModelKalmanFilter && viewModel is IRobotSetup robotSetup)
            {
                // If CanModifyImuIntegrationStatus refuses, the box is flipped back later through
                // the dispatcher. That flip raises this handler again, but the box then matches
                // IsImuInUse, so nothing further happens.
                if (tb.IsChecked.Value != viewModelKalmanFilter.KalmanFilter.IsImuInUse)
                {
                    // We should not change the ViewModel status in the UI thread since it is needed to wait for the message result
                    if (!robotSetup.CanModifyImuIntegrationStatus(((ToggleButton)sender).IsChecked.Value))
                        Task.Factory.StartNew(() => tb.Dispatcher.Invoke(() => tb.IsChecked = !tb.IsChecked));
                    else if (viewModelKalmanFilter.KalmanFilter.IsImuInUse != tb.IsChecked.Value)
                        viewModelKalmanFilter.KalmanFilter.IsImuInUse = tb.IsChecked.Value;
                }
            }
        }
    }
}
