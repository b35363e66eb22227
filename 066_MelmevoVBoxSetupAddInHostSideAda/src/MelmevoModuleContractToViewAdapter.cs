/*
 * Lets the host use an add-in module, received as an IMelmevoModuleContract, through the
 * MelmevoModuleHostView abstract type. Calls pass straight through to the contract. When the host
 * initialises the module, its HostObject is wrapped in HostObjectViewToContractHostAdapter so the
 * add-in can call back across the contract boundary. The module's WPF view arrives as a contract
 * and is converted into a FrameworkElement on each read.
 */
using System.AddIn.Pipeline;
using System.Runtime.Remoting;
using System.Windows;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.HostView;

namespace Melmevo.VBoxSetup.AddIn.HostSideAdapter
{
    /// <summary>
    /// Host-side adapter that the pipeline discovers by this attribute, presenting an
    /// IMelmevoModuleContract as MelmevoModuleHostView.
    /// </summary>
    [HostAdapter]
    public partial class MelmevoModuleContractToViewAdapter : MelmevoModuleHostView
    {
        private IMelmevoModuleContract contract;

        /// <summary>
        /// The ContractHandle acquires a lifetime token on the contract, keeping the add-in side
        /// alive while this adapter holds it; the field is not read anywhere else.
        /// </summary>
        private ContractHandle contractHandle;

        public MelmevoModuleContractToViewAdapter(IMelmevoModuleContract contract)
        {
            this.contract = contract;
            contractHandle = new ContractHandle(contract);
        }

        public override string ErrorMessage
        {
            get
            {
                return contract.ErrorMessage;
            }
        }

        public override void Initialise(HostObject host)
        {
            // A new wrapper is made on each call, and this adapter keeps no reference to the host
            // object.
            HostObjectViewToContractHostAdapter hostContract = new HostObjectViewToContractHostAdapter(host);
            contract.Initialise(hostContract);
        }

        public override void Shutdown()
        {
            contract.Shutdown();
        }

        public override void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            contract.LoadPlugin(comPort, pluginFolder, moduleDefinitionsXmlFile, unitInformation, protocolType, baudRate);
        }

        public override global::System.Windows.FrameworkElement ModuleView
        {
            get
            {
                return global::System.AddIn.Pipeline.FrameworkElementAdapters.ContractToViewAdapter(contract.ModuleView);
            }
        }
    }
}
