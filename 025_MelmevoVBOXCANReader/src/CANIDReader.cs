/*
 * Reports only the CAN identifier of each message: the first three characters of the message text
 * are raised through NewFrame as the sender, with empty event arguments.
 */
using System;
using System.Linq;

namespace Melmevo.VBOX.CANReader
{
    public class CANIDReader : CANReaderBase
    {
        public CANIDReader(CANUSBDevice device) : base(device)
        {
        }

        public event EventHandler<EventArgs> NewFrame;

        internal override void NewMessage(string dataStr)
        {
            var id = new string(dataStr.Take(3).ToArray());
            if (NewFrame != null)
                NewFrame.Invoke(id, EventArgs.Empty);
        }
    }
}
