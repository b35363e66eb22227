using Microsoft.Toolkit.Uwp.Notifications;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using System.Windows;

/// <summary>
/// Shows modal dialogs on the UI thread and desktop toast notifications. Every dialog call blocks
/// its caller until the user closes the dialog.
/// </summary>
internal class MessagingService : IMessagingService
{
    #region Methods

    /// <inheritdoc/>
    public void Initialise()
    {
        ToastNotificationManagerCompat.OnActivated += toastArgs =>
        {
            // Obtain the arguments from the notification
            ToastArguments args = ToastArguments.Parse(toastArgs.Argument);

            // Obtain any user input (text boxes, menu selections) from the notification
            var userInput = toastArgs.UserInput;

            // Need to dispatch to UI thread if performing UI operations
            Application.Current.Dispatcher.Invoke(delegate
            {
            });
        };
    }

    /// <inheritdoc/>
    public MessageResult ShowAlert(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Alert);
    }

    /// <inheritdoc/>
    public MessageResult ShowConfirmation(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Confirmation);
    }

    /// <inheritdoc/>
    public MessageResult ShowError(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Error);
    }

    /// <inheritdoc/>
    public void ShowError(string message, Exception ex)
    {
        // The flag is true because the caller's message is shown as a header above the exception
        // details.
        this.ShowException(ex, true, message);
    }

    /// <inheritdoc/>
    public void ShowException(Exception exception)
    {
        this.ShowException(exception, false, null);
    }

    /// <inheritdoc/>
    public MessageResult ShowInformation(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Information);
    }

    /// <inheritdoc/>
    public void ShowNotification(string title, string text, string? buttonText = null, Uri? buttonContentUri = null, Uri? heroImageUrl = null, Uri? inlineImageUrl = null)
    {
        // Any failure while building or showing the toast is discarded, so ShowNotification never
        // throws to its caller.
        try
        {
            ToastContentBuilder builder = new ToastContentBuilder()
            .AddText(title)
            .AddAttributionText(text)
            .SetToastDuration(ToastDuration.Short);

            if (buttonContentUri != null)
            {
                // Activating the toast launches buttonContentUri through protocol activation
                // instead of reactivating the app.
                builder.SetProtocolActivation(buttonContentUri);
            }

            if (heroImageUrl != null)
            {
                builder.AddHeroImage(heroImageUrl);
            }

            if (inlineImageUrl != null)
            {
                builder.AddInlineImage(inlineImageUrl);
            }

            // Send the notification to the app's queue
            builder.Show();
        }
        catch
        {
        }
    }

    /// <inheritdoc/>
    public MessageResult ShowQuestion(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Question);
    }

    /// <inheritdoc/>
    public MessageResult ShowWarning(string message)
    {
        return this.ShowMessage(message, DialogWindow.DialogType.Warning);
    }

    /// <summary>
    /// Shows a message.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="type">The type of message.</param>
    /// <returns>The result.</returns>
    private MessageResult ShowMessage(string message, DialogWindow.DialogType type)
    {
        // Dispatcher.Invoke runs the dialog on the UI thread and blocks the calling thread until
        // it closes, so background callers still get the result synchronously.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            DialogWindow dialog = new DialogWindow(message, type);
            // The main window becomes the owner only once it has loaded. Before that, for example
            // during start-up, the dialog is shown without an owner.
            if (Application.Current.MainWindow.IsLoaded)
            {
                dialog.Owner = Application.Current.MainWindow;
            }

            dialog.ShowDialog();
            return dialog.Result;
        });
    }

    /// <summary>
    /// Shows a message.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <param name="hasInnerError">If the exception was wrapped for display to the user.</param>
    /// <param name="headerMessage">The header message.</param>
    private void ShowException(Exception exception, bool hasInnerError, string? headerMessage = null)
    {
        // The exception dialog follows the same UI-thread and owner rules as ShowMessage, but no
        // result is returned.
        Application.Current.Dispatcher.Invoke(() =>
        {
            ExceptionDialogWindow dialog = new ExceptionDialogWindow(exception, hasInnerError, headerMessage);
            if (Application.Current.MainWindow.IsLoaded)
            {
                dialog.Owner = Application.Current.MainWindow;
            }

            dialog.ShowDialog();
        });
    }

    #endregion
}
