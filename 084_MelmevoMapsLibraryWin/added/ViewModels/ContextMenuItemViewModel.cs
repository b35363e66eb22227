namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    /// One item of the map's context menu: its text and the command it runs. A null item in the
    /// menu's collection is shown as a separator.
    /// </summary>
    public class ContextMenuItemViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuItemViewModel"/> class.
        /// </summary>
        /// <param name="header">The text of the item.</param>
        /// <param name="command">The command the item runs.</param>
        public ContextMenuItemViewModel(string header, ICommand command)
        {
            Header = header;
            Command = command;
        }

        /// <summary>
        /// Gets the text of the item.
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Gets the command the item runs.
        /// </summary>
        public ICommand Command { get; }
    }
}
