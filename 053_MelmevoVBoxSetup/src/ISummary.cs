/*
 * Exposes a read-only Summary object for the unit.
 */
namespace Melmevo.VBox.Setup
{
    public interface ISummary
    {
        Summary Summary { get; }
    }
}
