using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Settings view with no logic beyond its XAML.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
        }
    }
}
