using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase;

public static partial class Extensions
{
	/// <summary>
	/// Converts a Test Condition to a Vbb Test Condition.
	/// </summary>
	/// <param name="condition">The condition.</param>
	/// <param name="session">The session.</param>
	/// <param name="plugin">The plugin.</param>
	/// <returns>The converted VBB Condition. Returns NULL when a conversion cannot be done.</returns>
	public static Condition ToVbbTestCondition (this Condition condition, VbbSession session, PluginViewModelBase plugin)
	{
		if (condition == null)
		{
			return null;
		}

		Collection<IEvaluatesToBoolean> list = [];
		// This runs before the loop so time event conditions are assigned on the source condition
		// before its terms are copied.
		AssignTimeEventConditions(condition, session, plugin);

		foreach (var current in condition.TestConditions)
		{
			if (current is TestCondition tc)
			{
				// Time, time including day and distance travelled are not remapped. They fall
				// through to the generic branch below and are added unchanged.
				if (tc.Source is MelmevoChannel { StandardChannel: not VBoxChannel.Time and not VBoxChannel.Time and not VBoxChannel.Distance })
				{
					// A satellite-count condition is kept as it is, without any session channel
					// lookup.
					if (tc.Source is MelmevoChannel { StandardChannel: VBoxChannel.Satellites })
					{
						list.Add(current);
						continue;
					}

					// A RisesAboveZero condition is always resolved against the Brake channel,
					// whatever its own source is. The original condition keeps its operator and
					// value.
					var sessionChannelInfo = tc.Condition == TriggerCondition.ValueGreaterThanOrEqualAndIncreasing
						? GetSessionChannelInfo(session, new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), plugin)
						: GetSessionChannelInfo(session, (MelmevoChannel)tc.Source, plugin);

					// A condition whose channel exists neither as a VBB nor as an ASC definition
					// is dropped from the result. This can leave the rebuilt condition with fewer
					// terms than the input.
					if (sessionChannelInfo?.VbbChannelDefinition is null && sessionChannelInfo?.AscChannelDefinition is null)
					{
						continue;
					}

					// VBB definitions are preferred when both are present.
					if (sessionChannelInfo?.VbbChannelDefinition != null)
					{
						// Create a new TestCondition with the converted Vbb Channel
						TestCondition testCondition;

						if (tc.AutoIncrementValue)
						{
							// The auto-increment constructor takes no trigger type or
							// TimeBeforeTrue, so those are not carried over. A zero-speed
							// condition always uses a value of 0 instead of tc.Value.
							testCondition = new TestCondition(sessionChannelInfo.VbbChannelDefinition, tc.IsZeroSpeedCondition ? 0d : tc.Value, tc.AutoIncrementValue, tc.InterpolateValues);
						}
						else
						{
							testCondition = new TestCondition(sessionChannelInfo.VbbChannelDefinition, tc.Condition, tc.IsZeroSpeedCondition ? 0d : tc.Value, tc.TimeBeforeTrue, tc.InterpolateValues);
						}

						testCondition.RoundAutoIncrementValueToNearestDivisor = tc.RoundAutoIncrementValueToNearestDivisor;

						testCondition.SourceDescription = tc.SourceDescription;

						list.Add(testCondition);
					}
					else
					{
						// Create a new TestCondition with the converted ASC Channel
						TestCondition testCondition;

						if (tc.AutoIncrementValue)
						{
							testCondition = new TestCondition(sessionChannelInfo.AscChannelDefinition, tc.IsZeroSpeedCondition ? 0d : tc.Value, tc.AutoIncrementValue, tc.InterpolateValues);
						}
						else
						{
							testCondition = new TestCondition(sessionChannelInfo.AscChannelDefinition, tc.Condition, tc.IsZeroSpeedCondition ? 0d : tc.Value, tc.TimeBeforeTrue, tc.InterpolateValues);
						}

						testCondition.RoundAutoIncrementValueToNearestDivisor = tc.RoundAutoIncrementValueToNearestDivisor;

						testCondition.SourceDescription = tc.SourceDescription;

						list.Add(testCondition);
					}

					continue;
				}
			}

			if (current is Condition { } subTesTCondition)
			{
				// Nested conditions are converted recursively. A nested call only returns null for
				// null input, and that input is already excluded by the pattern.
				list.Add(ToVbbTestCondition(subTesTCondition, session, plugin));
			}
			else if (current != null)
			{
				list.Add(current);
			}
		}

		// Create a new Condition with the converted TestCondition list
		Condition ret = condition is OrCondition ? new OrCondition(list) : new AndCondition(list);
		ret.DelayBeforeRaisingCondition = condition.DelayBeforeRaisingCondition;

		return ret;
	}

	public static MelmevoChannel GetChannelInExpression (this ExpressionElement element)
	{
		// Group id 0 means the plain channel. Any other id wraps it as a VBB channel in that
		// group.
		if (element.ChannelGroupId == 0)
		{
			return element.Channel;
		}
		else
		{
			return new VbbMelmevoChannel(element.Channel, element.ChannelGroupId, string.Empty);
		}
	}

	internal static AngleDegrees? GetHeading (this LineResult result, SessionBase session, PluginViewModelBase plugin)
	{
		if (session is VbbSession vbbSession)
		{
			// Get reading at the time of the line.
			var nearestRecord = vbbSession.GetRecordAt(result.GetUtcTimeIncludingDay(session), session.GetAllHeadingChannels().ToList(), true);

			var headingValue = nearestRecord?.GetBestHeadingValue(session);

			if (!headingValue.HasValue)
			{
				return null;
			}

			return (AngleDegrees)headingValue.Value;
		}

		// For non-VBB sessions the fallback order is True_Head2, then True_Head, then GPS heading.
		// The first one with a value wins.
		var heading = result.GetChannelValue(session, plugin, "True_Head2");

		if (!heading.HasValue)
		{
			heading = result.GetChannelValue(session, plugin, "True_Head");

			if (!heading.HasValue)
			{
				heading = result.GetChannelValue(session, plugin, VBoxChannel.Heading);
			}
		}

		if (heading.HasValue)
		{
			return (AngleDegrees)heading.Value;
		}

		return null;
	}

	internal static AngleDegrees? GetGpsHeading (this LineResult result, SessionBase session, PluginViewModelBase plugin)
	{
		if (session is VbbSession vbbSession)
		{
			// Get reading at the time of the line.
			var nearestRecord = vbbSession.GetRecordAt(result.GetUtcTimeIncludingDay(session), VBoxChannel.Heading);

			var headingValue = nearestRecord?.GetChannelValue(VBoxChannel.Heading, plugin);

			if (!headingValue.HasValue)
			{
				return null;
			}

			return (AngleDegrees)headingValue.Value;
		}

		var heading = result.GetChannelValue(session, plugin, VBoxChannel.Heading);

		if (heading.HasValue)
		{
			return (AngleDegrees)heading.Value;
		}

		return null;
	}

	public static AngleDegrees? GetGPSHeading (this TestRunLineResultBase lineresult)
	{
		return lineresult.TestConditionLineResult.GetGpsHeading(lineresult.Session, (PluginViewModelBase)lineresult.Plugin);
	}

	public static AngleDegrees? GetHeading (this TestRunLineResultBase lineresult)
	{
		return lineresult.TestConditionLineResult.GetHeading(lineresult.Session, (PluginViewModelBase)lineresult.Plugin);
	}

	public static double GetUtcTimeIncludingDay (this LineResult result, SessionBase session)
	{
		double prevUtcTimeIncludingDayCount = (double)result.UtcTimeIncludingDayCount;

		if (session is VbbSession vbb)
		{
			// The offset is applied only for VBB sessions, so every record lookup on a VBB file
			// must go through this method to stay time-aligned. Example: a count of 3600 with an
			// offset of 18 gives 3618.
			prevUtcTimeIncludingDayCount += vbb.UtcTimeOffsetInSeconds;
		}

		return prevUtcTimeIncludingDayCount;
	}

	public static double GetUtcTimeIncludingDay (this TestRunLineResultBase result)
	{
		return result.TestConditionLineResult.GetUtcTimeIncludingDay(result.Session);
	}

	public static double? GetTotalDistanceOfSessionAtTheLine (this LineResult result, SessionBase session, PluginViewModelBase plugin)
	{
		return result.GetChannelValue(session, plugin, "Distance");
	}

	public static double? GetChannelValue (this LineResult result, SessionBase session, PluginViewModelBase plugin, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		// Name-only lookup uses group 0 and the plugin's content id. An unknown name returns null.
		var channelInfo = session.GetSessionChannelInfo(new MelmevoChannel(channelName, 0), plugin.ContentID);
		if (channelInfo != null)
		{
			return result.GetChannelValue(channelInfo, session);
		}

		return null;
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, VBoxChannel channel)
	{
		return result.TestConditionLineResult.GetChannelValue(result.Session, (PluginViewModelBase)result.Plugin, channel);
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		return result.TestConditionLineResult.GetChannelValue(result.Session, (PluginViewModelBase)result.Plugin, channelName);
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, VBoxChannel2 channel)
	{
		return result.TestConditionLineResult.GetChannelValue(new MelmevoChannel(string.Empty, 0, channel), result.Session, (PluginViewModelBase)result.Plugin);
	}

	public static double? GetChannelValue (this LineResult result, SessionBase session, PluginViewModelBase plugin, VBoxChannel channel)
	{
		if (channel == VBoxChannel.Time)
		{
			// TimeIncludingDay comes from result.UtcTime, while GetUtcTimeIncludingDay uses
			// UtcTimeIncludingDayCount. Both add the VBB offset only for VBB sessions.
			return (double)result.UtcTime + (session is VbbSession vbb ? vbb.UtcTimeOffsetInSeconds : 0d);
		}

		if (channel == VBoxChannel.Speed && session.GpsLatency.GetValueOrDefault() == 0)
		{
			// With new GPS code there appears to be an issue with instances where the speed crosses the 0 point.
			// This then returns -0.2 which generates an incorrect sign value of -1 not 0. This then causes lines to be detected
			// when the max speed goes from > 0 to < 0
			// Work around this by making sure that only speeds below the current minimum value pass through from the Line Result
			// so that the above scenario never occurs - could fix in LineResult code too, but this is safest. If speed drops to 0.2kph
			// We round to 0, as what we really need here is to see if the speed CROSSES zero, the line result would reset to 0 anyway in this scenario
			if ((double)result.SpeedKmh <= (double)SpeedConstants.MinimumSpeedKilometresPerHour)
			{
				return 0d;
			}

			return (double)result.SpeedKmh;
		}

		if (channel == VBoxChannel.Distance)
		{
			return (double)result.DistanceTravelled;
		}

		if (channel == VBoxChannel.Timer)
		{
			return (double)result.TestTime;
		}

		var channelInfo = session.GetSessionChannelInfo(new MelmevoChannel(string.Empty, 0, channel), plugin.ContentID);
		if (channelInfo != null)
		{
			return result.GetChannelValue(channelInfo, session);
		}

		return null;
	}

	public static double? GetChannelValue (this LineResult result, ChannelInfo channel, SessionBase session, PluginViewModelBase plugin)
	{
		if (channel.CurrentSessionChannel?.Channel is null)
		{
			// When no current session channel is set, this falls back to the channel's default
			// definition.
			return result.GetChannelValue(channel.Channel, session, plugin);
		}

		return result.GetChannelValue(channel.CurrentSessionChannel.Value.Channel.ToMelmevoChannel(), session, plugin);
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, ChannelInfo channel)
	{
		if (channel.CurrentSessionChannel?.Channel is null)
		{
			return result.GetChannelValue(channel.Channel);
		}

		return result.GetChannelValue(channel.CurrentSessionChannel.Value.Channel);
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, SessionChannelInfo channel)
	{
		return result.TestConditionLineResult.GetChannelValue(channel, result.Session);
	}

	public static double? GetChannelValue (this LineResult result, SessionChannelInfo channel, SessionBase session)
	{
		if (channel.StandardChannel == VBoxChannel.Time)
		{
			return (double)result.UtcTime + (session is VbbSession vbb ? vbb.UtcTimeOffsetInSeconds : 0d);
		}

		if (channel.StandardChannel == VBoxChannel.Speed && session.GpsLatency.GetValueOrDefault() == 0)
		{
			// With new GPS code there appears to be an issue with instances where the speed crosses the 0 point.
			// This then returns -0.2 which generates an incorrect sign value of -1 not 0. This then causes lines to be detected
			// when the max speed goes from > 0 to < 0
			// Work around this by making sure that only speeds below the current minimum value pass through from the Line Result
			// so that the above scenario never occurs - could fix in LineResult code too, but this is safest. If speed drops to 0.2kph
			// We round to 0, as what we really need here is to see if the speed CROSSES zero, the line result would reset to 0 anyway in this scenario
			if ((double)result.SpeedKmh <= (double)SpeedConstants.MinimumSpeedKilometresPerHour)
			{
				return 0;
			}

			return (double)result.SpeedKmh;
		}

		if (!string.IsNullOrEmpty(channel.ChannelKey))
		{
			// For non-VBB sessions "Distance" is read first at the raw UtcTimeIncludingDayCount.
			// If that record has no value, it falls through to the general lookup below, which for
			// a non-VBB session uses the same time again.
			if (channel.ChannelKey == "Distance" && session is not VbbSession)
			{
				// Some shapefiles (hardware generated ones!!) don't provide a geometry start position upon recording the line.
				// This is bad! So we need to check whether the Gps data has the Distance channel first ...
				var record = session.GetRecordAt((double)result.UtcTimeIncludingDayCount, [channel], true);

				var value = record?.GetChannelValue(channel);

				if (value != null)
				{
					return value;
				}
			}

			// The record nearest the line time is used. VBB sessions add UtcTimeOffsetInSeconds to
			// the line time, so the result can differ from the raw time used above.
			var rec = session.GetRecordAt(result.GetUtcTimeIncludingDay(session), [channel], true);

			return rec?.GetChannelValue(channel);
		}

		return null;
	}

	public static double? GetChannelValue (this TestRunLineResultBase result, MelmevoChannel channel)
	{
		return result.TestConditionLineResult.GetChannelValue(channel, result.Session, (PluginViewModelBase)result.Plugin);
	}

	public static double? GetChannelValue (this LineResult result, MelmevoChannel channel, SessionBase session, PluginViewModelBase plugin)
	{
		if (channel.StandardChannel == VBoxChannel.Time
			|| channel.StandardChannel == VBoxChannel.Timer
			|| channel.StandardChannel == VBoxChannel.Distance)
		{
			return result.GetChannelValue(session, plugin, channel.StandardChannel);
		}
		else
		{
			// For line lat lon we need to special case Centre Line Deviation as the hardware calculates line deviation using attibutes taken from the *middle* frame of the shape file and
			// not the shape file as provided by the customer. To get around this we need to unfortunately recalculate the Centre Deviation
			// using the the x , y and Heading of line result, and coords and heading of the shapefile, and hence we workaround this by switching to the CLD channel.
			if (channel.StandardChannel2 == VBoxChannel2.LineLatitude)
			{
				// A line latitude value stored on the line result takes precedence over anything
				// read back from the session.
				var channelResult = result.RequiredChannels.FirstOrDefault(c => c.StandardChannel2 == VBoxChannel2.LineLatitude);

				if (channelResult is not null)
				{
					return channelResult.Value;
				}
				else
				{
					// When the line result does not already carry a line latitude value, the
					// lookup is redirected to the "Centre Line Deviation" session channel. The
					// substituted channel then goes through the normal session lookup below.
					channel = new MelmevoChannel("Centre Line Deviation", 0);
				}
			}

			var channelInfo = session.GetSessionChannelInfo(channel, plugin?.ContentID);
			if (channelInfo != null)
			{
				return result.GetChannelValue(channelInfo, session);
			}
		}

		return null;
	}

	public static MelmevoChannelResult GetChannelResult (this LineResult result, string channelkey)
	{
		if (string.IsNullOrEmpty(channelkey))
		{
			return null;
		}

		// The match is case-insensitive, and the first match wins when names repeat.
		return result.RequiredChannels.FirstOrDefault(c => string.Compare(c.ToExpressionFriendlyName(), channelkey, true) == 0);
	}

	public static MelmevoChannel GetChannel (this LineResult result, string channelkey)
	{
		if (string.IsNullOrEmpty(channelkey))
		{
			return null;
		}

		var channel = result.RequiredChannels.FirstOrDefault(c => string.Compare(c.ToExpressionFriendlyName(), channelkey, true) == 0);

		if (channel == null)
		{
			return null;
		}

		// This returns a new channel carrying the result's name, value and units, tagged as
		// TestTime. Name matching is case-insensitive on the expression-friendly name, and the
		// first match wins.
		return new MelmevoChannel(channel.Name, channel.Value, VBoxChannel.Timer, channel.Units);
	}

	public static (double, double)? GetMinMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		return lineresult.GetMinMaxValueFromStartOfTest(new MelmevoChannel(channelName, 0));
	}

	public static (double, double)? GetMinMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, VBoxChannel stdChannel)
	{
		return lineresult.GetMinMaxValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
	}

	public static (double, double)? GetMinMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, SessionChannelInfo channel)
	{
		// The sample window runs from the parent test's start time to the line's UTC time
		// including day, with interpolated values at both ends. The reset and running flags are
		// ignored here, so minimum and maximum use every sample, unlike the average.
		if (lineresult.ParentTestResult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, (double)lineresult.ParentTestResult.StartTime, lineresult.GetUtcTimeIncludingDay(), out bool _, out bool _)?.ToList() is { } channelvals && channelvals.Count != 0)
		{
			// The tuple is (max, min), maximum first, which is the reverse of the method name.
			// Callers have to unpack it in that order. The list is materialised once so both
			// passes read the same samples.
			return (channelvals.Max(c => c.Item1), channelvals.Min(c => c.Item1));
		}

		return null;
	}

	public static (double, double)? GetMinMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, MelmevoChannel channel)
	{
		var sessionChannel = lineresult.Session.GetSessionChannelInfo(channel, lineresult.Plugin.ContentID);

		if (sessionChannel != null)
		{
			return lineresult.GetMinMaxValueFromStartOfTest(sessionChannel);
		}

		return null;
	}

	public static double? GetMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		return lineresult.GetMaxValueFromStartOfTest(new MelmevoChannel(channelName, 0));
	}

	public static double? GetMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, VBoxChannel stdChannel)
	{
		return lineresult.GetMaxValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
	}

	public static double? GetMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, SessionChannelInfo channel)
	{
		var channelvals = lineresult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, (double)lineresult.ParentTestResult.StartTime, lineresult.GetUtcTimeIncludingDay(), out bool _, out bool _);

		if (channelvals != null && channelvals.Count != 0)
		{
			return channelvals.Max(c => c.Item1);
		}

		return null;
	}

	public static double? GetMaxValueFromStartOfTest (this TestRunLineResultBase lineresult, MelmevoChannel channel)
	{
		var sessionChannel = lineresult.Session.GetSessionChannelInfo(channel, lineresult.Plugin.ContentID);

		if (sessionChannel != null)
		{
			return lineresult.GetMaxValueFromStartOfTest(sessionChannel);
		}

		return null;
	}

	public static double? GetMinValueFromStartOfTest (this TestRunLineResultBase lineresult, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		return lineresult.GetMinValueFromStartOfTest(new MelmevoChannel(channelName, 0));
	}

	public static double? GetMinValueFromStartOfTest (this TestRunLineResultBase lineresult, VBoxChannel stdChannel)
	{
		return lineresult.GetMinValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
	}

	public static double? GetMinValueFromStartOfTest (this TestRunLineResultBase lineresult, SessionChannelInfo channel)
	{
		var channelvals = lineresult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, (double)lineresult.ParentTestResult.StartTime, lineresult.GetUtcTimeIncludingDay(), out bool _, out bool _);
		if (channelvals != null && channelvals.Count != 0)
		{
			return channelvals.Min(c => c.Item1);
		}

		return null;
	}

	public static double? GetMinValueFromStartOfTest (this TestRunLineResultBase lineresult, MelmevoChannel channel)
	{
		var sessionChannel = lineresult.Session.GetSessionChannelInfo(channel, lineresult.Plugin.ContentID);

		if (sessionChannel != null)
		{
			return lineresult.GetMinValueFromStartOfTest(sessionChannel);
		}

		return null;
	}

	public static double? GetAvgValueFromStartOfTest (this TestRunLineResultBase lineresult, string channelName)
	{
		if (string.IsNullOrEmpty(channelName))
		{
			return null;
		}

		return lineresult.GetAvgValueFromStartOfTest(new MelmevoChannel(channelName, 0));
	}

	public static double? GetAvgValueFromStartOfTest (this TestRunLineResultBase lineresult, VBoxChannel stdChannel)
	{
		return lineresult.GetAvgValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
	}

	public static double? GetAvgValueFromStartOfTest (this TestRunLineResultBase lineresult, SessionChannelInfo channel)
	{
		// The line result data may NOT have a "Running" value of false at the time of the line or end.
		// If this is not the case we need to remove the *last* value so as NOT to skew the Avg[X] channels
		// value.
		var channelvals = lineresult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, (double)lineresult.ParentTestResult.StartTime, lineresult.GetUtcTimeIncludingDay(), out bool resetRange, out bool isTestRunningAtEnd);

		// resetRange asks for the first sample to be dropped and isTestRunningAtEnd for the last,
		// so up to two samples leave the average. Example: samples 10, 20, 30, 40 with both flags
		// set average 20 and 30, giving 25. These Count checks run before the null check below, so
		// a null list from the session throws here rather than returning null.
		if (resetRange && channelvals.Count != 0)
		{
			channelvals.RemoveAt(0);
		}

		// The end sample is removed only after the start sample. With one value and both flags
		// set, the first removal empties the list, this step is skipped, and the method returns
		// null.
		if (isTestRunningAtEnd && channelvals.Count != 0)
		{
			channelvals.RemoveAt(channelvals.Count - 1);
		}

		if (channelvals != null && channelvals.Count != 0)
		{
			return channelvals.Select(c => c.Item1).Average();
		}

		return null;
	}

	public static double? GetAvgValueFromStartOfTest (this TestRunLineResultBase lineresult, MelmevoChannel channel)
	{
		var sessionChannel = lineresult.Session.GetSessionChannelInfo(channel, lineresult.Plugin.ContentID);

		if (sessionChannel != null)
		{
			return lineresult.GetAvgValueFromStartOfTest(sessionChannel);
		}

		return null;
	}
}
