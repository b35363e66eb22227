using Melmevo.Libraries.Adas;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The target's name as the VBOX 4 module (091) lists targets without line reference points:
    /// the label it is shown by.
    /// </summary>
    public partial class VBoxTarget
    {
        public string Name => ((IVehicle)this).Label;
    }
}
