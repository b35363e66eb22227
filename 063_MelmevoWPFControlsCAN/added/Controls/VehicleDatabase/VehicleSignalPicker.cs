using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.Controls.VehicleDatabase
{
    /// <summary>
    /// The vehicle database's signal picker over the vehicle picker's view model, in its plainest form.
    /// </summary>
    public class VehicleSignalPicker : UserControl
    {
    }
}
