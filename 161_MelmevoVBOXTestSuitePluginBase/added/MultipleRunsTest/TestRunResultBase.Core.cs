using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// A run is a region of its session: the values of its channels at its start and end line,
    /// and between them, are read as those of a validation region are.
    /// </summary>
    public abstract partial class TestRunResultBase : IResultRegion
    {
        private readonly Dictionary<string, ChannelInfoOnLine> startChannelInfos = new Dictionary<string, ChannelInfoOnLine>();
        private readonly Dictionary<string, ChannelInfoOnLine> endChannelInfos = new Dictionary<string, ChannelInfoOnLine>();

        SessionBase IResultRegion.Session => Session?.Session;

        /// <summary>The channel at the start line: the value the test kept, else read from the session.</summary>
        public ChannelInfoOnLine GetStartOfTestChannelInfo(MelmevoChannel chnl)
        {
            return GetChannelInfoOnLine(chnl, true, startChannelInfos);
        }

        /// <summary>The channel at the end line: the value the test kept, else read from the session.</summary>
        public ChannelInfoOnLine GetEndOfTestChannelInfo(MelmevoChannel chnl)
        {
            return GetChannelInfoOnLine(chnl, false, endChannelInfos);
        }

        public SpeedKilometresPerHour GetStartSpeed()
        {
            return testConditionResult?.StartOfTest.SpeedKmh ?? (SpeedKilometresPerHour)0d;
        }

        public SpeedKilometresPerHour GetEndSpeed()
        {
            return testConditionResult?.EndOfTest.SpeedKmh ?? (SpeedKilometresPerHour)0d;
        }

        private ChannelInfoOnLine GetChannelInfoOnLine(MelmevoChannel chnl, bool startOrEndLine, Dictionary<string, ChannelInfoOnLine> cache)
        {
            if (chnl == null || testConditionResult == null)
            {
                return null;
            }
            string key = chnl.GetKey();
            if (cache.TryGetValue(key, out var cached))
            {
                return cached;
            }
            LineResult line = startOrEndLine ? testConditionResult.StartOfTest : testConditionResult.EndOfTest;
            MelmevoChannelResult kept = line.RequiredChannels?.FirstOrDefault(c => c.GetKey() == key);
            ChannelInfoOnLine info = kept != null
                ? new ChannelInfoOnLine(kept, this, startOrEndLine, (double)StartTime, (double)EndTime)
                : new ChannelInfoOnLine(this, chnl, startOrEndLine, Plugin, Session?.Session, (double)StartTime, (double)EndTime);
            if (info.HasChannel)
            {
                cache[key] = info;
            }
            return info;
        }
    }
}
