/*
 * Declares a single ICommand property, LoadSettings, for implementers to expose to command
 * bindings.
 */
namespace Melmevo.VBox.Setup
{
    using System.Windows.Input;

    public interface ILoadSettings
    {
        ICommand LoadSettings { get; }
    }
}
