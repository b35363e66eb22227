using System.Runtime.Remoting;

namespace Melmevo.VBox.Setup.AddIn.HostView
{
    /// <summary>
    /// Abstract services the host offers a plug-in so it can load and unload hardware modules.
    /// LoadModule reports failure through its return value, and ErrorMessage then gives the reason.
    /// </summary>
    public abstract class HostObject
    {
        /// <summary>
        /// Loads the module specified.
        /// </summary>
        /// <param name="comPort">The COM port to communicate.</param>
        /// <param name="unitDescription">The unit description.</param>
        /// <param name="unitInformation">The ObjectHandle which will wrap the UnitInformation class when defined in the plug-in.</param>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <param name="baudRate">The communication speed.</param>
        /// <returns>True is loaded successfully otherwise false.</returns>
        public abstract bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200);

        /// <summary>
        /// Unload the plug-in module.
        /// </summary>
        public abstract void UnloadModule();

        /// <summary>
        /// Gets the error message if any problem arises.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public abstract string ErrorMessage { get; }
    }
}
