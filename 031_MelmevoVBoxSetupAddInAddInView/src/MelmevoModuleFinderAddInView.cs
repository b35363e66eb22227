using System.AddIn.Pipeline;
using System.Runtime.Remoting;
using System.Windows;

namespace Melmevo.VBox.Setup.AddIn.AddInView
{
    /// <summary>
    /// This class hold the required abstract methods necessary for the ;Host Adapter Contract
    /// </summary>
    [AddInBase]
    public abstract class MelmevoModuleFinderAddInView
    {
        /// <summary>
        /// This interface is used to communicate with the plug in which has the connect menu items
        /// </summary>
        public abstract void Initialise(HostObject hostObj, string pluginFolder, string moduleDefinitionsXmlFile);

        /// <summary>
        /// This interface is used to shutdown the add-in application by calling the shut down interface
        /// in the add-in side host adapter
        /// </summary>
        public abstract void Shutdown();

        /// <summary>
        /// This property is used to a set the user control in the add-in side host adapter
        /// </summary>
        public abstract FrameworkElement ConnectView { get; }
    }

    /// <summary>
    /// This class hold the required abstract methods necessary for the ;Host Adapter Contract
    /// </summary>
    public abstract class HostObject
    {
        /// <summary>
        /// This interface is used to create unit and load the unit information from Loading plugins to the HOST.
        /// </summary>
        public abstract bool LoadModule(string comPort, string unitDescription,
          ObjectHandle unitInformation, string protocolType, int baudRate = 115200);

        /// <summary>
        /// This interface is used for UnLoad the plugin.
        /// </summary>
        public abstract void UnloadModule();

        /// <summary>
        /// This property is used to share the last error occured in Plugins to the HOST
        /// </summary>
        public abstract string ErrorMessage { get; }
    }

    /// <summary>
    /// This class hold the required abstract methods necessary for the ;Host Adapter Contract
    /// </summary>
    [AddInBase]
    public abstract class MelmevoModuleAddInView
    {
        /// <summary>
        /// This interface is used to communicate with the plug in which has the all system related data in
        /// the Melmevo Universe.
        /// </summary>
        public abstract void Initialise(HostObject hostObj);

        /// <summary>
        /// This interface is used to shutdown the add-in application by calling the shut down interface
        /// in the add-in side host adapter
        /// </summary>
        public abstract void Shutdown();

        /// <summary>
        /// This interface is used to communicate with the host module using a com port object by sending the
        /// com port name and a object contain other information
        /// </summary>
        public abstract void LoadPlugin(string comPort, string pluginFolder,
          string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200);

        /// <summary>
        /// This property is used to a set the user control in the add-in side host adapter
        /// </summary>
        public abstract FrameworkElement ModuleView { get; }

        /// <summary>
        /// This property is used to a set the user control in the add-in side host adapte
        /// </summary>
        public abstract string ErrorMessage { get; }
    }
}
