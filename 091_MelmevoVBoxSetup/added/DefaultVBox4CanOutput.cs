namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4's default CAN output messages where they have their own class: 0x303 (altitude
    /// and vertical velocity with their flags). No file gives the VBOX 4's own layout of it, so it
    /// is the VBOX 3i's, the only one the set-up core holds (README).
    /// </summary>
    internal static class DefaultVBox4CanOutput
    {
        public static VBoxCanChannel Default0x303 => DefaultVBox3iCanOutput.Default0x303;
    }
}
