using System.Runtime.Serialization;
using System.ComponentModel;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.CustomTest.Properties;

namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Serializable class for storing multiple channels in a collection of multiple channels, with the possibility of collections of multiple channels.
	/// </summary>
	[DataContract]
	public class CustomChannelSetting : INotifyPropertyChanged
	{
		/// <summary>
		/// These layout flags are not data members. The owning collection sets them when its rows
		/// or its start/end flags change.
		/// </summary>
		private bool onlyItemInCollection;
		private bool firstInCollection;
		private bool isStartCondition;
		private bool isEndCondition;
		#region DataMember
		[DataMember]
		CustomChannelItem selectedItem;

		/// <summary>
		/// Held in the channel's base unit. Value converts to and from the user unit.
		/// </summary>
		[DataMember]
		double value;
		
		/// <summary>
		/// The initialiser applies only to new instances. A loaded setting takes the saved value.
		/// </summary>
		[DataMember]
		private bool on = true;

		[DataMember]
		private ConditionType channelConditionType;
		#endregion

		#region Additional Code
		internal double ValueInBaseUnit
		{
			get { return value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [only item in collection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [only item in collection]; otherwise, <c>false</c>.
		/// </value>
		public bool OnlyItemInCollection
		{
			get
			{
				return this.onlyItemInCollection;
			}
			set
			{
				if (this.onlyItemInCollection == value) return;
				this.onlyItemInCollection = value;

				// save and clear the current selection, to force a full SelectedIndex update
				CustomChannelItem savedItem = this.selectedItem;
				this.selectedItem = null;
				this.PropertyChanged.Raise(this, "SelectedItem");
				// Raised while the selection is still null, so listeners see the new flag before
				// the saved item is restored.
				this.PropertyChanged.Raise(this, "OnlyItemInCollection");

				// restore selection and notify listeners
				this.selectedItem = savedItem;
				this.PropertyChanged.Raise(this, "SelectedItem");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [first in collection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [first in collection]; otherwise, <c>false</c>.
		/// </value>
		public bool FirstInCollection
		{
			get
			{
				return this.firstInCollection;
			}
			set
			{
				if (this.firstInCollection == value) return;

				this.firstInCollection = value;
				// Prefix reads this flag, so it is raised as well.
				this.PropertyChanged.Raise(this, "FirstInCollection");
				this.PropertyChanged.Raise(this, "Prefix");
				this.PropertyChanged.Raise(this, "SelectedItem");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is start condition].
		/// </summary>
		/// <value>
		///   <c>true</c> if [is start condition]; otherwise, <c>false</c>.
		/// </value>
		public bool IsStartCondition
		{
			get
			{
				return this.isStartCondition;
			}
			set
			{
				if (this.isStartCondition == value) return;
				this.isStartCondition = value;
				this.PropertyChanged.Raise(this, "Prefix");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is end condition].
		/// </summary>
		/// <value>
		///   <c>true</c> if [is end condition]; otherwise, <c>false</c>.
		/// </value>
		public bool IsEndCondition
		{
			get
			{
				return this.isEndCondition;
			}
			set
			{
				if (this.isEndCondition == value) return;
				this.isEndCondition = value;
				this.PropertyChanged.Raise(this, "Prefix");
			}
		}
		/// <summary>
		/// Gets the prefix.
		/// </summary>
		/// <value>
		/// The prefix.
		/// </value>
		public string Prefix
		{
			get
			{
				// Only the first row reads Start when or End when, with start winning if both
				// flags are set. Later rows read And, so rows in one collection are joined with
				// AND.
				if (this.FirstInCollection)
				{
					if (this.IsStartCondition)
					{
						return Resources.StartWhen;
					}
					else if (this.IsEndCondition)
					{
						return Resources.EndWhen;
					}
					else
					{
						return string.Empty;
					}
				}
			
				return Resources.And;
			}
		}
		/// <summary>
		/// Indicates whether the channel condition is on (true) or off (false)
		/// </summary>
		public bool On
		{
			get { return this.on; }
			set
			{
				if (this.on == value) return;
				this.on = value;
				PropertyChanged.Raise(this, "On");
				PropertyChanged.Raise(this, "Off");
			}
		}

		/// <summary>
		/// Indicates whether the channel condition is off (true) or on (false)
		/// </summary>
		public bool Off
		{
			get { return !this.on; }
			set
			{
				// Off writes the inverse into the same field, so On and Off never disagree, and
				// both change events fire.
				if (this.on == !value) return;
				this.on = !value;
				PropertyChanged.Raise(this, "Off");
				PropertyChanged.Raise(this, "On");
			}
		}

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		/// <value>
		/// The selected item.
		/// </value>
		public CustomChannelItem SelectedItem
		{
			get { return this.selectedItem; }

			set
			{
				// A null value is ignored, so the selection cannot be cleared through this setter.
				if (value != null)
				{
					// This is true whenever a previous selection existed, even if the same item is
					// chosen again. Only the first assignment keeps the loaded On and Value.
					bool changed = this.selectedItem != null;

					this.selectedItem = value;
					PropertyChanged.Raise(this, "SelectedItem");

					// defaults are set when user changes selection (won't be when the item is assigned from load settings)
					if (changed)
					{
						if (this.selectedItem.IsOnOffChannel)
						{
							On = true; // if an on/off channel set state to on
						}
						else if (this.selectedItem.IsValueBasedChannel)
						{
							Value = 0; // if a value based channel set value to zero
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether [value is applicable for condition].
		/// </summary>
		/// <value>
		///   <c>true</c> if [value is applicable for condition]; otherwise, <c>false</c>.
		/// </value>
		public bool IsValueApplicableForCondition
		{
			// Increasing and Decreasing take no threshold, so Value does not apply to them.
			get { return ChannelConditionType != ConditionType.Decreasing && ChannelConditionType != ConditionType.Increasing; }
		}

		/// <summary>
		/// Sensor value
		/// </summary>
		public double Value
		{
			get
			{
				if (SelectedItem != null)
				{
					// Changing SelectedItem does not convert the stored number. It is then shown
					// in the new channel's user unit.
					return CommonFunctions.Instance.ConvertToUserUnit(value, SelectedItem.Channel, false);
				}
				return value;
			}

			set
			{
				if (this.Value != value)
				{
					if (SelectedItem != null)
					{
						this.value = CommonFunctions.Instance.ConvertToBaseUnit(value, SelectedItem.Channel);
					}
					else
					{
						this.value = value;
					}
					PropertyChanged.Raise(this, "Value");
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the channel condition.
		/// </summary>
		/// <value>
		/// The type of the channel condition.
		/// </value>
		public ConditionType ChannelConditionType
		{
			get { return channelConditionType; }
			set
			{
				if (channelConditionType != value)
				{
					channelConditionType = value;
					PropertyChanged.Raise(this, "ChannelConditionType");
					PropertyChanged.Raise(this, "IsValueApplicableForCondition");
				}
			}
		}
		#endregion

		#region IEquatable

		/// <summary>
		/// Compares this setting with another object
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if they are the same, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			CustomChannelSetting other = obj as CustomChannelSetting;
			if (other == null) return false;

			if (this.SelectedItem == null && other.SelectedItem != null)
			{
				return false;
			}

			if (this.SelectedItem == null && other.SelectedItem == null)
			{
				return true;
			}

			if (this.SelectedItem.Equals(other.SelectedItem))
			{
				// An on/off item compares only On. A value-based item compares the base-unit value
				// and the condition type. Other items compare by SelectedItem alone. Using base
				// units keeps the display unit out of equality.
				if (this.SelectedItem.IsOnOffChannel)
				{
					return this.On == other.On;
				}
				else if (this.SelectedItem.IsValueBasedChannel)
				{
					return this.ValueInBaseUnit == other.ValueInBaseUnit && this.ChannelConditionType == other.ChannelConditionType;
				}
				return true;
			}

			return false;
		}
		#endregion
			
		#region Event
		/// <summary>
		/// Event handler for INotifyPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
