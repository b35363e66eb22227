namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A connector drawn after the toggle button with the same id, joining it to the next one.
    /// </summary>
    public class ToggleButtonConnectingItem : IToggleButtonItem
    {
        public ToggleButtonConnectingItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
