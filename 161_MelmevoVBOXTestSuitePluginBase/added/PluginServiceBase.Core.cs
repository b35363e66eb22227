using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Core.Win;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// A session was enabled or disabled (null: look at all of them again). The plug-in's
        /// channels follow the sessions that are left and the graphs are drawn again; a plug-in
        /// that keeps more state per session does its part in OnSessionEnabledChanged(plugin).
        /// </summary>
        internal void OnSessionEnabledChanged(PluginViewModelBase plugin, SessionBase session)
        {
            if (session != null && !plugin.SessionInfos.ContainsKey(session.SessionKey))
            {
                return;
            }
            plugin.RefreshAvailableChannels();
            OnSessionEnabledChanged(plugin);
        }

        /// <summary>Called when a session of the plug-in was enabled or disabled.</summary>
        protected virtual void OnSessionEnabledChanged(PluginViewModelBase plugin)
        {
        }

        /// <summary>The user moved the cursor of a graph or the map to a time (or a range of time).</summary>
        protected virtual void MarkerPositionChanged(PluginViewModelBase plugin, double? newStartUtcTime, double? newEndUtcTime)
        {
        }

        /// <summary>Another graph of the plug-in was selected.</summary>
        protected virtual void GraphSelectionChanged(PluginViewModelBase plugin, GraphAreaViewModel graph)
        {
        }

        /// <summary>A time event was marked on the plug-in's session; a plug-in whose results depend on time events reads them again.</summary>
        protected virtual void RefreshPluginBasedOnTimeEvent(PluginViewModelBase plugin, TimeEvent timeEvent)
        {
        }

        /// <summary>
        /// Opens the plug-in's settings dialog (on the UI thread); the flag of the dialog that
        /// opens by itself once a custom plug-in is added is cleared so it opens only once.
        /// </summary>
        internal void ShowSettingsDialog(PluginViewModelBase plugin)
        {
            plugin.InitialSettingsDialogOpeningForCustomSettings = false;
            Helper.ApplicationCurrentDispatcher.Invoke(() => plugin.Edit(null));
        }

        /// <summary>
        /// Gives the time event marked in one plug-in to the other plug-ins of the same host that
        /// have the same session: each adds it to its session's events (unless it has it already)
        /// and draws it on its graphs.
        /// </summary>
        internal void MarkTimeEventsInOtherPlugins(TimeEvent timeEvent, string sessionName, PluginViewModelBase plugin)
        {
            foreach (PluginViewModelBase other in plugin.ParentWindowViewModel?.ActivePlugins?.Select(d => d.ViewModel) ?? Enumerable.Empty<PluginViewModelBase>())
            {
                if (other == null || other == plugin || !other.SupportsGenericTimeEvents)
                {
                    continue;
                }
                var sessionData = other.SessionInfoList.FirstOrDefault(c => c.SessionData?.SessionName == sessionName)?.SessionData;
                if (sessionData == null || sessionData.TimeEvents.Any(c => c.Key == timeEvent.Key))
                {
                    continue;
                }
                sessionData.TimeEvents.Add(new TimeEvent
                {
                    Key = timeEvent.Key,
                    Caption = timeEvent.Caption,
                    UtcTime = timeEvent.UtcTime,
                    EventTypeId = timeEvent.EventTypeId,
                    TimeEventColor = timeEvent.TimeEventColor
                });
                other.RefreshAvailableTimeEvents();
                if (other.CurrentSessionData == sessionData)
                {
                    other.GraphVMCollection?.ForEach(c => c.AddTimeEventLine(timeEvent));
                }
                other.GetService().RefreshPluginBasedOnTimeEvent(other, timeEvent);
            }
        }

        /// <summary>
        /// Moves the graphs', the map's and the video's cursor of the plug-in to a time of a
        /// session (as the user does by clicking a run in the results).
        /// </summary>
        protected internal void SetPositionOnChartToDriveMapAndVideo(PluginViewModelBase plugin, string sessionKey, TimeSeconds utcTime)
        {
            var args = new PositionsChangedEventArgs(new List<PositionChangedEventArgs> { new PositionChangedEventArgs(sessionKey, (double)utcTime) }, true);
            plugin.GraphVMCollection?.ForEach(c => c.SetPositionAt(args));
            if (plugin.HasMap)
            {
                plugin.MapVM.SetPositionsAt(args);
            }
            if (plugin.HasVideo)
            {
                plugin.VideoVM.SetPositionAt(args);
            }
        }
    }
}
