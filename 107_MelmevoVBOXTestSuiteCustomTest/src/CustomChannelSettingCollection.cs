using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.CustomTest.Properties;

namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Serializable class for storing multiple channels in a collection of multiple channels, with a possibiliy of a second collection of multiple channels.
	/// </summary>
	[DataContract]
	public class CustomChannelSettingCollection : INotifyPropertyChanged
	{
		#region DataMember

		[DataMember]
		ObservableCollection<CustomChannelSetting> items;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomChannelSettingCollection"/> class.
		/// </summary>
		public CustomChannelSettingCollection()
		{
			// Initialise must run before the first Add so the add passes through
			// items_CollectionChanged. That handler subscribes to the row and sets its layout
			// flags.
			items = new ObservableCollection<CustomChannelSetting>();
			this.Initialise();

			CustomChannelSetting aItem = new CustomChannelSetting();
			items.Add(aItem);
		}
		#endregion

		/// <summary>
		/// Called when [data contract deserialized].
		/// </summary>
		/// <param name="context">The context.</param>
		[OnDeserialized]
		void OnDataContractDeserialized(StreamingContext context)
		{
			// DataContractSerializer does not run the constructor, so handlers are attached here.
			// The start/end flags and the rows' layout flags are not saved. They stay false until
			// a row change or a start/end setter updates them.
			Initialise();
		}

		/// <summary>
		/// Initialises this instance.
		/// </summary>
		private void Initialise()
		{
			foreach (var item in this.items)
			{
				item.PropertyChanged += this.nItem_PropertyChanged;
			}
			this.items.CollectionChanged += this.items_CollectionChanged;
		}

		/// <summary>
		/// Gets a value indicating whether this instance has gate or time event or immediately.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has gate or time event or immediately; otherwise, <c>false</c>.
		/// </value>
		public bool HasGateOrTimeEventOrImmediately
		{
			get
			{
				return this.items.Any(c => c.SelectedItem != null && (c.SelectedItem.IsImmediately || !string.IsNullOrEmpty(c.SelectedItem.GateKey) || c.SelectedItem.IsTimeEvent || c.SelectedItem.IsTimeEventType));
			}
		}

		public bool HasGateOrTimeEventOrEndOfSessionOrTimeSinceTestStart
		{
			get
			{
				// Only the calculated time-since-power-up channel counts here, not the absolute
				// one. Rows without a selection are ignored.
				return this.items.Any(c => c.SelectedItem != null && (c.SelectedItem.IsEndOfSession || !string.IsNullOrEmpty(c.SelectedItem.GateKey) || c.SelectedItem.IsTimeEvent || c.SelectedItem.IsTimeEventType ||
					 (c.SelectedItem.Channel != null && (long)c.SelectedItem.Channel.StandardChannel == StandardChannels.CalculatedTimeSincePowerUp)));
			}
		}

		/// <summary>
		/// Handles the CollectionChanged event of the items control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		void items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
					((CustomChannelSetting)item).PropertyChanged += nItem_PropertyChanged;
			}

			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
					((CustomChannelSetting)item).PropertyChanged -= nItem_PropertyChanged;
			}

			// Every row is recomputed because any add or remove can change which row is first and
			// whether a row stands alone.
			for (int i = 0; i < this.items.Count; i++)
			{
				this.items[i].OnlyItemInCollection = this.items.Count == 1;
				this.items[i].FirstInCollection = i == 0;
				this.items[i].IsStartCondition = this.startCollection;
				this.items[i].IsEndCondition = this.endCollection;
			}

			PropertyChanged.Raise(this, "Items");
			PropertyChanged.Raise(this, "AllowAddNew");

			// Raised with null arguments once the last row is removed.
			if (this.items.Count == 0 && this.ItemsEmpty != null)
			{
				this.ItemsEmpty(this, null);
			}
		}

		internal event EventHandler ItemsEmpty;

		/// <summary>
		/// Gets a value indicating whether [allow add new].
		/// </summary>
		/// <value>
		///   <c>true</c> if [allow add new]; otherwise, <c>false</c>.
		/// </value>
		public bool AllowAddNew
		{
			get
			{
				// A single row blocks adding while it has no selection or selects Immediately or
				// End of session. Zero rows or several rows always allow adding.
				return this.items != null && (this.items.Count != 1 || (
					this.items[0].SelectedItem != null &&
					!this.items[0].SelectedItem.IsImmediately &&
					!this.items[0].SelectedItem.IsEndOfSession));
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the nItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		void nItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The On and Off setters raise both names, so watching Off covers either. Value
			// changes are not forwarded.
			if (e.PropertyName == "SelectedItem" || e.PropertyName == "Off" || e.PropertyName == "ChannelConditionType")
			{
				PropertyChanged.Raise(this, "Items");
				PropertyChanged.Raise(this, "AllowAddNew");
			}	
		}

		private bool startCollection;

		/// <summary>
		/// Gets or sets a value indicating whether [start collection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [start collection]; otherwise, <c>false</c>.
		/// </value>
		public bool StartCollection
		{
			get
			{
				return startCollection;
			}
			set
			{
				// Updates the rows' flags directly and raises no change event of its own. The
				// rows' IsEndCondition is left unchanged.
				if (this.startCollection == value) return;
				this.startCollection = value;
				
				if (this.items != null)
				{
					for (int i = 0; i < this.items.Count; i++)
					{
						this.items[i].OnlyItemInCollection = this.items.Count == 1;
						this.items[i].FirstInCollection = i == 0;
						this.items[i].IsStartCondition = value;
					}
				}
			}
		}

		private bool endCollection;

		/// <summary>
		/// Gets or sets a value indicating whether [end collection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [end collection]; otherwise, <c>false</c>.
		/// </value>
		public bool EndCollection
		{
			get
			{
				return endCollection;
			}
			set
			{
				if (this.endCollection == value) return;
				this.endCollection = value;

				if (this.items != null)
				{
					for (int i = 0; i < this.items.Count; i++)
					{
						this.items[i].OnlyItemInCollection = this.items.Count == 1;
						this.items[i].FirstInCollection = i == 0;
						this.items[i].IsEndCondition = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>
		/// The items.
		/// </value>
		public ObservableCollection<CustomChannelSetting> Items
		{
			get { return this.items; }
		}

		private bool lastInCollection;

		/// <summary>
		/// Gets or sets a value indicating whether [last in collection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [last in collection]; otherwise, <c>false</c>.
		/// </value>
		public bool LastInCollection
		{
			get { return this.lastInCollection; }
			set
			{
				// Only the last collection has an empty Suffix. With three collections A, B and C,
				// the text reads A OR B OR C.
				if (this.lastInCollection == value) return;
				this.lastInCollection = value;
				PropertyChanged.Raise(this, "Suffix");
			}
		}

		/// <summary>
		/// Gets the suffix.
		/// </summary>
		/// <value>
		/// The suffix.
		/// </value>
		public string Suffix
		{
			get
			{
				// this arrangement gives OR ... OR ... OR, but OR ... OR AND ...
				if (!this.lastInCollection)
				{
					return Resources.OR;
				}
				return string.Empty;
			}
		}

		#region Equals
		/// <summary>
		/// Compares this collection with another object
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if both are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is CustomChannelSettingCollection)
			{
				var other = obj as CustomChannelSettingCollection;
				if (this.Items == null && other.Items == null)
				{
					return true;
				}
				if (this.Items == null || other.Items == null)
				{
					return false;
				}

				// Order matters: the same rows in a different order are unequal.
				if (this.Items.Count != other.Items.Count)
				{
					return false;
				}

				for (int i = 0; i < this.Items.Count; i++)
				{
					if (!this.Items[i].Equals(other.Items[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		#endregion

		#region Events
		/// <summary>
		/// Event handler for INotifyPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
