namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The module's version text as its settings memory holds it (for example "DAC02 1.0.7"),
    /// kept when the version is worked out from it.
    /// </summary>
    public partial class Dac02ViewModel
    {
        public string VersionString { get; private set; }
    }
}
