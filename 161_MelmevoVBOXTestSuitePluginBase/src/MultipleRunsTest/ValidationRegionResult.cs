/*
 * Answers questions about one validation region's test-condition result within a run: its start
 * and end times, start and end speeds, and per-channel values at either end. Times are read from
 * the result and shifted by the session's UTC offset when the session is a VbbSession. Channel
 * lookups first use channels already held in the result. Failing that, they build a
 * ChannelInfoOnLine from the plugin and session and cache it in one of four dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.DataSource.Win;
using Melmevo.SessionManager;
using System.Threading;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class ValidationRegionResult : IResultRegion
    {
        /// <summary>
        /// parent and parent.Parent are dereferenced at once, so neither may be null; the plugin
        /// taken from the grandparent may be null, which the sample helpers check.
        /// </summary>
        public ValidationRegionResult(string validationRegionKey, ITestResult result, TestRunResultBase parent)
        {
            plugin = parent.Parent.Parent;
            this.parent = parent;
            this.validationRegionKey = validationRegionKey;
            this.result = result;
        }


        private ChannelsRecord GetFirstSample()
        {
            // Returns null when there is no plugin.
            return plugin?.GetSampleWithNoInterpolationAt(parent.SessionKey, StartTime, VBoxChannel.None);
        }

        /// <summary>
        /// Returns the session records between StartTime and EndTime as a list, or null when there
        /// is no plugin or no result.
        /// </summary>
        private List<ChannelsRecord> GetSamplesInTestRange()
        {
            List<ChannelsRecord> samplesInRange = null;

            if (plugin == null)
                return null;

            var session = SessionsMaster.Instance.GetSession(parent?.Parent?.Parent?.HostId, parent.SessionKey);

            bool lockGrabbed = false;
            // The shared sample lock is sought only in online mode while the session is still
            // loading, and for at most 5000 ms. On timeout the records are read without it.
            // lockGrabbed then stays false, so the finally block never releases a lock this thread
            // did not take.
            if (parent.Parent != null && plugin.IsInOnlineMode && plugin.IsSessionLoading)
            {
                lockGrabbed = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
            }
            try
            {
                if (result != null)
                {
                    samplesInRange = session.GetRecordsInRange(StartTime, EndTime).ToList();
                }
            }
            finally
            {
                if (lockGrabbed)
                {
                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                }
            }

            return samplesInRange;
        }

        /// <summary>
        /// Lookup order: a channel with the same GetKey in StartOfTest.RequiredChannels, then the
        /// start caches (standard channels by VBoxChannel, others by Name), then, only for Speed or
        /// Time, a newly built info that is cached and returned if HasChannel is true. Anything
        /// else gives null.
        /// </summary>
        public ChannelInfoOnLine GetStartOfTestChannelInfo(MelmevoChannel chnl)
        {
            MelmevoChannelResult startResultChannel = result.StartOfTest.RequiredChannels?.FirstOrDefault(c => c.GetKey() == chnl.GetKey());
            if (startResultChannel != null)
            {
                // Channels found in the result are wrapped anew on each call and never cached.
                return new ChannelInfoOnLine(startResultChannel, parent, true, StartTime, EndTime);
            }
            else
            {
                if (chnl.StandardChannel != VBoxChannel.None)
                {
                    if (standardChannelsStartInfo.ContainsKey(chnl.StandardChannel))
                    {
                        return standardChannelsStartInfo[chnl.StandardChannel];
                    }
                }
                else
                {
                    if (addlChannelsStartInfo.ContainsKey(chnl.Name))
                    {
                        return addlChannelsStartInfo[chnl.Name];
                    }
                }
            }

            //To support reporting of speed channels with Test Conditions based on DLC types (Not Properties for examples) for cases when SpeedType is set to default to the speed type in the session 
            if(chnl.StandardChannel == VBoxChannel.Speed || chnl.StandardChannel == VBoxChannel.Time)
            {
                var info = new ChannelInfoOnLine(this, chnl, true, parent.Parent.Parent, parent.Parent.Session.Session, StartTime, EndTime);

                if (info.HasChannel)
                {
                    if(info.StandardChannel != VBoxChannel.None)
                        standardChannelsStartInfo.Add(info.StandardChannel, info);
                    else
                        addlChannelsStartInfo.Add(info.UniqueIdIncludingGroup, info);

                    return info;
                }

            }
            return null;
        }
        /// <summary>
        /// Same order as the start lookup, but the fallback builds info for any channel, not only
        /// Speed and Time. Additional channels are stored under Name, the key the cache check above
        /// reads.
        /// </summary>
        public ChannelInfoOnLine GetEndOfTestChannelInfo(MelmevoChannel chnl)
        {
            MelmevoChannelResult endResultChannel = result.EndOfTest.RequiredChannels?.FirstOrDefault(c => c.GetKey() == chnl.GetKey());
            if (endResultChannel != null)
            {
                return new ChannelInfoOnLine(endResultChannel, parent, false, StartTime, EndTime);
            }
            else
            {
                if (chnl.StandardChannel != VBoxChannel.None)
                {
                    if (standardChannelsEndInfo.ContainsKey(chnl.StandardChannel))
                    {
                        return standardChannelsEndInfo[chnl.StandardChannel];
                    }
                }
                else
                {
                    if (addlChannelsEndInfo.ContainsKey(chnl.Name))
                    {
                        return addlChannelsEndInfo[chnl.Name];
                    }
                }
            }
            var info = new ChannelInfoOnLine(this, chnl, false, parent.Parent.Parent, parent.Parent.Session.Session, StartTime, EndTime);

            if (info.HasChannel)
            {
                // Standard entries use Add, which throws on an existing key, while additional
                // entries use the indexer and overwrite.
                if (info.StandardChannel != VBoxChannel.None)
                    standardChannelsEndInfo.Add(info.StandardChannel, info);
                else
                    addlChannelsEndInfo[chnl.Name] = info;

                return info;
            }
            return null;
        }

        /// <summary>
        /// A nonzero StartOfTest.SpeedKmh is returned as is. Otherwise the Speed channel is read
        /// and rounded to the display's speed decimal places only to test it against the minimum.
        /// With 1 place, 0.04 rounds to 0.0 and gives 0 when the minimum is not below zero; values
        /// above the minimum come back unrounded.
        /// </summary>
        public SpeedKilometresPerHour GetStartSpeed()
        {
            if (result.StartOfTest.SpeedKmh == 0)
            {
                var velocity_kmh = result.StartOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
                if(velocity_kmh != null)
                {
                    var roundedSpeed = Math.Round(velocity_kmh.Value, FormatOptions.Instance.Speed.DecimalPlaces);
                    if (roundedSpeed <= SpeedConstants.MinimumSpeedKilometresPerHour) 
                    {
                        return 0;
                    }
                    else
                    {
                        return velocity_kmh.Value;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return result.StartOfTest.SpeedKmh;
            }
        }

        /// <summary>
        /// Mirrors GetStartSpeed using the end-of-test values.
        /// </summary>
        public SpeedKilometresPerHour GetEndSpeed()
        {
            if (result.EndOfTest.SpeedKmh == 0)
            {
                var velocity_kmh = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
                if (velocity_kmh != null)
                {
                    var roundedSpeed = Math.Round(velocity_kmh.Value, FormatOptions.Instance.Speed.DecimalPlaces);
                    if (roundedSpeed <= SpeedConstants.MinimumSpeedKilometresPerHour)
                    {
                        return 0;
                    }
                    else
                    {
                        return velocity_kmh.Value;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return result.EndOfTest.SpeedKmh;
            }
        }

        public string ValidationRegionKey { get { return validationRegionKey; } }

        public ITestResult TestConditionResult { get { return result; } }

        string validationRegionKey;
        ITestResult result;
        PluginViewModelBase plugin;

        /// <summary>
        /// Per-instance caches of session-built channel info, kept apart for end and start and for
        /// standard channels versus additional ones.
        /// </summary>
        private Dictionary<VBoxChannel, ChannelInfoOnLine> standardChannelsEndInfo = new Dictionary<VBoxChannel, ChannelInfoOnLine>();
        private Dictionary<string, ChannelInfoOnLine> addlChannelsEndInfo = new Dictionary<string, ChannelInfoOnLine>();
        private Dictionary<VBoxChannel, ChannelInfoOnLine> standardChannelsStartInfo = new Dictionary<VBoxChannel, ChannelInfoOnLine>();
        private Dictionary<string, ChannelInfoOnLine> addlChannelsStartInfo = new Dictionary<string, ChannelInfoOnLine>();

        /// <summary>
        /// Both pass through to the parent run and are null without one.
        /// </summary>
        public SessionBase Session { get { return parent?.Session; } }
        public MultipleRunsTestViewModel Plugin { get { return parent?.Plugin; } }
        /// <summary>
        /// Returns the first nonzero source: result.EndTime plus the UTC offset, then
        /// EndOfTest.UtcTime unshifted, then the Time channel value plus the offset, else 0. The
        /// offset is 0 unless Session is a VbbSession, so an EndTime of 100 with an offset of 3600
        /// gives 3700.
        /// </summary>
        public TimeSeconds EndTime
        {
            get
            {
                if (result.EndTime != 0)
                    return result.EndTime + ((Session as VbbSession)?.UtcTimeOffsetInSeconds ?? 0);

                if (result.EndOfTest.UtcTime != 0)
                    return result.EndOfTest.UtcTime;

                MelmevoChannelResult utcRequiredChnl = result.EndOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);

                if (utcRequiredChnl != null)
                    return utcRequiredChnl.Value + ((Session as VbbSession)?.UtcTimeOffsetInSeconds ?? 0);

                return 0;

            }
        }

        /// <summary>
        /// Same precedence as EndTime using start values; with StartTime and StartOfTest.UtcTime
        /// both 0, a Time channel of 50 and an offset of 3600 give 3650.
        /// </summary>
        public TimeSeconds StartTime
        {
            get
            {
                if (result.StartTime != 0)
                    return result.StartTime + ((Session as VbbSession)?.UtcTimeOffsetInSeconds ?? 0);

                if (result.StartOfTest.UtcTime != 0)
                    return result.StartOfTest.UtcTime;

                MelmevoChannelResult utcRequiredChnl = result.StartOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);

                if (utcRequiredChnl != null)
                    return utcRequiredChnl.Value + ((Session as VbbSession)?.UtcTimeOffsetInSeconds ?? 0);

                return 0;
            }
        }

        /// <summary>
        /// The owning run; its Parent chain supplies the plugin and the session used by the channel
        /// lookups.
        /// </summary>
        TestRunResultBase parent;
    }
}
