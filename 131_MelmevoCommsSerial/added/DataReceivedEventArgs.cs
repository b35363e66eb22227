using System;
using System.Collections.Generic;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// The queue of bytes received and not yet read.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(Queue<byte> data)
        {
            Data = data;
        }

        public Queue<byte> Data { get; }
    }
}
