/*
 * Handles plugin-level session messages and rebuilds the plugin's smoothed channels. Each handler
 * first checks that the message belongs to this service or plugin, then passes the change on to
 * the plugin's graph view models, its map view model and its other session infos.
 * RefreshDataSmoother collects the smoothing levels set on the plugin's pass, tolerance and
 * pre-entry conditions, plus its plugin-defined smoothed channels. It keeps channels, levels and
 * group ids as three parallel lists and passes them to a new SmoothedChannelCreator. FromSample
 * turns a sample's latitude and longitude into a zero-height geodetic position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// PluginService class 
    /// </summary>
    public partial class PluginServiceBase
    {
        #region Private Methods

        private void PluginSessionInfo_ColourChanged(PluginViewModelBase plugin, PluginLevelSessionColourChangedMessage message)
        {
            // A session colour change reaches every plugin this handler is called with. Any other
            // colour change is applied only when the sender belongs to this plugin.
            if (message?.EventArgs?.SessionColourChange == false)
            {
                if (message?.Sender?.Parent != plugin)
                {
                    return;
                }
            }

            var e = message.EventArgs;

            if (plugin.GraphVMCollection != null)
            {
                foreach (var gavm in plugin.GraphVMCollection)
                {
                    gavm.ColourChanged(e);
                }
            }

            // Style changes that are part of an overall style change leave the map polylines alone
            // here.
            if (plugin.HasMap && !e.DoneAsPartOfOverallStyleChange)
            {
                plugin.MapVM.PolylineColorOrStyleChanged();
            }

            // The sender is skipped, so only the other session infos re-read their colour.
            plugin.SessionInfoList?
                .Where(sinf => (sinf != message.Sender))?
                .ToList()?.ForEach(sinf => sinf.RefreshSessionColor());
        }

        private void PluginSessionInfo_Closed(object o, PluginLevelSessionClosedMessage message)
        {
            // Close messages from sessions owned by another service are ignored.
            if (message?.Sender?.Parent?.GetService() != this)
            {
                return;
            }

            var plugin = message.Sender.Parent;
            var session = message.Sender.Session;

            SessionRemovedMain(plugin, session, false, false);

            // The removal is broadcast with the session key and file flag only when a key exists.
            if (session?.SessionKey != null)
            {
                WeakReferenceMessenger.Default.Send(new SessionRemovedFromPluginMessage(session.SessionKey, session.IsFile));
            }
        }

        private void PluginSessionInfo_ActiveChanged(object o, PluginLevelSessionActiveChangedMessage message)
        {
            if (message?.Sender?.Parent?.GetService() != this)
            {
                return;
            }

            var plugin = message.Sender.Parent;
            var sinf = message.Sender;

            // Gates are reset before the loading check, so they reset even while several sessions
            // are still loading.
            if (plugin.MySetting != null && plugin.MySetting.Gates != null)
            {
                foreach (var gate in plugin.MySetting.Gates)
                {
                    gate.ResetSession();
                }
            }

            if (plugin.MultipleSessionsLoadingInProgress)
            {
                return;
            }

            // Graphs react only once the newly active session has loaded its data.
            if (sinf.Session != null && sinf.Session.IsLoaded && plugin.GraphVMCollection != null)
            {
                foreach (var gavm in plugin.GraphVMCollection)
                {
                    gavm.ActiveSessionChanged();
                }
            }

            // Raises change notifications so the validation and warning text bound to these
            // properties is read again.
            plugin.PropertyRefresh(nameof(plugin.DataInValid));
            plugin.PropertyRefresh(nameof(plugin.DataValidationMessage));
            plugin.PropertyRefresh(nameof(plugin.ValidationMessages));
            plugin.PropertyRefresh(nameof(plugin.DataBasedWarningMessage));
        }

        private void PluginSessionInfo_SelectionChanged(object o, PluginLevelSessionSelectionChangedMessage message)
        {
            // Passes a null plugin instance, so the overload below takes the plugin from the
            // message sender.
            PluginSessionInfo_SelectionChanged(message, null);
        }

        /// <summary>
        /// Method to handle selection change
        /// </summary>
        private void PluginSessionInfo_SelectionChanged(PluginLevelSessionSelectionChangedMessage message, PluginViewModelBase plugininstance)
        {
            // Any non-null plugininstance returns here, so past this point the plugin always comes
            // from the sender's parent.
            if (plugininstance != null || message?.Sender?.Parent?.GetService() != this)
            {
                return;
            }

            var sessionInfo = message?.Sender;
            var regionChanges = message?.RegionSelectionEventArgs;
            var plugin = message?.Sender?.Parent ?? plugininstance;

            if (plugin == null)
            {
                return;
            }

            // Offline, selections on sessions that are not yet loaded are ignored. In online mode
            // they go through.
            if (sessionInfo?.Session != null && !sessionInfo.Session.IsLoaded && !plugin.IsInOnlineMode)
            {
                return;
            }

            // Offline, nothing is redrawn while the plugin is loading a session.
            if (plugin.IsSessionLoading && !plugin.IsInOnlineMode)
            {
                return;
            }

            if (regionChanges != null)
            {
                if (plugin.GraphVMCollection != null)
                {
                    foreach (var gavm in plugin.GraphVMCollection)
                    {
                        // When the region key is Guid.Empty, this branch applies to graphs not in
                        // whole-session mode or that never had regions.
                        if (Guid.Empty.Equals(regionChanges.RegionKey) && (!gavm.WholeSessionMode || !gavm.PreviouslyHadRegions))
                        {
                            // Offline, whole-session mode is turned off only when the graph has
                            // regions and the user explicitly left it unset (false, not null).
                            // Online, it is turned off unless the user set it to true.
                            if ((gavm.HasRegions && !plugin.IsInOnlineMode && gavm.WholeSessionModeSetByUser == false)
                                || (plugin.IsInOnlineMode && gavm.WholeSessionModeSetByUser != true))
                            {
                                gavm.WholeSessionMode = false;
                            }

                            // Graphs that end up out of whole-session mode redraw fully and skip
                            // the region update.
                            if (!gavm.WholeSessionMode)
                            {
                                gavm.DrawFull();
                                continue;
                            }
                        }

                        gavm.RegionSelectionChanges(regionChanges);
                    }
                }
            }
            else if (plugin.GraphVMCollection != null)
            {
                foreach (var graphvm in plugin.GraphVMCollection)
                {
                    // Each graph's update starts on the thread pool and is not awaited. The map
                    // update and OnSessionSelectionChange may therefore run before the graphs
                    // finish.
                    Task.Run(() => graphvm.SessionSelectionChanged(sessionInfo));
                }
            }

            if (plugin.HasMap)
            {
                plugin.MapVM.SessionSelectionChanged(regionChanges, sessionInfo);
            }

            if (sessionInfo != null)
            {
                OnSessionSelectionChange(plugin, sessionInfo);
            }
        }

        /// <summary>
        /// The creator is cleared first, so it stays null when no channel has a non-zero smooth
        /// level.
        /// </summary>
        internal void RefreshDataSmoother(PluginViewModelBase plugin, SessionBase session)
        {
            //First, clear the old ones
            plugin.ExtraSmoothedChannelCreatorForPlugins = null;

            List<MelmevoChannel> channelsToSmooth = null;
            List<ushort> smoothLevelsForChannels = null;
            List<int> groupIds = null;

            if (plugin.MySetting != null && plugin.MySetting.PassConditions != null)
            {
                // The filter keeps entries with a non-zero level and a real channel. Each entry is
                // named by its standard channel when one is set, otherwise by its own name.
                channelsToSmooth = plugin.MySetting.PassConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel)
                    .Select(c => new MelmevoChannel(c.Channel.Channel.StandardChannel != VBoxChannel.None ? c.Channel.Channel.StandardChannel.ToString() : c.Channel.Channel.Name, 0, c.Channel.Channel.StandardChannel, c.Channel.Channel.Units)).ToList();

                // This level list uses the same filter as the channel list above, so the two lists
                // line up one-to-one.
                smoothLevelsForChannels = plugin.MySetting.PassConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel)
                    .Select(c => (ushort)c.SmoothLevel).ToList();

                var toleranceChannelsToSmooth = plugin.MySetting.ToleranceConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel)
                    .Select(c => new MelmevoChannel(c.Channel.Channel.StandardChannel != VBoxChannel.None ? c.Channel.Channel.StandardChannel.ToString() : c.Channel.Channel.Name, 0, c.Channel.Channel.StandardChannel, c.Channel.Channel.Units)).ToList();
                var toleranceChannelsSmoothLevel = plugin.MySetting.ToleranceConditions.Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel).Select(c => (ushort)c.SmoothLevel).ToList();

                // Channels and levels are appended in the same order, so index i in one list still
                // matches index i in the other.
                channelsToSmooth.AddRange(toleranceChannelsToSmooth);

                smoothLevelsForChannels.AddRange(toleranceChannelsSmoothLevel);

                var triggerChannelsToSmooth = plugin.MySetting.PreEntryPassConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel)
                    .Select(c =>
                        new MelmevoChannel(c.Channel.Channel.StandardChannel != VBoxChannel.None
                            ? c.Channel.Channel.StandardChannel.ToString()
                            : c.Channel.Channel.Name, 0, c.Channel.Channel.StandardChannel,
                            c.Channel.Channel.Units)).ToList();
                var triggerSmootheLevels = plugin.MySetting.PreEntryPassConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel).Select(c => (ushort)c.SmoothLevel).ToList();
                channelsToSmooth.AddRange(triggerChannelsToSmooth);
                smoothLevelsForChannels.AddRange(triggerSmootheLevels);

                var triggerToleranceChannelsToSmooth = plugin.MySetting.PreEntryToleranceConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel)
                    .Select(c =>
                        new MelmevoChannel(c.Channel.Channel.StandardChannel != VBoxChannel.None
                            ? c.Channel.Channel.StandardChannel.ToString()
                            : c.Channel.Channel.Name, 0, c.Channel.Channel.StandardChannel,
                            c.Channel.Channel.Units)).ToList();
                var triggerToleranceSmootheLevels = plugin.MySetting.PreEntryToleranceConditions
                    .Where(d => d.SmoothLevel != 0 && d.Channel != null && !d.Channel.NonChannel).Select(c => (ushort)c.SmoothLevel).ToList();
                channelsToSmooth.AddRange(triggerToleranceChannelsToSmooth);
                smoothLevelsForChannels.AddRange(triggerToleranceSmootheLevels);
            }


            // Plugin-defined smoothed channels are added even without settings, and the lists are
            // created on first use.
            if (plugin.ChannelsComputedByPluginMain != null)
            {
                foreach (var item in plugin.ChannelsComputedByPluginMain)
                {
                    if (item.IsPluginDefinedSmoothedChannel)
                    {
                        if (channelsToSmooth == null)
                        {
                            channelsToSmooth = new List<MelmevoChannel>();
                        }

                        if (smoothLevelsForChannels == null)
                        {
                            smoothLevelsForChannels = new List<ushort>();
                        }

                        // Plugin-defined channels are VbbMelmevoChannel so their own group id is
                        // used below instead of a session lookup.
                        var channeltosmooth = new VbbMelmevoChannel(item.ChannelToSmooth.Name, item.ChannelToSmooth.Units,
                            0, item.GroupId, item.GroupName);
                        channelsToSmooth.Add(channeltosmooth);

                        smoothLevelsForChannels.Add((ushort)item.SmoothLevel);
                    }
                }
            }

            //Avoid having two of the same channel
            if (channelsToSmooth != null)
            {
                // Walking backwards removes each entry that has an equal entry anywhere else, so
                // only the first of a set of duplicates survives. Example: [A, B, A] becomes [A,
                // B], because i=2 sees two As, while i=0 then sees only one. Going backwards also
                // keeps the unvisited indices from shifting.
                for (int i = channelsToSmooth.Count - 1; i >= 0; i--)
                {
                    if (channelsToSmooth.Count(c => c.Equals(channelsToSmooth[i])) > 1)
                    {
                        channelsToSmooth.RemoveAt(i);
                        // The matching level is removed too, so the two lists stay aligned.
                        smoothLevelsForChannels.RemoveAt(i);
                    }
                }
            }

            if (channelsToSmooth != null)
            {
                // Group ids are built in the same order as the channels, giving a third aligned
                // list.
                groupIds = new List<int>();
                for (int i = 0; i < channelsToSmooth.Count; i++)
                {
                    if (channelsToSmooth[i] is VbbMelmevoChannel vbbChan)
                    {
                        groupIds.Add(vbbChan.GroupId);
                    }
                    else
                    {
                        // Other channels take their group from the session's channel info. When
                        // the session has no such channel, the GPS group identifier is used
                        // instead.
                        var sessionChannel = session.GetSessionChannelInfo(channelsToSmooth[i], plugin);
                        if (sessionChannel != null)
                        {
                            groupIds.Add(sessionChannel.GroupId);
                        }
                        else
                        {
                            groupIds.Add(MelmevoDataFile.VbbFile.GpsGroupIdentifier);
                        }
                    }
                    
                }
            }

            // The creator is built only when at least one level survived. It then initialises
            // against the current session and plugin.
            if (smoothLevelsForChannels != null && smoothLevelsForChannels.Count != 0)
            {
                // Passes the three aligned lists together with the "_Smoothed" suffix.
                plugin.ExtraSmoothedChannelCreatorForPlugins = new SmoothedChannelCreator(channelsToSmooth, smoothLevelsForChannels, groupIds, "_Smoothed");
                plugin.ExtraSmoothedChannelCreatorForPlugins.SessionInitialised(session, plugin);
            }
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Bundles a geodetic position, its ECEF form and a speed value.
        /// </summary>
        private class ImuPoint
        {
            public Geodetic Geo;

            public Ecef Ecef;

            public double Speed;
        }

        #endregion

        #region Public Static Methods



        /// <summary>
        /// A missing latitude or longitude becomes 0 through GetValueOrDefault. Each value is
        /// divided by 60 before being passed as degrees, with the height set to 0.
        /// </summary>
        internal static Geodetic FromSample(Sample sample)
        {
            return Geodetic.FromDegrees(sample.GetChannelValue(VBoxChannel.Latitude).GetValueOrDefault() / 60, sample.GetChannelValue(VBoxChannel.Longitude).GetValueOrDefault() / 60, 0);
        }
        #endregion



    }
}
