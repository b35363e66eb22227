using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Geodetics;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	/// <summary>
	/// Class to store Extension methods
	/// </summary>
	public static partial class Extensions
	{
		/// <summary>
		/// determines whether the <see cref="TestRunLineResultBase"/> is the first line of the test
		/// </summary>
		/// <param name="result">the result.</param>
		/// <returns>System.Boolean.</returns>
		public static bool IsStartOfTestLine(this TestRunLineResultBase result)
		{
			return result.TestConditionLineResult.IsStartOfTestLine();
		}

		/// <summary>
		/// Whethers the specified result is the start of test.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <returns>bool.</returns>
		public static bool IsStartOfTestLine(this LineResult result)
		{
			// The comparison is culture-sensitive and case-sensitive, and a null Description
			// throws.
			return result.Description.StartsWith("Start of test");
		}

		/// <summary>
		/// Get conditions associated with the specefied Plugin
		/// </summary>
		/// <param name="plg">the plugin</param>
		/// <param name="sessionData">The session Data.</param>
		/// <returns>List&lt;TestConditionBase&gt;.</returns>
		public static List<TestConditionBase> GetConditions(this MultipleRunsTestViewModel plg, SessionDataBase sessionData = null)
		{
			List<TestConditionBase> Conditions = [];
			// Only concrete, non-generic subclasses of TestConditionBase in the plugin's own
			// namespace and assembly are picked up. Each one must have a constructor that takes
			// the setting and the session data, or Activator throws.
			var types = plg.GetType().Assembly.GetTypes()
				.Where(c => c.Namespace == plg.GetType().Namespace && c.IsSubclassOf(typeof(TestConditionBase)) && !c.IsGenericType && !c.IsAbstract);
			// When MySetting is null, the result is an empty list rather than null.
			if (plg.MySetting != null && types != null)
			{
				foreach (var type in types)
				{
					Conditions.Add((TestConditionBase)Activator.CreateInstance(type, plg.MySetting, sessionData));
				}
			}

			return Conditions;
		}

		/// <summary>
		/// Sets the previous record used for frequency gathering.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="record">The record.</param>
		internal static void SetPreviousRecordUsedForFrequencyGathering(this MultipleRunsTestViewModel plugin, ChannelsRecord record)
		{
			// Keeps only the most recent record for each group id, replacing any earlier one.
			if (plugin.PreviousRecordUsedForFrequencyGathering.ContainsKey(record.GroupId))
			{
				plugin.PreviousRecordUsedForFrequencyGathering[record.GroupId] = record;
			}
			else
			{
				plugin.PreviousRecordUsedForFrequencyGathering.Add(record.GroupId, record);
			}
		}

		/// <summary>
		/// Gets the previous plugin in current host.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <returns>PluginViewModelBase.</returns>
		public static PluginViewModelBase GetPreviousPluginInHost(this PluginViewModelBase plugin)
		{
			if (plugin == null)
			{
				return null;
			}

			// Returns null for the first plugin or when the plugin is not in the active list,
			// since IndexOf then gives 0 or -1.
			var curPluginIndex = plugin.ParentWindowViewModel.ActivePlugins.Select(c => c.ViewModel).IndexOf(plugin);

			if (curPluginIndex <= 0)
			{
				return null;
			}

			// A missing index makes FirstOrDefault return a default tuple, so ViewModel is null.
			return plugin.ParentWindowViewModel.ActivePlugins?.Select((c, index) => (c.ViewModel, index))?.FirstOrDefault(d => d.index == curPluginIndex - 1).ViewModel;
		}

		/// <summary>
		/// Gets the group of plugin defined channel.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="PluginDefinedChannelName">Name of the plugin defined channel.</param>
		/// <returns>int.</returns>
		public static int? GetGroupOfPluginDefinedChannel(this PluginViewModelBase plugin, string PluginDefinedChannelName)
		{
			var foundChannel = plugin.ChannelsComputedByPluginMain.Find(c => c.Channel.Name == PluginDefinedChannelName);
			if (foundChannel != null)
			{
				return foundChannel.GroupId;
			}

			return null;
		}

		/// <summary>
		/// Determines whether [a Plugin Defined Channel of this plugin] [is used in a plugin Defined Channel in another plugin]
		/// </summary>
		/// <param name="pluginToCheckFor">The plugin to check for.</param>
		/// <param name="anotherPlugin">The another plugin.</param>
		/// <param name="channelInAnotherPlugin">The channel in another plugin.</param>
		/// <param name="channelsAffectedInThisPlugin">The channels affected in this plugin.</param>
		/// <returns><c>true</c> if [is used in plugin bDefined channel of this plugin] [the specified another plugin]; otherwise, <c>false</c>.</returns>
		public static bool IsUsedInPluginbDefinedChannelOfThisPlugin(this PluginViewModelBase pluginToCheckFor, PluginViewModelBase anotherPlugin, PluginDefinedChannel channelInAnotherPlugin, out List<PluginDefinedChannel> channelsAffectedInThisPlugin)
		{
			channelsAffectedInThisPlugin = [];
			if (pluginToCheckFor.ChannelsComputedByPluginMain != null)
			{
				foreach (var pluginDefinedChannel in pluginToCheckFor.ChannelsComputedByPluginMain)
				{
					bool Used = false;
					if (pluginDefinedChannel.DependantChannels != null)
					{
						foreach (var ch in pluginDefinedChannel.DependantChannels)
						{
							if (IsOtherPluginChannel(ch))
							{
								MelmevoChannel orignalChannel = ExtractOtherPluginOriginalChannelAndContext(ch, out var plgContextid);
								// A dependency matches only when both the owning plugin's content
								// id and the channel key agree, so same-named channels of
								// different plugins are not confused.
								if (anotherPlugin.ContentID == plgContextid && orignalChannel.GetKey() == channelInAnotherPlugin.Channel.GetKey())
								{
									Used = true;
									break;
								}
							}
						}
					}

					if (Used)
					{
						channelsAffectedInThisPlugin.Add(pluginDefinedChannel);
					}
				}
			}

			return channelsAffectedInThisPlugin.Count > 0;
		}

		/// <summary>
		/// Determines whether [a Maths Channel of this plugin is used in a Maths channel in a another plugin]
		/// </summary>
		/// <param name="pluginToCheckFor">The plugin to check for.</param>
		/// <param name="anotherPlugin">The another plugin.</param>
		/// <param name="channelInAnotherPlugin">The channel in another plugin.</param>
		/// <param name="channelsAffectedInThisPlugin">The channels affected in this plugin.</param>
		/// <returns><c>true</c> if [is used in math channel of this plugin] [the specified another plugin]; otherwise, <c>false</c>.</returns>
		public static bool IsUsedInMathsChannelOfThisPlugin(this PluginViewModelBase pluginToCheckFor, PluginViewModelBase anotherPlugin, MelmevoChannel channelInAnotherPlugin, out List<Settings.MathsChannel> channelsAffectedInThisPlugin)
		{
			channelsAffectedInThisPlugin = [];
			if (pluginToCheckFor.MathsChannels != null)
			{
				foreach (Settings.MathsChannel mathscha in pluginToCheckFor.MathsChannels)
				{
					bool Used = false;
					if (mathscha.DependantChannels != null)
					{
						foreach (var ch in mathscha.DependantChannels)
						{
							// Item2's key is compared with the other channel's key.
							if (ch.Item1 == anotherPlugin.ContentID && ch.Item2.GetKey() == channelInAnotherPlugin.GetKey())
							{
								Used = true;
								break;
							}
						}
					}

					if (Used)
					{
						channelsAffectedInThisPlugin.Add(mathscha);
					}
				}
			}

			return channelsAffectedInThisPlugin.Count > 0;
		}

		/// <summary>
		/// Marks this channel of other plugin to refresh later.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="modifiedChannelPlugin">The modified channel plugin.</param>
		/// <param name="modifiedChannel">The modified channel.</param>
		internal static void MarkThisChannelOfOtherPluginAsModifiedToRefreshLater(this PluginViewModelBase plugin, PluginViewModelBase modifiedChannelPlugin, MelmevoChannel modifiedChannel)
		{
			// Each channel and plugin pair is stored at most once, so repeated changes to one
			// channel before a refresh queue only a single entry.
			if (!plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin.Any(c => c.Item2.ContentID == modifiedChannelPlugin.ContentID && c.Item1.GetKey() == modifiedChannel.GetKey()))
			{
				plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin.Add((modifiedChannel, modifiedChannelPlugin));
			}
		}

		/// <summary>
		/// Refreshes the plugin based on other plugin channels changed if required.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		internal static void RefreshThisPluginBasedOnOtherPluginChannelChangesIfRequired(this PluginViewModelBase plugin)
		{
			// Maths channels that depend on a changed channel are marked for requery and raise one
			// configuration change. Only when none are affected are graphs checked for plotted
			// channels from a changed plugin, and those are then fully redrawn.
			if (plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin.Count > 0)
			{
				List<Settings.MathsChannel> ChannelsAffected = [];
				foreach (var item in plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin)
				{
					if (IsUsedInMathsChannelOfThisPlugin(plugin, item.Item2, item.Item1, out var mathsaffectedinthisplugin))
					{
						ChannelsAffected.AddRange(mathsaffectedinthisplugin);
					}
				}

				bool ChannelsUpdatedTriggerRaiseConfigChanged = false;
				bool GraphUpdateRequired = false;
				if (ChannelsAffected.Count > 0)
				{
					ChannelsAffected.ForEach(c => c.RequireChannelRequery = true);
					ChannelsUpdatedTriggerRaiseConfigChanged = true;
				}
				else
				{
					GraphUpdateRequired = plugin.GraphVMCollection.Any(graph =>
					{
						return graph.ChannelsAvailableList.Any(c =>
						{
							if (c.SelectedForYAxis || c.SelectedForXAxis)
							{
								if (c.Channel.IsOtherPluginChannel)
								{
									ExtractOtherPluginOriginalChannelAndContext(c.Channel.Channel, out var contextid);
									// This check matches on plugin only, not on the channel, so
									// any change in that plugin redraws a graph that shows any of
									// its channels.
									return plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin.Any(otherplugin => otherplugin.Item2.ContentID == contextid);
								}
							}

							return false;
						});
					});
				}

				//Clear Items Flaged.
				plugin.ChannelsChangedInOtherPluginsBeforeThisPlugin.Clear();
				if (ChannelsUpdatedTriggerRaiseConfigChanged)
				{
					plugin.RaiseConfigurationChanged(null, null, false);
				}
				else if (GraphUpdateRequired)
				{
					plugin.GraphVMCollection.ForEach(c =>
					{
						c.DrawFull();
					});
				}
			}
		}
		/// <summary>
		/// Converts Point to RLPoint
		/// </summary>
		/// <param name="point">Point</param>
		/// <returns>RLPoint</returns>
		public static Melmevo.Maths.Point ToRLPoint(this System.Windows.Point point)
		{
			return new Melmevo.Maths.Point(point.X, point.Y);
		}

		/// <summary>
		/// Converts <see cref="Nullable{PositionTraceStyle}" /> to <see cref="PolylineDrawingStyle" />
		/// </summary>
		/// <param name="style">The style.</param>
		/// <returns>PolylineDrawingStyle.</returns>
		public static PolylineDrawingStyle ToPolylineDrawingStyle(this PositionTraceStyle? style)
		{
			if (style == null)
			{
				return PolylineDrawingStyle.Connected;
			}

			return style.Value switch
			{
				PositionTraceStyle.Segmented => PolylineDrawingStyle.Segmented,
				PositionTraceStyle.Points => PolylineDrawingStyle.Pointed,
				_ => PolylineDrawingStyle.Connected,
			};
		}

		/// <summary>
		/// Converts <see cref="PositionTraceStyle" /> to <see cref="PolylineDrawingStyle" />
		/// </summary>
		/// <param name="style">The style.</param>
		/// <returns>PolylineDrawingStyle.</returns>
		public static PolylineDrawingStyle ToPolylineDrawingStyle(this PositionTraceStyle style)
		{
			return style switch
			{
				PositionTraceStyle.Segmented => PolylineDrawingStyle.Segmented,
				PositionTraceStyle.Points => PolylineDrawingStyle.Pointed,
				_ => PolylineDrawingStyle.Connected,
			};
		}

		/// <summary>
		/// Get Group Id for the provided channel
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="session">The loaded session.</param>
		/// <param name="plugin">The plugin</param>
		/// <returns>System.Int32.</returns>
		public static int GetGroupId(this MelmevoChannel channel, SessionBase session, PluginViewModelBase plugin)
		{
			if (channel == null)
			{
				// A null channel gives group 0.
				return 0;
			}

			return channel.GetGroupId(session, plugin.ContentID);
		}
		/// <summary>
		/// Checks if channel is in Gps Channel group
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="session">The loaded session.</param>
		/// <param name="plugin">The plugin</param>
		/// <returns>System.Boolean.</returns>
		public static bool IsInGpsChannelGroup(this MelmevoChannel channel, SessionBase session, PluginViewModelBase plugin)
		{
			if (channel == null)
			{
				return false;
			}

			return channel.IsInGpsChannelGroup(session, plugin.ContentID);
		}

		/// <summary>
		/// Gets the content based channel and its groupd Id
		/// </summary>
		/// <param name="normalChannel">The normal channel.</param>
		/// <param name="plugin">The plugin</param>
		/// <param name="session">The session.</param>
		/// <returns>MelmevoChannel.</returns>
		public static MelmevoChannel GetContextBasedChannel(this MelmevoChannel normalChannel, PluginViewModelBase plugin, SessionBase session = null)
		{
			// Secondary standard channels and the file name and date-time channels are returned as
			// they are, without any plugin context.
			if (normalChannel.StandardChannel2 != VBoxChannel2.None || normalChannel.StandardChannel2 == VBoxChannel2.VBoxFileName || normalChannel.StandardChannel == VBoxChannel.Time)
			{
				return normalChannel;
			}

			// When a session is given, the channel comes from the session and may be null if the
			// session has no matching channel. Without a session, a new channel is built from the
			// context-based key with group 0.
			if (session != null)
			{
				var sessionChannelInfo = session.GetSessionChannelInfo(normalChannel, plugin);
				return sessionChannelInfo?.ToMelmevoChannel(false, false);
			}

			return new MelmevoChannel(normalChannel.GetContextBasedChannelKey(plugin.ContentID), 0, normalChannel.Units);
		}

		/// <summary>
		/// Determines whether the specified channel is other plugin channel.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns><c>true</c> if the specified channel is other plugin channel; otherwise, <c>false</c>.</returns>
		public static bool IsOtherPluginChannel(this MelmevoChannel channel)
		{
			// A name carrying the "OtherPluginChannel___" prefix counts only when no standard
			// channel is set, so a standard channel is never treated as coming from another
			// plugin.
			return channel.StandardChannel == VBoxChannel.None
				&& channel.Name != null
				&& channel.Name.StartsWith("OtherPluginChannel___");
		}

		private static bool CheckIsCorrectAngularVelocityChannel(MelmevoChannel channel)
		{
			// A null channel or null units give false. Matching ignores case but needs the exact
			// spelling, so "deg/s" is rejected.
			if (channel != null && (string.Equals(channel.Units, "degrees", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "degrees/s", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "degree/s", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "degree", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "°", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "°/s", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "radian", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "radian/s", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "radians/s", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(channel.Units, "rad/s", StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Extracts the other plugin original channel and context.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="contextid">The contextid.</param>
		/// <returns>MelmevoChannel.</returns>
		public static MelmevoChannel ExtractOtherPluginOriginalChannelAndContext(this MelmevoChannel channel, out string contextid)
		{
			if (IsOtherPluginChannel(channel))
			{
				// Other-plugin channel names have the form
				// "OtherPluginChannel___<contextId>___<channelName>", so parts[1] is the owning
				// plugin's context id and parts[2] is the channel name. A name with fewer than
				// three parts throws IndexOutOfRangeException here.
				string[] parts = channel.Name.Split(new string[] { "___" }, StringSplitOptions.None);
				contextid = parts[1];
				if (channel is VbbMelmevoChannel vbbch)
				{
					// The group id and group name of a VBB channel are carried over, so keys built
					// from the rebuilt channel still tell apart same-named channels in different
					// groups.
					return new VbbMelmevoChannel(parts[2], channel.Units, 0, vbbch.GroupId, vbbch.GroupName);
				}
				else
				{
					return new MelmevoChannel(parts[2], 0, channel.Units);
				}
			}

			// Channels that are not other-plugin channels come back unchanged, with a null context
			// id.
			contextid = null;
			return channel;
		}

		/// <summary>
		/// Gets the unique channel key including GroupId.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>System.String.</returns>
		public static string GetUniqueChannelKeyIncludingGroupId(this MelmevoChannel channel)
		{
			int? groupid = (channel as VbbMelmevoChannel)?.GroupId;
			// Standard channels are keyed as "Std_<enum name>". Other channels get their group id
			// appended unless it is null, 0 or the GPS group, so a channel "Temp" in group 3 gives
			// "Temp3" and the same channel in the GPS group gives "Temp".
			return channel.StandardChannel == VBoxChannel.None
				? channel.Name + (groupid != null && groupid.Value != 0 && groupid.Value != VbbFile.GpsGroupIdentifier ? groupid.Value.ToString() : string.Empty)
				: "Std" + "_" + channel.StandardChannel.ToString();
		}

		/// <summary>
		/// Converts a channel to a Mathematical Expression friendly string.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>System.String.</returns>
		public static string ToExpressionFriendlyName(this MelmevoChannelResult channel)
		{
			if (channel.StandardChannel != VBoxChannel.None)
			{
				// StandardChannel2 names are used as they are, while standard channel and plain
				// names are converted to an expression-friendly form.
				return Melmevo.MathsChannel.Extensions.ToMathematicalExpressionFriendlyString(channel.StandardChannel.ToString());
			}
			else if (channel.StandardChannel2 != VBoxChannel2.None)
			{
				return channel.StandardChannel2.ToString();
			}
			else
			{
				return Melmevo.MathsChannel.Extensions.ToMathematicalExpressionFriendlyString(channel.Name);
			}
		}

		/// <summary>
		/// Converts a Virtual Record Selection Units to a Corrected Record Selection Unit base on the Virtual Row Indicator for 
		/// <see cref="MelmevoDataGrid"/><see cref="DataGridSelectionUnit"/>
		/// </summary>
		/// <param name="grid">The Grid.</param>
		/// <returns>DataGridSelectionUnit.</returns>
		public static DataGridSelectionUnit GetVirtualRowSelectionMode(this MelmevoDataGrid grid)
		{
			// Tag must have been set to a bool, for example by SetVirtualRowSelectionMode, or this
			// cast throws.
			if ((bool)grid.Tag)
			{
				return DataGridSelectionUnit.FullRow;
			}

			return DataGridSelectionUnit.Cell;
		}

		/// <summary>
		/// Sets the virtual row selection mode.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <param name="unit">The unit.</param>
		public static void SetVirtualRowSelectionMode(this MelmevoDataGrid grid, DataGridSelectionUnit unit)
		{
			if (unit == DataGridSelectionUnit.FullRow)
			{
				grid.Tag = true;
			}
			else
			{
				grid.Tag = false;
			}
		}

		/// <summary>
		/// To the media colour.
		/// </summary>
		/// <param name="colour">The colour.</param>
		/// <returns>RL Color Converted to Media Color</returns>
		public static Color ToMediaColour(this RLColor colour)
		{
			return Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
		}

		/// <summary>
		/// To the media brush.
		/// </summary>
		/// <param name="colour">The colour.</param>
		/// <returns>RL Color Converted to Media Brush</returns>
		public static System.Windows.Media.Brush ToMediaBrush(this RLColor colour)
		{
			return new System.Windows.Media.SolidColorBrush(ToMediaColour(colour));
		}

		public static void MakeEmpty(this Sample sample)
		{
			// Zeroes the values in place and leaves the channel lists as they are.
			sample.StandardChannels.Channels.ForEach(c => c.Value = 0);
			sample.CalculatedChannels.Channels.ForEach(c => c.Value = 0);
			sample.CanChannels.Channels.ForEach(c => c.Value = 0);
		}

		/// <summary>
		/// Gets the <see cref="Geodetic"/> from the provided sample.
		/// </summary>
		/// <param name="sample">The sample.</param>
		/// <returns>Geodetic.</returns>
		public static Geodetic GetGeodetic(this Sample sample)
		{
			var latitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude)?.Value;
			var longitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude)?.Value;
			var height = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Height)?.Value;
			// Latitude and longitude are divided by 60 before being passed as degrees, so the
			// stored values are taken to be in minutes. For example, 3060 gives 51 degrees. A
			// missing channel counts as 0.
			return Geodetic.FromDegrees((latitude ?? 0) / 60, (longitude ?? 0) / 60, height ?? 0);
		}

		/// <summary>
		/// Gets the geodetic ignoring height.
		/// </summary>
		/// <param name="sample">The sample.</param>
		/// <returns>Geodetic.</returns>
		public static Geodetic GetGeodeticWithoutHeight(this Sample sample)
		{
			var latitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude)?.Value;
			var longitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude)?.Value;
			// Uses the same minutes-to-degrees conversion as GetGeodetic, with the height forced
			// to 0.
			return Geodetic.FromDegrees((latitude ?? 0) / 60, (longitude ?? 0) / 60, 0);
		}

		/// <summary>
		/// Gets the day.
		/// </summary>
		/// <param name="sample">The sample.</param>
		/// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
		public static int? GetDay(this Sample sample)
		{
			var oDay = sample.CanChannels.Channels.Find(c => c.Name == "Day");
			if (oDay != null)
			{
				// The value is truncated toward zero by the cast.
				return (int)oDay.Value;
			}

			return null;
		}

		/// <summary>
		/// Gets the correct yaw rate channel - check CAN Channels First
		/// </summary>
		/// <param name="sample">The sample.</param>
		/// <returns>MelmevoChannel.</returns>
		public static MelmevoChannel GetBestYawRateChannel(this Sample sample)
		{
			// The CAN channel "YawRate" is tried first and "yaw_rate" second, both matched
			// ignoring case. A candidate whose units are not one of the listed angle or
			// angular-rate spellings is discarded, so the result is null when neither name has
			// acceptable units.
			MelmevoChannel ch = sample.CanChannels.Channels.Find(c => string.Compare(c.Name, "YawRate", StringComparison.InvariantCultureIgnoreCase) == 0);
			if (!CheckIsCorrectAngularVelocityChannel(ch))
			{
				ch = null;
			}

			if (ch == null)
			{
				ch = sample.CanChannels.Channels.Find(c => string.Compare(c.Name, "yaw_rate", StringComparison.InvariantCultureIgnoreCase) == 0);
				if (!CheckIsCorrectAngularVelocityChannel(ch))
				{
					ch = null;
				}
			}

			return ch;
		}

		/// <summary>
		/// Gets all channels.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns>IEnumerable&lt;SessionChannelInfoExtension&gt;.</returns>
		public static IEnumerable<SessionChannelInfo> GetAllChannels(this SessionBase session, PluginViewModelBase plugin)
		{
			return session.GetAllChannelsIncludingContextBasedChannels(plugin.ContentID);
		}

		public static Dictionary<string, (List<VehiclePoint>, Color?)> GetVehiclePoints(this SessionBase session)
		{
			Dictionary<string, (List<VehiclePoint>, Color?)> PointsAndColour = new()
			{
				{ "main", (session.VehiclePoints, session.Colour == null ? null : session.Colour.Value.ToMediaColour()) }
			};

			if (session.OtherVehiclePoints != null)
			{
				foreach (var item in session.OtherVehiclePoints)
				{
					PointsAndColour.Add(item.Key, (item.Value.Item1, item.Value.Item2 == null ? null : item.Value.Item2.Value.ToMediaColour()));
				}
			}

			return PointsAndColour;
		}

		/// <summary>
		/// Gets the Plugin Defined Channels - includes standard VBox channels
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns>IEnumerable&lt;SessionChannelInfoExtension&gt;.</returns>
		public static IEnumerable<SessionChannelInfo> GetPluginDefinedChannels(this SessionBase session, PluginViewModelBase plugin)
		{
			return session.GetContextBasedChannels(plugin.ContentID);
		}

		/// <summary>
		/// Determines whether [has smoothed channel] [the specified original channel].
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="originalChannel">The original channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns><c>true</c> if [has smoothed channel] [the specified original channel]; otherwise, <c>false</c>.</returns>
		public static bool HasSmoothedChannel(this SessionBase session, MelmevoChannel originalChannel, PluginViewModelBase plugin)
		{
			return session.HasReplacedChannel(plugin.ContentID, originalChannel);
		}

		/// <summary>
		/// Gets the session channel for a vehicle
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="channel">The channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns>SessionChannelInfoExtension.</returns>
		public static SessionChannelInfo GetSessionChannelInfo(this SessionBase session, MelmevoChannel channel, PluginViewModelBase plugin)
		{
			return session.GetSessionChannelInfo(channel, plugin?.ContentID);
		}
		/// <summary>
		/// Determines whether [has channel] [the specified channel].
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="channel">The channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns><c>true</c> if [has channel] [the specified channel]; otherwise, <c>false</c>.</returns>
		public static bool HasChannel(this SessionBase session, MelmevoChannel channel, PluginViewModelBase plugin)
		{
			return session.GetSessionChannelInfo(channel, plugin?.ContentID) != null;
		}
		/// <summary>
		/// Gets the  SessionChannelInfoExtension.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="AdditionalChannelName">Name of the additional channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns> SessionChannelInfoExtension.</returns>
		public static SessionChannelInfo GetSessionChannelInfo(this SessionBase session, string AdditionalChannelName, PluginViewModelBase plugin)
		{
			return session.GetSessionChannelInfo(new MelmevoChannel(AdditionalChannelName, 0), plugin?.ContentID);
		}

		public static SessionChannelInfo GetSessionChannelInfo(this SessionBase session, string AdditionalChannelName)
		{
			return session.GetSessionChannelInfo(new MelmevoChannel(AdditionalChannelName, 0), (PluginViewModelBase)null);
		}
		/// <summary>
		/// Determines whether [has channel] [the specified channel].
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="AdditionalChannelName">Name of the additional channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns><c>true</c> if [has channel] [the specified channel]; otherwise, <c>false</c>.</returns>
		public static bool HasChannel(this SessionBase session, string AdditionalChannelName, PluginViewModelBase plugin)
		{
			return session.GetSessionChannelInfo(new MelmevoChannel(AdditionalChannelName, 0), plugin?.ContentID) != null;
		}
		/// <summary>
		/// Gets the  SessionChannelInfoExtension.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="stdChannel">The standard channel.</param>
		/// <param name="plugin">The plugin.</param>
		/// <returns> SessionChannelInfoExtension.</returns>
		public static SessionChannelInfo GetSessionChannelInfo(this SessionBase session, VBoxChannel stdChannel, PluginViewModelBase plugin)
		{
			// An empty name with a standard channel set matches on the standard channel.
			return session.GetSessionChannelInfo(new MelmevoChannel(string.Empty, 0, stdChannel), plugin?.ContentID);
		}
	}
}
