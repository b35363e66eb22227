using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit's real time clock.
    /// </summary>
    public class RealTimeClock : BasePropertyChanged
    {
    }
}
