/*
 * VBoxData sample extended with a CanData field holding decoded CAN channels.
 */
using Melmevo.Comms.Serial;
using Melmevo.DataSource;

namespace Melmevo.VBOX.CANReader
{
    public class DataSample : VBoxData
    {
        public DataSample()
        {
        }

        public CanData CANData = new CanData();
    }
}
