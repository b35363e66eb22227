/*
 * Code-behind for a WPF calibration window whose DataContext must be a CalibrationManager, which
 * each handler casts directly. Loading sets the manager's DialogDisplayed flag and subscribes to
 * its auto-close event. Closing clears the manager's close timer and resets that flag. OK just
 * closes, while Cancel marks the manager as cancelled first. Progress bars hand themselves to
 * their CalibrationToPerform item as they load, so that item can drive them.
 */
using Melmevo.Core.Win;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration
{

    /// <summary>
    /// Interaction logic for CalibrationDialog.xaml
    /// </summary>
    public partial class CalibrationDialog : Window
    {
        public CalibrationDialog()
        {
            this.InitializeComponent();
            this.Loaded += CalibrationDialog_Loaded;
            this.Closing += CalibrationDialog_Closing;
        }

        private void CalibrationDialog_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            var calibrationManager = (CalibrationManager)DataContext;
            calibrationManager.ClearCloseTimer();
            calibrationManager.DialogDisplayed = false;
        }

        private void CalibrationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            var calibrationManager = (CalibrationManager)DataContext;
            calibrationManager.DialogDisplayed = true;
            calibrationManager.AutoCloseCalibrationDialog += CalibrationDialog_AutoCloseCalibrationDialog;
        }

        private void CalibrationDialog_AutoCloseCalibrationDialog(object? sender, System.EventArgs e) 
        {
            // Runs on the application dispatcher so Close happens on the UI thread, whichever
            // thread raised the event. Unsubscribing first stops a later raise from closing the
            // window again.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                var calibrationManager = (CalibrationManager)DataContext;
                calibrationManager.AutoCloseCalibrationDialog -= this.CalibrationDialog_AutoCloseCalibrationDialog;
                this.Close();
            });
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            var calibrationManager = (CalibrationManager)DataContext;
            // Set before Close, so the cancelled state is already in place when the Closing
            // handler runs.
            calibrationManager.Cancelled = true;
            this.Close();
        }

        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            var progressBar = sender as ProgressBar;

            // Only bars bound to a CalibrationToPerform item are registered; any other bar is
            // ignored.
            if (progressBar != null && progressBar.DataContext is CalibrationToPerform)
            {
                ((CalibrationToPerform)progressBar.DataContext).ProgressBarControl = progressBar;
            }

        }

        private void PartsProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            var progressBar = sender as ProgressBar;

            if (progressBar != null && progressBar.DataContext is CalibrationToPerform)
            {
                ((CalibrationToPerform)progressBar.DataContext).PartsProgressBarControl = progressBar;
            }
        }

    }
}
