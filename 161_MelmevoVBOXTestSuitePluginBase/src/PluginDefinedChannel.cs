/*
 * Represents one channel that a plugin computes, in one of three forms: a maths channel driven by
 * a formula in a Settings.MathsChannel, a plain computed channel, or a smoothed copy of another
 * channel. For each session it places the channel in a channel group taken from its dependencies,
 * decides whether it may be calculated yet, and records which session keys it has been calculated
 * for. The calls run SessionInitiated (or ReScanInitiated), then SessionComplete (or
 * ReScanComplete), and SessionRemoved when a session goes away. For maths channels, readiness and
 * the calculated-session list live on the settings object rather than on this instance.
 */
using CommunityToolkit.Mvvm.Messaging;
using Polly;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Data;
using Melmevo.VBOXTestSuite.PluginBase.LiveViewData;
using Melmevo.VBOXTestSuite.PluginBase.Log;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        ResourceMapper customCaption;
        MelmevoChannel channel;
        /// <summary>
        /// Set only by the smoothing constructor; a non-null value is what makes
        /// IsPluginDefinedSmoothedChannel true.
        /// </summary>
        MelmevoChannel channelToSmooth;
        int smoothLevel;
        bool hideFromChannelList;
        bool computedWhileTestProcessing;
        bool computedBasedOnTestResult;
        double channelDefaultValue;
        /// <summary>
        /// Set only by the maths constructor; when its Expression is non-empty, this object also
        /// holds the readiness flag and the calculated-session list.
        /// </summary>
        Settings.MathsChannel mathsChannel;

        // this stores data that can be used by a plugin to track which sessions have calculated that channel, so that it doesn't need to calculate again for that session
        List<MelmevoChannel> channelsDependedOn;
        /// <summary>
        /// Session keys are added by MarkAsCalculated and removed by SessionRemoved; this list is
        /// only consulted when IsMathsChannel is false.
        /// </summary>
        List<string> calculatedForSessions;
        string contextBasedChannelKey;
        string expressionFriendlyName;
        /// <summary>
        /// Readiness for non-maths channels; maths channels keep this flag on mathsChannel instead.
        /// </summary>
        bool readyForCalculation;

        /// <summary>
        /// Stays 0 until AllocateChannelGroup assigns a group for a session.
        /// </summary>
        int groupId = 0;
        string groupname;

        /// <summary>
        /// Maths-channel form; whether it counts as a maths channel later depends on the settings
        /// object having a non-empty Expression.
        /// </summary>
        public PluginDefinedChannel(MelmevoChannel channel, Settings.MathsChannel mathschannel)
        {
            Initialise();

            this.channel = channel;
            this.mathsChannel = mathschannel;
        }

        /// <summary>
        /// Plain computed channel; channelsDependedOn stays null until DependantChannels is
        /// assigned, which leaves AllocateChannelGroup with only the service lookup to find a
        /// group.
        /// </summary>
        public PluginDefinedChannel(MelmevoChannel channel, ResourceMapper customCaption = null, bool hideFromChannelList = false, bool computedWhileTestProcessing = false, bool computedBasedOnTestResult = false, double channelDefaultValue = 0, bool linearChannel = false)
        {
            Initialise();

            this.channel = channel;
            this.customCaption = customCaption;
            this.hideFromChannelList = hideFromChannelList;
            this.computedWhileTestProcessing = computedWhileTestProcessing;
            this.computedBasedOnTestResult = computedBasedOnTestResult;
            this.channelDefaultValue = channelDefaultValue;
            this.IsLinearChannel = linearChannel;
        }

        /// <summary>
        /// Smoothed-channel form; the output channel is built from the source channel and depends
        /// on that source alone.
        /// </summary>
        public PluginDefinedChannel(MelmevoChannel channelToSmooth, int smoothLevel, bool hideSmootherFromChannelList, ResourceMapper customCaption = null)
        {
            Initialise();

            this.channelToSmooth = channelToSmooth;
            this.smoothLevel = smoothLevel;
            this.hideFromChannelList = hideSmootherFromChannelList;

            // Naming example: a source named "Speed" whose StandardChannel is None produces
            // "Speed_Smoothed"; otherwise the standard channel's enum name is used as the prefix.
            this.channel = new MelmevoChannel(
                $"{(this.channelToSmooth.StandardChannel == VBoxChannel.None ? this.channelToSmooth.Name : this.channelToSmooth.StandardChannel.ToString())}_Smoothed", 
                0,
                this.channelToSmooth.Units);

            this.customCaption = customCaption;

            channelsDependedOn = new List<MelmevoChannel>() { channelToSmooth };
        }

        /// <summary>
        /// Every constructor calls this, so calculatedForSessions is never null.
        /// </summary>
        void Initialise()
        {
            calculatedForSessions = new List<string>();
        }

        public bool IsLinearChannel { get; private set; }
        /// <summary>
        /// Each read builds a new VbbMelmevoChannel that carries the group id and name current at
        /// that moment.
        /// </summary>
        public MelmevoChannel Channel 
        { 
            get 
            {
                return new VbbMelmevoChannel(channel, groupId, groupname);
            } 
        }

        /// <summary>
        /// Computed once, on the first read where PluginContentId is set, and cached afterwards, so
        /// later group changes do not alter the stored key.
        /// </summary>
        public string ContextBasedChannelKey
        {
            get
            {
                if (string.IsNullOrEmpty(contextBasedChannelKey) && Channel != null && !string.IsNullOrEmpty(PluginContentId))
                    contextBasedChannelKey = MelmevoChannelExtension.GetContextBasedChannelKey(Channel, PluginContentId);

                return contextBasedChannelKey;
            }
        }

        public string ExpressionFriendlyName
        {
            get
            {
                if (string.IsNullOrEmpty(expressionFriendlyName) && channel != null)
                    expressionFriendlyName = channel.ToMathematicalExpressionFriendlyString();

                return expressionFriendlyName;
            }
        }

        public string Formula { get { return mathsChannel?.Expression; } }

        internal string PluginContentId { get; set; }

        internal Settings.MathsChannel MathsChannel { get { return mathsChannel; } }

        public bool IsMathsChannel { get { return !string.IsNullOrEmpty(Formula); } }

        public bool IsPluginDefinedSmoothedChannel { get { return ChannelToSmooth != null; } }

        public bool ComputedWhileTestProcessing { get { return computedWhileTestProcessing; } }

        public bool ComputedBasedOnTestResult { get { return computedBasedOnTestResult; } }

        public double ChannelDefaultValue { get { return channelDefaultValue; } }

        public MelmevoChannel ChannelToSmooth { get { return channelToSmooth; } }

        public int SmoothLevel { get { return smoothLevel; } }

        public bool HideFromChannelList { get { return hideFromChannelList; } }

        public ResourceMapper CustomCaption { get { return customCaption; } }

        internal bool ReadyForCalculation 
        { 
            get 
            {
                // Non-maths channels use the local flag; maths channels read and write the flag on
                // the settings object.
                if (!IsMathsChannel)
                    return readyForCalculation;

                return MathsChannel.ReadyForCalculation;
            } 
            set 
            { 
                if (IsMathsChannel)
                    mathsChannel.ReadyForCalculation = value;
                else
                    this.readyForCalculation = value;
            } 
        }

        /// <summary>
        /// Picks the same store as ReadyForCalculation, so both always come from one side, either
        /// the settings object or this instance.
        /// </summary>
        List<string> CalculatedForSessions 
        { 
            get 
            { 
                if (IsMathsChannel)
                {
                    return mathsChannel.CalculatedForSessions;
                }
                else
                {
                    return this.calculatedForSessions;
                }
            } 
        }

        /// <summary>
        /// The setter is private and mirrors the new id onto the maths settings, keeping both
        /// objects in the same group.
        /// </summary>
        public int GroupId 
        { 
            get { return this.groupId; } 
            private set 
            {
                this.groupId = value;
                
                if (this.mathsChannel != null)
                    this.mathsChannel.GroupId = this.GroupId;
            } 
        }

        public string GroupName 
        { 
            get { return this.groupname; } 
            // The name is written to the maths settings only when it actually changes.
            private set 
            {
                if (this.groupname != value)
                {
                    this.groupname = value;

                    if (this.mathsChannel != null)
                        this.mathsChannel.GroupName = value;
                }
            } 
        }

        /// <summary>
        /// Allocation must run first, because the readiness check compares this channel's GroupId
        /// with the group ids of its dependencies.
        /// </summary>
        internal void SessionInitiated(SessionBase session, PluginViewModelBase plugin)
        {
            AllocateChannelGroup(session, plugin);
            CheckCalculationReadyStatus(session, plugin);
        }

        /// <summary>
        /// Forgets a session's calculated state, so a session with the same key is calculated
        /// again.
        /// </summary>
        internal void SessionRemoved(SessionBase session)
        {
            if (CalculatedForSessions != null && session != null && CalculatedForSessions.Contains(session.SessionKey))
            {
                CalculatedForSessions.Remove(session.SessionKey);
            }
        }

        internal void ReScanInitiated(SessionBase session, PluginViewModelBase plugin)
        {
            CheckCalculationReadyStatus(session, plugin);
        }

        /// <summary>
        /// Does nothing once the session is recorded as calculated, so readiness is left unchanged
        /// for finished sessions.
        /// </summary>
        void CheckCalculationReadyStatus(SessionBase session, PluginViewModelBase plugin)
        {
            if (!IsCalculationCompleteForSession(session))
            {
                // Other plugin-computed channels this one depends on that sit in a different
                // group, matched by channel key.
                var dependantChannels = plugin.ChannelsComputedByPluginMain.Where(c => c != this && 
                                                                                    c.GroupId != this.GroupId && 
                                                                                    DependantChannels != null && 
                                                                                    DependantChannels.Any(d => d.GetKey() == c.Channel.GetKey())).ToList();

                // True by default, so cross-group dependencies count as rate-compatible when the
                // session is not a VbbSession.
                bool sameUpdateRates = true;
                var vbs = session as VbbSession;

                if (vbs != null && dependantChannels.Count > 0)
                {
                    var thisChannelGroup = vbs.VbbFileAccess.ChannelGroups.Find((c) => c.Id == this.groupId);
                    // Looks up each distinct group used by the dependencies and requires every one
                    // to share this channel's group update rate.
                    sameUpdateRates = dependantChannels
                            .Select(c => c.groupId)
                            .Distinct()
                            .Select(g => vbs.VbbFileAccess.ChannelGroups.FirstOrDefault(chg => chg.Id == g))
                            .ToList()
                            .All(c => c.UpdateRate == thisChannelGroup.UpdateRate);
                }

                // Dependencies in this channel's own group.
                var highFrequencyChannels = plugin.ChannelsComputedByPluginMain.Where(c => c != this &&
                                                                                    c.GroupId == this.GroupId &&
                                                                                    DependantChannels != null &&
                                                                                    DependantChannels.Any(d => d.GetKey() == c.Channel.GetKey())).ToList();

                // Worked example: this channel is in group 1 and depends on A (group 2, not
                // finished, ready, same update rate) and B (group 1, not finished, not ready). The
                // first test passes through A's readiness, but B is unfinished, so the result is
                // B's readiness, which is false. With no dependencies the result is true.
                ReadyForCalculation =
                (dependantChannels.Count == 0 ||
                    dependantChannels.All(c => c.IsCalculationCompleteForSession(session)) ||
                    (sameUpdateRates &&
                        dependantChannels.All(c => c.ReadyForCalculation))) ?
                    (highFrequencyChannels.Count > 0 && !highFrequencyChannels.All(c => c.IsCalculationCompleteForSession(session)) ? highFrequencyChannels.All(c => c.ReadyForCalculation) : true) :
                    false;
            }
        }

        /// <summary>
        /// Collects the group ids of all dependencies, then lets the session choose one group from
        /// them; with no ids, or a session that is not a VbbSession, the GNSS group is used.
        /// </summary>
        internal void AllocateChannelGroup(SessionBase session, PluginViewModelBase plugin)
        {
            var ids = new List<int>();

            if (this.mathsChannel != null)
            {
                // Resolves the formula's dependencies for this session before DependantGroupIds is
                // read.
                mathsChannel.SetDependantChannelsForCurrentSession(session, plugin);

                if (this.mathsChannel.DependantGroupIds != null)
                    ids.AddRange(this.mathsChannel.DependantGroupIds);
            }
            else
            {
                // For non-maths channels, a main dependency found by the plugin service takes
                // priority over the full dependency list.
                var dependantChannel = plugin.GetService().GetMainDependantChannelOfPluginDefinedChannel(session, plugin, this);

                if (dependantChannel != null)
                {
                    ids.Add(dependantChannel.GroupId);
                }
                else if (this.DependantChannels != null)
                {
                    foreach (var chnl in DependantChannels)
                    {
                        if (chnl is VbbMelmevoChannel)
                        {
                            ids.Add((chnl as VbbMelmevoChannel).GroupId);
                        }
                        else
                        {
                            // A dependency without a group on the channel itself is looked up in
                            // the session's channel info, and after that among the plugin's other
                            // computed channels.
                            var info = session.GetSessionChannelInfo(chnl, plugin.ContentID);

                            if (info != null)
                            {
                                ids.Add(info.GroupId);
                            }
                            else
                            {
                                var channelFound = plugin.ChannelsComputedByPluginMain.Find(c => c != this && c.channel.Equals(chnl));

                                if (channelFound != null)
                                    ids.Add(channelFound.groupId);
                            }
                        }
                    }
                }
            }
            
            // Captured before the setters run, so the message below can report the previous group.
            int oldGroupId = this.GroupId;

            if ((session as VbbSession) != null && ids.Count > 0)
            {
                var groupIdAndName = (session as VbbSession).GetHighFrequencyChannelGroup(ids);
                GroupId = groupIdAndName.Item1;
                // The name is derived from the chosen id; the name part of the returned tuple is
                // not used.
                GroupName = SessionChannelInfo.GetGroupName(groupIdAndName.Item1);
            }
            else
            {
                GroupId = VbbFile.GpsGroupIdentifier;
                GroupName = "GNSS";
            }

            // Sent for maths channels on every allocation, even when the group did not change.
            if (IsMathsChannel)
            {
                WeakReferenceMessenger.Default.Send(new MathsChannelGroupChangedMessage
                {
                    MathsChannel = mathsChannel,
                    Parent = plugin,
                    OldGroupId = oldGroupId
                });
            }
        }

        internal void ReScanComplete(SessionBase session)
        {
            MarkAsCalculated(session);
        }

        internal void SessionComplete(SessionBase session)
        {
            MarkAsCalculated(session);
        }

        /// <summary>
        /// Records the session only if the channel was ready, then clears the flag so the next
        /// session has to be checked again.
        /// </summary>
        void MarkAsCalculated(SessionBase session)
        {
            if (ReadyForCalculation)
            {
                CalculatedForSessions.Add(session.SessionKey);
                ReadyForCalculation = false;
            }
        }

        internal bool IsCalculationCompleteForSession(SessionBase session)
        {
            return CalculatedForSessions.Contains(session.SessionKey);
        }

        /// <summary>
        /// For maths channels this projects the second tuple item into a new list on each read; for
        /// other channels it returns the stored list itself.
        /// </summary>
        internal List<MelmevoChannel> DependantChannels 
        { 
            get 
            {
                if (IsMathsChannel)
                {
                    return mathsChannel.DependantChannels.Select(d => d.Item2).ToList();
                }
                else
                {
                    return channelsDependedOn;
                }
            }
            // Assignments are ignored for maths channels, whose dependencies come from the
            // formula.
            set
            {
                if (!IsMathsChannel)
                {
                    channelsDependedOn = value;
                }
            }
        }
    }
}
