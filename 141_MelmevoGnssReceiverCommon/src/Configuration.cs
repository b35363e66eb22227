/*
 * Enum of configuration values; None is zero, Spare2 is seven.
 */
namespace Melmevo.Gnss.Receiver.Common
{
    public enum Configuration
    {
        None,
        BlockIIR,
        BlockIIRM,
        BlockIIF,
        BlockIII,
        BlockIIIF,
        Spare1,
        Spare2
    }
}
