// Stand-in for ZylSoft.Serial, a serial port component: the parity setting of its port. The values
// run in the order of System.IO.Ports.Parity, which the project's port uses.
namespace ZylSoft.Serial
{
    public enum SerialParityBits
    {
        None,
        Odd,
        Even,
        Mark,
        Space,
    }
}
