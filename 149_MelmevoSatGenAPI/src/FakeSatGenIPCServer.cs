using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;
using ZetaIpc.Runtime.Server;
using Newtonsoft.Json;

namespace Melmevo.SatGen.API
{
    /// <summary>
    /// FakeSatGenIPCServer should only be used for testing. This is because it contains the method SendFakeMessage,
    /// which is used to simulate a message coming in from SatGen Portal.
    /// </summary>
    public class FakeSatGenIPCServer : SatGenIPCServer
    {
        /// <summary>
        /// Constructor, sets _logger and opens the port for communication. In SatGenIPCServer, the port is opened from within svr.Start.
        /// </summary>
        /// <param name="portNumber">Selected port number.</param>
        /// <param name="logger">The logger object.</param>
        public FakeSatGenIPCServer(int portNumber, IRLLogger logger) : base(portNumber, logger)
        {
        }

        /// <summary>
        /// Trigger a message from SatGen Portal. This should only be generated from simulation of SatGen Portal - never in official use.
        /// </summary>
        /// <param name="msg">Message in JSON format to be processed by SatGen application.</param>
        public void SendFakeMessage(string msg)
        {
            // Runs the same handler the IPC server uses, so the request goes through identical
            // parsing and dispatch. The response is set on the local args and then discarded.
            OnRequestReceived(this, new ReceivedRequestEventArgs(msg));
        }
    }
}
