namespace Melmevo.MapsLibrary.Win.Helper
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Helpers for the windows that hold the map's controls.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Moves an open popup back onto its placement target after the window has moved or been
        /// resized (a popup does not follow its window by itself). Nudging the horizontal offset
        /// makes WPF lay the popup out again.
        /// </summary>
        /// <param name="popup">The popup to reposition.</param>
        public static void RepositionPopup(Popup popup)
        {
            if (popup == null || !popup.IsOpen)
            {
                return;
            }

            var offset = popup.HorizontalOffset;
            popup.HorizontalOffset = offset + 1;
            popup.HorizontalOffset = offset;
        }
    }
}
