/*
 * Produces smoothed copies of chosen channels, with one SmoothedData per channel and each output
 * named by the source channel plus a postfix. SessionInitialised declares the new channels in the
 * session, Smooth passes each record's values through the matching smoother and writes the result
 * back into the record, and Reset clears all smoother state. The channel, smoothing and group id
 * arrays are read by the same index.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	internal class SmoothedChannelCreator
	{
		private readonly string ChannelPostFix;
		private readonly MelmevoChannel[] Channels;
		private int[] channelGroupIds;
		private readonly SmoothedData[] SmoothedData;
		internal MelmevoChannel[] ChannelsUsedForSmoothing { get => Channels; }

		/// <summary>
		/// The three lists are read by the same index, so smoothBy and groupIds need at least as
		/// many entries as channelsToSmooth.
		/// </summary>
		internal SmoothedChannelCreator(IList<MelmevoChannel> channelsToSmooth, IList<ushort> smoothBy, IList<int> groupIds, string channelPostFix = "_smoothed")
		{
			Channels = new MelmevoChannel[channelsToSmooth.Count];
			channelGroupIds = new int[channelsToSmooth.Count];
			SmoothedData = new SmoothedData[channelsToSmooth.Count];
			channelGroupIds = new int[channelsToSmooth.Count];
			for (int i = 0; i < channelsToSmooth.Count; i++)
			{
				Channels[i] = channelsToSmooth[i];
				SmoothedData[i] = new SmoothedData(smoothBy[i]);
				channelGroupIds[i] = groupIds[i];
			}

			ChannelPostFix = channelPostFix;
		}

		internal void SessionInitialised(SessionBase session, PluginViewModelBase plugin)
		{
			for (int i = 0; i < Channels.Length; i++)
			{
				MelmevoChannel channelToSmooth = Channels[i];
				// VBB sessions get the channel in the source channel's configured group; any other
				// session places it in the GPS group.
				if (session is VbbSession vbbSession)
				{
					var groupId = channelGroupIds[i];
					vbbSession.AddChannelDefinition(plugin.ContentID, channelToSmooth.Name + ChannelPostFix, channelToSmooth.Units, groupId);
				}
				else
				{
					session.AddChannelInGpsGroup(new(channelToSmooth.Name + ChannelPostFix, 0, channelToSmooth.Units), plugin.ContentID);
				}
			}
		}

		internal void Smooth(ChannelsRecord record, PluginViewModelBase plugin, SessionBase session)
		{
			bool isVbbSession = session is VbbSession;
			for (int i = 0; i < Channels.Length; i++)
			{
				// In VBB sessions only channels whose configured group matches the record's
				// GroupId are smoothed.
				if (isVbbSession && channelGroupIds[i] != record.GroupId)
				{
					continue;
				}
				// Value is read directly, so this relies on the record returning a value for the
				// channel.
				double channelValue = record.GetChannelValue(Channels[i], plugin, false).Value;
				double smoothedValue = SmoothedData[i].GetSmoothedValue(channelValue);
				// The base name is the StandardChannel text when that is not the default,
				// otherwise Name; the postfix, "_smoothed" by default, is then appended.
				var smoothedChannel = new MelmevoChannel(
					(Channels[i].StandardChannel != default(VBoxChannel) ?
						Channels[i].StandardChannel.ToString() :
						Channels[i].Name) + ChannelPostFix,
					smoothedValue,
					Channels[i].Units);

				record.AddOrModifyChannelValue(session, smoothedChannel, plugin, false);
			}
		}

		/// <summary>
		/// Lazily yields each planned smoothed channel with value 0, paired with its group id.
		/// </summary>
		internal IEnumerable<(MelmevoChannel, int)> GetSmoothedChannelsToBeCreated(SessionBase session, PluginViewModelBase plugin)
		{
			for (int i = 0; i < Channels.Length; i++)
			{
				yield return (new(Channels[i].Name + ChannelPostFix, 0, Channels[i].Units), channelGroupIds[i]);
			}
		}

		/// <summary>
		/// Clears every smoother, so the next values start without earlier history.
		/// </summary>
		internal void Reset()
		{
			foreach (var smoothedData in SmoothedData)
			{
				smoothedData.Reset();
			}
		}
	}
}
