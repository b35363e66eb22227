namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// One entry of a bar of toggle buttons (a category tab): a button, or a connector drawn
    /// between two buttons.
    /// </summary>
    public interface IToggleButtonItem
    {
        /// <summary>The id of the item; a connector has the id of the button before it.</summary>
        string Id { get; }
    }
}
