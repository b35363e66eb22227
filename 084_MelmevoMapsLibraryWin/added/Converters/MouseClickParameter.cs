namespace Melmevo.MapsLibrary.Win.Converters
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// A mouse press or release on the map, as handed to the map view model's drag commands.
    /// </summary>
    public class MouseClickParameter
    {
        public MouseClickParameter(Point position, MouseButton mouseButton, bool isContextMenuOpen)
        {
            Position = position;
            MouseButton = mouseButton;
            IsContextMenuOpen = isContextMenuOpen;
        }

        /// <summary>Gets the position on the map control.</summary>
        public Point Position { get; }

        /// <summary>Gets the button pressed or released.</summary>
        public MouseButton MouseButton { get; }

        /// <summary>Gets a value indicating whether the map's context menu was open.</summary>
        public bool IsContextMenuOpen { get; }
    }
}
