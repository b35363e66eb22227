namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using Melmevo.SessionManager.Messages;
    using Melmevo.VBOXTestSuite.PluginBase;

    /// <summary>
    /// Passes the records of the host's sessions to the active plug-ins: the files opened (each a
    /// session of <see cref="SessionsMaster"/>), a session scanned again after a configuration
    /// change, and the online session's records as the unit sends them. Each plug-in is told of
    /// a scan's start, gets every record with the channels it requires, and is told of the end.
    /// </summary>
    public class SessionRecordsDistributor
    {
        /// <summary>Told of each file that the loader refuses, with the loader's exception (the host tells the user).</summary>
        public Action<Exception> FileLoadFailed { get; set; }

        /// <summary>
        /// Opens the files one after the other into sessions of the host and scans each through
        /// the plug-ins; reports each session opened, the records passed, and at the end the
        /// sessions opened, whether the list was finished, and the standard channels that the
        /// plug-ins required and no session had.
        /// </summary>
        public async Task LoadOfflineFiles(string hostId, List<string> files, List<PluginViewModelBase> plugins,
            Action<SessionBase> sessionInitiated, Action<(string, int)> progress, CancellationToken cancellationToken,
            bool disableFilters, Action<(List<SessionBase>, bool, VBoxChannel)> filesLoaded,
            List<CanFullSignal> signals, Dictionary<string, AscFileMapping> vbbFileAscFileMapping)
        {
            var loader = new FileLoadService();
            var opened = new List<SessionBase>();
            VBoxChannel missing = VBoxChannel.None;
            bool finished = true;
            foreach (string file in files.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    finished = false;
                    break;
                }

                object[] prms = file.EndsWith(".asc", StringComparison.InvariantCultureIgnoreCase) ? new object[] { signals }
                    : vbbFileAscFileMapping != null && vbbFileAscFileMapping.TryGetValue(file, out var mapping) ? new object[] { mapping }
                    : new object[0];
                SessionBase session;
                try
                {
                    session = await loader.OpenFileSessionAsync(hostId, file, null, cancellationToken, disableFilters, null, prms);
                    if (session == null)
                    {
                        continue;
                    }

                    // The session's own scan stores its records and marks it loaded before the plug-ins see them.
                    var forData = plugins.SelectMany(p => p.GetService().GetRequiredChannelsForData(p, session, true).Select(c => c.Chnl)).ToList();
                    var forTest = plugins.SelectMany(p => p.GetService().GetRequiredChannelsForTest(p, session)).ToList();
                    if (session is VbbSession vbbSession)
                    {
                        await vbbSession.ScanAsync(forData, forTest, cancellationToken: cancellationToken);
                    }
                    else if (session is InMemorySessionBase inMemorySession)
                    {
                        await inMemorySession.ScanAsync(forData, forTest, cancellationToken: cancellationToken);
                    }
                }
                catch (Exception error) when (!(error is OperationCanceledException))
                {
                    // A file that the loader refuses (no data, rows that are not numbers) is left out; the other files load.
                    this.FileLoadFailed?.Invoke(error);
                    continue;
                }

                SessionsMaster.Instance.AddSession(session);
                opened.Add(session);
                sessionInitiated?.Invoke(session);
                missing |= MissingStandardChannels(session, plugins);
                int count = 0;
                await Task.Run(() => Scan(session, plugins, false, opened.Count == files.Count, opened.Select(c => c.SessionKey).ToList(), false, null, false,
                    recordCount => progress?.Invoke((file, count = recordCount)), cancellationToken, false));
            }

            filesLoaded?.Invoke((opened, finished, missing));
        }

        /// <summary>Scans one session of the host through the plug-ins again.</summary>
        public Task ReScanSession(string hostId, bool isOnline, SessionBase session, List<PluginViewModelBase> plugins, Action<int> progress,
            Action finished = null, List<ChannelInfo> smoothLevelChangedChannels = null, bool reloadingAfterLatLongChannelChange = false,
            CancellationToken cancellationToken = default(CancellationToken), bool ignoreNonVisible = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (session != null)
                    {
                        Scan(session, plugins, true, true, new List<string> { session.SessionKey }, isOnline, smoothLevelChangedChannels,
                            reloadingAfterLatLongChannelChange, progress, cancellationToken, ignoreNonVisible);
                    }
                }
                finally
                {
                    finished?.Invoke();
                }
            });
        }

        /// <summary>Scans every session of the host through the plug-ins again, in the order they were opened.</summary>
        public Task ReScanAllSessions(string hostId, bool isOnline, List<PluginViewModelBase> plugins, Action<int> progress, Action finished,
            List<ChannelInfo> smoothLevelChangedChannels, bool reloadingAfterLatLongChannelChange, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                try
                {
                    var sessions = SessionsMaster.Instance.GetSessions(hostId).Where(c => !(c is OnlineSession)).ToList();
                    for (int i = 0; i < sessions.Count && !cancellationToken.IsCancellationRequested; i++)
                    {
                        Scan(sessions[i], plugins, true, i == sessions.Count - 1, sessions.Select(c => c.SessionKey).ToList(), isOnline,
                            smoothLevelChangedChannels, reloadingAfterLatLongChannelChange, progress, cancellationToken, false);
                    }
                }
                finally
                {
                    finished?.Invoke();
                }
            });
        }

        /// <summary>
        /// From now on passes each record that the online session receives to the host's active
        /// plug-ins, until the session is closed.
        /// </summary>
        public void OnlineSessionInitiated(OnlineSession session, HostWindowViewModel host)
        {
            foreach (var plugin in ActivePlugins(host))
            {
                plugin.GetService().SessionScanInitiatedMain(plugin, session);
            }

            // One online session at a time: a new one replaces the last one's registration.
            WeakReferenceMessenger.Default.Unregister<DataReceivedMessage>(this);
            WeakReferenceMessenger.Default.Register<DataReceivedMessage>(this, (recipient, message) =>
            {
                if (message.Session != session)
                {
                    return;
                }

                foreach (var plugin in ActivePlugins(host))
                {
                    plugin.GetService().RecordsReceivedMain(plugin, session, message.RecordReceived, true, true, (int)message.ProgressPercentage);
                }
            });
        }

        private static List<PluginViewModelBase> ActivePlugins(HostWindowViewModel host)
        {
            return host.ActivePlugins.Where(d => d.ViewModel != null).Select(d => d.ViewModel).ToList();
        }

        /// <summary>The standard channels that the plug-ins require for the session and the session lacks.</summary>
        private static VBoxChannel MissingStandardChannels(SessionBase session, List<PluginViewModelBase> plugins)
        {
            VBoxChannel missing = VBoxChannel.None;
            foreach (var plugin in plugins)
            {
                foreach (var (channel, _) in plugin.GetService().GetRequiredChannelsForData(plugin, session, true))
                {
                    if (channel.StandardChannel != VBoxChannel.None && !session.AllAvailableChannels.Any(c => c.StandardChannel == channel.StandardChannel))
                    {
                        missing |= channel.StandardChannel;
                    }
                }
            }

            return missing;
        }

        private static void Scan(SessionBase session, List<PluginViewModelBase> plugins, bool rescanning, bool allSessionsLoaded, List<string> sessionsJustLoaded,
            bool isOnline, List<ChannelInfo> smoothLevelChangedChannels, bool reloadingAfterLatLongChannelChange, Action<int> progress,
            CancellationToken cancellationToken, bool ignoreNonVisible)
        {
            foreach (var plugin in plugins.Where(p => !ignoreNonVisible || p.IsVisible))
            {
                var service = plugin.GetService();
                if (rescanning)
                {
                    service.InitialiseRescan(plugin, session);
                }

                service.SessionScanInitiatedMain(plugin, session);
                var channels = service.GetRequiredChannelsForData(plugin, session, !rescanning).Select(c => c.Chnl).ToList();
                IEnumerable<ChannelsRecord> records = session is VbbSession vbb ? vbb.GetAllRecords(channels)
                    : session is InMemorySessionBase inMemory ? inMemory.GetAllRecords(channels)
                    : Enumerable.Empty<ChannelsRecord>();
                int total = Math.Max(1, session.GPSGroupRecordCount);
                int count = 0;
                bool aborted = false;
                foreach (var record in records)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        aborted = true;
                        break;
                    }

                    count++;
                    service.RecordsReceivedMain(plugin, session, record, true, true, Math.Min(100, count * 100 / total));
                    progress?.Invoke(count);
                }

                if (aborted)
                {
                    if (rescanning)
                    {
                        service.SessionReScanCancelledMain(plugin, session);
                    }
                    else
                    {
                        service.SessionScanAbortedMain(plugin, session);
                    }
                }
                else
                {
                    service.SessionScanFinishedMain(plugin, session, allSessionsLoaded, sessionsJustLoaded, rescanning,
                        smoothLevelChangedChannels ?? new List<ChannelInfo>(), false, false, reloadingAfterLatLongChannelChange);
                }
            }
        }
    }
}
