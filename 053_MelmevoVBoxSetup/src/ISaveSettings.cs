/*
 * Declares a single ICommand property, SaveSettings, for implementers to expose to command
 * bindings.
 */
namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    public interface ISaveSettings
    {
        ICommand SaveSettings { get; }
    }
}
