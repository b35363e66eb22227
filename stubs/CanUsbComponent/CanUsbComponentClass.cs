// Stand-in for the CAN USB adapter component (CanUsbComponent). No adapter is ever attached: opening
// the bus fails.
using System;

namespace CanUsbComponent
{
    public class CanUsbComponentClass
    {
        /// <summary>Version text of the open adapter; empty, as none is open.</summary>
        public string AdaptorVersion { get { return string.Empty; } }

        public void OpenCanBus(string serialNumber, ECanBps bitRate)
        {
            throw new InvalidOperationException("No CAN USB adapter " + serialNumber + " is connected.");
        }

        public void CloseCanBus()
        {
        }
    }
}
