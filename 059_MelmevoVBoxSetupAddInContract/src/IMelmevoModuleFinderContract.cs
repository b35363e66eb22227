/*
 * Declares the add-in contract that a host initialises with its host object, plugin folder and
 * module definitions XML file, reads a view handle from, and shuts down.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;

namespace Melmevo.VBox.Setup.AddIn.Contract
{
    [AddInContract]
    public interface IMelmevoModuleFinderContract: IContract
    {
        void Initialise(IHostObjectContract hostObj, string pluginFolder, string moduleDefinitionsXmlFile);
        INativeHandleContract ConnectView { get; }
        void Shutdown();
    }

}
