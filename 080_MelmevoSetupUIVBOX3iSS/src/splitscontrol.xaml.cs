using Melmevo.MVVM;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Melmevo.Setup.VboxSpeedSensorWithKF;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for SplitsControl.xaml
    /// </summary>
    public partial class SplitsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SplitsControl"/> class.
        /// </summary>
        public SplitsControl()
        {
            // Loads the Splits layout from XAML: the Load, Save and Clear buttons for the
            // start/finish, finish and split lines. No handlers are attached in this file.
            InitializeComponent();
        }
    }
}
