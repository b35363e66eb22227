/*
 * Declares two ICommand properties, AddItem and RemoveItem, for implementers to expose to command
 * bindings.
 */
namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    public interface IAddRemoveItem
    {
        ICommand AddItem { get; }

        ICommand RemoveItem { get; }
    }
}
