/*
 * Message object that carries one string of received data.
 */
namespace Melmevo.LabSat.Plugins.Messages {
    public class SerialDataReceived {
        public SerialDataReceived(string data) {
            this.Data = data;
        }

        public string Data { get; set; }
    }
}
