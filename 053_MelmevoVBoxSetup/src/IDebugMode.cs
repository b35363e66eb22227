/*
 * Declares a single operation that clears a unit's debug mode.
 */
namespace Melmevo.VBox.Setup
{
    public interface IDebugMode
    {
        void ClearDebugMode();
    }
}
