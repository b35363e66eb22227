/*
 * Presents an add-in's IMelmevoModuleFinderContract to the host as MelmevoModuleFinderHostView,
 * forwarding each call to the contract. Initialise wraps the host object in
 * HostObjectViewToContractHostAdapter and passes it to the contract along with the plugin folder
 * and the module-definitions file. ConnectView converts the contract's view into a
 * FrameworkElement each time it is read.
 */
using System.AddIn.Pipeline;
using System.Windows;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.HostView;

namespace Melmevo.VBoxSetup.AddIn.HostSideAdapter
{
    /// <summary>
    /// Host-side adapter that the System.AddIn pipeline finds by this attribute and uses to present
    /// an IMelmevoModuleFinderContract as the host view.
    /// </summary>
    [HostAdapter]
    public partial class MelmevoModuleFinderContractToViewAdapter : MelmevoModuleFinderHostView
    {
        private IMelmevoModuleFinderContract contract;

        /// <summary>
        /// Holds a lifetime token on the contract through ContractHandle, so the add-in is not
        /// released while this adapter is alive.
        /// </summary>
        private ContractHandle contractHandle;

        public MelmevoModuleFinderContractToViewAdapter(IMelmevoModuleFinderContract contract)
        {
            this.contract = contract;
            contractHandle = new ContractHandle(contract);
        }

        public override void Initialise(HostObject host, string pluginFolder, string moduleDefinitionsXmlFile)
        {
            HostObjectViewToContractHostAdapter hostContract = new HostObjectViewToContractHostAdapter(host);
            contract.Initialise(hostContract, pluginFolder, moduleDefinitionsXmlFile);
        }

        public override void Shutdown()
        {
            contract.Shutdown();
        }

        public override global::System.Windows.FrameworkElement ConnectView
        {
            get
            {
                return global::System.AddIn.Pipeline.FrameworkElementAdapters.ContractToViewAdapter(contract.ConnectView);
            }
        }
    }
}
