using System.Runtime.Remoting;

namespace Melmevo.VBox.Setup.AddIn.HostView
{
 /// <summary>
 /// Abstract view of a module plug-in as the host sees it. The unit information crosses in an
 /// ObjectHandle, so the host never needs the plug-in's own UnitInformation type. The baud rate
 /// defaults to 115200 when the caller omits it.
 /// </summary>
 public abstract class MelmevoModuleHostView
    {
        /// <summary>
        /// Initialises the specified host.
        /// </summary>
        public abstract void Initialise(HostObject host);
        /// <summary>
        /// Shuts the plug-in down. Its counterpart is Initialise, which receives the HostObject the
        /// plug-in may use to load or unload modules.
        /// </summary>
        public abstract void Shutdown();
        /// <summary>
        /// Loads the plug-in module.
        /// </summary>
        /// <param name="comPort">The COM port where module is connected.</param>
        /// <param name="pluginFolder">The plugin folder.</param>
        /// <param name="moduleDefinitionsXmlFile">The full path of module definition XML file.</param>
        /// <param name="unitInformation">The ObjectHandle which will wrap the UnitInformation class when defined inside the plug-in.</param>
        /// <param name="protocolType">Type of the protocol. Can be Raw or WithChecksum</param>
        /// <param name="baudRate">The communication speed.</param>
        public abstract void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200);

        /// <summary>
        /// Gets the module view which is visuals part of the plug-in.
        /// </summary>
        /// <value>
        /// The module view.
        /// </value>
        public abstract System.Windows.FrameworkElement ModuleView { get; }

        /// <summary>
        /// Gets the error message if any problem arises.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public abstract string ErrorMessage { get; }
    }
}
