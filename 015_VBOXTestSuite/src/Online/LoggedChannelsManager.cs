/*
 * Builds the list of channels the connected unit logs, with one entry per channel in each group,
 * and decides which of them the unit must send over serial. Outside telemetry mode the constructor
 * reads that list from the unit, detects a CAN hub and forces the essential navigation channels
 * onto serial. After that it reacts to configuration and channel-requirement messages. It sets the
 * required channels against a cap of 32 and pushes the changes to the unit in background tasks
 * that retry. The message handlers and Dispose share disposeLocker, and the retry loops stop once
 * disposed is set.
 */
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.FluentApi;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VBOXTestSuite.Dialogs;

namespace VBOXTestSuite.Online
{
    public class LoggedChannelsManager : IDisposable
    {

        /// <summary>
        /// Cap on channels sent over serial. RefreshChannelLoggings leaves groups 1 and 42 out of
        /// this count, but ChannelRequirementChanged compares the full count against it.
        /// </summary>
        private const int MaxChannelsOnSerialCount = 32;
        /// <summary>
        /// Stays null until RefreshChannelLoggings runs. Until then ChannelRequirementChanged
        /// ignores single-channel requests.
        /// </summary>
        private List<MelmevoChannel> currentRequiredChannels;
        private List<OnlineLoggedChannel> loggedchannels;
        private IReadWrite loggedChannelsReader;
        private ApiProtocol apiProtocol;
        private IModuleOrChannelOrUpdate loggedChannelsUpdater;
        private IRequiredOnlineChannelsProvider requiredOnlineChannelsProvider;
        private bool disposed;
        private bool telemetrymode;
        /// <summary>
        /// When supplied, it replaces reading from the unit: its list and CAN hub flag are used as
        /// they are, and RefreshChannelLoggings does nothing.
        /// </summary>
        private (List<OnlineLoggedChannel> lc, bool canhub)? telemetryModeChannels;
        private SemaphoreSlim disposeLocker = new SemaphoreSlim(1);
        /// <summary>
        /// Required-channel count from the previous refresh. It stops the limit dialog from
        /// reopening unless the count grew. For example, last 40 and now 38 shows no dialog; now 41
        /// shows it again.
        /// </summary>
        private int? lastNeedToBeOnSerial = null;
        private bool hasCanHub;

        public LoggedChannelsManager(ApiProtocol apiProtocol, IReadWrite loggedChannelsReader, IModuleOrChannelOrUpdate loggedChannelsUpdater, IRequiredOnlineChannelsProvider requiredOnlineChannelsProvider, (List<OnlineLoggedChannel> lc,bool canhub)? telemetryModeChannels = null)
        {
            // Telemetry mode depends only on whether the telemetry tuple was passed.
            this.telemetrymode = telemetryModeChannels != null;
            this.apiProtocol = apiProtocol;
            this.loggedChannelsReader = loggedChannelsReader;
            this.loggedChannelsUpdater = loggedChannelsUpdater;
            this.requiredOnlineChannelsProvider = requiredOnlineChannelsProvider;
            this.telemetryModeChannels = telemetryModeChannels;
            if (!telemetrymode)
            {
                // Retries once a second with no limit until the reader returns a list, so the
                // constructor blocks until the unit answers.
                while (loggedchannels == null && !disposed)
                {
                    // Flattens the per-group dictionary into one entry per channel; the dictionary
                    // key, cast to byte, becomes the entry's GroupId.
                    loggedchannels = loggedChannelsReader?.GetAllLoggedChannels()
                        ?.SelectMany(c => c.Value.ch.Select(d => new OnlineLoggedChannel((byte)c.Key, c.Value.id, d.chindex, d.chName, d.stndChName, d.sentOverSrl, d.sntOnCan, d.srlCon, c.Value.pdfid))).ToList();
                    if (loggedchannels == null)
                    {
                        Thread.Sleep(1000);
                    }
                }

                (RecordId module,
        Melmevo.Comms.Serial.ComPort.ApiProtocol.ResponseCode status)? canModule = apiProtocol?.GetAvailableModules().FirstOrDefault(c =>
                  c.Module == RecordId.Can02_1 &&
                  apiProtocol.GetModuleInformation(c.Module, ApiProtocol.ModuleRequests.ios).moduleInformation.SerialNo == (int)Melmevo.FileRoutines.VboxModule.CanHub);
                // canModule is null only when apiProtocol is null. A hub is counted only when the
                // first Can02_1 module whose ios serial number matches CanHub has a module value
                // other than RecordId.None.
                hasCanHub = canModule != null && canModule.Value.module != RecordId.None;
                // Runs only after loggedchannels is filled, because it searches that list.
                SetEssentialChannelsOnSerialIfNotAlready();
            }
            else
            {
                this.loggedchannels = telemetryModeChannels.Value.lc;
                this.hasCanHub = telemetryModeChannels.Value.canhub;
            }
            // The handlers are registered only when there is a list to match against. In telemetry
            // mode the supplied list may be null.
            if (loggedchannels != null)
            {
                WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.ConfigurationChangedMessage>(this, (r, m) => ConfigurationChanged(m));
                WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.OnlineChannelRequirementChangedMessage>(this, (r, m) => ChannelRequirementChanged(m));
            }
        }

        /// <summary>
        /// A channel is matched by standard channel when it has one, otherwise by name. A GroupId
        /// of 0 or 1 matches any group. The local flag is cleared at once, while the update to the
        /// unit runs in the background.
        /// </summary>
        internal void SwitchOffChannel(SessionChannelInfo chnl)
        {
            var lc = loggedchannels.Find(c =>
               ((c.StandardChannel == chnl.StandardChannel && c.StandardChannel != VBoxChannel.None)
                    || (c.ChannelName == chnl.ChannelName && c.StandardChannel == VBoxChannel.None))
                    && (chnl.GroupId <= 1 || chnl.GroupId == c.GroupId));

            if (lc == null) return;
            SetSendOverSerialTo(lc.GroupId, lc.ChannelIndex, false, lc.SentOnCan);
            lc.SentOverSerial = false;
        }

        /// <summary>
        /// Runs under disposeLocker, so it cannot overlap Dispose or ConfigurationChanged.
        /// </summary>
        private void ChannelRequirementChanged(OnlineChannelRequirementChangedMessage obj)
        {
            disposeLocker.Wait();
            try
            {
                if (disposed) return;
                // A request to refresh everything recomputes the full set instead of handling one
                // channel.
                if (obj.RefreshAllChannelRequirements)
                {
                    RefreshChannelLoggings();
                    return;
                }
                if (currentRequiredChannels == null) return;
                // Matches the same way as SwitchOffChannel. A VbbMelmevoChannel also restricts the
                // match to its own group.
                var lc = loggedchannels.Find(c =>
                ((c.StandardChannel == obj.Channel.StandardChannel && c.StandardChannel != VBoxChannel.None)
                    || (c.ChannelName == obj.Channel.Name && c.StandardChannel == VBoxChannel.None))
                    && (!(obj.Channel is VbbMelmevoChannel vbbc) || vbbc.GroupId == c.GroupId));
                if (lc == null) return;
                if (obj.Required)
                {
                    // Requests with Required false add nothing here.
                    currentRequiredChannels.Add(obj.Channel);
                }

                // Recomputes the required set across all groups, including 1 and 42.
                var needToBeOnSerial = loggedchannels.Where(
        c => currentRequiredChannels.Any(r =>
                (!(r is VbbMelmevoChannel vbbc) || vbbc.GroupId == c.GroupId)
                && ((r.Name == c.ChannelName && !string.IsNullOrEmpty(r.Name)) || (r.StandardChannel == c.StandardChannel && r.StandardChannel != VBoxChannel.None)))).ToList();

                // Over the cap, it falls back to a full refresh. That refresh recounts without
                // groups 1 and 42 and may prompt the user.
                if (needToBeOnSerial.Count > MaxChannelsOnSerialCount)
                {
                    RefreshChannelLoggings();
                    return;
                }

                if (obj.Required)
                {
                    // TryAgain resends the update even when the channel is already flagged as on
                    // serial.
                    if (!lc.SentOverSerial || obj.TryAgain)
                    {
                        var name = lc.StandardChannel == VBoxChannel.None ? lc.ChannelName : lc.StandardChannel.ToString();
                        RLLogger.GetLogger().LogMessage($"Channel {name}  requested to be on serial");
                        lc.SentOverSerial = true;
                        SetSendOverSerialTo(lc.GroupId, lc.ChannelIndex, true, lc.SentOnCan);
                    }
                }
            }
            finally
            {
                disposeLocker.Release();
            }
        }

        /// <summary>
        /// Stages every enable and disable on the fluent module/channel API, then commits them in
        /// one UpdateAsync call. The SentOverSerial flags change only after the unit confirms. It
        /// returns early, without setting IsLoggedChannelsChanged, when there is nothing to enable
        /// and nothing flagged to disable.
        /// </summary>
        private void SendOverSerial(List<OnlineLoggedChannel> channelsToEnable, List<OnlineLoggedChannel> channelsToDisable)
        {
            if (channelsToEnable.Count == 0 ||
                channelsToEnable.All(c => c.SentOverSerial))
            {
                if (channelsToDisable == null || channelsToDisable.Count == 0 ||
                    channelsToDisable.All(c => !c.SentOverSerial))
                {
                    RLLogger.GetLogger().LogMessage($"No channel to enable/disable. All channels required by VBTS are marked to send over serial. And no channels to disable");
                    return;
                }
            }

            Task.Run(async () =>
            {
                bool enabled = false;
                string channelsAlreadyInSerial = string.Empty;
                string channelsRequestedInSerial = string.Empty;
                string channelsNotRequestedInSerial = string.Empty;
                int attempts = 0;
                // attempts runs from 0 to 20, which allows up to 21 tries, with a 500 ms pause
                // before each retry.
                while (!enabled && attempts <= 20 && !disposed)
                {
                    // The name lists are rebuilt on each attempt, so the logs describe only the
                    // last attempt.
                    channelsAlreadyInSerial = string.Empty;
                    channelsRequestedInSerial = string.Empty;
                    channelsNotRequestedInSerial = string.Empty;
                    if (attempts > 0)
                    {
                        await Task.Delay(500);
                    }
                    channelsToEnable.ForEach(c =>
                    {
                        if (!c.SentOverSerial)
                        {
                            loggedChannelsReader?.Module((RecordId)c.GroupId)?.Channel(c.ChannelIndex)
                                ?.SetSendOverSerialTo(true)
                                .SetSendOverCanTo(c.SentOnCan);
                            channelsRequestedInSerial += (c.StandardChannel == VBoxChannel.None ? c.ChannelName : c.StandardChannel.ToString()) + ", ";
                        }
                        else
                        {
                            channelsAlreadyInSerial += (c.StandardChannel == VBoxChannel.None ? c.ChannelName : c.StandardChannel.ToString()) + ", ";
                        }
                    });
                    // Only channels currently flagged on serial are switched off, and their CAN
                    // setting is kept.
                    channelsToDisable?.ForEach(c =>
                    {
                        if (c.SentOverSerial)
                        {
                            loggedChannelsReader?.Module((RecordId)c.GroupId)?.Channel(c.ChannelIndex)
                                ?.SetSendOverSerialTo(false)
                                .SetSendOverCanTo(c.SentOnCan);
                            channelsNotRequestedInSerial += (c.StandardChannel == VBoxChannel.None ? c.ChannelName : c.StandardChannel.ToString()) + ", ";
                        }
                    });
                    enabled = await loggedChannelsUpdater?.UpdateAsync();
                    attempts++;
                    if (!enabled)
                    {
                        RLLogger.GetLogger().LogMessage("Update method returned false. Trying again...");
                    }
                    else
                    {
                        // Local flags are brought into line only after a successful commit, so a
                        // failed run leaves them as they were.
                        var channelLoggingChanged = false;
                        channelsToEnable.ForEach(c =>
                             {
                                 if (c.SentOverSerial == false)
                                 {
                                     c.SentOverSerial = true;
                                     channelLoggingChanged = true;
                                 }
                             });
                        channelsToDisable?.ForEach(c =>
                        {
                            if (c.SentOverSerial == true)
                            {
                                c.SentOverSerial = false;
                                channelLoggingChanged = true;
                            }
                        });
                        if (channelLoggingChanged)
                        {
                            IsLoggedChannelsChanged = true;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(channelsAlreadyInSerial))
                {
                    // Removes the trailing ", " by cutting the last two characters. For example,
                    // "Speed, Time, " becomes "Speed, Time".
                    channelsAlreadyInSerial = channelsAlreadyInSerial.Substring(0, channelsAlreadyInSerial.Length - 2);
                    RLLogger.GetLogger().LogMessage("Channels required by TestSuite, alreadyleady on serial");
                    RLLogger.GetLogger().LogShortMessage(channelsAlreadyInSerial);
                }
                if (!string.IsNullOrEmpty(channelsRequestedInSerial))
                {
                    channelsRequestedInSerial = channelsRequestedInSerial.Substring(0, channelsRequestedInSerial.Length - 2);
                    RLLogger.GetLogger().LogMessage("Channels required by TestSuite, not on serial, hense VBTS requesting it to be on serial");
                    RLLogger.GetLogger().LogShortMessage(channelsRequestedInSerial);
                }
                if (!string.IsNullOrEmpty(channelsNotRequestedInSerial))
                {
                    channelsNotRequestedInSerial = channelsNotRequestedInSerial.Substring(0, channelsNotRequestedInSerial.Length - 2);
                    RLLogger.GetLogger().LogMessage($"Channels Not required by TestSuite, but they are on serial and total channels in serial exceeding {MaxChannelsOnSerialCount}, hense VBTS requesting it to be switched off from serial");
                    RLLogger.GetLogger().LogShortMessage(channelsNotRequestedInSerial);
                }

                if (enabled)
                {
                    RLLogger.GetLogger().LogMessage($"channel requirement updated in vbox. Vbox returned {enabled} after {attempts} attempt(s)");
                }
                else
                {
                    RLLogger.GetLogger().LogMessage($"channel requirement not updated in vbox. even after {attempts} attempts");
                }

            });
            // Set as soon as the task is scheduled, before the unit has confirmed anything.
            IsLoggedChannelsChanged = true;
        }

        /// <summary>
        /// Commits a single channel's serial and CAN settings in the background, with up to 20
        /// tries while not disposed. Callers set SentOverSerial themselves, whether or not the
        /// update succeeds.
        /// </summary>
        private void SetSendOverSerialTo(byte groupid, int channelIndex, bool enabled, bool sendOverCan)
        {
            Task.Run(async () =>
            {
                bool enable = false;
                int attempts = 0;
                while (!enable && attempts < 20 && !disposed)
                {
                    // No pause before the first two tries (attempts 0 and 1); from the third try
                    // on, each waits 500 ms.
                    if (attempts > 1)
                    {
                        await Task.Delay(500);
                    }
                    enable = await loggedChannelsReader?.Module((RecordId)groupid)?.Channel(channelIndex)?.SetSendOverSerialTo(enabled).SetSendOverCanTo(sendOverCan).UpdateAsync();
                    attempts++;
                }

                if (enable)
                {
                    RLLogger.GetLogger().LogMessage($"channel requirement updated in vbox. Vbox returned {enable} after {attempts} attempt(s)");
                }
                else
                {
                    RLLogger.GetLogger().LogMessage($"channel requirement not updated in vbox. even  after {attempts} attempts");
                }
            });
            IsLoggedChannelsChanged = true;
        }


        private void SetEssentialChannelsOnSerialIfNotAlready()
        {
            // A flag mask: any channel whose standard channel shares a bit with this mask counts
            // as essential.
            var essentialChannels =
                 VBoxChannel.Time |
                 VBoxChannel.Latitude | VBoxChannel.Longitude |
                 VBoxChannel.Speed |
                 VBoxChannel.Heading |
                 VBoxChannel.Satellites;
            var lc = loggedchannels.FirstOrDefault(c =>
            {
                return (c.StandardChannel & essentialChannels) != VBoxChannel.None && c.SentOverSerial == false;
            });
            // Each pass flags the channel it found, so the next search skips it and the loop ends.
            // Each channel gets its own background update.
            while (lc != null)
            {
                var name = lc.StandardChannel == VBoxChannel.None ? lc.ChannelName : lc.StandardChannel.ToString();
                RLLogger.GetLogger().LogMessage($"Essential Channel {name} requested to be on serial");

                SetSendOverSerialTo(lc.GroupId, lc.ChannelIndex, true, lc.SentOnCan);
                lc.SentOverSerial = true;
                lc = loggedchannels.FirstOrDefault(c =>
                {
                    return (c.StandardChannel & essentialChannels) != VBoxChannel.None && c.SentOverSerial == false;
                });
            }
        }

        /// <summary>
        /// In telemetry mode the list is re-read only when forced.
        /// </summary>
        internal void RefreshAvailableChannels(bool forceChannelRefreshInTelemetryMode = false)
        {
            if (!telemetrymode | forceChannelRefreshInTelemetryMode)
            {
                List<OnlineLoggedChannel> ll = null;
                int tryCount = 0;
                // Gives up after 31 failed reads, about 31 seconds. In that case loggedchannels is
                // set to null.
                while (ll == null && !disposed)
                {
                    ll = loggedChannelsReader?.GetAllLoggedChannels()
                            ?.SelectMany(c => c.Value.ch.Select(d => new OnlineLoggedChannel((byte)c.Key, c.Value.id, d.chindex, d.chName, d.stndChName, d.sentOverSrl, d.sntOnCan, d.srlCon, c.Value.pdfid))).ToList();
                    if (ll == null)
                    {
                        Thread.Sleep(1000);
                        tryCount++;
                        if(tryCount > 30)
                        {
                            RLLogger.GetLogger().LogMessage("Couldnt get logged channels. Tried 30 times with 1 s gap");
                            break;
                        }
                    }
                }
                loggedchannels = ll;
            }
        }

        internal void RefreshChannelLoggings()
        {

            if (telemetrymode)
            {
                return;
            }
            // Takes a fresh snapshot of the requirements. It replaces any single-channel additions
            // made by ChannelRequirementChanged.
            var reqChnls = requiredOnlineChannelsProvider.GetRequiredOnlineChannels();
            currentRequiredChannels = reqChnls.Select(c => c.Channel).ToList();
            var needToBeOnSerial = loggedchannels.Where(
        c => currentRequiredChannels.Any(r => 
                (!(r is VbbMelmevoChannel vbbc) || vbbc.GroupId == c.GroupId)
                && (r.Name == c.ChannelName && !string.IsNullOrEmpty(r.Name) || r.StandardChannel == c.StandardChannel && r.StandardChannel != VBoxChannel.None))).ToList();
            // Candidates to switch off: channels on serial in groups other than 0 and 1 that no
            // requirement needs. Channels are compared by group and channel index.
            var onList = loggedchannels
                .Where(ch => ch.SentOverSerial &&
                ch.GroupId != 0 && ch.GroupId != 1 &&
                !needToBeOnSerial.Any(che => che.GroupId == ch.GroupId && ch.ChannelIndex == che.ChannelIndex)).ToList();
            // Channels in these groups are not counted against MaxChannelsOnSerialCount.
            List<int> groupIdsNotApplicableForChannelLimitation = new List<int>() { 1, 42 };
            // When the counted required channels alone exceed the cap, nothing is sent to the unit
            // and the user is asked to choose instead.
            if (needToBeOnSerial.Count(c => !groupIdsNotApplicableForChannelLimitation.Contains(c.GroupId)) > MaxChannelsOnSerialCount)
            {
                //inform user about limit

                if (!lastNeedToBeOnSerial.HasValue || needToBeOnSerial.Count > lastNeedToBeOnSerial.Value)//ignore if new need to be on serial channel count is less than last checked need to be on serial channel count
                {
                    RLLogger.GetLogger().LogMessage($"Serial channel limit detected. {needToBeOnSerial.Count} required. Prompting user.");
                    // Queued on the UI dispatcher without waiting. The dialog lists only
                    // VbbMelmevoChannel requirements outside the excluded groups.
                    Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        CommandHelper.DoEvents(DispatcherPriority.Background);
                        OnlineChannelsLimitationDialogViewModel ocldvm = new OnlineChannelsLimitationDialogViewModel(reqChnls.Where(c => c.Channel is VbbMelmevoChannel vcc && !groupIdsNotApplicableForChannelLimitation.Contains(vcc.GroupId)).ToList());
                        DialogService.MyInstance.ShowDialog(null, ocldvm);
                    }));
                }
                // Recorded even when the prompt was skipped, so the next comparison uses the
                // latest count.
                lastNeedToBeOnSerial = needToBeOnSerial.Count;
                return;
            }
            List<OnlineLoggedChannel> channelsToDisable = null;

            // Switches off the whole onList only when counted needs plus onList exceed the cap.
            // For example, 30 + 5 = 35 > 32 disables all five, while 30 + 2 = 32 disables none.
            if (needToBeOnSerial.Count(c => !groupIdsNotApplicableForChannelLimitation.Contains(c.GroupId)) + onList.Count > MaxChannelsOnSerialCount)
            {
                channelsToDisable = onList;
            }
            lastNeedToBeOnSerial = needToBeOnSerial.Count;
            SendOverSerial(needToBeOnSerial, channelsToDisable);
        }

        /// <summary>
        /// Refreshes only when the provider is a HostWindowViewModel whose HostId matches the
        /// message. Messages for other hosts are ignored.
        /// </summary>
        private void ConfigurationChanged(ConfigurationChangedMessage obj)
        {
            disposeLocker.Wait();
            try
            {
                if (disposed) return;
                if (requiredOnlineChannelsProvider is HostWindowViewModel hvm && obj.HostID == hvm.HostId)
                {
                    RefreshChannelLoggings();
                }
            }
            finally
            {
                disposeLocker.Release();
            }
        }

        internal List<OnlineLoggedChannel> Loggedchannels { get { return loggedchannels; } }
        internal bool HasCanHub { get { return hasCanHub; } }
        /// <summary>
        /// Starts true and is set to true again each time an update to the unit is scheduled.
        /// </summary>
        internal bool IsLoggedChannelsChanged { get; set; } = true;

        /// <summary>
        /// Removes from loggedchannels every channel whose standard flag shares no bit with
        /// availableStandardChannels. Channels with VBoxChannel.None, which are matched by name,
        /// are always removed, because None &amp; x is None.
        /// </summary>
        internal void MarkAsSentOverSeialAtHigherLogRate(VBoxChannel availableStandardChannels)
        {
            if (loggedchannels == null) return;
            var ch = loggedchannels.Where(c => (c.StandardChannel & availableStandardChannels) == VBoxChannel.None ).ToList();
            ch.ForEach(c => loggedchannels.Remove(c));
        }

        /// <summary>
        /// Unregisters from both messengers and sets disposed under the lock, so a running handler
        /// finishes first. Background retry loops see the flag and stop retrying.
        /// </summary>
        public void Dispose()
        {
            disposeLocker.Wait();
            try
            {
                Messenger.Default.Unregister(this);
                WeakReferenceMessenger.Default.UnregisterAll(this);
                disposed = true;
            }
            finally
            {
                disposeLocker.Release();
            }
        }
    }
}
