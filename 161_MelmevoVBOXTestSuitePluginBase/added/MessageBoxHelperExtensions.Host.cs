using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The message box of <see cref="MessageBoxHelper"/> owned by a window, called on the window
    /// (the host's form of the same call; test mode answers without showing it).
    /// </summary>
    public static class MessageBoxHelperExtensions
    {
        public static MessageBoxResult ShowMessage(this Window owner, string message, string caption,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            return MessageBoxHelper.ShowMessage(owner, message, caption, button, image, defaultResult);
        }
    }
}
