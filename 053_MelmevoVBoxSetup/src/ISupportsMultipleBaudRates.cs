/*
 * Exposes a read-only value for the new serial baud rate.
 */
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public interface ISupportsMultipleBaudRates
    {
        SerialBaudRate NewBaudRate { get; }
    }
}
