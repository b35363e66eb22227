/*
 * Sends requests over a ZetaIpc client bound to one port and returns each reply as a string.
 */
using Newtonsoft.Json;
using ZetaIpc.Runtime.Client;

namespace Melmevo.SatGen.APIClient
{
    public class SatGenIPCClient
    {
        private readonly IpcClient client = new IpcClient();

        public SatGenIPCClient(int portNumber)
        {
            client.Initialize(portNumber, 0, null);
        }

        public string SendRequest(int messageType, object message)
        {
            // Type and payload become one JSON object with MessageType and Message properties.
            var json = JsonConvert.SerializeObject(new SettingPackage<int, object>(messageType, message));

            return client.Send(json);
        }
    }
}
