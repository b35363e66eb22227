/*
 * Wraps a host-supplied HostObject so it can be passed across the add-in boundary as an
 * IHostObjectContract, with each member forwarding straight to the wrapped view. The adapters
 * below create one around the host object when they initialise a module or finder contract.
 */
using System.AddIn.Pipeline;
using System.Runtime.Remoting;
using Melmevo.VBox.Setup.AddIn.Contract;
using Melmevo.VBox.Setup.AddIn.HostView;

namespace Melmevo.VBoxSetup.AddIn.HostSideAdapter
{
    public class HostObjectViewToContractHostAdapter : ContractBase, IHostObjectContract, global::System.AddIn.Contract.IContract
    {
        private HostObject view;

        public HostObjectViewToContractHostAdapter(HostObject view)
        {
            this.view = view;
        }

        /// <summary>
        /// The 115200 default applies only to callers that omit baudRate through this type, and the
        /// value is then passed on to the view explicitly.
        /// </summary>
        public bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            return view.LoadModule(comPort, unitDescription, unitInformation, protocolType, baudRate);
        }

        public void UnloadModule()
        {
            view.UnloadModule();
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
