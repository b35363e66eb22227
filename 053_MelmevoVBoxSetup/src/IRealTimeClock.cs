/*
 * Gives read and write access to the real-time clock settings object.
 */
namespace Melmevo.VBox.Setup
{
    public interface IRealTimeClock
    {
        RealTimeClock RealTimeClock { get; set;  }
    }
}
