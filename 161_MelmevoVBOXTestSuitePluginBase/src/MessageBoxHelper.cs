using System;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// All overloads funnel into the owner-taking ShowMessage, which handles test mode and thread
/// marshalling.
/// </summary>
public class MessageBoxHelper
{
    /// <summary>
    /// Used by tests to intercept message box calls. Set before calling code that shows message box; clear after.
    /// When set and test mode, handler receives (message, caption, button) and returns the result without showing UI.
    /// </summary>
    public static Func<string, string, MessageBoxButton, MessageBoxResult> TestMessageBoxHandler { get; set; }

    /// <summary>
    /// Shows a message box with OK button.
    /// </summary>
    /// <param name="message">The message to display</param>
    /// <returns>MessageBoxResult</returns>
    public static MessageBoxResult ShowMessage(string message)
    {
        return ShowMessage(message, null, MessageBoxButton.OK,
                           MessageBoxImage.None, MessageBoxResult.OK);
    }

    /// <summary>
    /// Shows a message box with specified button(s).
    /// </summary>
    /// <param name="message">The message to display</param>
    /// <param name="caption">Provides caption to message box</param>
    /// <param name="button">Button(s) to show on message box. Valid values: OK, OKCancel, YesNo, YesNoCancel</param>
    /// <returns>MessageBoxResult</returns>
    public static MessageBoxResult ShowMessage(string message, string caption,
        MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
        MessageBoxResult defaultResult = MessageBoxResult.OK)
    {
        return ShowMessage(message, caption, null, button, image, defaultResult);
    }

    /// <summary>
    /// Shows a message box with OK button.
    /// </summary>
    /// <param name="owner">Handle that would own the message box</param>
    /// <param name="message">The message to display</param>
    /// <returns>MessageBoxResult</returns>
    public static MessageBoxResult ShowMessage(Window owner, string message)
    {
        return ShowMessage(message, null, owner, MessageBoxButton.OK,
                           MessageBoxImage.None, MessageBoxResult.OK);
    }

    /// <summary>
    /// Shows a message box with specified button(s).
    /// </summary>
    /// <param name="owner">Handle that would own the message box</param>
    /// <param name="message">The message to display</param>
    /// <param name="caption">Provides caption to message box</param>
    /// <param name="button">Button(s) to show on message box. Valid values: OK, OKCancel, YesNo, YesNoCancel</param>
    /// <returns>MessageBoxResult</returns>
    public static MessageBoxResult ShowMessage(Window owner, string message, string caption,
        MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
        MessageBoxResult defaultResult = MessageBoxResult.OK)
    {
        return ShowMessage(message, caption, owner, button, image, defaultResult);
    }

    /// <summary>
    /// Shows a message box with specified caption, owner, and button.
    /// </summary>
    /// <param name="message">The message to display</param>
    /// <param name="caption">Provides caption to message box</param>
    /// <param name="owner">Handle that would own the message box</param>
    /// <param name="button">Button(s) to show on message box</param>
    /// <returns>MessageBoxResult</returns>
    public static MessageBoxResult ShowMessage(string message, string caption, Window owner,
        MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
        MessageBoxResult defaultResult = MessageBoxResult.OK)
    {
        // In test mode no UI is shown, so unattended runs never block on a dialog.
        if (PluginViewModelBase.IsInTestMode)
        {
            Melmevo.Utilities.RLLogger.GetLogger().LogMessage("Message box: " + message);
            // The handler is static and shared, so a test that sets it must clear it or later
            // tests receive its answers.
            if (TestMessageBoxHandler != null)
            {
                // Image and defaultResult are not passed; the handler decides from message,
                // caption and button only.
                return TestMessageBoxHandler(message, caption, button);
            }
            // Without a handler, Yes is the answer for yes/no prompts and OK for the rest, so
            // OKCancel yields OK, never Cancel.
            return button switch
            {
                MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel => MessageBoxResult.Yes,
                _ => MessageBoxResult.OK
            };
        }
        // Holds the value set inside the delegate; Invoke is synchronous, so it is assigned before
        // return.
        var result = MessageBoxResult.OK;
        // Marshals to the UI thread so the box can be shown from background callers; on the UI
        // thread itself it runs directly.
        Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            result = Xceed.Wpf.Toolkit.MessageBox.Show(owner, message, caption, button, image, defaultResult);
        });
        return result;
    }
}
