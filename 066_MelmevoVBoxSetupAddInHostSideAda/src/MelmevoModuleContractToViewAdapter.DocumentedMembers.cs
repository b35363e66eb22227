using System.AddIn.Pipeline;
using System.Linq;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.HostView;

namespace Melmevo.VBoxSetup.AddIn.HostSideAdapter
{
    [HostAdapter]
    public partial class MelmevoModuleContractToViewAdapter : MelmevoModuleHostView
    {
        /// <summary>
        /// Initializes a new instance of the MelmevoModuleContractToViewAdapter class.
        /// </summary>
        /// <param name="contract">Add-in contract to wrap with HostView</param>
        public MelmevoModuleContractToViewAdapter(IMelmevoModuleContract contract)
        {
            this.contract = contract;
            // The ContractHandle holds the contract's lifetime token for as long as this adapter
            // lives.
            this.contractHandle = new ContractHandle(contract);
        }

        public override string ErrorMessage
        {
            get { return contract.ErrorMessage; }
        }

        public override void Initialise(HostObject host)
        {
            // The host view must be wrapped as a contract before being passed across the isolation
            // boundary.
            HostObjectViewToContractHostAdapter hostAdapter = new HostObjectViewToContractHostAdapter(host);
            this.contract.Initialise(hostAdapter);
        }

        /// <summary>
        /// (Inherited from MelmevoModuleHostView)
        /// Called when the add-in is removed from the pipeline
        /// </summary>
        public override void Shutdown()
        {
            contract.Shutdown();
        }

        /// <summary>
        /// Defaults to 115200 baud when the caller gives no rate; the value is forwarded unchanged.
        /// </summary>
        public override void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, System.Runtime.Remoting.ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            // Unit information is passed as an ObjectHandle so it can cross the isolation boundary
            // by reference.
            contract.LoadPlugin(comPort, pluginFolder, moduleDefinitionsXmlFile, unitInformation, protocolType, baudRate);
        }

        /// <summary>
        /// (Inherited from MelmevoModuleHostView)
        /// Contains the MelmevoModule elements
        /// </summary>
        public override System.Windows.FrameworkElement ModuleView
        {
            // Each read builds a new view adapter from the contract's current view.
            get { return FrameworkElementAdapters.ContractToViewAdapter(contract.ModuleView); }
        }
    }
}
