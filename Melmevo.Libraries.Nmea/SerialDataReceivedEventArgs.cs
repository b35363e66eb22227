using System;

namespace Melmevo.Libraries.Nmea
{
    /// <summary>Text read from a receiver's serial line.</summary>
    public class SerialDataReceivedEventArgs : EventArgs
    {
        public SerialDataReceivedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
