namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 sub-type whose IMU integration is switched on when its Kalman filter is first set
    /// up (the VBOX 4 module, 091). The value is chosen: no file gives it, and the VBOX 4's known
    /// sub-types 99 to 101 are left to their own paths (README).
    /// </summary>
    public partial class VBoxManager
    {
        public const byte SL_NewHaven4 = 102;
    }
}
