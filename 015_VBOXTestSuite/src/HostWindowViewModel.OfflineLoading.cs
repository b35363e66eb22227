/*
 * Loads offline sessions for this host and feeds their records to every active plugin view model,
 * reporting progress through SampleCount. When loading finishes, the completion callback runs on
 * the UI dispatcher to clear the loading state and warn about missing channels. It then moves
 * loaded files to the front of a recent-files list capped at ten entries and removes this host's
 * sessions that did not load. A release-notes tab is added only once online running and offline
 * loading have stopped. A single progress helper turns progress bar messages into post-process or
 * status progress values on the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using System.ComponentModel;
using Melmevo.WPF.Utilities;
using System.Windows;
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.DataSource;
using VBOXTestSuite.Online;
using System.Windows.Input;
using Melmevo.Utilities;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using CommunityToolkit.Mvvm.Messaging;

namespace VBOXTestSuite
{
  public partial class HostWindowViewModel : INotifyPropertyChanged, IRibbonWindowViewModel, IRequiredOnlineChannelsProvider, IDisposable, IPluginHostWindowViewModel
  {
    #region Offline
    async Task LoadOffline(VbbSession session)
    {
      // The progress range is reset to a fixed maximum of 1000 before rescanning; the callback
      // then overwrites SampleCount as records are counted.
      SampleCount = 0;
      MaxSampleCount = 1000;

      var distributor = new SessionRecordsDistributor();
      // Only plugins whose ViewModel is non-null receive records, and the shared
      // fileLoadCancellationToken lets a cancel stop the rescan.
      await distributor.ReScanSession(hostId, IsOnline, session,
        ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel).ToList(), sampleCount => SampleCount = sampleCount, ignoreNonVisible: true, cancellationToken: fileLoadCancellationToken);
    }

    async Task LoadOfflineSessions(SessionRecordsDistributor distributor, List<string> vboFilesToOpen, List<CanFullSignal> signals, Dictionary<string, AscFileMapping> vbbFileAscFileMapping, bool disableFilters)
    {
      // The second item of each progress tuple becomes SampleCount, and the completion callback
      // hands the result and the same pending file list to OfflineFilesLoaded.
      await distributor.LoadOfflineFiles(hostId, vboFilesToOpen,
        ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel).ToList(),
        sessionInitiated => SessionInitiated(sessionInitiated),
        progress => SampleCount = progress.Item2,
        fileLoadCancellationToken, disableFilters,
        files => OfflineFilesLoaded(files, vboFilesToOpen),
        signals, vbbFileAscFileMapping);
    }

    /// <summary>
    /// Item1 holds the sessions, Item2 is a flag that clears the pending file list and loading
    /// state, and Item3 holds the flags of the channels that are missing.
    /// </summary>
    void OfflineFilesLoaded((List<SessionBase>, bool, VBoxChannel) files, List<string> vboFilesToOpen)
    {
      Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
      {
        SessionLoading = false;
        // Clearing SessionLoading affects command availability, so WPF is asked to re-evaluate
        // CanExecute at once rather than waiting for the next input event.
        CommandManager.InvalidateRequerySuggested();
        if (files.Item3 != 0)
        {
          // Each defined flag that shares bits with Item3 is appended with a trailing comma. For
          // example, two missing channels A and B give "A,B,", which the next line trims to "A,B".
          string missingChannels = Enum.GetValues(typeof(VBoxChannel)).Cast<VBoxChannel>()
            .Where(channel => (channel & files.Item3) != 0)
            .Aggregate(string.Empty, (text, channel) => text + channel.ToString() + ",");
          missingChannels = missingChannels.Substring(0, missingChannels.Length - 1);
          MessageBoxHelper.ShowMessage(mainWindow, string.Format(VBOXTestSuite.Properties.Resources.ChannelMissingMessage, missingChannels), VBOXTestSuite.Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
        }
      });

      var settings = VBOXTestSuite.Properties.Settings.Default;
      // The setting is null until a file has been stored, so it is created on first use.
      if (settings.RecentFilesUsed == null)
      {
        settings.RecentFilesUsed = new StringCollection();
      }

      if (files.Item2)
      {
        vboFilesToOpen.Clear();
        SessionLoading = false;
        FileLoadingCancellable = false;
      }

      // Sessions that failed to load are left out of the recent list.
      foreach (SessionBase session in files.Item1.Where(c => c.IsLoaded))
      {
        if (!settings.RecentFilesUsed.Contains(session.CurrentFileName))
        {
          // A new file goes to the front, and the oldest entries are dropped from the end. For
          // example, 10 entries plus 1 gives 11, and one is removed to leave 10.
          settings.RecentFilesUsed.Insert(0, session.CurrentFileName);
          while (settings.RecentFilesUsed.Count > 10)
          {
            settings.RecentFilesUsed.RemoveAt(settings.RecentFilesUsed.Count - 1);
          }
          settings.Save();
        }
        else
        {
          // A file already in the list is moved to the front instead of being added twice.
          settings.RecentFilesUsed.Remove(session.CurrentFileName);
          settings.RecentFilesUsed.Insert(0, session.CurrentFileName);
          settings.Save();
        }
      }

      // Raises a change notification for RecentFiles so bindings re-read the updated list.
      PropertyChanged.Raise(this, "RecentFiles", false);

      // ToList takes a snapshot of the unloaded sessions before RemoveSession runs on each one.
      SessionsMaster.Instance.GetSessions(HostId).Where(c => !c.IsLoaded).ToList()
        .ForEach(sessionNotLoaded => RemoveSession(sessionNotLoaded.SessionKey, false, false, null));
    }
    #endregion

    #region Release Notes
    /// <summary>
    /// Polls every 100 ms until neither online running nor offline loading is active, then adds the
    /// tab on the UI dispatcher; any exception it throws is caught and ignored.
    /// </summary>
    async Task AddReleaseNotesTabWhenIdle(string releaseNotesUrl)
    {
      while (IsOnlineRunningOrOfflineLoading)
      {
        await Task.Delay(100);
      }

      Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
      {
        try
        {
          AddReleaseNotesTab(releaseNotesUrl);
        }
        catch
        {
        }
      });
    }
    #endregion
  }

  #region Progress Bar
  /// <summary>
  /// Kept as a single instance in a static field, so the weakly held messenger registration stays
  /// alive; only the view model from the first Initialise call is used.
  /// </summary>
  public class ProgressBarHelper
  {
    private static ProgressBarHelper helper;
    private HostWindowViewModel parent;

    private ProgressBarHelper(HostWindowViewModel hm)
    {
      parent = hm;
      WeakReferenceMessenger.Default.Register<ProgressBarMessage>(this, (r, m) => MessageReceived(m));
    }

    internal static void Initialise(HostWindowViewModel hm)
    {
      if (helper == null)
      {
        helper = new ProgressBarHelper(hm);
      }
    }

    private void MessageReceived(ProgressBarMessage obj)
    {
      int factor = 0;
      // A step of 0 defaults to 100, so the factor becomes a percentage. For example, value 50 of
      // max 200 gives 50*100/200 = 25.
      int step = (obj.ProgressStep == 0) ? 100 : obj.ProgressStep;
      if (obj.ProgressMax != 0)
      {
        factor = (int)Math.Round(obj.ProgressValue * step / obj.ProgressMax);
      }

      if (obj.ProgressBarType == eProgressBarType.PreOrPostProcess)
      {
        // A ProgressMax of 0 ends post-processing and resets its text and progress.
        parent.PostProcessing = obj.ProgressMax != 0;
        if (parent.PostProcessing)
        {
          parent.PostProcessProgressMax = step;
          // The UI is refreshed only when the scaled value changes, which limits DoEvents calls.
          if (factor != parent.PostProcessProgress)
          {                
            parent.PostProcessText = obj.ProgressMessage;
            parent.PostProcessProgress = factor;
            CommandHelper.DoEvents(DispatcherPriority.Background); // causes UI to refresh and process this message
          }
        }
        else
        {
          parent.PostProcessProgress = 0;
          parent.PostProcessText = string.Empty;
        }
      }
      else if (obj.ProgressBarType == eProgressBarType.Status)
      {
        // The status bar uses the step as its maximum and the scaled factor as its value.
        parent.StatusProgressMax = step;
        if (parent.StatusProgressMax != 0)
        {
          if (obj.ProgressValue != parent.StatusProgress)
          {
            parent.StatusProgress = factor;
            parent.StatusMessage = obj.ProgressMessage;
            CommandHelper.DoEvents(DispatcherPriority.Background); // causes UI to refresh and process this message
          }
        }
        else
        {
          parent.StatusProgress = 0;
          parent.StatusMessage = string.Empty;
        }
      }
    }
  }
  #endregion

  #region Menu Items
  /// <summary>
  /// Text and icon are fixed at construction, while the submenu list is exposed directly for
  /// callers to fill.
  /// </summary>
  public class MenuItem
  {
    private readonly string text;
    private readonly string iconSource;
    private List<MenuItem> submenus = new List<MenuItem>();

    public MenuItem(string text, string iconSource)
    {
      this.text = text;
      this.iconSource = iconSource;
    }

    public string IconSource
    {
      get { return iconSource; }
    }

    public string Text
    {
      get { return text; }
    }

    public List<MenuItem> SubMenus
    {
      get { return submenus; }
    }
  }
  #endregion
}
