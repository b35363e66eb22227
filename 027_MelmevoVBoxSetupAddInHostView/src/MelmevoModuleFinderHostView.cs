namespace Melmevo.VBox.Setup.AddIn.HostView
{
    /// <summary>
    /// Represents the UI of the Melmevo Module Finder extension.
    /// </summary>
    public abstract class MelmevoModuleFinderHostView
    {
        /// <summary>
        /// Initialises the specified host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="pluginFolder">The plugin folder.</param>
        /// <param name="moduleDefinitionsXmlFile">The module definitions XML file.</param>
        public abstract void Initialise(HostObject host, string pluginFolder, string moduleDefinitionsXmlFile);

        /// <summary>
        /// Shutdowns this instance.
        /// </summary>
        public abstract void Shutdown();

        /// <summary>
        /// Gets the connect view.
        /// </summary>
        /// <value>
        /// The connect view.
        /// </value>
        public abstract System.Windows.FrameworkElement ConnectView { get; }
    }
}
