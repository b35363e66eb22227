/*
 * Code-behind for the IMU calibration control. It exposes a ShowSpeed dependency property for its
 * XAML and opens hyperlinks in the system handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for CalibratingImuControl.xaml
    /// </summary>
    public partial class CalibratingImuControl : UserControl
    {
        #region DependencyProperties

        /// <summary>
        /// Defaults to true, so the speed part shows unless a user of the control turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowSpeedProperty = DependencyProperty.Register("ShowSpeed",
              typeof(bool),
              typeof(CalibratingImuControl),
              new PropertyMetadata(true));

        #endregion

        public CalibratingImuControl()
        {
            this.InitializeComponent();
        }

        #region Properties

        public bool ShowSpeed
        {
            get { return (bool)GetValue(ShowSpeedProperty); }
            set { SetValue(ShowSpeedProperty, value); }
        }

        #endregion

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI, letting the operating system pick the
            // program.
            var psi = new ProcessStartInfo(e.Uri.AbsoluteUri);
            _ = Process.Start(psi);
            // Marked handled so the hyperlink does not also try to navigate inside the WPF window.
            e.Handled = true;
        }
    }
}
