namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the VBOX 3i v3 module (050) asks of its base: whether the unit is connected (its port
    /// open, as the base's own commands check).
    /// </summary>
    public abstract partial class MelmevoModule
    {
        public bool IsConnected => Port != null && Port.IsOpen;
    }
}
