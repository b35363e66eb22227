/*
 * Asks the vehicle database for a signal by manufacturer, model and signal name, passing raw data
 * bytes along. A recipient replies with the signal and a text message as one tuple.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.CanPackage;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    using Signal = Melmevo.CanPackage.Signal;
    public class QueryVehicleDbSignalMessage : RequestMessage<(Signal signal, string message)>
    {
        private QueryVehicleDbSignalMessage(string manufacturerName, string modelName, string signalName, byte[] data)
        {
            ManufacturerName = manufacturerName;
            ModelName = modelName;
            SignalName = signalName;
            Data = data;
        }

        public string ManufacturerName { get; }
        public string ModelName { get; }
        public string SignalName { get; }
        /// <summary>
        /// The array is stored by reference, so changes made to it after Create are visible to the
        /// recipient.
        /// </summary>
        public byte[] Data { get; }

        public static QueryVehicleDbSignalMessage
            Create(string manufacturerName, string modelName, string signalName, byte[] data) =>
            new(manufacturerName, modelName, signalName, data);
    }
}
