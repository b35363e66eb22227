using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Serializable class for storing a single channel, an option that is immediately a condition of this item was met, 
	/// an option that the item was a gate or option to start immediately.
	/// </summary>
	[DataContract]
	public class CustomChannelItem : INotifyPropertyChanged, IChannelDropDownItem, IChannelOrganiserItem
	{
		#region DataMember
		[DataMember]
		bool immediately;

		[DataMember]
		bool endOfSession;

		[DataMember]
		string gateKey;

		[DataMember]
		string timeEventCaption;

		[DataMember]
		string timeEventTypeId;

		[DataMember]
		ChannelInfo channel;
		#endregion

		#region Constructors
		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="startImmediately">true if this channel should start immediately, false otherwise.</param>
		/// <param name="endOfSession">true if this item stands for the end of the session, false otherwise.</param>
		/// <param name="gateKey">The Gate key.</param>
		/// <param name="timeEventCaption">The Time Event caption</param>
		/// <param name="timeEventTypeId">The Time Event type</param>
		/// <param name="startOnChannel"><see cref="Melmevo.VBOXTestSuite.PluginBase.ChannelInfo"/> that this condition is applicable to.</param>
		public CustomChannelItem(bool startImmediately, bool endOfSession, string gateKey, string timeEventCaption, 
			string timeEventTypeId, ChannelInfo startOnChannel)
		{
			// Nothing checks that only one kind is given. If several are set, Caption,
			// GroupSortOrder and GroupCaption each choose by their own precedence.
			immediately = startImmediately;
			this.gateKey = gateKey;
			this.timeEventCaption = timeEventCaption;
			this.timeEventTypeId = timeEventTypeId;
			channel = startOnChannel;
			this.endOfSession = endOfSession;
		}
		#endregion

		#region Internal properties
		/// <summary>
		/// Not a data member, so it is null after loading until it is set again. Until then a gate
		/// item shows an empty caption.
		/// </summary>
		CustomTestViewModel parent;
		internal CustomTestViewModel Parent
		{
			get { return parent; }
			set
			{
				if (parent != value)
				{
					parent = value;
					// A gate item's caption is looked up in the parent's GatesDataSource, so a new
					// parent can change it.
					PropertyChanged.Raise(this, "Caption");
				}
			}
		}
		#endregion

		#region Public properties

		/// <summary>
		/// True when the item is a Gate item
		/// </summary>
		public bool IsGate
		{
			get { return !string.IsNullOrEmpty(gateKey); }
		}

		/// <summary>
		/// True when the item is a Time Event item
		/// </summary>
		public bool IsTimeEvent
		{
			get { return !string.IsNullOrEmpty(timeEventCaption); }
		}

		/// <summary>
		/// True when the item is a Time Event Type item
		/// </summary>
		public bool IsTimeEventType
		{
			get { return !string.IsNullOrEmpty(timeEventTypeId); }
		}

		/// <summary>
		/// True when the item should start immediately
		/// </summary>
		public bool IsImmediately
		{
			get { return immediately; }
		}

		/// <summary>
		/// True when the item should start at the end of the session
		/// </summary>
		public bool IsEndOfSession
		{
			get { return endOfSession; }
		}

		/// <summary>
		/// The gate key of this item
		/// </summary>
		public string GateKey
		{
			get { return gateKey; }
		}

		/// <summary>
		/// The caption of the time event
		/// </summary>
		public string TimeEventCaption
		{
			get { return timeEventCaption; }
		}

		/// <summary>
		/// The type of the time event
		/// </summary>
		public string TimeEventTypeId
		{
			get { return timeEventTypeId; }
		}

		/// <summary>
		/// True when the item is an On/Off Channel
		/// </summary>
		public bool IsOnOffChannel
		{
			// When a channel is set, exactly one of IsOnOffChannel and IsValueBasedChannel is
			// true. Both are false without a channel. Time-since-power-up channels count as value
			// based.
			get { return Channel != null && (long)Channel.StandardChannel == StandardChannels.OnOffChannel; }
		}

		/// <summary>
		/// True when the item is an Value Based Channel
		/// </summary>
		public bool IsValueBasedChannel
		{
			get { return Channel != null && (long)Channel.StandardChannel != StandardChannels.OnOffChannel; }
		}
		/// <summary>
		/// The channel of this item
		/// </summary>
		public ChannelInfo Channel
		{
			get { return channel; }
		}

		/// <summary>
		/// Gets the caption.
		/// </summary>
		/// <value>
		/// The caption.
		/// </value>
		public string Caption
		{
			get
			{
				// Precedence is gate, time event caption, time event type, immediately, end of
				// session, then channel. A gate with no parent, or whose key is not found, yields
				// an empty caption rather than falling through.
				if (!string.IsNullOrEmpty(gateKey))
				{
					if(parent != null)
					{
						GateSettings item = parent.GatesDataSource.FirstOrDefault(
							c => c.Key == this.gateKey);
						if(item != null)
						{
							return item.Caption;
						}
					}
					return string.Empty;
				}

				if (!string.IsNullOrEmpty(timeEventCaption))
					return timeEventCaption;

				if (!string.IsNullOrEmpty(timeEventTypeId))
					return timeEventTypeId;

				if (immediately)
					return Resources.Immediately;
				
				if (endOfSession)
					return Resources.EndOfSession;

				if (channel != null)
					return channel.Caption;

				return string.Empty;
			}
		}

		/// <summary>
		/// Description of the Item. In this case its the same as <see cref="Caption"/>
		/// </summary>
		public string Description
		{
			get { return Caption; }
		}

		/// <summary>
		/// Searchable text of the Item for filtering
		/// </summary>
		public List<string> SearchTexts
		{
			get { return new List<string> { Caption }; }
		}

		/// <summary>
		/// Sort Order of the Group this item belongs to
		/// </summary>
		public int GroupSortOrder
		{
			get
			{
				// Time-since-power-up channels leave their own channel group and share -4 with
				// Immediately and End of session. The fixed groups sort as -4 start/end, -3 gate,
				// -2 time event type and -1 time event, all ahead of ordinary channels.
				if (channel != null && (long)channel.StandardChannel != StandardChannels.AbsoluteTimeSincePowerUp && (long)channel.StandardChannel != StandardChannels.CalculatedTimeSincePowerUp)
				{
					return channel.GroupSortOrder;
				}
				else if (immediately || endOfSession || Channel != null && ((long)channel.StandardChannel == StandardChannels.AbsoluteTimeSincePowerUp || (long)channel.StandardChannel == StandardChannels.CalculatedTimeSincePowerUp))
				{
					return -4;
				}
				else if (!string.IsNullOrEmpty(gateKey))
				{
					return -3;
				}
				else if (!string.IsNullOrEmpty(timeEventTypeId))
				{
					return -2;
				}
				else if (!string.IsNullOrEmpty(timeEventCaption))
				{
					return -1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Group Caption of the Caption which this item belongs to. 
		/// This is shown as heading of each group in the channel combo box.
		/// </summary>
		public string GroupCaption
		{
			get
			{
				// Uses the same split as GroupSortOrder, so the time-since-power-up channels
				// appear under the Start/End heading.
				if (channel != null && (long)channel.StandardChannel != StandardChannels.AbsoluteTimeSincePowerUp && (long)channel.StandardChannel != StandardChannels.CalculatedTimeSincePowerUp)
				{
					return channel.GroupCaption;
				}
				else if (immediately || endOfSession || ((Channel != null && ((long)channel.StandardChannel == StandardChannels.AbsoluteTimeSincePowerUp || (long)channel.StandardChannel == StandardChannels.CalculatedTimeSincePowerUp))))
				{
					return Resources.Start + "/" + Resources.End;
				}
				else if (!string.IsNullOrEmpty(gateKey))
				{
					return Properties.Resources.Gate;
				}
				else if (!string.IsNullOrEmpty(timeEventCaption))
				{
					return Resources.RibbonGroup_TimeEvents;
				}
				else if (!string.IsNullOrEmpty(timeEventTypeId))
				{
					return Resources.TimeEventType;
				}

				return string.Empty;
			}
		}

		/// <summary>
		///  Srting Order of thea Caption which this item's group belongs to. 
		/// </summary>
		public int MasterGroupSortOrder
		{
			get
			{
				if (channel != null && (long)channel.StandardChannel != StandardChannels.AbsoluteTimeSincePowerUp && (long)channel.StandardChannel != StandardChannels.CalculatedTimeSincePowerUp)
				{
					return channel.MasterGroupSortOrder;
				}

				// Gates, Immediately, End of session and time-since-power-up channels all reach -3
				// and share the At master group with the time event items.
				if (!string.IsNullOrEmpty(timeEventCaption))
				{
					return -1;
				}
				else if (!string.IsNullOrEmpty(timeEventTypeId))
				{
					return -2;
				}

				return -3;
			}
		}

		/// <summary>
		/// Master Group Caption of the Caption which this item's group belongs to. 
		/// This is shown as heading of each Master group in the channel combo box.
		/// </summary>
		public string MasterGroupCaption
		{
			get
			{
				if (channel != null && (long)channel.StandardChannel != StandardChannels.AbsoluteTimeSincePowerUp && (long)channel.StandardChannel != StandardChannels.CalculatedTimeSincePowerUp)
				{
					return channel.MasterGroupCaption;
				}
				return Resources.At;
			}
		}

		#endregion

		#region Events
		/// <summary>
		/// Event handler for INotifyPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Private functions
		/// <summary>
		/// Compares this item with another object
		/// </summary>
		/// <param name="obj">The object to compare</param>
		/// <returns>True if they are the same, false otherwise</returns>
		public override bool Equals(object obj)
		{
			CustomChannelItem other = obj as CustomChannelItem;
			if (other != null)
			{
				// Channels match when both are null, both are empty, or both are non-empty and
				// equal. Any other pairing, including null against empty, is unequal.
				if (gateKey == other.gateKey && immediately == other.immediately && endOfSession == other.endOfSession && timeEventCaption == other.timeEventCaption && timeEventTypeId == other.timeEventTypeId)
				{
					if (this.channel != null || other.channel != null)
					{
						if (this.channel != null && other.Channel != null && !this.channel.IsEmpty && !other.channel.IsEmpty)
						{
							return this.channel.Equals(other.channel);
						}
						else if (this.channel == null || other.Channel == null || !this.channel.IsEmpty || !other.channel.IsEmpty)
							return false;
					}
					return true;
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Re-evaluates the Caption Text which is shown to user for a condition.
		/// </summary>
		internal void RefreshCaption()
		{
			// Caption reads the parent's gates, which can change while Parent stays the same. This
			// lets bindings read it again.
			PropertyChanged.Raise(this, "Caption");
		}
		#endregion
	}
}
