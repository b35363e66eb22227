/*
 * Exposes a flag for item index updates and a method to force one.
 */
namespace Melmevo.VBox.Setup
{
    public interface IForceItemIndexUpdate
    {
        bool UpdateItemIndex { get; }

        void ForceUpdateItemIndex();
    }
}
