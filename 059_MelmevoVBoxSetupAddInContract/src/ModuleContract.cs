/*
 * Defines two contracts: a host-side one that an add-in calls to load or unload a module and to
 * read error text, and a module add-in contract that receives that host object, loads a plugin
 * from a folder and XML definitions file, exposes a view handle and reports its own error text.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Runtime.Remoting;

namespace Melmevo.VBox.Setup.AddIn.Contract
{
    public interface IHostObjectContract: IContract
    {
        bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200);
        void UnloadModule();
        string ErrorMessage { get; }
    }

    [AddInContract]
    public interface IMelmevoModuleContract : IContract
    {
        void Initialise(IHostObjectContract hostObj);
        void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200);
        INativeHandleContract ModuleView { get; }
        void Shutdown();
        string ErrorMessage { get; }
    }
}
