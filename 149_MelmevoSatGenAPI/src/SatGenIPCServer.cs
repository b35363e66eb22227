using System;
using ZetaIpc.Runtime.Server;
using Newtonsoft.Json;
using Melmevo.Gnss;
using Melmevo.Utilities;

namespace Melmevo.SatGen.API
{
    /// <summary>
    /// This is the TCP/IP interface between the backend of SatGenPortal and SatGenApplication
    /// </summary>
    public class SatGenIPCServer : IDisposable, ISatGenIPCServer
    {
        private readonly ZetaIpc.Runtime.Server.IpcServer svr = new ZetaIpc.Runtime.Server.IpcServer();
        private readonly SatGenAPI api = new SatGenAPI();

        private readonly IRLLogger _logger;

        /// <summary>
        /// Constructor, initialises object. Opens port to listen for messages from SatGen Portal.
        /// </summary>
        /// <param name="portNumber">Port number that is opened.</param>
        /// <param name="logger">If provided, the object to use to record messaging to file. If null, uses default.</param>
        public SatGenIPCServer(int portNumber, IRLLogger logger)
        {
            // A null logger falls back to the shared logger, which is then initialised and set to
            // record unhandled exceptions.
            _logger = logger;
            if (_logger == null)
            {
                _logger = RLLogger.GetLogger();
                _logger.Initialize("SatGen_IPCServer",true, 100, false);
                _logger.LogUnhandledExceptions();
            }
            try
            {
                // A failed start is rethrown as AccessViolationException carrying the original
                // error text, so construction fails and no handler is attached.
                svr.Start(portNumber);
                _logger.LogMessage($"Port {portNumber} opened.");
            }
            catch(Exception e)
            {
                _logger.LogMessage($"Error opening port {portNumber}. Process will terminate.");
                throw new AccessViolationException("Cannot open port: " + e.ToString());
            }

            svr.ReceivedRequest += new EventHandler<ReceivedRequestEventArgs>(OnRequestReceived);
        }

        /// <summary>
        /// Overloaded constructor. Prefer to use this without logger, if suitable.
        /// </summary>
        /// <param name="portNumber">Port number that is opened.</param>
        public SatGenIPCServer(int portNumber) : this(portNumber,null) { }

        /// <summary>
        /// Callback triggered when a message is received by this process from SatGen Portal.
        /// </summary>
        /// <param name="sender">Message sender - required by Callback delegate syntax.</param>
        /// <param name="args">Ancillary parameters sent by sender.</param>
        protected void OnRequestReceived(object sender, ReceivedRequestEventArgs args)
        {
            // Handled is set even when the response is null; null is how parse and processing
            // failures reach the portal.
            args.Response = HandleRequest(args.Request);
            args.Handled = true;
        }

        /// <summary>
        /// Deserialise the message string, and perform the correct functional response
        /// (in this case, either Verify Wideband Signal combinations, or download almanac, currently). 
        /// </summary>
        /// <param name="msg">Message coming from SatGen Portal.</param>
        private string HandleRequest(string msg)
        {
            dynamic message;
            
            try
            {
                // Untyped deserialisation yields a JSON token read through dynamic, so missing or
                // mistyped fields only fail in the next block.
                message = JsonConvert.DeserializeObject(msg);
            }
            catch(Exception e)
            {
                _logger.LogMessage("Error deserialising message: " + msg + ". Returning null.");
                _logger.LogException(e, false);
                return null; 
            }

            try
            { 
                if(message.MessageType == 1)
                {
                    SatGenAPI api = new SatGenAPI();
                    // Signals must be a non-negative integer that fits in 64 bits, or the
                    // conversion throws and the reply is null. The result is returned as text.
                    return api.VerifyWideBandSignalCombination((ulong)message.Message.value).ToString();
                }
                else if(message.MessageType == 2)
                {
                    SatGenAPI api = new SatGenAPI();
                    // Enum.ToObject does not check the value, so an undefined integer still
                    // becomes a ConstellationType.
                    ConstellationType constellation = (ConstellationType)Enum.ToObject(typeof(ConstellationType),(int)message.Message.value);
                    DateTime almanacDate = (DateTime)message.Message.value2;

                    return api.DownloadAlmanac(constellation,almanacDate);
                }
                else
                {
                    // Unknown types go through the catch below, so they are logged and answered
                    // with null.
                    throw new InvalidOperationException("Message Type invalid");
                }
            }
            catch(Exception e)
            {
                _logger.LogMessage("Error processing message: " + msg + ". Returning null.");
                _logger.LogException(e, false);
                return null;
            }
        }

        #region Dispose Pattern
        private bool disposed = false;

        /// <summary>
        /// Default dispose function. This object should either end up disposed, OR part of a using statement, to prevent excessive memory usage.
        /// </summary>
        /// <param name="disposing">Whether we are disposing this object, or performing garbage collection by other method.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (disposed)
                return;

            if (disposing)
            {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added in the constructor.
                svr.ReceivedRequest -= new EventHandler<ReceivedRequestEventArgs>(OnRequestReceived);
                svr.Stop();

                _logger.LogMessage("Port closed.");
            }

            disposed = true;
        }

        /// <summary>
        /// This has to be public as part of a Dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
         #endregion
    }
}
