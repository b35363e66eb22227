/*
 * Checks for a newer release and opens release notes once per version, persisting user preferences
 * in application settings. CheckForUpdatesAsync runs only when the check was requested explicitly
 * or automatic checks are enabled. It then gets the proxy, tests connectivity and queries the
 * update service, logging any failure and stopping there. With nothing to install it can show an
 * up-to-date dialog; otherwise it shows the updater dialog. Both dialogs write the user's
 * automatic-check choice back to settings. UI work is marshalled through a dispatcher captured at
 * construction, because the code after each await may not run on the UI thread.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.Core.MindTouch;
using Melmevo.Core.Updater;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.Web;

internal sealed class UpdateChecker
{
    /// <summary>
    /// True for a user-requested check; it both bypasses the automatic-check setting and enables
    /// the up-to-date dialog.
    /// </summary>
    private readonly bool showUpToDateWindow;
    private readonly Dispatcher dispatcher;
    /// <summary>
    /// Set on each CheckForUpdatesAsync call, so a later call replaces the callback of an earlier
    /// one.
    /// </summary>
    private Action onCompleted;

    private void OnCompleted() => this.onCompleted?.Invoke();

    public UpdateChecker(bool showUpToDateWindow = false)
    {
        this.showUpToDateWindow = showUpToDateWindow;
        this.dispatcher = Application.Current.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Completion is also reported through onCompleted. It is not called on the early return
    /// below or when the check throws.
    /// </summary>
    public async Task CheckForUpdatesAsync(Action onCompleted = null)
    {
        var checkForUpdatesAutomatically = Settings.Default.CheckForUpdatesAutomatically;
        // Example: an automatic startup check with the setting off returns here, and onCompleted
        // is not stored or called.
        if (!this.showUpToDateWindow && !checkForUpdatesAutomatically)
        {
            return;
        }

        this.onCompleted = onCompleted;
        var result = new CheckForUpdates.Result(null, null, null);
        var proxyInfo = await ProxyHelper.GetProxyAsync();
        bool internetAvailable = await NetworkHelper.InternetAvailableAsync(proxyInfo.Proxy);
        if (internetAvailable)
        {
            try
            {
                result = await new CheckForUpdates(
                    CheckForUpdates.Product.SatGenX,
                    Assembly.GetEntryAssembly(),
                    Resources.MainWindow_SatGenTitle).GetAsync();
            }
            catch (Exception exception)
            {
                RLLogger.GetLogger().LogException(exception, false);
                return;
            }

            // Metrics are pushed only after a successful online check.
            ViewModelLocator.Get<IMetricsService>().Push();
        }

        // Local function capturing result and checkForUpdatesAutomatically; it reassigns the
        // latter with the dialog's value before saving it.
        void ShowUpToDateCallback()
        {
            var updaterWindow = new Melmevo.WPF.Controls.UpdaterWindow(result, null)
            {
                UpToDate = true,
                CheckForUpdatesAutomatically = checkForUpdatesAutomatically,
                UpdatesPreChecked = true,
                Owner = Application.Current.MainWindow
            };

            updaterWindow.ShowDialog();
            checkForUpdatesAutomatically = updaterWindow.CheckForUpdatesAutomatically;
            this.SaveCheckForUpdatesAutomaticallyState(checkForUpdatesAutomatically);
        }

        if (!internetAvailable || result.HasError || result.NothingToDo)
        {
            if (showUpToDateWindow)
            {
                // Invoke is synchronous, so OnCompleted below runs only after the dialog has
                // closed.
                this.dispatcher.Invoke((Action)ShowUpToDateCallback);
            }

            this.OnCompleted();
            return;
        }

        // ShowUpdateWindow calls OnCompleted itself once its dialog closes.
        this.ShowUpdateWindow(result);
    }

    /// <summary>
    /// Check if the latest release notes match the last version viewed by the user. If not, open them.
    /// </summary>
    public async Task ShowReleaseNotesAsync()
    {
        // ToString(3) keeps major.minor.build, so a change only in the revision number does not
        // reopen the notes.
        var versionString = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

        if (versionString == null || string.Equals(versionString, Melmevo.SatGen.Properties.Settings.Default.LastReleaseNotesVersionDisplayed))
        {
            return;
        }

        var proxyInfo = await ProxyHelper.GetProxyAsync();
        bool internetAvailable = await NetworkHelper.InternetAvailableAsync(proxyInfo.Proxy);

        // Offline, the version is not recorded, so the notes are tried again on the next call.
        if (!internetAvailable)
        {
            return;
        }

        try
        {
            MindTouchHelper.MindTouchLaunchCommand.Execute(Resources.ReleaseNotesAddress);
        }
        catch
        {
            // Fallback when the help launcher throws: the backup address is opened through the
            // shell.
            Process.Start(new ProcessStartInfo(Resources.ReleaseNotesBackupAddress) { UseShellExecute = true });
        }
        finally
        {
            // Recorded in finally so the notes are not reopened for this version, even when the
            // fallback launch throws and the exception propagates.
            Melmevo.SatGen.Properties.Settings.Default.LastReleaseNotesVersionDisplayed = versionString;
            Melmevo.SatGen.Properties.Settings.Default.Save();
        }
    }

    private void SaveCheckForUpdatesAutomaticallyState(bool state)
    {
        // Skips the settings write when the dialog left the preference unchanged.
        if (Melmevo.SatGen.Properties.Settings.Default.CheckForUpdatesAutomatically == state)
        {
            return;
        }

        Melmevo.SatGen.Properties.Settings.Default.CheckForUpdatesAutomatically = state;
        Melmevo.SatGen.Properties.Settings.Default.Save();
    }

    private void ShowUpdateWindow(CheckForUpdates.Result result)
    {
        // Invoke blocks until the dialog closes, so the preference is saved and completion
        // reported only afterwards.
        this.dispatcher.Invoke(
                () =>
                    {
                        var updaterWindow = new Melmevo.WPF.Controls.UpdaterWindow(
                            result.Software,
                            result.Settings,
                            result.HelpPages,
                            null)
                        {
                            AutomaticShutDown = true,
                            DisplayCurrentVersionRevision = false,
                            DontShutDownAfterInstall = false,
                            Owner = Application.Current.MainWindow,
                            UpdatesPreChecked = true,
                            CheckForUpdatesAutomatically = Melmevo.SatGen.Properties.Settings.Default.CheckForUpdatesAutomatically
                        };
                        updaterWindow.ShowDialog();
                        this.SaveCheckForUpdatesAutomaticallyState(updaterWindow.CheckForUpdatesAutomatically);
                        this.OnCompleted();
                    });
    }
}
