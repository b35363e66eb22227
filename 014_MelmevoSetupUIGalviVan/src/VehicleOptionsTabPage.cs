using System.Windows;
using System.Windows.Controls;

using Melmevo.WPF.Controls;
using Melmevo.Setup.Modules.Options;
using Melmevo.SetupUI.SetupUnitType;
using Melmevo.MVVM;

namespace Melmevo.SetupUI.GalviVan
{
    public partial class VehicleOptionsTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleOptionsTabPage" /> class.
        /// </summary>
        public VehicleOptionsTabPage()
        {
            // Creates the vehicle name, VIN, VIN source and drive side controls declared in XAML.
            InitializeComponent();
        }
    }
}
