namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Whether a CAN02's input channels are logged whatever their settings; the VBOX 4 module (091)
    /// clears it when it reads the unit's modules.
    /// </summary>
    public partial class VBoxApiCan02Channel
    {
        public static bool CANInputChannelsAlwaysLogged { get; set; }
    }
}
