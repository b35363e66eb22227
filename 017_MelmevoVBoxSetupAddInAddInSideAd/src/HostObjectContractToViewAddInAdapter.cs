namespace Melmevo.VBox.Setup.AddIn.AddInSideAdapter
{
    using System;
    using System.AddIn.Pipeline;
    using System.Runtime.Remoting;
    using AddInView = Melmevo.VBox.Setup.AddIn.AddInView;
    using Contract = Melmevo.VBox.Setup.AddIn.Contract;

    /// <summary>
    /// Public Class HostObjectContractToViewAddInAdapter.
    /// Implements the <see cref="Melmevo.VBox.Setup.AddIn.AddInView.HostObject" />.
    /// </summary>
    /// <seealso cref="AddInView.HostObject" />
    public partial class HostObjectContractToViewAddInAdapter : AddInView.HostObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HostObjectContractToViewAddInAdapter" /> class.
        /// </summary>
        /// <param name="contract">The contract.</param>
        public HostObjectContractToViewAddInAdapter(Contract.IHostObjectContract contract)
        {
            // Every call on this view is forwarded to the contract kept here, so it must be set
            // before any member is used.
            this.contract = contract;
            // The ContractHandle keeps a lifetime token on the contract for as long as this
            // adapter is referenced; without it the contract could be released across the
            // isolation boundary while still in use.
            this.handle = new ContractHandle(contract);
        }

        /// <summary>
        /// Load module.
        /// </summary>
        /// <param name="comPort">The com port.</param>
        /// <param name="unitDescription">Description of the unit.</param>
        /// <param name="unitInformation">The unit information.</param>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <param name="baudRate">The Baud Rate.</param>
        /// <returns>
        /// A boolean indicating if the module loaded.
        /// </returns>
        public override bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
        {
            // Arguments pass through unchanged; a caller that omits the baud rate sends the
            // default of 115200.
            return this.contract.LoadModule(comPort, unitDescription, unitInformation, protocolType, baudRate);
        }

        /// <summary>
        /// Unload module.
        /// </summary>
        public override void UnloadModule()
        {
            this.contract.UnloadModule();
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public override string ErrorMessage
        {
            get
            {
                // The message is read from the contract on each access and is not cached by the
                // adapter.
                return this.contract.ErrorMessage;
            }
        }
    }
}
