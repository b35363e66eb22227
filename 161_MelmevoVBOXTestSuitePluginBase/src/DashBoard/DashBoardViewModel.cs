/*
 * Drives a plugin's gauge dashboard. It builds the catalogue of gauge menu items from the parent
 * plugin's channels. When the parent is a multiple-runs test, it also adds result-column,
 * countdown, passed-runs, run-status, time/distance-since and plugin-defined gauges. It tracks the
 * gauges on display and the (key, group id) pairs they need, and turns incoming samples and test
 * results into DashBoardDataEventArgs. SampleReceived buffers samples while hidden, accumulates
 * and throttles them, then hands them to RecordReceived. Offline, values go straight through
 * SendDashBoardDataCommand. Online, they are enqueued on a DashboardProcessQueue that exists only
 * while online, connected and with a send command set. Messenger handlers are registered in
 * Initialise and removed in Dispose.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Threading;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using CommunityToolkit.Mvvm.Messaging;
	using Melmevo.Core;
	using Melmevo.DataSource;
	using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;
	using Melmevo.FileRoutines.MelmevoDataFile;
	using Melmevo.SessionManager;
	using Melmevo.TestConditions;
	using Melmevo.Utilities;
	using Melmevo.VBOXTestSuite.PluginBase.Properties;
	using Melmevo.VBOXTestSuite.PluginBase.Messages;
	using Melmevo.VBOXTestSuite.PluginBase.Settings;
	using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
	using Melmevo.WPF.Controls;
	using Polly;
    using System.Windows.Media.Effects;
    using Melmevo.WPF.Utilities;
    using Color = System.Windows.Media.Color;
    using Point = System.Windows.Point;
    using ValueCategory = Melmevo.WPF.Controls.DashBoardDataEventArgs.ValueCategory;

    /// <summary>
    /// Only the two DataMember fields, layout and zoomFactor, are persisted. Every other field is
    /// rebuilt by Initialise, which the OnDeserialized hook calls because DataContractSerializer
    /// runs neither constructors nor field initialisers.
    /// </summary>
    [DataContract]
	public class DashBoardViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Joined to a result column's BindingPropertyName or to the Run, PassedRun and RunStatus
		/// keys, e.g. "PluginSpecific_MainResult_" + "Run". GetChannelsRequired skips keys carrying
		/// this prefix when it collects channels to load.
		/// </summary>
		internal const string PluginSpecificMainResultGaugeKeyPrefix = "PluginSpecific_MainResult_";
		public const string RunNoGaugeKey = "Run";
		public const string PassedRunGaugeKey = "PassedRun";
		public const string RunStatusGaugeKey = "RunStatus";
		/// <summary>
		/// Static resource text, read once when the type is first used, then passed to every
		/// non-channel GaugeItem as its group caption.
		/// </summary>
		internal static string ResultBasedGaugeGroupName = Properties.Resources.ResultBasedGaugeGroupHeader;
		internal static string ResultBasedGaugeMasterGroupName = Properties.Resources.ResultBasedGaugeGroupHeader;
		public const string TimeSinceTestStartGaugeKey = "TimeSinceTestStart";
		public const string TimeSinceTestEndGaugeKey = "TimeSinceTestEnd";
		public const string DistSinceTestStartGaugeKey = "DistSinceTestStart";
		public const string DistSinceTestEndGaugeKey = "DistSinceTestEnd";
		public const string WotCountdownGaugeKey = "Gauge_WotCountdown";
		/// <summary>
		/// Group id given to every non-channel GaugeItem in RefreshGaugeMenuItems. The selection
		/// matching treats group ids of 1 or less as "any group", so 1000 only ever matches itself.
		/// </summary>
		internal const int ResultBasedGaugeGroupId = 1000;
		internal const int ResultBasedGaugeMasterGroupId = 1000;
		/// <summary>
		/// Shared by every instance. SampleReceived compares it with each sample's time to throttle
		/// updates while online or while the replay driver is playing.
		/// </summary>
		internal static TimeSeconds prevUpdateTime;
		/// <summary>
		/// Set only by OnDataContractDeserialized, so it is true only for instances restored from
		/// persisted data.
		/// </summary>
		private bool loadedFromPersistence = false;
		/// <summary>
		/// Online-mode markers set by SendTestData when a run starts, ends or is reset. Null means
		/// no such event since the last session load, and the Refresh...Online methods then send
		/// nothing for that gauge.
		/// </summary>
		private TimeSeconds? testInitiatedTime = null;
		private TimeSeconds? testEndedTime = null;
		private DistanceMetres? testInitiatedDistance = null;
		private DistanceMetres? testEndedDistance = null;

		#region Private fields

		private PluginViewModelBase parent;
		private bool isV3OnlineConnection;
		/// <summary>
		/// The (key, group id) pairs the displayed gauges need, rebuilt by
		/// RefreshInterestGaugeKeys. SendTestData and RecordReceived return at once when this is
		/// null or empty, and GetChannelsRequired iterates it.
		/// </summary>
		private List<ValueTuple<string, int>> gaugeKeysInterested;
		/// <summary>
		/// True from deserialisation until the first LayoutChanged that sees a sized gauge, so the
		/// restored layout is kept instead of being replaced by defaults.
		/// </summary>
		private bool loadingFromSerialisation;
		/// <summary>
		/// Re-entry guard for ResetLayout, held inside try/finally so an exception cannot leave it
		/// stuck at true.
		/// </summary>
		private bool resettingLayout;
		private MelmevoCommand addGaugeCommand;
		private MelmevoCommand modifyGaugeCommand;
		private ObservableCollection<DashboardDataType> dashBoardDataTypes;
		private ObservableCollection<IChannelOrganiserItem> items;
		private GaugeItem selectedMenuItem;
		private bool visible;
		/// <summary>
		/// Latest raw sample and its session, kept while Visible is false. Each new sample
		/// overwrites the last, and the Visible setter replays it once the dashboard is shown.
		/// </summary>
		private ChannelsRecord recordSetWhenInvisible;
		private SessionBase sessionSetWhenInvisible;
		/// <summary>
		/// Latest post-processed sample kept while hidden, replayed by the Visible setter.
		/// </summary>
		private ChannelsRecord postProcessedSampleSetWhenInvisible;
		/// <summary>
		/// Records received since the last send to the gauges. Guarded with Monitor on the list
		/// itself in SampleReceived, and cleared on switching to offline mode.
		/// </summary>
		private List<ValueTuple<ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres>> recordsAccumulated;
		[DataMember]
		private string layout;
		[DataMember]
		private double zoomFactor;
		private MelmevoCommand resetLayoutCommand;
		private DashboardDataType selectedGauge;
		private bool defaultGaugesInitialised;
		private SessionBase lastUsedSession;
		private List<ValueTuple<ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres>> lastUsedAccumulatedRecords;
		/// <summary>
		/// Key, group id, caption and unit of every menu item from the last RefreshGaugeMenuItems.
		/// Handed to CheckDisplayedGaugesValidityCommand, which RefreshInterestGaugeKeys also
		/// re-runs.
		/// </summary>
		private List<ValueTuple<string, int, string, ParameterUnitType>> availableGaugeKeys;
		private Size onlineControlAdditionalSize;
		private MelmevoCommand changeSecondaryChannelCommand;
		private ObservableCollection<IChannelOrganiserItem> availableChannelsForGauges;
		private MelmevoCommand refreshUnitsCommand;
		private MelmevoCommand buildLayoutCommand;
		private MelmevoCommand sendDashBoardDataCommand;
		private MelmevoCommand checkDisplayedGaugesValidityCommand;
		private MelmevoCommand unSelectCommand;
		private MelmevoCommand zoomInCommand;
		private MelmevoCommand zoomOutCommand;
		private MelmevoCommand zoomResetCommand;
		/// <summary>
		/// Created by InitialiseOnlineProcessingQueueIfRequired. It is disposed and set to null on
		/// going offline, on a broken connection and in Dispose. Every use is null-conditional, so
		/// online data produced while it is null is dropped.
		/// </summary>
		private DashboardProcessQueue dashboardOnlineProcessQueue;
		/// <summary>
		/// Set by Dispose. RecordReceived checks it before building channel data, so no gauge data
		/// is produced afterwards.
		/// </summary>
		private bool disposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Assigns the field rather than the Parent property, so no online queue is created here.
		/// The queue appears later, when Parent or SendDashBoardDataCommand is set, or when a mode
		/// or connection message arrives.
		/// </summary>
		public DashBoardViewModel(PluginViewModelBase parent)
        {
			this.parent = parent;
			Initialise();
		}

		#endregion

		/// <summary>
		/// The setter raises the change for AdditionalSizeOfDashboard, the public read-only view of
		/// the same value that the binding watches.
		/// </summary>
		internal Size OnlineControlAdditionalSize
		{
			get
			{
				return this.onlineControlAdditionalSize;
			}
			set
			{
				this.onlineControlAdditionalSize = value;
				this.PropertyChanged.Raise(this, "AdditionalSizeOfDashboard");
			}
		}

		#region Public properties

		public PluginViewModelBase Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
				// A new parent may be the last missing condition for the online queue, so creation
				// is retried here.
				InitialiseOnlineProcessingQueueIfRequired();
			}
		}

		public IPluginHostWindowViewModel HostWindow
		{
			get
			{
				return parent?.ParentWindowViewModel;
			}
		}

		public Size AdditionalSizeOfDashboard
		{
			get
			{
				return OnlineControlAdditionalSize;
			}
		}

		/// <summary>
		/// Created on first get and reused after that, so the view always binds to the same command
		/// instance.
		/// </summary>
		public MelmevoCommand AddGaugeCommand
		{
			get
			{
				if (addGaugeCommand == null)
				{
					addGaugeCommand = new Melmevo.Core.Win.MelmevoCommand(AddGauge, CanAddGauge);
				}

				return addGaugeCommand;
			}
		}

		public MelmevoCommand ModifyGaugeCommand
		{
			get
			{
				if (modifyGaugeCommand == null)
				{
					modifyGaugeCommand = new Melmevo.Core.Win.MelmevoCommand(ModifyGauge, CanModifyGauge);
				}

				return modifyGaugeCommand;
			}
		}

		/// <summary>
		/// The parameter is the chosen GaugeItem menu entry. When its key differs from the selected
		/// gauge's key, the selected gauge takes a basic clone of the entry's data type, keeping
		/// the gauge on the dashboard. In online mode the entry's channel is flagged as required.
		/// If the key matches, or nothing is selected, nothing changes.
		/// GaugeChannelsSelectionChanged also calls this.
		/// </summary>
		private void ModifyGauge(object parameter)
		{
			var sender = (GaugeItem)parameter;
			if (sender != null)
			{
                if (SelectedGauge != null)
                {
                    if (sender.DataType.Key != SelectedGauge.Key)
                    {
                        // The clone keeps the menu item's own DataType from being shared with, and
                        // changed through, the displayed gauge.
                        var newDataType = sender.DataType.CloneBasicInformation();
                        SelectedGauge.ModifyDataType(newDataType);

                        if (sender.Channel != null && parent.IsInOnlineMode)
                        {
                            WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { Channel = sender.Channel.Channel, Required = true });
                        }
                    }
                }
            }
		}

		private bool CanModifyGauge(object parameter)
		{
			return SelectedGauge != null;
		}

		public MelmevoCommand ChangeSecondaryChannelCommand
		{
			get
			{
				if (changeSecondaryChannelCommand == null)
				{
					changeSecondaryChannelCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeSecondaryChannel, CanChangeSecondaryChannel);
				}

				return changeSecondaryChannelCommand;
			}
		}

		private void ChangeSecondaryChannel(object parameter)
		{
		}

		private bool CanChangeSecondaryChannel(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Replacing the collection re-subscribes CollectionChanged for later adds and removes. It
		/// hooks the four per-gauge events on each current item, and in online mode asks for each
		/// gauge's primary and secondary channel to be streamed.
		/// </summary>
		public ObservableCollection<DashboardDataType> DashBoardDataTypes
		{
			get { return dashBoardDataTypes; }
			set
			{
				if (dashBoardDataTypes != null)
				{
					dashBoardDataTypes.CollectionChanged -= dashBoardDataTypes_CollectionChanged;
				}
				if (dashBoardDataTypes != null)
				{
					foreach (var dtType in dashBoardDataTypes)
					{
						dtType.Closed -= DashBoardDataType_Closed;
					}
				}

				dashBoardDataTypes = value;

				if (dashBoardDataTypes != null)
				{
					dashBoardDataTypes.CollectionChanged += dashBoardDataTypes_CollectionChanged;

					foreach (var dtType in dashBoardDataTypes)
					{
						dtType.DataTypeChanged += DashBoardDataType_DataTypeChanged;
						dtType.SecondaryChannelChanged += DashBoardDataType_SecondaryChannelChanged;
						dtType.Closed += DashBoardDataType_Closed;
						dtType.SmoothLevelChanged += DashBoardDataType_SmoothLevelChanged;

						// ChannelItems builds a new collection on each get. This finds the menu
						// item with the gauge's key so its channel can be requested.
						var mnuItm = ChannelItems?.Cast<GaugeItem>()?.FirstOrDefault(c => c.DataType?.Key == dtType.Key);
						if (parent.IsInOnlineMode)
						{
							if (mnuItm?.Channel != null)
							{
								WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { Channel = mnuItm.Channel.Channel, Required = true });
							}

							// A secondary channel shown alongside the gauge must be streamed as
							// well, so it is looked up by key in the same way.
							if (!string.IsNullOrEmpty(dtType.SecondaryChannelKey))
							{
								var secondaryItem = ChannelItems?.Cast<GaugeItem>()?.FirstOrDefault(c => c.DataType?.Key == dtType.SecondaryChannelKey);
								if (secondaryItem?.Channel != null)
								{
									WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { Channel = secondaryItem.Channel.Channel, Required = true });
								}
							}
						}
					}
				}

				// Captions and the interest keys are recomputed only after the collection is
				// swapped, so the new gauges start receiving data.
				RefreshGaugeCaptionAndUnit();
				RefreshInterestGaugeKeys();
				PropertyChanged.Raise(this, "DashBoardDataTypes");
			}
		}

		public ObservableCollection<IChannelOrganiserItem> Items
		{
			get
			{
				return items;
			}
			// Raises all three item-related names because GaugeItems and ChannelItems are derived
			// from this collection. The selection is then moved to the matching DataType in the
			// new items so it survives a rebuild.
			private set
			{ 
				items = value;
				PropertyChanged.Raise(this, "Items");
				PropertyChanged.Raise(this, "GaugeItems");
				PropertyChanged.Raise(this, "ChannelItems");

				if (selectedGauge != null && items != null)
				{
					// The SettingsCommand is read from the old selected gauge before the switch
					// and copied onto the replacement.
					var toCopyCommandFrom = SelectedGauge.SettingsCommand;
					// Every item is cast to GaugeItem. The first DataType with the selected key
					// wins.
					var existingGauge = items.Cast<GaugeItem>().Select(d => d.DataType).FirstOrDefault(c => c.Key == selectedGauge.Key);
					if (existingGauge != null)
					{
						existingGauge.SettingsCommand = toCopyCommandFrom;
					}
					// With no matching key this becomes null, which clears the selection and
					// unticks every channel.
					SelectedGauge = existingGauge;
				}
			}
		}

		/// <summary>
		/// A snapshot list of Items cast to GaugeItem, or null when Items is null. Later changes to
		/// Items are not reflected in it.
		/// </summary>
		private List<GaugeItem> GaugeItems
		{
			get
			{
				var oc = Items;
				if (oc == null)
				{
					return null;
				}

				return oc.Cast<GaugeItem>().ToList();
			}
		}

		/// <summary>
		/// Builds a new ObservableCollection from GaugeItems on every get, so a bound view sees new
		/// content only when a change for ChannelItems is raised.
		/// </summary>
		public ObservableCollection<IChannelOrganiserItem> ChannelItems
		{
			get
			{
				return new ObservableCollection<IChannelOrganiserItem>(this.GaugeItems);
			}
		}

		/// <summary>
		/// Non-channel menu items only, such as result, countdown, run-status and since-start/end
		/// gauges.
		/// </summary>
		public List<GaugeItem> TestResultItems
		{
			get
			{
				return this.GaugeItems.Where(c => c.IsChannelItem == false).ToList();
			}
		}

		public string Layout
		{
			get
			{
				return layout;
			}
			set
			{
				if (layout != value)
				{
					layout = value;
					PropertyChanged.Raise(this, "Layout");
				}
			}
		}

		/// <summary>
		/// Keeps SelectedMenuItem and the ticks in the channel list in step with the selected
		/// gauge. SetSelectionSilently is used so these ticks do not raise SelectionChanged and
		/// re-enter GaugeChannelsSelectionChanged.
		/// </summary>
		public DashboardDataType SelectedGauge
		{
			get
			{
				return selectedGauge;
			}
			set
			{
				if (selectedGauge != value)
				{
					selectedGauge = value;
					PropertyChanged.Raise(this, "SelectedGauge");
					if (items != null && selectedGauge != null)
                    {
						var mnuItemSearched = GaugeItems.FirstOrDefault(c => c.DataType!=null && c.DataType.Key == selectedGauge.Key);
						SelectedMenuItem = mnuItemSearched;

						if (availableChannelsForGauges != null)
						{
							// A channel is ticked when its key equals the gauge key and the group
							// ids agree, or either group id is 1 or less. It is also ticked when
							// it matches any MultiChannelSelection entry by the same rule. For
							// example, gauge "Std_Speed" with group 0 against channel group 3 is
							// ticked, because 0 ≤ 1.
							availableChannelsForGauges.Cast<ChannelInfo>().ForEach(c => c.SetSelectionSilently((selectedGauge.Key == c.ChannelKeyWithoutGroupId && (selectedGauge.GroupId == c.GaugeGroupId || selectedGauge.GroupId <= 1 || c.GaugeGroupId <= 1) ||  
                                                                                                                                (selectedGauge.MultiChannelSelection != null && 
                                                                                                                                 selectedGauge.MultiChannelSelection.Any(m => {return m.ChannelKey == c.ChannelKeyWithoutGroupId && (m.GroupId == c.GaugeGroupId || m.GroupId <= 1 || !(c.GaugeGroupId > 1));})))));
						}
					}
					else
					{
						SelectedMenuItem = null;
						// Goes through the property getter, so the channel list is built if needed
						// before every entry is unticked.
						AvailableChannelsForGauges.Cast<ChannelInfo>().ForEach(c => c.SetSelectionSilently(false));
					}
				}
			}
		}

		public GaugeItem SelectedMenuItem
		{
			get
			{
				return selectedMenuItem;
			}
			set
			{
				if (selectedMenuItem != value)
				{
					selectedMenuItem = value;
					PropertyChanged.Raise(this, "SelectedMenuItem");
				}
			}
		}

		/// <summary>
		/// Built lazily from parent.AvailableChannelsForDashboard, and each channel's
		/// SelectionChanged is hooked here. RefreshGaugeMenuItems unhooks the entries and sets the
		/// field to null, so the next get rebuilds the list from the current channels.
		/// </summary>
		public ObservableCollection<IChannelOrganiserItem> AvailableChannelsForGauges
		{
			get
			{
				if (availableChannelsForGauges == null)
				{
					availableChannelsForGauges = new ObservableCollection<IChannelOrganiserItem>();
					parent.AvailableChannelsForDashboard.ForEach(chnl =>
					{
						chnl.SelectionChanged += GaugeChannelsSelectionChanged;
						//Don't put the combined latitude/longitude channel onto the gauge list
						if (chnl.StandardChannel != (VBoxChannel.Latitude | VBoxChannel.Longitude))
						{
							availableChannelsForGauges.Add(chnl);
						}
					});
				}

				return availableChannelsForGauges;
			}
		}

		/// <summary>
		/// Runs when the user ticks or unticks a channel. It first tells the streaming side whether
		/// the channel is required. With a gauge selected, the first ticked channel becomes the
		/// gauge's primary through ModifyGauge, and MultiChannelSelection is then reconciled with
		/// the ticks. Entries no longer ticked are removed and their colours returned to the pool.
		/// Newly ticked channels get an entry with a colour not already in use. Finally the
		/// interest keys are refreshed.
		/// </summary>
		private void GaugeChannelsSelectionChanged(object sender, EventArgs e)
		{
			var senderAsChannelInfo = sender as ChannelInfo;
			if (senderAsChannelInfo != null)
			{
				WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage{Channel = senderAsChannelInfo.Channel, Required = senderAsChannelInfo.IsSelected});
			}
			if (SelectedGauge != null)
            {
				// "First" follows the order of the channel list, not the order in which channels
				// were ticked.
				var firstChannel = availableChannelsForGauges.Cast<ChannelInfo>().Where(c=>c.IsSelected).FirstOrDefault();
				if (firstChannel!=null)
                {
					// The channel key of the menu item currently backing the selected gauge, or
					// empty if there is none. The gauge is swapped only when this differs from the
					// first ticked channel.
					if ((items.Cast<GaugeItem>().FirstOrDefault(c => c.DataType.Key == selectedGauge.Key)?.Channel?.ChannelKeyWithoutGroupId??string.Empty) != firstChannel.ChannelKeyWithoutGroupId)
					{
						// The replacement menu item must match both the key and the exact group id
						// of the ticked channel.
						var gaugeToReplaceWith = items.Cast<GaugeItem>().FirstOrDefault(c => c.Channel.ChannelKeyWithoutGroupId == firstChannel.ChannelKeyWithoutGroupId && c.Channel.GaugeGroupId==firstChannel.GaugeGroupId);
						if (gaugeToReplaceWith != null)
						{
							ModifyGauge(gaugeToReplaceWith);
						}
					}
				}

				var existingSelectionList = SelectedGauge.MultiChannelSelection?.ToList();
				if (existingSelectionList == null)
				{
					existingSelectionList = new List<GaugeChannelSelection>();
				}

				//Need to loop from the bottom, so if we get rid of a colour or a channel that also gets removed, the indices will be correct.
				for (int l = existingSelectionList.Count - 1; l >= 0; l--)
				{
					var existingSelection = existingSelectionList[l];
					// An existing entry survives only if some ticked channel matches it, using the
					// same group wildcard rule as the SelectedGauge setter.
					var existingSelectionInList = availableChannelsForGauges.Cast<ChannelInfo>().Any(c =>
								{
									if (existingSelection.ChannelKey == c.ChannelKeyWithoutGroupId)
									{
										if (existingSelection.GroupId == c.GaugeGroupId || existingSelection.GroupId <= 1 || c.GaugeGroupId <= 1)
										{
											return c.IsSelected;
										}
									}
									return false;
								});
					if (!existingSelectionInList)
					{
						//Return the colour to the pool
						if (!string.IsNullOrEmpty(existingSelection?.Color))
						{
							// The colour is stored as a string, so it is parsed back to a Color
							// before being handed back to the gauge's colour provider.
							SelectedGauge.ColorProvider.ColorGivenBack = (Color)ColorConverter.ConvertFromString(existingSelection.Color);
						}
						existingSelectionList.Remove(existingSelection);
					}
				}
				// Each ticked channel without a matching entry gets a new one. The match uses the
				// wildcard rule, so an entry with group 0 already covers that key in any group.
				availableChannelsForGauges.Cast<ChannelInfo>().Where(c=>c.IsSelected).ForEach(c =>
				{
					if (existingSelectionList.Find(d => d.ChannelKey == c.ChannelKeyWithoutGroupId &&
					                                    (d.GroupId == c.GaugeGroupId || d.GroupId <= 1 ||
					                                     !(c.GaugeGroupId > 1))) == null)
					{
						// The provider is asked again until it returns a colour whose ToString
						// form is not held by any entry, so colours stay unique within the gauge.
						var nextcolor = SelectedGauge.ColorProvider.NextDefaultColor;
						while (existingSelectionList.Any(b => b.Color == nextcolor.ToString()))
						{
							nextcolor = SelectedGauge.ColorProvider.NextDefaultColor;
						}

						// The colour is stored in its ToString form, which is what the duplicate
						// check above and the parse on removal expect.
						var toAdd = new GaugeChannelSelection(c.ChannelKeyWithoutGroupId, c.GaugeGroupId, c.Caption, nextcolor.ToString());
						existingSelectionList.Add(toAdd);
					}
				});
				// The reconciled list is assigned as a whole rather than edited in place.
				SelectedGauge.MultiChannelSelection = existingSelectionList;
				
				//Channel key could have changed, so we need to re-check that this is still one we're interested in
				RefreshInterestGaugeKeys();
            }
		}
		#endregion

		/// <summary>
		/// Becoming visible replays the buffered raw sample and post-processed sample through
		/// BeginInvoke on the UI dispatcher. The replay uses the parent's current time, speed and
		/// distance, not the values from when the sample was buffered.
		/// </summary>
		internal bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if (visible != value)
				{
					visible = value;

					if (recordSetWhenInvisible != null && value)
					{
						Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(
							new Action(() =>
							{
								// The offline flag is taken from the parent's mode at replay time,
								// and the buffer is cleared only after the replay has run.
								SampleReceived(sessionSetWhenInvisible, recordSetWhenInvisible, (TimeSeconds)parent.CurrentUTCTime, (SpeedKilometresPerHour)parent.CurrentSpeed, (DistanceMetres)parent.CurrentDistance, !parent.IsInOnlineMode);
								recordSetWhenInvisible = null;
							}));
					}

					if (postProcessedSampleSetWhenInvisible != null && value)
					{
						Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke(
							new Action(() =>
						{
							SampleReceivedPostProcessInOnlineMode(postProcessedSampleSetWhenInvisible, (TimeSeconds)parent.CurrentUTCTime, (SpeedKilometresPerHour)parent.CurrentSpeed, (DistanceMetres)parent.CurrentDistance);
							postProcessedSampleSetWhenInvisible = null;
						}));
					}
				}
			}
		}

		/// <summary>
		/// This command, like BuildLayout, SendDashBoardData, CheckDisplayedGaugesValidity and
		/// UnSelect, is supplied from outside. A null value is ignored, so once a command is set it
		/// cannot be cleared through the setter.
		/// </summary>
		public MelmevoCommand RefreshUnitsCommand
		{
			get
			{
				return refreshUnitsCommand;
			}
			set
			{
				if (value != null)
				{
					refreshUnitsCommand = value;
				}
			}
		}

		public MelmevoCommand BuildLayoutCommand
		{
			get
			{
				return buildLayoutCommand;
			}
			set
			{
				if (value != null)
				{
					buildLayoutCommand = value;
				}
			}
		}

		public MelmevoCommand ResetLayoutCommand
		{
			get
			{
				if (resetLayoutCommand == null)
				{
					resetLayoutCommand = new Melmevo.Core.Win.MelmevoCommand(ResetLayout, CanResetLayout);
				}

				return resetLayoutCommand;
			}
		}

		public MelmevoCommand SendDashBoardDataCommand
		{
			get
			{
				return sendDashBoardDataCommand;
			}
			set
			{
				if (value != null)
				{
					sendDashBoardDataCommand = value;
					// An existing queue is switched to the new command. If there is no queue yet,
					// this may be the last condition needed to create one.
					dashboardOnlineProcessQueue?.UpdateSendCommand(value);
					InitialiseOnlineProcessingQueueIfRequired();
				}
			}
		}

        public MelmevoCommand CheckDisplayedGaugesValidityCommand
		{
			get
			{
				return checkDisplayedGaugesValidityCommand;
			}
			set
			{
				if (value != null)
				{
					checkDisplayedGaugesValidityCommand = value;
				}
			}
		}

		public MelmevoCommand UnSelectCommand
		{
			get
			{
				return unSelectCommand;
			}
			set
			{
				if (value != null)
				{
					unSelectCommand = value;
				}
			}
		}

		public MelmevoCommand ZoomInCommand
		{
			get
			{
				if (zoomInCommand == null)
				{
					zoomInCommand = new Melmevo.Core.Win.MelmevoCommand(ZoomIn, CanZoomIn);
				}
				return zoomInCommand;
			}
		}

		/// <summary>
		/// Multiplies the factor by 0.9 and is enabled while it is above 0.5. Starting from 1,
		/// seven steps give about 0.478, after which the command is disabled.
		/// </summary>
		private void ZoomIn(object param)
		{
			ZoomFactor *= 0.9;
		}

		private bool CanZoomIn(object param)
		{
			return zoomFactor > 0.5;
		}

		public MelmevoCommand ZoomOutCommand
		{
			get
			{
				if (zoomOutCommand == null)
				{
					zoomOutCommand = new Melmevo.Core.Win.MelmevoCommand(ZoomOut, CanZoomOut);
				}
				return zoomOutCommand;
			}
		}

		/// <summary>
		/// Multiplies the factor by 1.1 and is enabled while it is below 2. Starting from 1, seven
		/// steps give about 1.949, and one more gives about 2.14, so the factor can end just above
		/// 2.
		/// </summary>
		private void ZoomOut(object param)
		{
			ZoomFactor *= 1.1;
		}

		private bool CanZoomOut(object param)
		{
			return zoomFactor < 2;
		}

		public MelmevoCommand ZoomResetCommand
		{
			get
			{
				if (zoomResetCommand == null)
				{
					zoomResetCommand = new Melmevo.Core.Win.MelmevoCommand(ZoomReset, CanZoomReset);
				}
				return zoomResetCommand;
			}
		}

		/// <summary>
		/// Enabled only while the factor is not exactly 1. One ZoomIn followed by one ZoomOut gives
		/// 0.99, which keeps this command enabled.
		/// </summary>
		private void ZoomReset(object param)
		{
			ZoomFactor = 1;
		}

		private bool CanZoomReset(object param)
		{
			return zoomFactor != 1;
		}

		internal void OnOnlineConnection(OnlineEmptySession info)
        {
            // Records whether the online device reports multiple channel groups.
            isV3OnlineConnection = info.HasMultipleChannelGroups;
        }

		#region Gauges
		/// <summary>
		/// Persisted through the zoomFactor DataMember. Initialise turns a value of 0 into 1.
		/// </summary>
		public double ZoomFactor
		{
			get { return zoomFactor; }
			set
			{
				if (zoomFactor != value)
				{
					zoomFactor = value;
					PropertyChanged.Raise(this, "ZoomFactor");
				}
			}
		}

		/// <summary>
		/// Read-only view of whether the instance was restored by deserialisation.
		/// </summary>
		internal bool LoadedFromPersistence
		{
			get
			{
				return loadedFromPersistence;
			}
		}

		internal void Restart()
        {
        }

		/// <summary>
		/// Runs the external command only when it is set and reports it can execute; otherwise
		/// nothing happens.
		/// </summary>
		public void RefreshUnits()
		{
			if (RefreshUnitsCommand != null && RefreshUnitsCommand.CanExecute(null))
			{
				RefreshUnitsCommand.Execute(null);
			}
		}

		#endregion

		#region Private methods

		[OnDeserialized()]
		private void OnDataContractDeserialized(StreamingContext context)
		{
            // Both flags are set before Initialise, so the first LayoutChanged keeps the restored
            // layout instead of applying the defaults.
            loadingFromSerialisation = true;
            loadedFromPersistence = true;
            Initialise();
        }

        /// <summary>
        /// Creates the queue only once all of these hold: no queue yet, parent and host window
        /// present, online mode, a send command set, and the connection not broken. It is called
        /// from several places, and whichever call sees the last condition met creates the queue.
        /// </summary>
        private void InitialiseOnlineProcessingQueueIfRequired()
        {
			if (dashboardOnlineProcessQueue == null && parent != null && parent.ParentWindowViewModel != null && parent.IsInOnlineMode && SendDashBoardDataCommand != null && !parent.ParentWindowViewModel.IsOnlineConnectionBroken2)
			{
				dashboardOnlineProcessQueue = new DashboardProcessQueue(this.SendDashBoardDataCommand);
			}
        }

		/// <summary>
		/// Sets up the fields that are not persisted; also invoked after de-serialisation.
		/// </summary>
		public void Initialise()
		{
            // A value of 0 means the field was never set, either on a new instance or because the
            // persisted data did not contain it.
            if (zoomFactor == 0.0D)
            {
                zoomFactor = 1.0D;
            }

            // The menu starts empty and is filled by RefreshGaugeMenuItems. The record list must
            // exist before SampleReceived can lock it.
            items = new ObservableCollection<IChannelOrganiserItem>();
			recordsAccumulated = new List<ValueTuple<ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres>>();

            PropertyChanged.Raise(this, "Items");
			PropertyChanged.Raise(this, "ChannelItems");
			PropertyChanged.Raise(this, "TestResultItems");

			// Weak-reference registrations let the instance be collected without unregistering.
			// The messenger throws if the same recipient registers twice for one message type, so
			// this must run once per instance.
			WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(
				this,
				CultureManager_UICultureChanged);

			WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(
				this,
				UnitsChanged);

			WeakReferenceMessenger.Default.Register<OnlineOfflineModeChangedMessage>(
				this,
				OnlineOfflineModeChanged);

			WeakReferenceMessenger.Default.Register<OnlineConnectionBrokenMessage>(
				this,
				OnlineConnectionBrokenChanged);
        }

		/// <summary>
		/// On reconnection the queue may be recreated. When the connection breaks, the queue is
		/// disposed and dropped, so online data is discarded until the connection is restored.
		/// </summary>
		private void OnlineConnectionBrokenChanged(object o, OnlineConnectionBrokenMessage message)
        {
			if (!message.Broken)
			{
				InitialiseOnlineProcessingQueueIfRequired();
			}
			else
			{
				dashboardOnlineProcessQueue?.Dispose();
				dashboardOnlineProcessQueue = null;
			}
        }

        /// <summary>
        /// Going offline also empties the pending records, so online samples are not sent later in
        /// an offline pass.
        /// </summary>
        private void OnlineOfflineModeChanged(object o, OnlineOfflineModeChangedMessage message)
        {
			if (message.IsOnline)
            {
				InitialiseOnlineProcessingQueueIfRequired();
			}
			else
            {
			    recordsAccumulated?.Clear();
				dashboardOnlineProcessQueue?.Dispose();
				dashboardOnlineProcessQueue = null;
			}
        }

        /// <summary>
        /// Clears the menu, drops the session references, unregisters every message handler and
        /// disposes the queue. Setting disposed stops RecordReceived from building channel data
        /// afterwards.
        /// </summary>
        public void Dispose()
		{
			Items?.Clear();
			sessionSetWhenInvisible = null;
			lastUsedSession = null;
			WeakReferenceMessenger.Default.UnregisterAll(this);
            dashboardOnlineProcessQueue?.Dispose();
            dashboardOnlineProcessQueue = null;
            disposed = true;
		}

		private void CultureManager_UICultureChanged(object o, UICultureChangedMessage message)
        {
			RefreshGaugeCaptionAndUnit();
        }

		private void UnitsChanged(object o, UnitsChangedMessage message)
        {
			RefreshGaugeCaptionAndUnit();
		}

		/// <summary>
		/// For both the displayed gauges and the menu items, finds the channel with the same key,
		/// refreshes its caption for the current culture and units, and passes the caption without
		/// units on. Gauges without a matching channel receive a null caption.
		/// </summary>
		private void RefreshGaugeCaptionAndUnit()
        {
			dashBoardDataTypes?.ToList().ForEach(c =>
			{
				var chnl = GetChannelFromKey(c.Key);
				chnl?.RefreshCaptionAfterUICultureChange();
				c.RefreshCaption(chnl?.CaptionWithoutUnits);
			});
			GaugeItems?.ForEach(c =>
			{
				var chnl = GetChannelFromKey(c.DataType.Key);
				chnl?.RefreshCaptionAfterUICultureChange();
				c.DataType.RefreshCaption(chnl?.CaptionWithoutUnits);
				c.RefreshCaption();
			});
        }

        /// <summary>
        /// Returns the first menu item channel whose key without group id equals the given key,
        /// after repopulating its caption. Group ids are ignored. The result is null when Items is
        /// null or nothing matches.
        /// </summary>
        private ChannelInfo GetChannelFromKey(string key)
        {
			ChannelInfo GetChannel(List<GaugeItem> mnuItems)
			{
				foreach (var itm in mnuItems)
				{
					if (itm.Channel?.ChannelKeyWithoutGroupId == key)
					{
						itm.Channel?.PopulateChannelCaption();
						return itm.Channel;
					}
				}
				return null;
			}

			if (items != null)
			{
				return GetChannel(this.GaugeItems); ;
			}

			return null;
		}

        /// <summary>
        /// Rebuilds the gauge catalogue. Channel gauges come first, one per available channel. A
        /// MultipleRunsTestViewModel parent then adds result columns in Order, countdowns, passed
        /// runs, run status, time and distance since start, the since-end gauges when the mode is
        /// not None, and plugin-defined gauges. Each item is paired with its default layout if one
        /// exists. The validity check runs on the UI thread before Items is replaced, and the
        /// channel list is invalidated at the end.
        /// </summary>
        internal void RefreshGaugeMenuItems()
		{
			if (parent == null)
			{
				return;
			}

			var itms = new ObservableCollection<IChannelOrganiserItem>();
			var keys = new List<ValueTuple<string, int, string, ParameterUnitType>>();
			foreach (var chnl in parent.AvailableChannelsForDashboard)
			{
				DefaultGaugeLayout defaultLayout = null;
				if (parent.DefaultGaugeLayouts != null)
				{
					// Channel gauges match their default layout by standard channel and channel
					// name rather than by key.
					defaultLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Channel != null && c.Channel.StandardChannel == chnl.Channel.StandardChannel && c.Channel.Name == chnl.Channel.Name);
				}

				var gaugeItem = new GaugeItem(chnl, defaultLayout);
				itms.Add(gaugeItem);
				keys.Add((gaugeItem.DataType.Key, gaugeItem.DataType.GroupId, gaugeItem.DataType.CaptionWithoutUnits, gaugeItem.DataType.UnitType));
            }

			if (parent is MultipleRunsTestViewModel)
			{
				//Supplementary gauges - main results from the selected run
				var orderedColumns = ((MultipleRunsTestViewModel)parent).GridColumns.OrderBy(c => c.Order).ToList();
				orderedColumns.ForEach(col =>
				{
					// The key is the prefix plus the column's binding name, matching the key
					// SendTestData uses when it sends column values at test end.
					var suppGauge = new DashboardDataType($"{PluginSpecificMainResultGaugeKeyPrefix}{col.BindingPropertyName}", col.ColumnCaptionWithoutUnit, new ResourceMapper(typeof(Properties.Resources), "TestResult_GaugeToolTip"), false, col.UnitType);
					suppGauge.AvailableModes = DashboardDataMode.Analogue;
					suppGauge.Mode = DashboardDataMode.Analogue;
					suppGauge.Icon = "/Melmevo.VBOXTestSuite.PluginBase;component/Images/TableSelect16.png";
					suppGauge.Category = eGaugeCategory.TestResult.ToString();
					//Set layout if there
					DefaultGaugeLayout defaultLayout = null;
					if (parent.DefaultGaugeLayouts != null)
					{
						defaultLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == suppGauge.Key);
					}
					// Every non-channel item gets the shared result-based group id and caption, so
					// they are grouped together in the menu.
					var gaugeItem = new GaugeItem(suppGauge, defaultLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
					itms.Add(gaugeItem);
					keys.Add((gaugeItem.DataType.Key, gaugeItem.DataType.GroupId, gaugeItem.DataType.CaptionWithoutUnits, gaugeItem.DataType.UnitType));
				});

				//Countdown gauges
				var pluginSpecificCountDownGauges = ((MultipleRunsTestViewModel)parent).PluginSpecificCountDownOnRunGauges;
				if (pluginSpecificCountDownGauges != null)
				{
					foreach (var countDownDashBoardInfo in pluginSpecificCountDownGauges)
					{
						var countDownDashBoardType = new DashboardDataType(countDownDashBoardInfo.Key, countDownDashBoardInfo.Title, new ResourceMapper(typeof(Resources), "CountDown_GaugeToolTip"), false, countDownDashBoardInfo.UnitType);
						// Countdown gauges can show analogue or numeric AM/PM, starting as
						// analogue.
						countDownDashBoardType.AvailableModes = DashboardDataMode.Analogue | DashboardDataMode.Numeric_AM_PM;
						countDownDashBoardType.Mode = DashboardDataMode.Analogue;
						countDownDashBoardType.Icon = "/Melmevo.VBOXTestSuite.PluginBase;component/Images/CountDown16.png";
						countDownDashBoardType.Category = eGaugeCategory.CountDown.ToString();

						//Set layout if there
						DefaultGaugeLayout defaultLayout = null;
						if (parent.DefaultGaugeLayouts != null)
						{
							defaultLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == countDownDashBoardType.Key);
						}

						var gaugeItem = new GaugeItem(countDownDashBoardType, defaultLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
						itms.Add(gaugeItem);
						keys.Add((gaugeItem.DataType.Key, gaugeItem.DataType.GroupId, gaugeItem.DataType.CaptionWithoutUnits, gaugeItem.DataType.UnitType));
					}
				}

				//Supplementary gauges - PassedRun (how many runs have been successful - used for multiple run) 
				var passedRunsGauge = new DashboardDataType($"{PluginSpecificMainResultGaugeKeyPrefix}{PassedRunGaugeKey}", new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_OKRuns"), null, true, ParameterUnitType.None);
				passedRunsGauge.AvailableModes = DashboardDataMode.Analogue | DashboardDataMode.Numeric;
				passedRunsGauge.Mode = DashboardDataMode.Analogue;
				passedRunsGauge.Category = eGaugeCategory.OverallTestBased.ToString();
				//Set layout if there
				DefaultGaugeLayout passedRunsLayout = null;
				if (parent.DefaultGaugeLayouts != null)
				{
					passedRunsLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == passedRunsGauge.Key);
				}
				var passedRunsGaugeItem = new GaugeItem(passedRunsGauge, passedRunsLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
				itms.Add(passedRunsGaugeItem);
				keys.Add((passedRunsGaugeItem.DataType.Key, passedRunsGaugeItem.DataType.GroupId, passedRunsGaugeItem.DataType.CaptionWithoutUnits, passedRunsGaugeItem.DataType.UnitType));

				//Supplementary gauges - RunStatus (whether the run was successful or not) 
				var runStatusGauge = new DashboardDataType($"{PluginSpecificMainResultGaugeKeyPrefix}{RunStatusGaugeKey}", new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_RunStatus"), null, true, ParameterUnitType.None) { AvailableModes = DashboardDataMode.Analogue, Mode = DashboardDataMode.Analogue, Category = eGaugeCategory.OverallTestBased.ToString() };
				//Set layout if there
				DefaultGaugeLayout runStatusLayout = parent.DefaultGaugeLayouts?.FirstOrDefault(g =>
					string.Equals(g.Key, runStatusGauge.Key, StringComparison.InvariantCultureIgnoreCase));
				// The run-status layout is matched ignoring case, while every other layout lookup
				// in this method compares keys exactly.
				var runStatusGaugeItem = new GaugeItem(runStatusGauge, runStatusLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
				itms.Add(runStatusGaugeItem);
				keys.Add((runStatusGaugeItem.DataType.Key, runStatusGaugeItem.DataType.GroupId, runStatusGaugeItem.DataType.CaptionWithoutUnits, runStatusGaugeItem.DataType.UnitType));

				//Supplementary gauges - time since test start
				var timeSinceStartGauge = new DashboardDataType(TimeSinceTestStartGaugeKey, new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_TimeSinceTestStart"), null, false, ParameterUnitType.TimeSpanHHMMSS) { AvailableModes = DashboardDataMode.Analogue, Mode = DashboardDataMode.Analogue, Category = eGaugeCategory.ValueSince.ToString() };
				//Set layout if there
				DefaultGaugeLayout timeSinceStartLayout = null;
				if (parent.DefaultGaugeLayouts != null)
				{
					timeSinceStartLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == timeSinceStartGauge.Key);
				}
				var timeSinceStartGaugeItem = new GaugeItem(timeSinceStartGauge, timeSinceStartLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
				itms.Add(timeSinceStartGaugeItem);
				keys.Add((timeSinceStartGaugeItem.DataType.Key, timeSinceStartGaugeItem.DataType.GroupId, timeSinceStartGaugeItem.DataType.CaptionWithoutUnits, timeSinceStartGaugeItem.DataType.UnitType));
				// The since-end gauges exist only when the mode is not None. SendTestData uses the
				// same condition online before recording end markers.
				if (parent.TimeAndDistanceSinceMode != eTimeAndDstanceSinceMode.None)
				{
					//Supplementary gauges - time since test end
					var timeSinceEndGauge = new DashboardDataType(TimeSinceTestEndGaugeKey, new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_TimeSinceTestEnd"), null, false, ParameterUnitType.TimeSpanHHMMSS) { AvailableModes = DashboardDataMode.Analogue, Mode = DashboardDataMode.Analogue, Category = eGaugeCategory.ValueSince.ToString() };
					//Set layout if there
					DefaultGaugeLayout timeSinceEndLayout = null;
					if (parent.DefaultGaugeLayouts != null)
					{
						timeSinceEndLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == timeSinceEndGauge.Key);
					}
					var timeSinceEndGaugeItem = new GaugeItem(timeSinceEndGauge, timeSinceEndLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
					itms.Add(timeSinceEndGaugeItem);
					keys.Add((timeSinceEndGaugeItem.DataType.Key, timeSinceEndGaugeItem.DataType.GroupId, timeSinceEndGaugeItem.DataType.CaptionWithoutUnits, timeSinceEndGaugeItem.DataType.UnitType));
				}

				//Supplementary gauges - dist since test start
				var distSinceStartGauge = new DashboardDataType(DistSinceTestStartGaugeKey, new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_DistanceSinceTestStart"), null, false, ParameterUnitType.Distance) { AvailableModes = DashboardDataMode.Analogue, Mode = DashboardDataMode.Analogue, Category = eGaugeCategory.ValueSince.ToString() };
				//Set layout if there
				DefaultGaugeLayout distSinceStartLayout = null;
				if (parent.DefaultGaugeLayouts != null)
				{
					distSinceStartLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == distSinceStartGauge.Key);
				}
				var distSinceStartGaugeItem = new GaugeItem(distSinceStartGauge, distSinceStartLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
				itms.Add(distSinceStartGaugeItem);
				keys.Add((distSinceStartGaugeItem.DataType.Key, distSinceStartGaugeItem.DataType.GroupId, distSinceStartGaugeItem.DataType.CaptionWithoutUnits, distSinceStartGaugeItem.DataType.UnitType));
				if (parent.TimeAndDistanceSinceMode != eTimeAndDstanceSinceMode.None)
				{
					//Supplementary gauges - dist since test end 
					var distSinceEndGauge = new DashboardDataType(DistSinceTestEndGaugeKey, new ResourceMapper(typeof(Properties.Resources), "GaugeCaption_DistanceSinceTestEnd"), null, false, ParameterUnitType.Distance) { AvailableModes = DashboardDataMode.Analogue, Mode = DashboardDataMode.Analogue, Category = eGaugeCategory.ValueSince.ToString() };
					//Set layout if there
					DefaultGaugeLayout distSinceEndLayout = null;
					if (parent.DefaultGaugeLayouts != null)
					{
						distSinceEndLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == distSinceEndGauge.Key);
					}

					var distSinceEndGaugeItem = new GaugeItem(distSinceEndGauge, distSinceEndLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
					itms.Add(distSinceEndGaugeItem);
					keys.Add((distSinceEndGaugeItem.DataType.Key, distSinceEndGaugeItem.DataType.GroupId, distSinceEndGaugeItem.DataType.CaptionWithoutUnits, distSinceEndGaugeItem.DataType.UnitType));
				}

				//Supplementary gauges - custom plugin dev gauges
				var customGauges = parent.PluginSpecificCustomGauges;
				if (customGauges != null)
				{
					foreach (var customGauge in customGauges)
					{
						DefaultGaugeLayout customGaugeLayout = null;
						if (parent.DefaultGaugeLayouts != null)
						{
							customGaugeLayout = parent.DefaultGaugeLayouts.FirstOrDefault(c => c.Key == customGauge.DataType.Key);
						}

						var customGaugeItem = new GaugeItem(customGauge.DataType, customGaugeLayout, ResultBasedGaugeGroupId, ResultBasedGaugeGroupName);
						itms.Add(customGaugeItem);
						keys.Add((customGaugeItem.DataType.Key, customGaugeItem.DataType.GroupId, customGaugeItem.DataType.CaptionWithoutUnits, customGaugeItem.DataType.UnitType));
					}
				}
			}

			// Stored so RefreshInterestGaugeKeys can re-run the validity check later with the same
			// catalogue.
			availableGaugeKeys = keys;

			// Invoke blocks until the UI thread has run the check, so displayed gauges are
			// validated against the new keys before Items is replaced.
			Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
			{
				CheckDisplayedGaugesValidityCommand?.Execute(keys);
			});

			this.Items = itms;
			// Channel items from ASC files are flagged as still loading until the session manager
			// reports all of them loaded for this host.
			bool ascChannelsLoaded = SessionsMaster.Instance.HasAllAscFilesLoaded(parent.HostId);
            this.Items.ForEach(c =>
            {
				var gaugeItem = c as GaugeItem;
				if (gaugeItem.Channel.IsVbbAscChannel())
                {
					gaugeItem.IsAscChanneldataLoading = !ascChannelsLoaded;
                }
			});

			if (availableChannelsForGauges != null)
			{
				// Unhooks the old channel list before it is dropped. The raise that follows makes
				// the view re-read the list, which rebuilds it from the new channels.
				availableChannelsForGauges.Cast<ChannelInfo>().ForEach(c => c.SelectionChanged -= GaugeChannelsSelectionChanged);
			}
			availableChannelsForGauges = null;
			this.PropertyChanged.Raise(this, "AvailableChannelsForGauges");
		}

		internal void LeftMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap)
		{ }

		internal void RightMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap)
		{ }

		internal void PluginActivated()
		{
			// Interest depends on parent.IsActive, so activation and deactivation both recompute
			// it.
			RefreshInterestGaugeKeys();
		}

		internal void PlunDeActivated()
		{
			RefreshInterestGaugeKeys();
		}

		/// <summary>
		/// When active, every displayed gauge contributes its primary key, its secondary key and
		/// its multi-channel selections. When inactive, only equaliser-mode or location gauges
		/// contribute primary and secondary keys, while multi-channel selections still count for
		/// all gauges. Union removes duplicate pairs. For example, "Std_Speed" group 0 with
		/// secondary "Std_Time" group 0 gives two pairs.
		/// </summary>
		private void RefreshInterestGaugeKeys()
		{
			if (dashBoardDataTypes != null && parent != null)
			{
				if (parent.IsActive)
				{
					gaugeKeysInterested = dashBoardDataTypes.Select(c=>(c.Key, c.GroupId)).Union(dashBoardDataTypes.Where(d=>!string.IsNullOrEmpty(d.SecondaryChannelKey)).Select(c => (c.SecondaryChannelKey, c.SecondaryChannelGroupId))).Union(dashBoardDataTypes.Where(c=>c.MultiChannelSelection!=null).SelectMany(g =>g.MultiChannelSelection.Select(h=>(h.ChannelKey, h.GroupId)))).ToList();
				}
				else
				{
					gaugeKeysInterested = dashBoardDataTypes.Where(d => (d.Mode == DashboardDataMode.Equaliser || d.IsLocation)).Select(c => (c.Key, c.GroupId)).Union(
												dashBoardDataTypes.Where(d => (d.Mode == DashboardDataMode.Equaliser || d.IsLocation) && !string.IsNullOrEmpty(d.SecondaryChannelKey)).Select(c => (c.SecondaryChannelKey, c.SecondaryChannelGroupId))).Union(
												dashBoardDataTypes.Where(c => c.MultiChannelSelection != null).SelectMany(g => g.MultiChannelSelection.Select(h => (h.ChannelKey, h.GroupId)))).ToList();
				}
			}
			else
			{
				gaugeKeysInterested = new List<ValueTuple<string, int>>();
			}

			// The displayed gauges are re-validated whenever interest changes, but only once a
			// catalogue exists.
			if (availableGaugeKeys != null && CheckDisplayedGaugesValidityCommand!=null)
			{
				CheckDisplayedGaugesValidityCommand.Execute(availableGaugeKeys);
			}
		}

		/// <summary>
		/// Offline, time and distance since start and end are computed from the current and
		/// previous results and sent synchronously on the UI dispatcher. Online, an end or reset
		/// updates the markers and enqueues the run's final values, while any other call marks a
		/// run starting. Run number, passed-run count and run status then follow, and on testEnded
		/// every grid column.
		/// </summary>
		internal void SendTestData(Type testResultType,
			TestRunResultBase testresult,
			TestRunResultBase previousResult,
			TimeSeconds currentTimeIncludingDay,
			SpeedKilometresPerHour currentSpeed,
			DistanceMetres currentDistance,
			bool testEnded,
			bool testReset,
			bool isOffline)
		{
			if (gaugeKeysInterested == null || gaugeKeysInterested.Count == 0 || SendDashBoardDataCommand==null)
			{
				return;
			}

			if (isOffline)
			{
				if (testresult != null)
				{
					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						// Example: current 36125.0 s minus start 36100.0 s gives 25.0 s since the
						// test start.
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(TimeSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, (double)currentTimeIncludingDay - (double)testresult.StartTime, ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						// The start distance is the required channel named "Distance" in the start
						// condition. Without it, the distance gauge is not updated.
						MelmevoChannel distanceAtStart = testresult.TestConditionResult.StartOfTest.RequiredChannels.FirstOrDefault(c => c.Name == "Distance");
						if (distanceAtStart != null)
						{
							SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(DistSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, (double)currentDistance - distanceAtStart.Value, ValueCategory.Valid));
						}
					}, System.Windows.Threading.DispatcherPriority.Send);

					//A test is in progress, so nothing since the test end
					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						// NaN is sent to blank the since-end gauges while a run is in progress.
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(TimeSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, double.NaN, ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(DistSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, double.NaN, ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);
				}
				else if (previousResult != null)
				{
					//No test in progress, so nothing since the test start
					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(TimeSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, double.NaN, ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(DistSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, double.NaN, ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						// After a reset run, "since end" counts from that run's start. Example:
						// previous run ended at 36200 s and now is 36300 s, giving 100 s.
						SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(TimeSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, (double)currentTimeIncludingDay - (double)(previousResult.TestWasReset ? previousResult.StartTime : previousResult.EndTime), ValueCategory.Valid));
					}, System.Windows.Threading.DispatcherPriority.Send);

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						// The end distance comes from the end condition, or from the start
						// condition when the run was reset, mirroring the time rule above.
						MelmevoChannel distanceAtEnd = previousResult.TestWasReset
							? previousResult.TestConditionResult.StartOfTest.RequiredChannels.FirstOrDefault(c => c.Name == "Distance")
							: previousResult.TestConditionResult.EndOfTest.RequiredChannels.FirstOrDefault(c => c.Name == "Distance");
						if (distanceAtEnd != null)
						{
							SendDashBoardDataCommand.Execute(new DashBoardDataEventArgs(DistSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, (double)currentDistance - distanceAtEnd.Value, ValueCategory.Valid));
						}
					}, System.Windows.Threading.DispatcherPriority.Send);
				}
			}
			else
			{
				//No need to check if parent is a MultipleRunsTestViewModel because only available if it is
				if (testEnded | testReset)
				{
					// Final time and distance are sent only for a completed run that has condition
					// results.
					if ((testresult.RunComplete) && (testresult.TestConditionResult != null))
					{
						this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(TimeSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, testresult.TestTime.Value, ValueCategory.Valid));
						this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(DistSinceTestStartGaugeKey, currentTimeIncludingDay, currentSpeed, testresult.TestConditionResult.DistanceTravelled, ValueCategory.Valid));
					}

					// After a reset in SinceLastCompletedOrStarted mode, the end point becomes the
					// reset run's start. A genuine end records the current time and distance
					// whenever the mode is not None. A reset in any other mode leaves the earlier
					// end markers.
					if (testReset && this.parent.TimeAndDistanceSinceMode == eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted)
					{
						testEndedTime = testInitiatedTime;
						testEndedDistance = testInitiatedDistance;
					}
                    else if (!testReset && parent.TimeAndDistanceSinceMode != eTimeAndDstanceSinceMode.None)
					{
						testEndedTime = currentTimeIncludingDay;
						testEndedDistance = currentDistance;
					}
					// Clearing the start markers stops RefreshRunTimeAndDistanceOnline from
					// updating the since-start gauges until the next run starts.
					testInitiatedTime = null;
					testInitiatedDistance = null;
				}
				else
				{
					// On a run start, the since-end gauges take the result's since-last-run
					// values. The end markers are then cleared and the start markers set, so later
					// samples update the since-start gauges instead.
					this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(TimeSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, testresult.TimeSinceLastRun, ValueCategory.Valid));
					this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(DistSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, testresult.DistanceSinceLastRun, ValueCategory.Valid));

					testInitiatedTime = currentTimeIncludingDay;
					testEndedTime = null;
					testInitiatedDistance = currentDistance;
					testEndedDistance = null;
				}
            }

			// NaN is sent as the run number when there is no current result.
			double testRun = double.NaN;
			if (testresult != null)
			{
				testRun = testresult.Run;
			}

			var gaugeKey = string.Concat(PluginSpecificMainResultGaugeKeyPrefix, RunNoGaugeKey);
			// Each of these three result gauges is sent only when some displayed gauge wants its
			// key.
			if (gaugeKeysInterested.Any(c => c.Item1 == gaugeKey))
            {
				var dashBoardData = new DashBoardDataEventArgs(gaugeKey, currentTimeIncludingDay, currentSpeed, testRun, ValueCategory.Valid);

				if (isOffline)
				{
					SendDashBoardDataCommand.Execute(dashBoardData);
				}
				else
				{
					dashboardOnlineProcessQueue?.Enqueue(dashBoardData);
				}
			}

			List<TestRunResultBase> resultsInGridSelection = (parent as MultipleRunsTestViewModel)?.SelectedGridSession?.ResultItems;
			// Counts non-aggregate rows in the selected grid session that are complete and valid.
			// The count is 0 when the parent is not a multiple-runs test or has no selection.
			int noPassedRuns = resultsInGridSelection != null ? resultsInGridSelection.Count(c=>!c.IsAggregateRow && c.RunComplete && c.IsValid) : 0;
			gaugeKey = string.Concat(PluginSpecificMainResultGaugeKeyPrefix, PassedRunGaugeKey);

			if (gaugeKeysInterested.Any(c => c.Item1 == gaugeKey))
            {
				var dashBoardData = new DashBoardDataEventArgs(gaugeKey, currentTimeIncludingDay, currentSpeed, noPassedRuns, ValueCategory.Valid);

				if (isOffline)
				{
					SendDashBoardDataCommand.Execute(dashBoardData);
				}
				else
				{
					dashboardOnlineProcessQueue?.Enqueue(dashBoardData);
				}
			}

			//Resource mapper already resolved the text
			gaugeKey = string.Concat(PluginSpecificMainResultGaugeKeyPrefix, RunStatusGaugeKey);
			// Pass text and StatusOK when the result is valid; fail text and StatusCritical when
			// it is invalid or absent.
			var runStatus = new ResourceMapper(typeof(Properties.Resources), testresult?.IsValid == true ? "RunStatus_Pass" : "RunStatus_Fail").Text;
			var valueCategory = testresult?.IsValid == true ? ValueCategory.StatusOK : ValueCategory.StatusCritical;
			if (gaugeKeysInterested.Any(c => c.Item1 == gaugeKey))
            {
				var dashBoardData = new DashBoardDataEventArgs(gaugeKey, currentTimeIncludingDay, currentSpeed, runStatus, valueCategory);

				if (isOffline)
				{
					SendDashBoardDataCommand.Execute(dashBoardData);
				}
				else
				{
					dashboardOnlineProcessQueue?.Enqueue(dashBoardData);
				}
			}

			if (testEnded)
			{
				// On test end, every grid column is sent whether or not it is displayed. The value
				// comes from GetPropertyValue for a completed run, and NaN otherwise.
				var orderedColumns = (parent as MultipleRunsTestViewModel).GridColumns.ToList();
				orderedColumns.ForEach(col =>
				{
					object val = double.NaN;
					if (testresult != null && testresult.RunComplete)
					{
						val = testresult.GetPropertyValue(col);
					}
					var dashBoardData = new DashBoardDataEventArgs(PluginSpecificMainResultGaugeKeyPrefix + col.BindingPropertyName, currentTimeIncludingDay, currentSpeed, val, ValueCategory.Valid);
					if (isOffline)
					{
						SendDashBoardDataCommand.Execute(dashBoardData);
					}
					else
					{
						dashboardOnlineProcessQueue?.Enqueue(dashBoardData);
					}
				});
			}
		}

		internal void SessionLoadedInOnlineMode(TimeSeconds currentTimeIncludingDay,
		SpeedKilometresPerHour currentSpeed,
		DistanceMetres currentDistance)
		{
			// The current since values are sent before the markers are cleared, so runs from
			// before the load do not carry on into the new session.
			RefreshRunTimeAndDistanceOnline(currentTimeIncludingDay, currentSpeed, currentDistance);

			RefreshSinceRunTimeAndDistanceOnline(currentTimeIncludingDay, currentSpeed, currentDistance);

			testInitiatedTime = null;
			testEndedTime = null;
			testInitiatedDistance = null;
			testEndedDistance = null;
		}

		/// <summary>
		/// Enqueues time and distance since the last run end whenever the markers are set. Example:
		/// end at 500 m and now 1250 m gives 750 m.
		/// </summary>
		private void RefreshSinceRunTimeAndDistanceOnline(TimeSeconds currentTimeIncludingDay, SpeedKilometresPerHour currentSpeed, DistanceMetres currentDistance)
		{
			if (SendDashBoardDataCommand == null)
			{
				return;
			}

			if (testEndedTime != null)
			{
				var timeAfterTestEnd = currentTimeIncludingDay - (TimeSeconds)testEndedTime;

				this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(TimeSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, timeAfterTestEnd, ValueCategory.Valid));
			}
			if (testEndedDistance != null)
			{
				var distAfterTestEnd = currentDistance - (DistanceMetres)testEndedDistance;

				this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(DistSinceTestEndGaugeKey, currentTimeIncludingDay, currentSpeed, distAfterTestEnd, ValueCategory.Valid));
			}
		}

		private void RefreshRunTimeAndDistanceOnline(TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, DistanceMetres currentDistance)
		{
			if (SendDashBoardDataCommand == null)
			{
				return;
			}

			// Since-start gauges exist only for multiple-runs tests, so they are updated only for
			// that parent type.
			if (parent is MultipleRunsTestViewModel)
			{
				if (testInitiatedTime != null)
				{
					var timeSinceTestInitiated = currentTime - (TimeSeconds)testInitiatedTime;

					this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(TimeSinceTestStartGaugeKey, currentTime, currentSpeed, timeSinceTestInitiated, ValueCategory.Valid));
				}

				if (testInitiatedDistance != null)
				{
					var distSinceTestInitiated = currentDistance - (DistanceMetres)testInitiatedDistance;

					this.dashboardOnlineProcessQueue?.Enqueue(new DashBoardDataEventArgs(DistSinceTestStartGaugeKey, currentTime, currentSpeed, distSinceTestInitiated, ValueCategory.Valid));
				}
			}
		}

		/// <summary>
		/// Runs only when the parent has test-processed channels. It keeps the channels computed
		/// during test processing that have a value in this sample. Those in a group other than 0
		/// and the GPS group become VbbMelmevoChannel carrying their group; the rest become plain
		/// channels. While hidden the sample is buffered for replay. Otherwise RecordReceived gets
		/// a single entry with no record, carrying just time, speed and distance.
		/// </summary>
		internal void SampleReceivedPostProcessInOnlineMode(ChannelsRecord processedSample,
		TimeSeconds currentTimeIncludingDay,
		SpeedKilometresPerHour currentSpeed,
		DistanceMetres currentDistance)
		{
			if (parent.HasTestProcessedChannel)
			{
				processedSample = processedSample.CloneChannelValues();
				var testPostProcessOutputChannels = parent.ChannelsComputedByPluginMain.Where(d=>d.ComputedWhileTestProcessing && processedSample.GetChannelValue(d.Channel.Name, parent, false)!=null)
					.Select(c => (MelmevoChannel)(c.GroupId!=0 && c.GroupId!=VbbFile.GpsGroupIdentifier ? new VbbMelmevoChannel(c.Channel.Name,string.Empty, processedSample.GetChannelValue(c.Channel.Name, parent, false).Value, c.GroupId, c.GroupName) : new MelmevoChannel(c.Channel.Name,processedSample.GetChannelValue(c.Channel.Name,parent, false).Value)))
					.ToList();

				if (!Visible)
				{
					postProcessedSampleSetWhenInvisible = processedSample;
				}
				else
				{
					RecordReceived(null, new List<(ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres)>() { (null, currentTimeIncludingDay, currentSpeed, currentDistance) }, false, testPostProcessOutputChannels);
				}
			}
		}

		internal List<MelmevoChannel> GetChannelsRequired(SessionBase session)
		{
			// Time, speed and the channel named Distance are always required, because test data
			// and the since-gauges rely on them.
			var channelsRequiredInDashboard = new List<MelmevoChannel>();

			//Always put time, velocity and distance in
			channelsRequiredInDashboard.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time));
			channelsRequiredInDashboard.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
			channelsRequiredInDashboard.Add(new MelmevoChannel("Distance", 0));

			// The session's channels are converted once up front so key and group matching can use
			// ChannelInfo.
			var channelsAvailable = session.GetAllChannels(parent).Select(c=>c.ToChannelInfo()).ToList();
			foreach (var key in gaugeKeysInterested)
			{
				if (key.Item1.StartsWith("Std_"))
				{
					var stdChs = typeof(VBoxChannel).GetEnumValues().Cast<VBoxChannel>();
					// Keys "Std_" + enum name map back to a VBoxChannel. FirstOrDefault yields 0
					// when no enum name matches, which the checks below treat as "not a standard
					// channel".
					var nameOfCh = stdChs.FirstOrDefault(c => key.Item1 == "Std_" + c.ToString());

					bool channelAlreadyRequired = nameOfCh != 0 && channelsRequiredInDashboard.Any(c => c.StandardChannel == nameOfCh);
					if (nameOfCh != 0 && !channelAlreadyRequired)
					{
						channelsRequiredInDashboard.Add(new MelmevoChannel(string.Empty, 0, nameOfCh));
					}

					//The location gauge needs both latitude and longitude
					if (key.Item1 == "Std_" + (VBoxChannel.Latitude | VBoxChannel.Longitude).ToString())
					{
						bool latitudeIsAlreadyRequired = channelsRequiredInDashboard.Any(c => c.StandardChannel == VBoxChannel.Latitude);
						if (!latitudeIsAlreadyRequired)
						{
							channelsRequiredInDashboard.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude));
						}

						bool longitudeIsAlreadyRequired = channelsRequiredInDashboard.Any(c => c.StandardChannel == VBoxChannel.Longitude);
						if (!longitudeIsAlreadyRequired)
						{
							channelsRequiredInDashboard.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel.Longitude));
						}
					}
				}
				else
				{
					// Plugin-defined gauges on a VBB session ask the plugin service which channels
					// they depend on. A null answer adds nothing.
					if ((session is VbbSession) && parent.PluginSpecificCustomGauges?.Any(c => c.DataType?.Key == key.Item1) == true)
					{
						var dependantChannelsForGauge = (parent).GetService().GetDependantChannelsForPluginDefinedGauge(session, parent, key.Item1);
						if (dependantChannelsForGauge == null)
						{ continue; }
						channelsRequiredInDashboard.AddRange(dependantChannelsForGauge.Select(c=>c.ToMelmevoChannel(false, false)));
						continue;
					}
					else if (!key.Item1.StartsWith(PluginSpecificMainResultGaugeKeyPrefix))
					{
						//Only channel gauges currently displayed need their channels loaded
						if (dashBoardDataTypes.Any(c => c.Key == key.Item1 && (string.IsNullOrEmpty(c.Category) || c.Category == eGaugeCategory.Channel.ToString())))
						{
							// Only displayed channel-category gauges load channels. The group rule
							// lets 0 on either side match any group, e.g. key group 0 takes the
							// channel from every group.
							var channel = channelsAvailable.Where(c => c.ChannelKeyWithoutGroupId == key.Item1 && (c.GaugeGroupId == 0 || key.Item2 == 0 || c.GaugeGroupId == key.Item2));
							channelsRequiredInDashboard.AddRange(channel.Select(c => c.Channel));
						}
					}
				}
			}

			return channelsRequiredInDashboard;
		}

		internal void SampleReceived(SessionBase session,
			ChannelsRecord record,
			TimeSeconds currentTimeIncludingDay,
			SpeedKilometresPerHour currentSpeed,
			DistanceMetres currentDistance,
			bool isOffline)
		{
			// While hidden, only the latest record and session are kept, overwriting earlier ones.
			if (!Visible)
			{
				recordSetWhenInvisible = record;
				sessionSetWhenInvisible = session;
				return;
			}

			List<ValueTuple<ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres>> recordsAccumulatedToPass;
			// Waits up to one second for the lock. If the lock is not obtained, this sample is
			// dropped.
			if (!Monitor.TryEnter(recordsAccumulated, 1000))
			{
				return;
			}
			try
			{
				// Records are kept in the collection so that they are sent on the next pass if not sent now.
				recordsAccumulated.Add((record, currentTimeIncludingDay, currentSpeed, currentDistance));
				recordsAccumulatedToPass = recordsAccumulated.ToList();
			}
			finally
			{
				Monitor.Exit(recordsAccumulated);
			}

			// Throttling applies online and during replay. A negative difference, meaning time
			// went backwards, is sent at once.
			if (!isOffline || (parent.TheReplayDriver.IsPlaying))
			{
				// Example: interval 0.2 s, previous update 100.000 and now 100.150 gives 0.15, so
				// the sample is held. At 100.250 the difference is 0.25, and both held records are
				// sent.
				double difference = Math.Round((double)currentTimeIncludingDay - (double)prevUpdateTime, 3);
				//If the difference in time indicates it is traveling back in time, then display it
				if (difference >= 0 && difference < UserLevelSettingsForAllPlugins.Settings.DashboardUpdateInterval)
				{
					// Returning here leaves the record in the list so it goes out with the next
					// pass.
					return;
				}
				prevUpdateTime = currentTimeIncludingDay;
			}

			RecordReceived(session, recordsAccumulatedToPass, isOffline, null);

			// After sending, the list is emptied. If the lock is not obtained within one second,
			// the records stay and are sent again next pass.
			if (Monitor.TryEnter(recordsAccumulated, 1000))
			{
				try
				{
					recordsAccumulated.Clear();
				}
				finally
				{
					Monitor.Exit(recordsAccumulated);
				}
			}
		}

		/// <summary>
		/// The list parameter hides the field of the same name. With post-processed channels, it
		/// sends one value per wanted channel at the last record's time. Otherwise it sends test
		/// data (offline) or since values (online), then one value array per wanted session
		/// channel, the location gauge online, and plugin-defined gauges.
		/// </summary>
		private void RecordReceived(SessionBase session, List<(ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres)> recordsAccumulated, bool isOffline, List<MelmevoChannel> postProcessedChannels)
		{
			// No point in this method when there are no interested keys.
			if (gaugeKeysInterested == null || gaugeKeysInterested.Count == 0)
			{
				return;
			}

			// The last entry supplies time, speed and distance for single-value outputs.
			// SampleReceived always adds a record first, so the list is not empty there.
			var lastRecord = recordsAccumulated[recordsAccumulated.Count - 1];
			if (SendDashBoardDataCommand != null)
			{
				if (postProcessedChannels != null)
				{
					foreach (var chnl in postProcessedChannels)
					{
						var chinf = new ChannelInfo(chnl, null);
						if (gaugeKeysInterested.Any(c=>c.Item1==chinf.ChannelKeyWithoutGroupId))
						{
							var sc = new DashBoardDataEventArgs(chinf.ChannelKeyWithoutGroupId,
								new (TimeSeconds, SpeedKilometresPerHour, object, ValueCategory)[]
								{
									(lastRecord.Item2, lastRecord.Item3, chnl.Value, ValueCategory.Valid)
								}
								, chinf.GroupId.GetValueOrDefault());

							if (!isOffline)
							{
								this.dashboardOnlineProcessQueue?.Enqueue(sc);
							}
							else
							{
								SendDashBoardDataCommand?.Execute(sc);
							}
						}
					}
				}
				else
				{
					SessionChannelInfo latChannelInfo = null;
					SessionChannelInfo longChannelInfo = null;
					if (isOffline)
					{
						if (parent is MultipleRunsTestViewModel && ((MultipleRunsTestViewModel)parent).SelectedGridSession != null && ((MultipleRunsTestViewModel)parent).SelectedGridSession.MyResults != null)
						{
							var mrtvm = (MultipleRunsTestViewModel)parent;
							// The run whose start and end bracket the last record's time, if any.
							var testResultAtCurrentTime = mrtvm.SelectedGridSession.MyResults.FirstOrDefault(c => !c.IsAggregateRow && c.StartTime <= lastRecord.Item2 && (TimeSeconds)c.EndTime >= lastRecord.Item2);
							TestRunResultBase enhancedTestResult = null;
							if (testResultAtCurrentTime == null)
							{
								if (mrtvm.TimeAndDistanceSinceMode != eTimeAndDstanceSinceMode.None)
								{
									//No test at the current time, so use the last test that ended before it
									enhancedTestResult = mrtvm.SelectedGridSession.MyResults.LastOrDefault(c => !c.IsAggregateRow && c.StartTime < lastRecord.Item2 && c.EndTime < lastRecord.Item2);
								}
								if (mrtvm.TimeAndDistanceSinceMode == eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted)
								{
									var lastComplete = mrtvm.SelectedGridSession.ResettedResults.LastOrDefault(c => !c.IsAggregateRow && c.StartTime < lastRecord.Item2 && c.EndTime < lastRecord.Item2);
									if ((lastComplete != null && enhancedTestResult != null) && (lastComplete.StartTime > enhancedTestResult.StartTime))
									{
										enhancedTestResult = lastComplete;
									}
									else if ((lastComplete != null && enhancedTestResult == null))
									{
										enhancedTestResult = lastComplete;
									}
								}
							}
							// testEnded is passed as true, so every grid column is sent on each
							// offline pass.
							SendTestData(mrtvm.MainResultType, testResultAtCurrentTime, enhancedTestResult, lastRecord.Item2, lastRecord.Item3, lastRecord.Item4, true, false, true);
						}
					}
					else
					{
						RefreshSinceRunTimeAndDistanceOnline(lastRecord.Item2, lastRecord.Item3, lastRecord.Item4);
						RefreshRunTimeAndDistanceOnline(lastRecord.Item2, lastRecord.Item3, lastRecord.Item4);
                    }
					var dataToSendIfOnline = new DashBoardDataEventArgsCollection();
					foreach (var chnl in session.GetAllChannels(parent))
					{
						string channelkey;
						// Channels with neither a standard id nor a key are skipped.
						if (chnl.StandardChannel != 0 || chnl.ChannelKey != string.Empty)
						{
							var chgroupId = 0;
							if (chnl.StandardChannel != 0)
							{
								if (chnl.StandardChannel == VBoxChannel.Latitude)
								{
									latChannelInfo = chnl;
								}
								else if (chnl.StandardChannel == VBoxChannel.Longitude)
								{
									longChannelInfo = chnl;
								}
								// Standard channels use keys "Std_" + enum name, e.g. "Std_Speed",
								// and are skipped unless wanted.
								channelkey = "Std_" + chnl.StandardChannel.ToString();
								if (!gaugeKeysInterested.Any(c => c.Item1 == channelkey))
								{
									continue;
								}
							}
							else
							{
								// A non-standard channel in group 1 or less that is not wanted
								// under its raw key is tried as "Std_" + key, then as the standard
								// channel its key maps to, and skipped if neither is wanted.
								// Channels in groups above 1 pass without this filter and are sent
								// with their group id.
								channelkey = chnl.GetChannelKeyWithoutContext(parent.ContentID);

								//There will be a subset of stuff used to drive the dashboard, so check if
								//it's needed, and if it isn't, move on cause we don't need to compute this value
								if (!gaugeKeysInterested.Any(c => c.Item1 == channelkey) && chnl.GroupId<=1)
								{
									var cleanItemKey = channelkey;
									channelkey = "Std_" + channelkey;
									//Channel selection dropdown is for these as well
									if (!gaugeKeysInterested.Any(c => c.Item1 == channelkey))
									{
										VBoxChannel std = ChannelDefinitionExtension.GetStandardChannelIfApplicable(cleanItemKey);
										if (std == 0)
										{
											continue;
										}
										channelkey = "Std_" + std.ToString();
										if (!gaugeKeysInterested.Any(c => c.Item1 == channelkey))
										{
											continue;
										}
									}
								}

								chgroupId = chnl.GroupId;
                            }

							// One slot per accumulated record. A slot stays default where that
							// record has no value for the channel.
							var accumulatedValues = new (TimeSeconds, SpeedKilometresPerHour, object, ValueCategory)[recordsAccumulated.Count];
							for (var i = 0; i < recordsAccumulated.Count; i++)
							{
								var record = recordsAccumulated[i];
									var val = record.Item1.GetChannelValue(chnl);
									if (val != null)
									{
                                        object addThis = null;
										if (chnl.StandardChannel != 0)
										{
											if (chnl.StandardChannel == VBoxChannel.Time)
											{
												// Time is reduced to seconds into the day, e.g.
												// 90061 s becomes 3661 s.
												val = val.Value % 86400;
											}
											if (chnl.StandardChannel2 == VBoxChannel2.VbboxFlags || chnl.StandardChannel2 == VBoxChannel2.VboxLoggingStatus)
											{
												// Flag and logging-status channels are sent as
												// (value, text), where 1 shows On and any other
												// value shows Off.
												addThis = new Tuple<int, string>((int)val.GetValueOrDefault(), val.GetValueOrDefault() == 1 ? Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.On : Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Off);
											}
											else if (chnl.IsDualAntennaStatusChannel)
											{
												// Status channels are paired with the text VBoxData
												// gives for their code, so gauges can show both.
												addThis = new Tuple<int, string>((int)val.GetValueOrDefault(), VBoxData.GetDualAntennaStatusAsString((short)val.Value));
											}
											else
											{
												addThis = val;
											}
										}
										else
										{
											if (chnl.IsKalmanFilterStatusChannel)
											{
												VBoxData.GetKalmanFilterStatusAsString((short)val.Value, out var kfShortAsStr, out var kfLongAsStr);
												addThis = new Tuple<int, string>((int)val.Value, kfShortAsStr);
											}
											else if (chnl.IsDualAntennaStatusChannel)
											{
												addThis = new Tuple<int, string>((int)val.GetValueOrDefault(), VBoxData.GetDualAntennaStatusAsString((short)val.Value));
											}
											else
											{
												addThis = val;
											}
										}
                                        accumulatedValues[i] = (record.Item2, record.Item3, addThis, ValueCategory.Valid);
									}
							}
							// No channel data is produced once Dispose has run.
							if (!disposed)
							{
								var sc = new DashBoardDataEventArgs(channelkey, accumulatedValues, chgroupId);

								if (isOffline)
								{
									SendDashBoardDataCommand.Execute(sc);
								}
								else
								{
									dataToSendIfOnline.Add(sc);
								}
							}
						}
					}

					//if lat and long channels present, then send a location gauge update command
					if (latChannelInfo != null && longChannelInfo != null && !isOffline)
					{
						var locations = new ValueTuple<TimeSeconds, SpeedKilometresPerHour, object, ValueCategory>[recordsAccumulated.Count];
						for (var i = 0; i < recordsAccumulated.Count; i++)
						{
							var record = recordsAccumulated[i];
							if (record.Item1 is GNSSGroupChannelsRecord channelsRecord)
							{
								var lat = record.Item1.GetChannelValue(latChannelInfo);
								var lon = record.Item1.GetChannelValue(longChannelInfo);
								var head = channelsRecord.GetBestHeadingValue(session);
								if (lat != null && lon != null && head!=null)
								{
									var location = new LatLong((LatitudeMinutes)lat.Value,
										(LongitudeMinutes)lon.Value, (AngleDegrees)head.Value);
									locations[i] = (record.Item2, record.Item3, location, ValueCategory.Valid);
								}
							}
						}

						var channelKey = "Std_" + (VBoxChannel.Latitude | VBoxChannel.Longitude).ToString();
						if (gaugeKeysInterested.Any(c => c.Item1 == channelKey))
						{
							var sc = new DashBoardDataEventArgs(channelKey, locations, 0);
							if (isOffline)
							{
								SendDashBoardDataCommand.Execute(sc);
							}
							else
							{
								dataToSendIfOnline.Add(sc);
							}
						}
					}

					if (!isOffline)
					{
						// All channel arguments of one pass go to the queue as a single
						// collection.
						this.dashboardOnlineProcessQueue?.Enqueue(dataToSendIfOnline);
					}

					RefreshPluginSpecificGauges(recordsAccumulated, session, isOffline);
				}
			}

			// The parameterless RefreshPluginSpecificGauges uses lastUsedSession.
			lastUsedSession = session;
			lastUsedAccumulatedRecords = recordsAccumulated;
		}

		internal void RefreshPluginSpecificGauges()
		{
			if (parent != null)
            {
				// Recomputes the plugin-defined gauges from the pending record list and the last
				// session, with the offline flag taken from the parent's mode.
				RefreshPluginSpecificGauges(recordsAccumulated, lastUsedSession, !parent.IsInOnlineMode);
			}
		}

		internal void SessionRemoved(SessionBase removedSession)
		{
			// Drops references to a removed session so it is neither reused nor replayed when the
			// dashboard becomes visible.
			if (lastUsedSession == removedSession)
			{
				lastUsedSession = null;
			}
			if (sessionSetWhenInvisible == removedSession)
            {
				sessionSetWhenInvisible = null;
				recordSetWhenInvisible = null;
            }
		}

		private void RefreshPluginSpecificGauges(List<(ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres)> accumulatedRecords,
			SessionBase session, bool isOffline)
        {
			if (parent.PluginSpecificCustomGauges != null)
			{
				foreach (var customGauge in parent.PluginSpecificCustomGauges)
				{
					// A gauge is computed when there are records, or when it is based on the
					// selected test run. It gets one value per record, or a single value from an
					// empty tuple when there are no records.
					if (accumulatedRecords!=null && accumulatedRecords.Count != 0 || customGauge.SelectedTestRunBased)
					{
						// Should be just one value anyway, because test result gauges should be updated less often...
						var valCount = accumulatedRecords.Count != 0 ? accumulatedRecords.Count : 1;
						var dataEventArgs = new (TimeSeconds, SpeedKilometresPerHour, object, ValueCategory)[valCount];
						ValueCategory valueCategory;
						for (int i = 0; i < valCount; i++)
						{
							var thisRun = accumulatedRecords.Count == 0 ? new ValueTuple<ChannelsRecord, TimeSeconds, SpeedKilometresPerHour, DistanceMetres>() : accumulatedRecords[i];
							// The plugin service returns each value together with its category,
							// which is stored alongside time and speed.
							var gaugeValue =
								parent.GetService().GetCustomGaugeValue(parent, customGauge.DataType.Key,
									thisRun.Item1, session, thisRun.Item2, thisRun.Item3, isOffline, out valueCategory);
							dataEventArgs[i] = (thisRun.Item2, thisRun.Item3, gaugeValue, valueCategory);
						}
						// Test-run-based gauges use group 0; the others use the first record's
						// group.
						var useGroupId = customGauge.SelectedTestRunBased ? 0 : accumulatedRecords!=null && accumulatedRecords.Count != 0 ? accumulatedRecords[0].Item1.GroupId : 0;
						var dashBoardData = new DashBoardDataEventArgs(customGauge.DataType.Key, dataEventArgs, useGroupId);
                        if (isOffline)
                        {
                            SendDashBoardDataCommand?.Execute(dashBoardData);
                        }
                        else
                        {
							this.dashboardOnlineProcessQueue?.Enqueue(dashBoardData);
                        }
                    }
				}
			}
		}
        #endregion

        #region Command methods

        /// <summary>
        /// Clones the menu item's data type and places it next to the recently added gauges. It
        /// copies the smooth level stored for the same key and group, then adds the gauge, which
        /// triggers the CollectionChanged hooks and an interest refresh. Online, the channel is
        /// flagged as required.
        /// </summary>
        private void AddGauge(object parameter)
		{
            if (DashBoardDataTypes == null)
			{
				DashBoardDataTypes = new ObservableCollection<DashboardDataType>();
			}

            GaugeItem sender = (GaugeItem)parameter;
			var dtType = sender.DataType.CloneBasicInformation();

			// Set the initial top and left values
			double left;
			double top;
			GetPositionToAddNextControl(out left, out top);
			dtType.AbsoluteLeft = left;
			dtType.AbsoluteTop = top;

			var existingokval = parent.SmoothingInformation.FirstOrDefault(c => c.Channel.ChannelKeyWithoutGroupId == dtType.Key && c.Channel.GaugeGroupId == dtType.GroupId);
            if (existingokval != null)
			{
				dtType.SmoothLevel = existingokval.SmoothLevel;
			}
			DashBoardDataTypes.Add(dtType);
            if (sender.Channel != null && parent.IsInOnlineMode)
            {
                WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { Channel = sender.Channel.Channel, Required = true });
            }
        }

		/// <summary>
		/// The position is (0,0) unless gauges flagged JustAdded exist, in which case it is offset
		/// from their largest left and top. Example: gauges at (0,0) and (80,20) give (160,40).
		/// </summary>
		private void GetPositionToAddNextControl(out double left, out double top)
		{
			left = 0;
			top = 0;

			var justAdded = DashBoardDataTypes.Where(c => c.JustAdded);
			if (justAdded.Count() != 0)
			{
				left = justAdded.Max(c => c.AbsoluteLeft) + 80;
				top = justAdded.Max(c => c.AbsoluteTop) + 20;
			}
		}

		private bool CanAddGauge(object parameter)
		{
			return true;
		}
		

		private bool CanResetLayout(object parameter)
		{
			return true;
		}

        /// <summary>
        /// A null parameter means an internal call from LayoutChanged: no confirmation and no zoom
        /// reset. Otherwise the user confirms, and Yes also resets zoom to 1. All gauges are
        /// removed, and a clone of every menu item with a default layout is added using the
        /// layout's mode, ratios and the stored smooth level.
        /// </summary>
        private void ResetLayout(object parameter)
        {
            if (resettingLayout == false)
            {
                if (parameter == null || MessageBoxHelper.ShowMessage(Properties.Resources.DashboardResetConfirmation, Resources.DashBoard, MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No) == MessageBoxResult.Yes)
				{
					resettingLayout = true;

                    try
                    {
						if (DashBoardDataTypes == null)
						{
							DashBoardDataTypes = new ObservableCollection<DashboardDataType>();
						}
						// Removing items one at a time raises Remove with OldItems, so the handler
						// unhooks each gauge. Clear would raise Reset, which has no OldItems.
						while (DashBoardDataTypes.Count > 0)
                        {
							DashBoardDataTypes.RemoveAt(0);
						}
						var defaultItems = GetDefaultItems(GaugeItems);
						foreach (var testResultMenuItem in defaultItems)
						{
							var dtType = testResultMenuItem.DataType.CloneBasicInformation();
							dtType.JustAdded = false;
							if (testResultMenuItem.DefaultLayout != null)
							{
								dtType.Mode = testResultMenuItem.DefaultLayout.Mode;
								dtType.InitialTopRatio = testResultMenuItem.DefaultLayout.PositionAndSize.Top;
								dtType.InitialLeftRatio = testResultMenuItem.DefaultLayout.PositionAndSize.Left;
								dtType.InitialWidthRatio = testResultMenuItem.DefaultLayout.PositionAndSize.Width;
								dtType.InitialHeightRatio = testResultMenuItem.DefaultLayout.PositionAndSize.Height;
							}

							var existingokval = parent.SmoothingInformation.FirstOrDefault(c => c.Channel.ChannelKeyWithoutGroupId == dtType.Key && c.Channel.GaugeGroupId == dtType.GroupId);
							if (existingokval != null)
							{
								dtType.SmoothLevel = existingokval.SmoothLevel;
							}
							DashBoardDataTypes.Add(dtType);
						}

						if (parameter != null)
                        {
							ZoomFactor = 1;
                        }
					}
					finally
					{
						resettingLayout = false;
					}
                }
            }

			//Just ensure all channels are still monitored
			WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { RefreshAllChannelRequirements = true } );
		}

		/// <summary>
		/// Acts once per instance, when the first gauge has a non-zero size. After deserialisation
		/// the restored layout is kept; otherwise the defaults are applied through
		/// ResetLayout(null). At least one gauge must already be present.
		/// </summary>
		internal void LayoutChanged()
        {
			if ((!defaultGaugesInitialised && DashBoardDataTypes != null) && DashBoardDataTypes.Count > 0)
            {
				if (DashBoardDataTypes[0].AbsoluteHeight != 0 && DashBoardDataTypes[0].AbsoluteWidth != 0)
                {
                    if (loadingFromSerialisation)
                    {
						defaultGaugesInitialised = true;
						loadingFromSerialisation = false;
					}
					else
					{
						defaultGaugesInitialised = true;
						ResetLayout(null);
					}
                }
            }
        }

		/// <summary>
		/// Copies smooth levels from the parent's smoothing information onto gauges with the same
		/// key and group. SetSmoothLevelsFromDashboard copies in the other direction.
		/// </summary>
		internal void ResetSmoothLevels()
        {
			if (dashBoardDataTypes!=null)
            {
				foreach (var dtType in dashBoardDataTypes)
				{
					var existingokval = this.parent.SmoothingInformation.FirstOrDefault(c => c.Channel.ChannelKeyWithoutGroupId == dtType.Key && c.Channel.GaugeGroupId == dtType.GroupId);
					if (existingokval != null)
					{
						dtType.SmoothLevel = existingokval.SmoothLevel;
					}
				}
            }
        }

		/// <summary>
		/// Lazy iterator over items that have a default layout, evaluated by the foreach in
		/// ResetLayout.
		/// </summary>
		private IEnumerable<GaugeItem> GetDefaultItems(List<GaugeItem> itms)
		{
			foreach (var itm in itms)
			{
				if (itm.DefaultLayout != null)
				{
					yield return itm;
				}
			}
		}

		private void DashBoardDataType_DataTypeChanged(object sender, EventArgs e)
		{
			RefreshInterestGaugeKeys();
		}

		private void DashBoardDataType_Closed(object sender, EventArgs e)
		{
			// Clears the selection if it has the same key, then removes the gauge; the collection
			// handler unhooks its events. The matching menu item is found by UniqueKey, and its
			// channel is marked no longer required.
			var toBeRemoved = sender as DashboardDataType;
			if (SelectedGauge?.Key == toBeRemoved?.Key)
			{
				SelectedGauge = null;
			}
			DashBoardDataTypes.Remove(toBeRemoved);
			var matchingGauge = this.GaugeItems.Find(c => c.DataType.UniqueKey == toBeRemoved?.UniqueKey);
            if (matchingGauge?.Channel != null)
            {
                WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage { Channel = matchingGauge.Channel.Channel, Required = false });
            }
		}

		private void DashBoardDataType_SmoothLevelChanged(object sender, EventArgs e)
		{
			// Finds the parent's smoothing entry for the gauge's key and group. If there is none,
			// one is created from the matching available channel. The level is then stored and the
			// parent is told which channels changed. If no channel matches, nothing is stored.
			var comingFrom = sender as DashboardDataType;
			if (parent!=null && parent.SmoothingInformation != null)
            {
				var correspondingSmoothInfo = parent.SmoothingInformation.Find(sm => sm.Channel.ChannelKeyWithoutGroupId==comingFrom.Key && sm.Channel.GaugeGroupId== comingFrom.GroupId);
                if (correspondingSmoothInfo == null)
				{
					var matchingCh = parent.AvailableChannels.Find(c=> c.ChannelKeyWithoutGroupId == comingFrom.Key && c.GaugeGroupId==comingFrom.GroupId);
					if (matchingCh!=null)
                    {
						correspondingSmoothInfo = new ChannelSmoothingInfo(matchingCh);
						parent.SmoothingInformation.Add(correspondingSmoothInfo);
                    }
				}

				if (correspondingSmoothInfo != null)
				{
					correspondingSmoothInfo.SmoothLevel = comingFrom.SmoothLevel;
					parent.SmoothLevelChangedForChannels(parent.SmoothingInformation.Where(c => c.Channel.ChannelKeyWithoutGroupId == comingFrom.Key && c.Channel.GaugeGroupId == comingFrom.GroupId).Select(d => d.Channel));
				}
			}
		}

		internal void SetSmoothLevelsFromDashboard()
        {
			if (dashBoardDataTypes != null)
			{
				foreach (DashboardDataType dtType in dashBoardDataTypes)
				{
					if (parent != null && parent.SmoothingInformation != null)
					{
						foreach (var smoothingInfo in parent.SmoothingInformation)
						{
							if (smoothingInfo.Channel.ChannelKeyWithoutGroupId == dtType.Key && smoothingInfo.Channel.GaugeGroupId == dtType.GroupId)
							{
								smoothingInfo.SmoothLevel = dtType.SmoothLevel;
							}
						}
					}
				}
			}
        }

        private void dashBoardDataTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Unhooks all four events from removed gauges and hooks them on added ones, then
			// recomputes interest.
			if (e.OldItems != null)
			{
				foreach (DashboardDataType item in e.OldItems)
				{
					item.Closed -= DashBoardDataType_Closed;
					item.DataTypeChanged -= DashBoardDataType_DataTypeChanged;
					item.SecondaryChannelChanged -= this.DashBoardDataType_SecondaryChannelChanged;
					item.SmoothLevelChanged -= this.DashBoardDataType_SmoothLevelChanged;
				}
			}
			if (e.NewItems != null)
			{
				foreach (DashboardDataType item in e.NewItems)
				{
					item.Closed += DashBoardDataType_Closed;
					item.DataTypeChanged += DashBoardDataType_DataTypeChanged;
					item.SecondaryChannelChanged += this.DashBoardDataType_SecondaryChannelChanged;
					item.SmoothLevelChanged += this.DashBoardDataType_SmoothLevelChanged;
                }
			}

			RefreshInterestGaugeKeys();
		}

        private void DashBoardDataType_SecondaryChannelChanged(object sender, EventArgs e)
        {
			// Requests streaming of the first available channel with the new secondary key, in any
			// group, then recomputes interest so its data is sent.
			var dataType = sender as DashboardDataType;
			if (!string.IsNullOrEmpty(dataType?.SecondaryChannelKey))
			{
				var secondaryChannel =
					AvailableChannelsForGauges.Cast<ChannelInfo>().FirstOrDefault(c =>
						c.ChannelKeyWithoutGroupId == dataType.SecondaryChannelKey);
				if (secondaryChannel != null)
				{
					WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage
					{ Channel = secondaryChannel.Channel, Required = true });
				}
			}

			RefreshInterestGaugeKeys();
		}
		#endregion

		#region INotifyPropertyChanged members

		/// <summary>
		/// Raised when a property on this object has a new value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion // INotifyPropertyChanged Members

	}
}
