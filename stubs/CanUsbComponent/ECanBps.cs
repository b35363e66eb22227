// Stand-in for the CAN USB adapter component (CanUsbComponent): its bus bit rates.
namespace CanUsbComponent
{
    public enum ECanBps
    {
        ECanBps500KBps
    }
}
