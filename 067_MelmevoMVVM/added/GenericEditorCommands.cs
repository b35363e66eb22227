using System.Windows.Input;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Commands the set-up views send up to the dialog that hosts them.
    /// </summary>
    public static class GenericEditorCommands
    {
        /// <summary>
        /// Shows the dialog's progress indicator; the parameter "false" hides it again.
        /// </summary>
        public static readonly RoutedUICommand ShowProgressBar = new RoutedUICommand("Show progress bar", "ShowProgressBar", typeof(GenericEditorCommands));
    }
}
