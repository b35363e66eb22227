using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The unit's real time clock.
    /// </summary>
    public class RealTimeClock : BasePropertyChanged
    {
        /// <summary>
        /// Called when the module is made; like the analogue inputs the clock is read when it is
        /// shown, so nothing is done here.
        /// </summary>
        internal void Create()
        {
        }
    }
}
