using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.TestConditions.Mining;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Extensions to extend the functionality of existing base API methods.
    /// </summary>

    public static partial class Extensions
    {
        #region Max
        /// <summary>
        /// Gets the maximum value from the start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            List<(double value, double timestamp)> result = GetChannelValsIncludingInterPolatedStartAndEndVal(testresult.Session, channel, testresult.StartTime, testresult.EndTime, out _, out _);
            if(result != null && result.Count > 0)
            {
                // On equal values, OrderByDescending is stable, so the earliest timestamp among
                // tied maxima is returned.
                return result.OrderByDescending(c=>c.value).FirstOrDefault();
            }
            return null;

        }
        /// <summary>
        /// Gets the maximum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">Channelname</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            // Prefer the channel bound to the current session when one is set. Otherwise resolve
            // it from the generic channel description.
            return channel.CurrentSessionChannel?.Item2 == null ? testresult.GetMaxValueFromStartOfTest(channel.Channel) : testresult.GetMaxValueFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }
        /// <summary>
        /// Gets the maximum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="expressionFriendlyChannelKey">Channel Name</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
        {
            // Look for an exact match among session-level channels first. Only then fall back to
            // context-based channels for this plugin, matched by prefix, where the first match
            // wins.
            SessionChannelInfo channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
            // A prefix match can pick a longer key that merely starts with the given one. The Find
            // order of GetContextBasedChannels decides which one is chosen.
            channel ??= testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));
            if(channel == null)
            {
                return null;
            }
            return testresult.GetMaxValueFromStartOfTest(channel);
        }
        /// <summary>
        /// Gets the maximum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            // Resolution is scoped to this plugin's ContentID. An unresolved channel gives null
            // rather than an exception.
            SessionChannelInfo sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            return sessionChannel != null ? testresult.GetMaxValueFromStartOfTest(sessionChannel) : null;
        }
        #endregion

        #region Min
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channelName">Channel Name</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            // A null or empty name returns null without building a channel.
            return string.IsNullOrEmpty(channelName) ? null : testresult.GetMinValueFromStartOfTest(new MelmevoChannel(channelName));
        }
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="stdChannel">Melmevo standard Channel</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            // A standard channel is wrapped with an empty name and 0 so that lookup is by standard
            // channel.
            return testresult.GetMinValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            List<(double value, double timestamp)> result = GetChannelValsIncludingInterPolatedStartAndEndVal(testresult.Session, channel, testresult.StartTime, testresult.EndTime, out _, out _)?.ToList();
            if(result != null && result.Count > 0)
            {
                // OrderBy is stable, so ties return the earliest timestamp with the minimum value.
                return result.OrderBy(c => c.value).FirstOrDefault();
            }
            return null;

        }
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            return channel.CurrentSessionChannel?.Item2 == null ? testresult.GetMinValueFromStartOfTest(channel.Channel) : testresult.GetMinValueFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
        {
            SessionChannelInfo channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
            // Same lookup as for Max: an exact session-level match first, then the first
            // context-based channel whose key starts with the given one.
            channel ??= testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));

            return channel == null ? null : testresult.GetMinValueFromStartOfTest(channel);
        }
        /// <summary>
        /// Gets the minimum value from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>(Min value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double value, double timestamp)? GetMinValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            SessionChannelInfo sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            return sessionChannel != null ? testresult.GetMinValueFromStartOfTest(sessionChannel) : null;
        }
        #endregion

        #region StdDev
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channelName">Channel Name</param>
        /// <returns>Std dev value,(PreRequisite: Value should be greater than 2)</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            return string.IsNullOrEmpty(channelName) ? null : testresult.GetStdDevFromStartOfTest(new MelmevoChannel(channelName));
        }
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="stdChannel">Melmevo standard Channel</param>
        /// <returns>Std dev value,(PreRequisite: Value should be greater than 2)</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetStdDevFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end..
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>Stdev value</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            // A missing channel value counts as 0 through GetValueOrDefault, so gaps pull the
            // standard deviation toward zero.
            List<double> values = testresult.Session.GetRecordsInRange(testresult.StartTime, testresult.EndTime, new List<SessionChannelInfo> { channel }).Select(c => c.GetChannelValue(channel).GetValueOrDefault()).ToList();
            // Needs at least three samples. Two or fewer return null.
            return values.Count > 2 ? values.StdDev() : null;
        }
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>Stdev value</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            return channel.CurrentSessionChannel?.Item2 == null ? testresult.GetStdDevFromStartOfTest(channel.Channel) : testresult.GetStdDevFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="expressionFriendlyChannelKey">Channel name</param>
        /// <returns>Stdev value</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
        {
            SessionChannelInfo channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
            // Same lookup as for Max: an exact session-level match first, then the first
            // context-based channel whose key starts with the given one.
            channel ??= testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));
            return channel == null ? null : testresult.GetStdDevFromStartOfTest(channel);
        }
        /// <summary>
        /// Gets the standard deviation of the channel values from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>Stdev value</returns>
        public static double? GetStdDevFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            SessionChannelInfo sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            return sessionChannel != null ? testresult.GetStdDevFromStartOfTest(sessionChannel) : null;
        }
        /// <summary>
        /// To check if the test result is associated with a specific TestCondition.
        /// </summary>
        /// <param name="testResult">The test result.</param>
        /// <returns> True, If TestResult is associated with the condition</returns>
        public static bool IsFromCondition<T>(this TestRunResultBase testResult) where T : TestConditionBase
        {
            // Finds the condition whose Id matches this result's setup or condition ID. If there
            // is none, Find returns null and the is-check yields false.
            return testResult.Parent.ConditionsUsed.Find(c => c.Id.Equals(testResult.TestSetupOrConditionID)) is T;
        }

        #endregion
        #region Avg
        /// <summary>
        /// Gets the Avg value of the channel from start of test until test end
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <returns>Avg value</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            // Unlike the other string overloads, this one does not check for an empty name before
            // building the channel.
            return testresult.GetAvgValueFromStartOfTest(new MelmevoChannel(channelName));
        }
        /// <summary>
        /// Gets the Avg value of the channel from start of test until test end
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>Avg value</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            return channel.CurrentSessionChannel?.Item2 == null ? testresult.GetAvgValueFromStartOfTest(channel.Channel) : testresult.GetAvgValueFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }
        /// <summary>
        /// Gets the Avg value of the channel from start of test until test end.
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="stdChannel">Melmevo standard Channel</param>
        /// <returns>(Avg value )</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetAvgValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }
        /// <summary>
        /// Gets the average value of the channel from start of test until test end 
        /// </summary>
        /// <returns>Avg value</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            // Average and standard deviation use only the raw records inside StartTime to EndTime.
            // Unlike Max and Min, they include no interpolated boundary values.
            List<ChannelsRecord> records = testresult.Session.GetRecordsInRange(testresult.StartTime, testresult.EndTime, new List<SessionChannelInfo> { channel })?.ToList();
            if(records != null)
            {
                //If Channel= Average Speed and Result currently is in an instance of cycleResult, get the avg value from CycleResult.
                if(channel.StandardChannel2 == VBoxChannel2.ChannelAvgSpeedKmh && testresult.TestConditionResult is CycleResult cycleResult)
                {
                    return cycleResult.AverageSpeedKmh;
                }
                // .Value throws if a record has no value for the channel, unlike the NaN fallback
                // used for the interpolated lists.
                List<double> values = records.Select(c => c.GetChannelValue(channel).Value).ToList();
                return values.Count > 0 ? values.Average() : null;
            }
            return null;
        }
        /// <summary>
        /// Gets the average value of the channel from start of test until test end 
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="expressionFriendlyChannelKey">The expressionFriendlyChannelKey.</param>
        /// <returns>Avg Value, null in case of Nodata</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, string expressionFriendlyChannelKey, bool expressionFriendlyKey)
        {
            SessionChannelInfo channel = testresult.Session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == expressionFriendlyChannelKey);
            // Same lookup as for Max: an exact session-level match first, then the first
            // context-based channel whose key starts with the given one.
            channel ??= testresult.Session.GetContextBasedChannels(testresult.Plugin.ContentID).Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString().StartsWith(expressionFriendlyChannelKey));

            return channel == null ? null : testresult.GetAvgValueFromStartOfTest(channel);
        }
        /// <summary>
        /// Gets the avg value of the channel from start of test until test end 
        /// </summary>
        /// <param name="testresult">The testresult.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>Avg Value, null in case of Nodata</returns>
        public static double? GetAvgValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            SessionChannelInfo sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            return sessionChannel != null ? testresult.GetAvgValueFromStartOfTest(sessionChannel) : null;
        }
        #endregion

        /// <summary>
        /// Gets the maximum, minimum , avg of values of a channel in a run.
        /// </summary>
        public static (double Max, double Min, double Avg)? GetMaxMinAvgValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            return string.IsNullOrEmpty(channelName) ? null : testresult.GetMaxMinAvgValueFromStartOfTest(new MelmevoChannel(channelName));
        }
        /// <summary>
        /// Gets the maximum, minimum , avg of values of a channel in a run.
        /// </summary>
        public static (double Max, double Min, double Avg)? GetMaxMinAvgValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetMaxMinAvgValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }
        /// <summary>
        /// Gets the maximum, minimum , avg of values of a channel in a run.
        /// </summary>
        public static (double Max, double Min, double Avg)? GetMaxMinAvgValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            // The out flags tell this method which list entries are interpolated, so it can strip
            // them before averaging.
            List<(double value, double timestamp)> result = GetChannelValsIncludingInterPolatedStartAndEndVal(testresult.Session, channel, testresult.StartTime, testresult.EndTime, out bool startInterpolated, out bool endInterpolated);
            if(result != null && result.Count > 0)
            {
                double max = result.Max(c => c.value);
                double min = result.Min(c => c.value);
                double avg;
                //The average speed of a cycle run is taken from the cycle result.
                if(channel.StandardChannel2 == VBoxChannel2.ChannelAvgSpeedKmh && testresult.TestConditionResult is CycleResult cycleResult)
                {
                    avg = cycleResult.AverageSpeedKmh;
                }
                else
                {
                    // The interpolated start and end points are dropped before averaging, so only
                    // recorded samples are averaged. Max and Min above were taken with those
                    // points still present.
                    if(startInterpolated && result.Count > 0)
                    {
                        //remove first
                        result.RemoveAt(0);
                    }
                    if(endInterpolated && result.Count > 0)
                    {
                        // Remove last
                        result.RemoveAt(result.Count - 1);
                    }
                    avg = result.Count > 0 ? result.Average(c => c.value) : double.NaN;
                }

                // This null check runs after the interpolated points are removed. A run whose only
                // points were the two interpolated ones returns null, even though max and min were
                // already computed.
                return result.Count > 0 ? (max, min, avg) : null;
            }
            return null;

        }
        /// <summary>
        /// Gets the maximum, minimum , avg of values of a channel in a run.
        /// </summary>
        public static (double Max, double Min, double Avg)? GetMaxMinAvgValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            return channel.CurrentSessionChannel?.Item2 == null ? testresult.GetMaxMinAvgValueFromStartOfTest(channel.Channel) : testresult.GetMaxMinAvgValueFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }
        /// <summary>
        /// Gets the maximum,minimum and average of values of a channel in a run.
        /// </summary>
        public static (double Max, double Min, double Avg)? GetMaxMinAvgValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            SessionChannelInfo sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            return sessionChannel != null ? testresult.GetMaxMinAvgValueFromStartOfTest(sessionChannel) : null;
        }

        /// <summary>
        /// Gets the maximum,minimum , avg and standard deviation of values in a run.
        /// </summary>
        public static (double Max, double Min, double Avg, double StdDev)? GetMaxMinAvgStdDevValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            return string.IsNullOrEmpty(channelName) ? null : testresult.GetMaxMinAvgStdDevValueFromStartOfTest(new MelmevoChannel(channelName));

        }
        /// <summary>
        /// Gets the maximum,minimum , avg and standard deviation of values in a run.
        /// </summary>
        public static (double Max, double Min, double Avg, double StdDev)? GetMaxMinAvgStdDevValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetMaxMinAvgStdDevValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }

        /// <summary>
        /// Gets the channel values along with the interpolated values of start time and end time if any.
        /// </summary>
        /// <param name="startInterPolated">if the interpolated value of start time included</param>
        /// <param name="endInterpolated">if the interpolated value of end time included</param>
        internal static List<(double value, double timestamp)> GetChannelValsIncludingInterPolatedStartAndEndVal(this SessionBase session, SessionChannelInfo channel, double startTime, double endTime, out bool startInterPolated, out bool endInterpolated)
        {
            startInterPolated = false;
            endInterpolated = false;
            // The range is padded by two minimum sample intervals on each side, so the samples
            // just before StartTime and just after EndTime are fetched for interpolation.
            List<ChannelsRecord> records = session.GetRecordsInRange(startTime - session.MinimumTimeInterval * 2, endTime + session.MinimumTimeInterval * 2, new List<SessionChannelInfo> { channel }, true)?.ToList();
            if(records == null)
            {
                return null;
            }
            List<(double value, double timestamp)> result = new List<(double value, double timestamp)>();

            int firstIndex = -1;
            int secondIndex = -1;
            int lastButOneIndex = -1;
            int lastIndex = -1;
            // Scan forward for the first adjacent pair that straddles startTime: earlier sample
            // strictly before it, later sample at or after it. If no such pair exists, firstIndex
            // and secondIndex stay -1 and no start value is interpolated.
            for(int i = 0; i < records.Count - 1; i++)
            {
                if(records[i].GetUtcTimeIncludingDay() < startTime && records[i + 1].GetUtcTimeIncludingDay() >= startTime)
                {
                    firstIndex = i;
                    secondIndex = i + 1;
                    break;
                }
            }
            //Search for the last one
            for(int index = records.Count - 1; index > 0; index--)
            {
                if(records[index].GetUtcTimeIncludingDay() > endTime && records[index - 1].GetUtcTimeIncludingDay() <= endTime)
                {
                    lastIndex = index;
                    lastButOneIndex = index - 1;
                    break;
                }
            }
            //Calculate start time & add it
            if(firstIndex != -1)
            {
                double tFirstIndex = records[firstIndex].GetUtcTimeIncludingDay();
                double? vFirstIndex = records[firstIndex].GetChannelValue(channel);
                double tSecondIndex = records[secondIndex].GetUtcTimeIncludingDay();
                double? vSecondIndex = records[secondIndex].GetChannelValue(channel);
                // If either neighbour has no value, no start point is added and startInterPolated
                // stays false, so callers know the first entry is a raw sample.
                if(vFirstIndex != null && vSecondIndex != null)
                {
                    // Linear interpolation between the two samples around startTime. Example:
                    // samples (10.0 s, 20) and (10.2 s, 30) with startTime 10.05 give 20 + 10 *
                    // 0.05 / 0.2 = 22.5.
                    double startTimeChannelInterpolatedvalue = vFirstIndex.Value + (vSecondIndex.Value - vFirstIndex.Value) * (startTime - tFirstIndex) / (tSecondIndex - tFirstIndex);
                    result.Add((startTimeChannelInterpolatedvalue, startTime));
                    startInterPolated = true;
                }

            }

            //Add values between- directly
            var records1 = records.Where((c, index) => (index >= secondIndex || secondIndex == -1) && (index <= lastButOneIndex || lastButOneIndex == -1));
            // A record without a value for the channel is added as NaN rather than skipped, so it
            // still takes part in Max, Min and Average downstream.
            result.AddRange(records1.Select(c => (c.GetChannelValue(channel) ?? double.NaN, c.GetUtcTimeIncludingDay())));

            //Calculate end time & add it
            if(lastIndex != -1)
            {
                double tlast = records[lastIndex].GetUtcTimeIncludingDay();
                double? vlast = records[lastIndex].GetChannelValue(channel);
                double tlastbutOne = records[lastButOneIndex].GetUtcTimeIncludingDay();
                double? vlastButOne = records[lastButOneIndex].GetChannelValue(channel);

                // If either neighbour has no value, no end point is added and endInterpolated
                // stays false, so callers know the last entry is a raw sample.
                if(vlastButOne != null && vlast != null)
                {
                    // Same linear interpolation at endTime. Example: samples (19.9 s, 50) and
                    // (20.1 s, 40) with endTime 20.0 give 50 + (-10) * 0.1 / 0.2 = 45.
                    double targetAtEndTime = vlastButOne.Value + (vlast.Value - vlastButOne.Value) * (endTime - tlastbutOne) / (tlast - tlastbutOne);
                    result.Add((targetAtEndTime, endTime));
                    endInterpolated = true;
                }
            }
            return result;
        }
    }
}
