namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Marks a module whose last configuration (the settings file saved on closing) can be
    /// restored on connecting; the VBOX 4 module declares it.
    /// </summary>
    public interface ISupportsRestoreLastConfiguration
    {
    }
}
