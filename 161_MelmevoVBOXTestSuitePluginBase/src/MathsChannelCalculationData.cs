/*
 * Plain state holder for maths channel calculations: three lists of strings naming what needs a
 * previous, accumulated or integrated sample, the stored record for each of those, recent raw
 * values keyed by string, a list of tracked channels and a UTC time.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	internal class MathsChannelCalculationData
	{
		internal List<string> RequiresPreviousSampleValue { get; set; } = new();
		internal List<string> RequiresAccumulativeSampleValue { get; set; } = new();
		internal List<string> RequiresIntegratedSampleValue { get; set; } = new();
		internal ChannelsRecord? AccumulatedSampleForMathsChannelCalculation { get; set; }
		internal ChannelsRecord? IntegratedSampleForMathsChannelCalculation { get; set; }
		internal ChannelsRecord? PreviousSampleForMathsChannelCalculation { get; set; }
		/// <summary>
		/// Starts empty; the three list properties above also start empty, while the record,
		/// channel list and time properties start null or zero.
		/// </summary>
		internal Dictionary<string, double> RecentRawDataForMathsChannel { get; set; } = new();
		internal List<MelmevoChannel>? ChannelsRequiresToBeTrackedForMathsChannels { get; set; }
		internal double UtcTimeIncludingDay { get; set; }
	}
}
