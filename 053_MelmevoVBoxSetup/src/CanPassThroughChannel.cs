/*
 * Represents one CAN pass-through entry as bindable properties. The constructor splits a raw
 * identifier into its top-bit extended flag and the remaining 31-bit value, and stores two channel
 * selections and an in-use flag. Setters raise a change notification only when the value actually
 * changes. The channel setters keep the replaced selection in OldChannel0 or OldChannel1.
 * IsInUseEnabled is computed on each read from the in-use flag and a callback given at
 * construction, and CheckForInUseEnabled prompts bindings to read it again.
 */
using System;
using System.Runtime.CompilerServices;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
	public class CanPassThroughChannel : BasePropertyChanged
	{
		public CanPassThroughChannel(IStandardChannels standardChannels, uint identifier, bool isInUse, AvailableChannel channel0, AvailableChannel channel1, Func<CanBusType, bool> isInUseEnabled)
		{
			this.standardChannels = standardChannels;
			// Bit 31 marks an extended identifier: 0x80000123 gives IsExtended true and Identifier
			// 0x123, while 0x123 gives IsExtended false and Identifier 0x123.
			this.IsExtended = (identifier & 2147483648u) == 2147483648u;
			this.Identifier = identifier & 2147483647u;
			this.IsInUse = isInUse;
			this.Channel0 = channel0;
			this.Channel1 = channel1;
			// A null callback throws here, after the other properties have already been assigned.
			this.isInUseEnabled = (isInUseEnabled ?? throw new ArgumentNullException("isInUseEnabled"));
		}

		public AvailableChannel Channel0
		{
			get
			{
				return this.channel0;
			}
			set
			{
				// Assigning null, or the selection already held, leaves the field and OldChannel0
				// unchanged and raises no notification.
				AvailableChannel availableChannel = this.channel0;
				AvailableChannel availableChannel2;
				if (availableChannel != value)
				{
					availableChannel2 = value;
				}
				else
				{
					availableChannel2 = null;
				}
				if (availableChannel2 != null)
				{
					this.OldChannel0 = this.channel0;
					this.channel0 = value;
					base.RaisePropertyChanged("Channel0");
				}
			}
		}

		public AvailableChannel Channel1
		{
			get
			{
				return this.channel1;
			}
			set
			{
				AvailableChannel availableChannel = this.channel1;
				AvailableChannel availableChannel2;
				if (availableChannel != value)
				{
					availableChannel2 = value;
				}
				else
				{
					availableChannel2 = null;
				}
				if (availableChannel2 != null)
				{
					this.OldChannel1 = this.channel1;
					this.channel1 = value;
					base.RaisePropertyChanged("Channel1");
				}
			}
		}


		public uint Identifier
		{
			get
			{
				return this.identifier;
			}
			set
			{
				if (this.identifier != value)
				{
					this.identifier = value;
					base.RaisePropertyChanged("Identifier");
				}
			}
		}


		public bool IsExtended
		{
			get
			{
				return this.isExtended;
			}
			set
			{
				if (this.isExtended != value)
				{
					this.isExtended = value;
					base.RaisePropertyChanged("IsExtended");
				}
			}
		}


		public bool IsInUse
		{
			get
			{
				return this.isInUse;
			}
			set
			{
				if (this.isInUse != value)
				{
					this.isInUse = value;
					base.RaisePropertyChanged("IsInUse");
				}
			}
		}


		public bool IsInUseEnabled
		{
			get
			{
				return this.isInUse || this.isInUseEnabled.Invoke(CanBusType.Vci);
			}
		}


		public AvailableChannel OldChannel0 { get; private set; }


		public AvailableChannel OldChannel1 { get; private set; }


		/// <summary>
		/// Raises a notification so bound views re-read IsInUseEnabled, whose getter calls the
		/// callback again with CanBusType.Vci.
		/// </summary>
		internal void CheckForInUseEnabled()
		{
			this.isInUseEnabled.Invoke(CanBusType.Vci);
			base.RaisePropertyChanged("IsInUseEnabled");
		}

		private AvailableChannel channel0;

		private AvailableChannel channel1;

		private uint identifier;

		private bool isExtended;

		private bool isInUse;

		private Func<CanBusType, bool> isInUseEnabled;

		private IStandardChannels standardChannels;
	}
}
