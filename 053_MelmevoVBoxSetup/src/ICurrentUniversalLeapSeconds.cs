/*
 * Holds a settable, nullable integer leap-second value for the unit.
 */
namespace Melmevo.VBox.Setup
{
    public interface ICurrentUniversalLeapSeconds
    {
        int? CurrentUniversalLeapSecond { get; set; }
    }
}
