/*
 * Extension helpers that read statistics, single start or end values, and record lists for the
 * time span of an IResultRegion. Most overloads only turn the channel identifier (a name, a
 * VBoxChannel flag, a ChannelInfo, an expression-friendly key) into a MelmevoChannel or
 * SessionChannelInfo and pass it to one worker overload. The GNSS record helpers make sure a
 * velocity channel is requested. They then keep only GNSSGroupChannelsRecord items from
 * GetRecordsInTestRange, which reads from the session cast to SessionBase.
 */
using Melmevo.DataSource;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Mining;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase;

public static partial class Extensions
{
    /// <summary>
    /// Max and min cover every sample, including interpolated boundary samples, while the average
    /// and standard deviation use only the inner samples. Example: values 10 (interpolated start),
    /// 12, 14, 11 (interpolated end) give max 14 and min 10. The average is 13 over 12 and 14, and
    /// the standard deviation is 0 because only two samples remain. With no samples all four
    /// results are 0, so this overload never returns null.
    /// </summary>
    public static (double Max, double Min, double Avg, double StdDev)? GetMaxMinAvgStdDevValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
    {
        // Only the value part (Item1) of each tuple is kept. The two out flags decide below
        // whether the first and last entries are dropped before averaging.
        var values = GetChannelValsIncludingInterPolatedStartAndEndVal(testresult.Session, channel, testresult.StartTime, testresult.EndTime, out var interpolatedStart, out var interpolatedEnd).Select(c => c.Item1).ToList();
        double max = 0;
        double min = 0;
        double avg = 0;
        double stdDev = 0;

        if (values != null)
        {
            if (values.Count != 0)
            {
                // Taken before the boundary entries are removed, so interpolated values can set
                // the extremes.
                max = values.Max();
                min = values.Min();

                // Count is checked again because removing the only entry of a one-element list
                // leaves nothing for the end removal.
                if (interpolatedStart && values.Count > 0)
                {
                    values.RemoveAt(0);
                }

                if (interpolatedEnd && values.Count > 0)
                {
                    values.RemoveAt(values.Count - 1);
                }

                // The boundary entries may have been the only samples, and then the average stays
                // 0.
                if (values.Count != 0)
                {
                    // For the speed channel of a CycleResult, the stored AverageSpeedKmh replaces
                    // the mean of the samples.
                    if (channel.StandardChannel == VBoxChannel.Speed && testresult.TestConditionResult is CycleResult cycleResult)
                    {
                        avg = (double)cycleResult.AverageSpeedKmh;
                    }
                    else
                    {
                        avg = values.Average();
                    }
                }
            }

            // Uses the trimmed list, so at least three inner samples are needed; with fewer, 0 is
            // returned.
            if (values.Count > 2)
            {
                stdDev = values.StdDev();
            }
        }

        return (max, min, avg, stdDev);
    }

    /// <summary>
    /// Uses the second item of CurrentSessionChannel when it is set, and otherwise falls back to
    /// channel.Channel.
    /// </summary>
    public static (double Max, double Min, double Avg, double StdDev)? GetMaxMinAvgStdDevValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
    {
        if (channel.CurrentSessionChannel?.Item2 == null)
        {
            return GetMaxMinAvgStdDevValueFromStartOfTest(testresult, channel.Channel);
        }

        return GetMaxMinAvgStdDevValueFromStartOfTest(testresult, channel.CurrentSessionChannel.Value.Item2);
    }

    public static (double Max, double Min, double Avg, double StdDev)? GetMaxMinAvgStdDevValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
    {
        // Looks up the session channel for the plugin's ContentID. Null comes back when the
        // session has no such channel, which is the only null result among these overloads.
        var sessionInfo = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
        if (sessionInfo != null)
        {
            return GetMaxMinAvgStdDevValueFromStartOfTest(testresult, sessionInfo);
        }

        return null;
    }

    public static double? GetValueAtStartOfTest(this IResultRegion testresult, string channelName)
    {
        // A null or empty name yields null without touching the session; otherwise the name alone
        // forms the MelmevoChannel.
        return string.IsNullOrEmpty(channelName) ? null : GetValueAtStartOfTest(testresult, new MelmevoChannel(channelName));
    }

    /// <summary>
    /// A standard channel is identified by its enum value, with an empty name and 0 as the second
    /// argument.
    /// </summary>
    public static double? GetValueAtStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel) => GetValueAtStartOfTest(testresult, new MelmevoChannel(string.Empty, 0, stdChannel));

    /// <summary>
    /// Reads at the TestConditionResult's StartOfTest point, and unlike the MelmevoChannel overload
    /// passes no plugin.
    /// </summary>
    public static double? GetValueAtStartOfTest(this IResultRegion testresult, SessionChannelInfo channel) => GetChannelValue(testresult.TestConditionResult.StartOfTest, channel, testresult.Session);

    public static double? GetValueAtStartOfTest(this IResultRegion testresult, ChannelInfo channel)
    {
        if (channel.CurrentSessionChannel?.Item2 == null)
        {
            return GetValueAtStartOfTest(testresult, channel.Channel);
        }

        return GetValueAtStartOfTest(testresult, channel.CurrentSessionChannel.Value.Item2);
    }

    public static double? GetValueAtStartOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
    {
        // An exact match among session-level channels is tried first. Only if none matches is the
        // plugin's context-based list searched, and there the first channel whose key starts with
        // the given text is taken.
        var channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
        if (channel == null)
        {
            channel = testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));
        }

        // No match in either list gives null.
        if (channel == null)
        {
            return null;
        }

        return GetValueAtStartOfTest(testresult, channel);
    }

    /// <summary>
    /// Plugin must be a PluginViewModelBase, because the direct cast throws InvalidCastException
    /// otherwise.
    /// </summary>
    public static double? GetValueAtStartOfTest(this IResultRegion testresult, MelmevoChannel channel) => GetChannelValue(testresult.TestConditionResult.StartOfTest, channel, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    public static double? GetValueAtEndOfTest(this IResultRegion testresult, string channelName)
    {
        return string.IsNullOrEmpty(channelName) ? null : GetValueAtEndOfTest(testresult, new MelmevoChannel(channelName));
    }

    /// <summary>
    /// Both standard-channel overloads build the channel the same way, from the enum value with an
    /// empty name.
    /// </summary>
    public static double? GetValueAtEndOfTest(this IResultRegion testresult, VBoxChannel stdChannel) => GetValueAtEndOfTest(testresult, new MelmevoChannel(string.Empty, 0, stdChannel));
    public static double? GetValueAtEndOfTest(this IResultRegion testresult, VBoxChannel2 stdChannel2) => GetValueAtEndOfTest(testresult, new MelmevoChannel(string.Empty, 0, stdChannel2));

    public static double? GetValueAtEndOfTest(this IResultRegion testresult, SessionChannelInfo channel) => GetChannelValue(testresult.TestConditionResult.EndOfTest, channel, testresult.Session);

    /// <summary>
    /// Same two-step lookup as the start-of-test version: exact session-level match, then prefix
    /// match in context channels, read at EndOfTest.
    /// </summary>
    public static double? GetValueAtEndOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
    {
        var channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
        if (channel == null)
        {
            channel = testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));
        }

        if (channel == null)
        {
            return null;
        }

        return GetValueAtEndOfTest(testresult, channel);
    }

    public static double? GetValueAtEndOfTest(this IResultRegion testresult, ChannelInfo channel)
    {
        if (channel.CurrentSessionChannel?.Item2 == null)
        {
            return GetValueAtEndOfTest(testresult, channel.Channel);

        }

        return GetValueAtEndOfTest(testresult, channel.CurrentSessionChannel.Value.Item2);
    }

    /// <summary>
    /// As at the start of the test, Plugin must be a PluginViewModelBase for the cast.
    /// </summary>
    public static double? GetValueAtEndOfTest(this IResultRegion testresult, MelmevoChannel channel) => GetChannelValue(testresult.TestConditionResult.EndOfTest, channel, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    /// <summary>
    /// Returns null when there is no TestConditionResult; the distance is the value stored on
    /// EndOfTest, not computed here.
    /// </summary>
    public static DistanceMetres? GetDistanceTravelled(this IResultRegion testresult) => testresult.TestConditionResult?.EndOfTest.DistanceTravelled;


    /// <summary>
    /// GPS heading and heading come from separate helpers. All four of these methods read at
    /// StartOfTest or EndOfTest and cast Plugin to PluginViewModelBase.
    /// </summary>
    public static AngleDegrees? GetGPSHeadingAtStartOfTest(this IResultRegion testresult) => GetGpsHeading(testresult.TestConditionResult.StartOfTest, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    public static AngleDegrees? GetGPSHeadingAtEndOfTest(this IResultRegion testresult) => GetGpsHeading(testresult.TestConditionResult.EndOfTest, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    public static AngleDegrees? GetHeadingAtEndOfTest(this IResultRegion testresult) => GetHeading(testresult.TestConditionResult.EndOfTest, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    public static AngleDegrees? GetHeadingAtStartOfTest(this IResultRegion testresult) => GetHeading(testresult.TestConditionResult.StartOfTest, testresult.Session, (PluginViewModelBase)testresult.Plugin);

    /// <summary>
    /// Adds velocity to a copy of the caller's list when it is not already requested, so GNSS
    /// records come back. The result keeps only GNSS group records.
    /// </summary>
    public static List<GNSSGroupChannelsRecord> GetGNSSRecordsInTestRange(this IResultRegion testresult, List<MelmevoChannel> requiredChannels)
    {
        if (!requiredChannels.Any(c => c.StandardChannel == VBoxChannel.Speed))
        {
            requiredChannels = requiredChannels.Append(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)).ToList();
        }

        return testresult.GetRecordsInTestRange(requiredChannels).Where(c => c is GNSSGroupChannelsRecord).Cast<GNSSGroupChannelsRecord>().ToList();
    }

    public static List<GNSSGroupChannelsRecord> GetGNSSRecordsInTestRange(this IResultRegion testresult, List<SessionChannelInfo> requiredChannels)
    {
        // Filtering out nulls also builds a new list, so adding velocity below leaves the caller's
        // list unchanged.
        requiredChannels = requiredChannels.Where(c => c != null).ToList();
        // Velocity is added only when some requested channel lies outside the GPS group. A list of
        // only GPS-group channels, or an empty list, is passed on as is. If the session has no
        // speed channel, nothing is added.
        if (requiredChannels.Any(c => !c.IsGpsGroup()))
        {
            var velocity = GetSessionChannelInfo(testresult.Session, VBoxChannel.Speed);
            if (velocity != null)
            {
                requiredChannels.Add(velocity);
            }
        }

        return testresult.GetRecordsInTestRange(requiredChannels).Where(c => c is GNSSGroupChannelsRecord).Cast<GNSSGroupChannelsRecord>().ToList();
    }

    ///requiredstdChannels - give as a group, bit flagged already
    ///requiredAdditionalChannels - have to be requested as a group too - leave blank for GPS
    public static List<GNSSGroupChannelsRecord> GetGNSSRecordsInTestRange(this IResultRegion testresult, VBoxChannel requiredStdChannels, List<string>? requiredAdditionalChannels = null)
    {
        // Zero, or exactly the GPS group flag set, collapses to Speed alone; any other combination
        // is passed on unchanged.
        if (requiredStdChannels == 0 || requiredStdChannels == GpsGroupStandardChannels)
        {
            //we want gps channels then
            requiredStdChannels = VBoxChannel.Speed;
        }

        return testresult.GetRecordsInTestRange(requiredStdChannels, requiredAdditionalChannels).Where(c => c is GNSSGroupChannelsRecord).Cast<GNSSGroupChannelsRecord>().ToList();
    }

    public static List<ChannelsRecord> GetRecordsInTestRange(this IResultRegion testresult, List<MelmevoChannel> requiredChannels)
    {
        List<ChannelsRecord>? records = null;
        // Null is returned when Plugin, Session or TestConditionResult is null, and the session
        // must be a SessionBase for the cast.
        if (testresult.Plugin is not null && testresult.Session is not null)
        {
            var session = (SessionBase)testresult.Session;
            if (testresult.TestConditionResult is not null)
            {
                // The range is the region's StartTime to EndTime.
                records = session.GetRecordsInRange(testresult.StartTime, testresult.EndTime, requiredChannels).ToList();
            }
        }

        return records;
    }
    public static List<ChannelsRecord> GetRecordsInTestRange(this IResultRegion testresult, List<SessionChannelInfo> requiredChannels)
    {
        // Null entries are removed before conversion to avoid calling ToMelmevoChannel on null.
        requiredChannels = requiredChannels.Where(c => c != null).ToList();
        List<ChannelsRecord>? records = null;
        if (testresult.Plugin is not null && testresult.Session is not null)
        {
            var session = (SessionBase)testresult.Session;
            if (testresult.TestConditionResult is not null)
            {
                // Each remaining SessionChannelInfo is converted to a MelmevoChannel, so this runs
                // the same session query as the MelmevoChannel overload.
                records = session.GetRecordsInRange(testresult.StartTime, testresult.EndTime, requiredChannels.Select(c => c.ToMelmevoChannel()).ToList()).ToList();
            }
        }

        return records;
    }

    public static List<ChannelsRecord> GetRecordsInTestRange(this IResultRegion testresult, VBoxChannel requiredStdChannels, List<string>? requiredAdditionalChannels = null)
    {
        List<ChannelsRecord>? records = null;
        if (testresult.Plugin is not null && testresult.Session is not null)
        {
            var session = (SessionBase)testresult.Session;
            if (testresult.TestConditionResult is not null)
            {
                // The flags and names are expanded into a channel list, which is null when nothing
                // was requested.
                records = session.GetRecordsInRange(testresult.StartTime, testresult.EndTime, GetChannelList(requiredStdChannels, requiredAdditionalChannels)).ToList();
            }
        }

        return records;
    }

    /// <summary>
    /// Expands a VBoxChannel flag combination into one MelmevoChannel for each defined enum value
    /// that shares any bit with it. It then appends one channel for each additional name.
    /// </summary>
    private static List<MelmevoChannel>? GetChannelList(VBoxChannel standardChannelsRequired, List<string>? additionalChannelsRequired = null)
    {
        List<MelmevoChannel> requiredChannels = new List<MelmevoChannel>();
        if (standardChannelsRequired != 0)
        {
            // Every defined enum value is tested, so a defined combined member that overlaps the
            // request is added as well as its single flags. Example: a request of two single flags
            // adds those two values plus any defined member that contains either bit.
            foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
            {
                if ((channel & standardChannelsRequired) != 0)
                {
                    requiredChannels.Add(new MelmevoChannel(string.Empty, 0, channel));
                }
            }
        }

        if (additionalChannelsRequired != null)
        {

            requiredChannels.AddRange(additionalChannelsRequired.Select(c => new MelmevoChannel(c, 0)));
        }

        // Null, not an empty list, signals that no channels were requested.
        if (requiredChannels.Count == 0)
        {
            return null;
        }

        return requiredChannels;
    }
}
