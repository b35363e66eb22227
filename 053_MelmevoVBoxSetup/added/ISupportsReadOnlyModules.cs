namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A unit that shows the settings of the read-only modules attached to it.
    /// </summary>
    public interface ISupportsReadOnlyModules
    {
    }
}
