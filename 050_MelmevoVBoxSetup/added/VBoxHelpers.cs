namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Helpers of the module's view model that its files import statically and that no file declares.
    /// </summary>
    internal static class VBoxHelpers
    {
    }
}
