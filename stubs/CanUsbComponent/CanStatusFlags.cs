// Stand-in for the CAN USB adapter component (CanUsbComponent): the adapter's status flags.
namespace CanUsbComponent
{
    public class CanStatusFlags
    {
        public bool RxFifoFull { get; set; }
        public bool TxFifoFull { get; set; }
        public bool ErrorWarning { get; set; }
        public bool DataOverrun { get; set; }
        public bool ErrorPassive { get; set; }
        public bool ArbitrationLost { get; set; }
        public bool BusError { get; set; }
    }
}
