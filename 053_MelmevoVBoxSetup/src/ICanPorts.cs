/*
 * Exposes a read-only collection of CAN port settings for a unit.
 */
using System.Collections.ObjectModel;

namespace Melmevo.VBox.Setup
{
    public interface ICanPorts
    {
        ReadOnlyCollection<ICanPortSettings> CanPorts { get; }
    }
}
