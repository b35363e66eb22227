/*
 * Lets the host reach the module-finder add-in through its pipeline contract. Each contract call
 * is passed straight on to the add-in view. The host object given to Initialise is wrapped in
 * HostObjectContractToViewAddInAdapter, so the add-in sees it as a HostObject view. The connect UI
 * is turned into a native handle contract each time it is read.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Runtime.Remoting;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.AddInView;

namespace Melmevo.VBox.Setup.AddIn.AddInSideAdapter
{
    [AddInAdapter]
    public class MelmevoModuleFinderViewToContractAdapter : ContractBase, IMelmevoModuleFinderContract
    {
        private MelmevoModuleFinderAddInView view;

        public MelmevoModuleFinderViewToContractAdapter(
                    MelmevoModuleFinderAddInView view)
        {
            this.view = view;
        }
        
        public void Initialise(IHostObjectContract hostObj, string pluginFolder, string moduleDefinitionsXmlFile)
        {
            // A new wrapper is made on each call, so the view only ever sees the HostObject view
            // type and not the raw host contract.
            view.Initialise(new HostObjectContractToViewAddInAdapter(hostObj), pluginFolder, moduleDefinitionsXmlFile);
        }

        public void Shutdown()
        {
            view.Shutdown();
        }
        
        public INativeHandleContract ConnectView
        {
            get
            {
                // FrameworkElementAdapters turns the WPF element into an INativeHandleContract,
                // which can cross the add-in boundary where the element itself cannot.
                return FrameworkElementAdapters.ViewToContractAdapter(view.ConnectView);
            }
        }
    }

    
    public class HostObjectContractToViewAddInAdapter : HostObject
    {
        private IHostObjectContract contract;
        private ContractHandle handle;

        public HostObjectContractToViewAddInAdapter(
            IHostObjectContract contract)
        {
            this.contract = contract;
            // ContractHandle takes a lifetime token on the host contract, keeping the remote
            // object alive while this adapter holds the handle.
            handle = new ContractHandle(contract);
        }

        public override bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            return contract.LoadModule(comPort, unitDescription, unitInformation, protocolType, baudRate);
        }

        public override void UnloadModule()
        {
            contract.UnloadModule();
        }

        public override string ErrorMessage
        {
            get
            {
                return contract.ErrorMessage;
            }
        }
    }
}
