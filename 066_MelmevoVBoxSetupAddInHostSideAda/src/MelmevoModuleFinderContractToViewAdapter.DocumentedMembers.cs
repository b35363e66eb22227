using System.AddIn.Pipeline;
using System.Linq;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.HostView;

namespace Melmevo.VBoxSetup.AddIn.HostSideAdapter
{
    [HostAdapter]
    public partial class MelmevoModuleFinderContractToViewAdapter : MelmevoModuleFinderHostView
    {
        /// <summary>
        /// Initializes a new instance of the MelmevoModuleFinderContractToViewAdapter class.
        /// </summary>
        /// <param name="contract">Add-in contract to wrap with HostView</param>
        public MelmevoModuleFinderContractToViewAdapter(IMelmevoModuleFinderContract contract)
        {
            this.contract = contract;
            // The ContractHandle keeps the add-in's lifetime token acquired while this adapter is
            // alive, so the remote contract is not released while the host still uses it.
            this.contractHandle = new ContractHandle(contract);
        }

        public override void Initialise(HostObject host, string pluginFolder, string moduleDefinitionsXmlFile)
        {
            // The host view is wrapped in a contract adapter because only contracts may cross the
            // isolation boundary.
            HostObjectViewToContractHostAdapter hostAdapter = new HostObjectViewToContractHostAdapter(host);
            this.contract.Initialise(hostAdapter, pluginFolder, moduleDefinitionsXmlFile);
        }

        /// <summary>
        /// (Inherited from MelmevoModuleFinderHostView)
        /// Called when the add-in is removed from the pipeline
        /// </summary>
        public override void Shutdown()
        {
            contract.Shutdown();
        }

        /// <summary>
        /// (Inherited from MelmevoModuleFinderHostView)
        /// Contains the Melmevo Module Finder View elements
        /// </summary>
        public override System.Windows.FrameworkElement ConnectView
        {
            // A new view adapter is created from the contract on every read, so callers should
            // keep the returned element rather than read the property repeatedly.
            get { return FrameworkElementAdapters.ContractToViewAdapter(contract.ConnectView); }
        }
    }
}
