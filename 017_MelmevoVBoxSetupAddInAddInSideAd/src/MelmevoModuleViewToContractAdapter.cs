/*
 * Exposes a module add-in view to the host through IMelmevoModuleContract, passing each contract
 * call and property read straight to the view. Initialise reuses
 * HostObjectContractToViewAddInAdapter to give the add-in a HostObject view of the host.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Runtime.Remoting;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.AddInView;
namespace Melmevo.VBox.Setup.AddIn.AddInSideAdapter
{
    [AddInAdapter]
    public class MelmevoModuleViewToContractAdapter : ContractBase, IMelmevoModuleContract
    {
        private MelmevoModuleAddInView view;

        public void Initialise(IHostObjectContract hostObj)
        {
            view.Initialise(new HostObjectContractToViewAddInAdapter(hostObj));
        }

        public void Shutdown()
        {
            view.Shutdown();
        }

        public MelmevoModuleViewToContractAdapter(MelmevoModuleAddInView view )
        {
            this.view = view;
        }

        /// <summary>
        /// When the caller omits baudRate it is 115200; the value is passed on to the view
        /// unchanged.
        /// </summary>
        public void LoadPlugin(string comPort, string pluginFolder, string moduleDefinitionsXmlFile, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            view.LoadPlugin(comPort, pluginFolder, moduleDefinitionsXmlFile, unitInformation, protocolType, baudRate);
        }

        public INativeHandleContract ModuleView
        {
            get
            {
                // The WPF module view is converted on every read into a native handle contract
                // that the host can display across the boundary.
                return FrameworkElementAdapters.ViewToContractAdapter(this.view.ModuleView);
            }
        }


        public string ErrorMessage
        {
            get
            {
                return view.ErrorMessage;
            }
        }
    }
}
