using Melmevo.DataSource;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Class representing a VCI channel for the CAN module.
	/// </summary>
	public partial class VciChannel : CanModuleChannel, ICanSignal
    {
        #region Data Members
		/// <summary>
		/// Index of the first word holding the identifier
		/// </summary>
		private const int IdentifierIndex = 0;

		/// <summary>
		/// Index of the word holding the start bit (low byte) and the length (high byte)
		/// </summary>
		private const int StartBitIndex = 2;

		/// <summary>
		/// Index of the word holding the length (high byte)
		/// </summary>
		private const int DataLengthIndex = 2;

		/// <summary>
		/// Index of the word holding the data flags
		/// </summary>
		private const int DataIndex = 3;

		/// <summary>
		/// Bit offset of the length within its word
		/// </summary>
		private const int DataLengthOffset = 8;

		/// <summary>
		/// Flag for the float data format
		/// </summary>
		private const int FloatingMask = 0x40;

		/// <summary>
		/// Flag for the signed data format
		/// </summary>
		private const int SignedMask = 0x08;

		/// <summary>
		/// Flag for the double data format
		/// </summary>
		private const int DoubleMask = 0x20;

		/// <summary>
		/// Flag for the integer data format
		/// </summary>
		private const int IntegerMask = 0x10;

		/// <summary>
		/// Flag for the Intel byte order
		/// </summary>
		private const int IntelMask = 0x80;

		/// <summary>
		/// Flag for an encrypted channel
		/// </summary>
		private const int EncryptedMask = 0x01;

		/// <summary>
		/// Flag for an extended identifier
		/// </summary>
		private const int ExtendedMask = 0x8000;

		/// <summary>
		/// The maximum calibration value
		/// </summary>
		private double? maximum;
		
		/// <summary>
		/// The minimum calibration value
		/// </summary>
		private double? minimum;

		/// <summary>
		/// Flag for if supports data length code. Needed for when it's connected as a sim.
		/// </summary>
		private bool supportsDataLengthCode;

		/// <summary>
		/// Flag for if supports min and max
		/// </summary>
		private bool supportsMinMax = true;
		#endregion

		#region Constructor
		/// <summary>
		/// Initialises a new instance of the <see cref="VciChannel" /> class.
		/// </summary>
		/// <param name="channelIndex">The channelIndex to use for this channel</param>
		/// <param name="isLoggingEnabled">The callback function that tells what the logging state is for each channel of the module</param>
		public VciChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled)
			: base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, null)
		{
		}
        #endregion

        #region Properties
		/// <summary>
		/// Gets or sets the data format for this channel
		/// </summary>
		public DataFormat DataFormat
		{
			// Flags are tested in a fixed order, so if several format bits are set the first match
			// wins: Float, then Signed, then Double, then Integer. No format bit at all reads back
			// as Unsigned.
			get
			{
				var dataFormat = DataFormat.Unsigned;
				if ((ExtraInformation[DataIndex] & FloatingMask) == FloatingMask)
				{
					dataFormat = DataFormat.Float;
				}
				else if ((ExtraInformation[DataIndex] & SignedMask) == SignedMask)
				{
					dataFormat = DataFormat.Signed;
				}
				else if ((ExtraInformation[DataIndex] & DoubleMask) == DoubleMask)
				{
					dataFormat = DataFormat.Double;
				}
				else if ((ExtraInformation[DataIndex] & IntegerMask) == IntegerMask)
				{
					dataFormat = DataFormat.Integer;
				}

				return dataFormat;
			}

			// All four format bits are cleared first so only one can be set at a time. The Length
			// and DataLengthCode setters read DataFormat, so the order of the writes inside each
			// case changes what they store.
			set
			{
				// Clear existing values first.
				ExtraInformation[DataIndex] &= ~(FloatingMask | SignedMask | DoubleMask | IntegerMask);
				switch (value)
				{
					case DataFormat.Signed:
						ExtraInformation[DataIndex] |= SignedMask;
						break;
					case DataFormat.Float:
						ExtraInformation[DataIndex] |= FloatingMask;
						break;
					case DataFormat.Double:
						// Length is written while no format bit is set, so its setter stores 64 as
						// given rather than forcing a value.
						Length = 64;
						if (IsInternal)
						{
							DataLengthCode = 8;
						}

						ExtraInformation[DataIndex] |= DoubleMask;
						break;
					case DataFormat.Integer:
						// The Integer bit is set before Length, so the Length setter forces 32
						// whatever value it is passed.
						ExtraInformation[DataIndex] |= IntegerMask;
						Length = 32;
						if (IsInternal && DataLengthCode < 4)
						{
							DataLengthCode = 4;
						}

						break;
				}

				RaisePropertyChanged("DataFormat");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets the start bit for this channel
		/// </summary>
		public byte StartBit
		{
			get
			{
				return GetStartBit();
			}

			set
			{
				SetStartBit(value);
			}
		}

		/// <summary>
		/// Gets or sets the identifier for this channel
		/// </summary>
		public int Identifier
		{
			get
			{
				// The identifier spans two words: word 1 is the high half and word 0 the low half.
				// The low word is masked with 0xFFFF so that sign extension of the short cannot
				// set the upper bits. For example, 0x18FF1234 is stored as word0 0x1234 and word1
				// 0x18FF.
				return (ExtraInformation[IdentifierIndex + 1] << 16) | ((ExtraInformation[IdentifierIndex + 0]) & 0xFFFF);
			}

			set
			{
				// The casts keep only the low 16 bits of each half, so the full 32-bit value
				// round-trips.
				ExtraInformation[IdentifierIndex + 0] = (short)value;
				ExtraInformation[IdentifierIndex + 1] = (short)(value >> 16);
				RaisePropertyChanged("Identifier");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets the length in bits for this channel
		/// </summary>
		public byte Length
		{
			get
			{
				// Length is the high byte of word 2, and the start bit is the low byte. For
				// example, word 0x1007 gives length 16 and raw start bit 7.
				var length = (byte)(ExtraInformation[DataLengthIndex] >> DataLengthOffset);
				switch (DataFormat)
				{
					case DataFormat.Integer:
						length = 32;
						break;
					case DataFormat.Double:
						length = 64;
						break;
					default:
						// A stored length of 0 is reported as 1, so a channel is never zero bits
						// long.
						length = length == 0 ? (byte)1 : length;
						break;
				}

				return length;
			}

			set
			{
				short canExtraInformation;
				// Integer and Double lengths are fixed at 32 and 64, so any value passed in is
				// overridden. A value of 0 becomes 1.
				switch (DataFormat)
				{
					case DataFormat.Integer:
						value = 32;
						break;
					case DataFormat.Double:
						value = 64;
						break;
					default:
						value = value == 0 ? (byte)1 : value;
						break;
				}

				canExtraInformation = ExtraInformation[DataLengthIndex];
				// Only the high byte is replaced, so the start bit in the low byte is kept.
				canExtraInformation &= 0x00FF;
				canExtraInformation |= (short)(value << DataLengthOffset);

				ExtraInformation[DataLengthIndex] = canExtraInformation;
				RaisePropertyChanged("Length");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets the byte order for this channel
		/// </summary>
		public ByteOrder ByteOrder
		{
			get
			{
				return (ExtraInformation[DataIndex] & IntelMask) == IntelMask ? ByteOrder.Intel : ByteOrder.Motorola;
			}

			set
			{
				// The raw start-bit encoding differs between Motorola and Intel. The logical start
				// bit is read under the old order and written back under the new one, so the
				// user-visible value survives the change.
				var startBit = StartBit;

				if (value == ByteOrder.Intel)
				{
					ExtraInformation[DataIndex] |= IntelMask;
				}
				else
				{
					ExtraInformation[DataIndex] &= ~IntelMask;
				}
				
				RaisePropertyChanged("ByteOrder");
				RaisePropertyChanged("IsExtraInformationModified");
				SetStartBit(startBit);
			}
		}

		/// <summary>
		/// Gets or sets the data length code for this channel
		/// </summary>
		public byte DataLengthCode
		{
			get
			{
				byte dataLength = 0;
				// The DLC is read from bits 8 to 11 of the data word. The 0x08 part of the mask is
				// shifted out, so the result is 0 to 15.
				const int canMask_Dlc = 0xF08;
				const int canOffset_Dlc = 8;

				dataLength = (byte)((int)(ExtraInformation[DataIndex] & canMask_Dlc) >> canOffset_Dlc);

				// CAN 2.0+ when DLC > 8 then DLC = 0 i.e. 0 means 8 bytes.
				if (dataLength > 8)
				{
					dataLength = 0;
				}

				// This getter has side effects. When SupportsDataLengthCode is set, a zero or
				// out-of-range code is written back as the default, and Length is clamped to fit.
				// Reading the property can therefore change the settings words.
				if (dataLength == 0)
				{
					// The default is 4 bytes for Integer and 8 bytes for any other format.
					dataLength = DataFormat == DataFormat.Integer ? (byte)4 : (byte)8; // 8 bytes is the default, CAN 2.0B
					if (SupportsDataLengthCode)
					{
						ExtraInformation[DataIndex] &= unchecked((short)(0x00FF | ExtendedMask));
						ExtraInformation[DataIndex] |= (short)(dataLength << canOffset_Dlc);
					}

					// Length must fit in the frame. For example, a 4-byte DLC limits Length to 32
					// bits.
					if (Length > dataLength * 8)
					{
						Length = (byte)(dataLength * 8);
					}
				}

				return dataLength;
			}

			set
			{
				// Formats impose minimums: Integer needs at least 4 bytes and Double needs 8. A
				// value of 0 is taken as 8 bytes.
				if (DataFormat == DataFormat.Integer && value < 4)
				{
					value = 4;
				}
				else if (DataFormat == DataFormat.Double && value < 8)
				{
					value = 8;
				}
				else if (value == 0)
				{
					value = 8;
				}

				// The getter call here may itself write a default DLC back before the comparison
				// is made.
				if (DataLengthCode != value)
				{
					const int canOffset_Dlc = 8;

					// Clearing the high byte also clears the extended-ID bit (0x8000). It is saved
					// here and restored afterwards.
					var isExtended = IsExtended;
					ExtraInformation[DataIndex] &= 0x00FF;
					// Without DLC support the code field is left cleared, and no change
					// notification is raised.
					if (SupportsDataLengthCode)
					{
						ExtraInformation[DataIndex] |= (short)(value << canOffset_Dlc);
						RaisePropertyChanged("DataLengthCode");
						RaisePropertyChanged("IsExtraInformationModified");
						// DataLengthCode is read back after the write, so the clamp uses the
						// stored value. For example, a DLC of 2 clamps Length to 16 bits.
						if (Length > DataLengthCode * 8)
						{
							Length = (byte)(DataLengthCode * 8);
						}
					}

					// This restore only takes effect when SupportsDataLengthCode is true, because
					// the IsExtended setter ignores writes otherwise.
					IsExtended = isExtended;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether supports data length code. For when it's connected as a sim.
		/// </summary>
		public bool SupportsDataLengthCode
		{
			get
			{
				// Internal channels always support the DLC, whatever SetSupportsDataLengthCode was
				// given.
				return supportsDataLengthCode || IsInternal;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this channel is encrypted
		/// </summary>
		public bool IsEncrypted
		{
			get
			{
				return (ExtraInformation[DataIndex] & EncryptedMask) == EncryptedMask;
			}

			set
			{
				if (value)
				{
					ExtraInformation[DataIndex] |= EncryptedMask;
				}
				else
				{
					ExtraInformation[DataIndex] &= ~EncryptedMask;
				}
				
				RaisePropertyChanged("IsEncrypted");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this channel has an extended ID
		/// </summary>
		public bool IsExtended
		{
			get
			{
				return (ExtraInformation[DataIndex] & ExtendedMask) == ExtendedMask;
			}

			set
			{
				// The extended flag can only change on channels that support the DLC. Otherwise
				// the write is silently ignored.
				if (SupportsDataLengthCode)
				{
					if (value)
					{
						// ExtendedMask is bit 15, the sign bit of a short, so unchecked casts are
						// needed to apply it to the short word.
						ExtraInformation[DataIndex] |= unchecked((short)ExtendedMask);
					}
					else
					{
						ExtraInformation[DataIndex] &= unchecked((short)~ExtendedMask);
					}
					
					RaisePropertyChanged("IsExtended");
					RaisePropertyChanged("IsExtraInformationModified");
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum value for this channel
		/// </summary>
		public double? Maximum
		{
			get
			{
				// While min/max is unsupported, the stored values are hidden and any value set is
				// discarded.
				if (!SupportsMinMax)
				{
					return null;
				}

				return this.maximum;
			}

			set
			{
				this.maximum = SupportsMinMax ? value : null;
				RaisePropertyChanged("Maximum");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets the minimum value for this channel
		/// </summary>
		public double? Minimum
		{
			get
			{
				if (!SupportsMinMax)
				{
					return null;
				}

				return this.minimum;
			}

			set
			{
				this.minimum = SupportsMinMax ? value : null;
				RaisePropertyChanged("Minimum");
				RaisePropertyChanged("IsExtraInformationModified");
			}
		}

		/// <summary>
		/// Gets or sets the Multiplexor
		/// </summary>
		public float? Multiplexor
		{
			get
			{
				// VCI channels never multiplex, so these always report no multiplexor and ignore
				// writes.
				return null;
			}

			set
			{
				// Doesn't need raising, only used so the can file writer knows if to write the information.
			}
		}

		/// <summary>
		/// Gets or sets the Multiplexor Type
		/// </summary>
		public MultiplexorType MultiplexorType
		{
			get
			{
				return MultiplexorType.None;
			}

			set
			{
				// Doesn't need raising, only used so the can file writer knows if to write the information.
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this VCI channel supports min and max
		/// </summary>
		public bool SupportsMinMax
		{
			get
			{
				return supportsMinMax;
			}

			set
			{
				// Turning support off clears both limits through their setters, which also raises
				// change notifications.
				supportsMinMax = value;
				if (!value)
				{
					Maximum = null;
					Minimum = null;
				}
				else
				{
					RaisePropertyChanged("Maximum");
					RaisePropertyChanged("Minimum");
				}
			}
		}
        #endregion

        #region Interface Implementations
		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="other">The object to compare with the current object.</param>
		/// <returns>True if the objects are the same, false otherwise</returns>
		public bool Equals(VciChannel other)
		{
			// The comparison goes through the computed properties. The DataLengthCode getter may
			// write defaults back into either channel while comparing.
			return base.Equals(other) &&
				   DataFormat == other.DataFormat &&
				   Identifier == other.Identifier &&
				   Length == other.Length &&
				   ByteOrder == other.ByteOrder &&
				   DataLengthCode == other.DataLengthCode &&
				   IsEncrypted == other.IsEncrypted &&
				   IsExtended == other.IsExtended &&
				   Maximum == other.Maximum &&
				   Minimum == other.Minimum &&
				   Multiplexor == other.Multiplexor &&
				   MultiplexorType == other.MultiplexorType;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>True if the objects are the same, false otherwise</returns>
		public override bool Equals(object obj)
		{
			var vciChannel = obj as VciChannel;
			return vciChannel != null &&
				   this.Equals(vciChannel);
		}

		/// <summary>
		/// Indicates whether the properties of two <see cref="VciChannel"/> objects are equal.
		/// </summary>
		/// <param name="channel1">The first <see cref="VciChannel"/> object.</param>
		/// <param name="channel2">The second <see cref="VciChannel"/> object.</param>
		/// <returns>True if the objects are equal, false otherwise</returns>
		public static bool operator ==(VciChannel channel1, VciChannel channel2)
		{
			if (ReferenceEquals(channel1, channel2))
			{
				return true;
			}

			if (ReferenceEquals(channel1, null) || ReferenceEquals(channel2, null))
			{
				return false;
			}

			return channel1.Equals(channel2);
		}

		/// <summary>
		/// Indicates whether the properties of two <see cref="VciChannel"/> objects are not equal.
		/// </summary>
		/// <param name="channel1">The first <see cref="VciChannel"/> object.</param>
		/// <param name="channel2">The second <see cref="VciChannel"/> object.</param>
		/// <returns>True if the objects are not equal, false otherwise</returns>
		public static bool operator !=(VciChannel channel1, VciChannel channel2)
		{
			return !(channel1 == channel2);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. Used when adding an object to a Dictionary.
		/// </summary>
		/// <returns>Returns the hash code for the object</returns>
		public override int GetHashCode()
		{
			// The hash uses the same properties as Equals, so equal channels produce equal hashes.
			return base.GetHashCode() ^
					DataFormat.GetHashCode() ^
					Identifier.GetHashCode() ^
					Length.GetHashCode() ^
					ByteOrder.GetHashCode() ^
					DataLengthCode.GetHashCode() ^
					IsEncrypted.GetHashCode() ^
					IsExtended.GetHashCode() ^
					Maximum.GetHashCode() ^
					Minimum.GetHashCode() ^
					Multiplexor.GetHashCode() ^
					MultiplexorType.GetHashCode();
		}

		/// <summary>
		/// Creates a deep copy of the the VciChannel
		/// </summary>
		/// <returns>The cloned object</returns>
		public override object Clone()
		{
			// Only the index and logging callback go to the constructor. CloneData copies the rest
			// of the state.
			var clone = new VciChannel(ChannelIndex, this.isLoggingEnabled);
			CanModuleChannel.CloneData(this, clone);
			return clone;
		}

		/// <summary>
		/// Sets the extra information for this instance
		/// </summary>
		/// <param name="data">The extra information for this channel</param>
		public override void SetExtraInformation(short[] data)
		{
			// Raw words are copied from index 0. A data array longer than ExtraInformation throws,
			// while a shorter one leaves the remaining words unchanged.
			for (var i = 0; i < data.Length; i++)
			{
				ExtraInformation[i] = data[i];
			}

			if (System.Windows.Application.Current != null)
			{
				// Notifications are marshalled to the UI dispatcher because bound views must be
				// updated on that thread, and this method may be called from another thread.
				System.Windows.Application.Current.Dispatcher.Invoke(
                  new System.Action(() => { this.RaisePropertyChangedForSetExtraInformation(); }));
			}
			else
			{
				// for Unit Tests to work without WPF.
				this.RaisePropertyChangedForSetExtraInformation();
			}
		}

		/// <summary>
		/// Sets this <see cref="VciChannel"/> properties to match the settings in the provided <see cref="CanFullSignal"/>.
		/// </summary>
		/// <param name="signal">The <see cref="CanFullSignal"/> containing the signal settings to apply.</param>
		public void ApplyCanSignalSettings(CanFullSignal signal)
        {
            Identifier = signal.Identifier;
            // Length is set before DataFormat, so an Integer or Double format then overrides it to
            // 32 or 64.
            Length = signal.Length;
            StartBit = signal.StartBit;
            // ByteOrder is set after StartBit. Its setter keeps the logical start bit, so the
            // value copied from the signal survives the change.
            ByteOrder = signal.ByteOrder;
            DataFormat = signal.DataFormat;
            DataLengthCode = signal.DataLengthCode;
            IsEncrypted = signal.IsEncrypted;
        }

		/// <summary>
		/// Copy method to copy from another object that inherits ICanSignal
		/// </summary>
		/// <param name="source">The object to copy from</param>
		public void Copy(ICanSignal source)
        {
            Identifier = source.Identifier;
            StartBit = source.StartBit;
            Length = source.Length;
            // DataLengthCode is set while the previous format is still active. The format set
            // below then raises the minimum Length and DLC where needed.
            DataLengthCode = source.DataLengthCode;
            // IsExtended is ignored on channels without DLC support.
            IsExtended = source.IsExtended;
            DataFormat = source.DataFormat;
            Name = source.Name;
            Units = source.Units;
            Scale = source.Scale;
            Offset = source.Offset;
            // ByteOrder comes after StartBit and keeps the logical start bit, so the copied bit is
            // preserved.
            ByteOrder = source.ByteOrder;
            IsEncrypted = source.IsEncrypted;

            // Only CanSignal has min, max and scaled units.
            if (source is CanSignal canSignalSource)
            {
                Minimum = canSignalSource.Minimum;
                Maximum = canSignalSource.Maximum;
                // A new list is made so that later changes to the source list do not affect this
                // channel.
                AvailableScaledUnits = canSignalSource.AvailableScaledUnits == null ? null : new System.Collections.Generic.List<Tuple<ObdUnitTypes, double, double>>(canSignalSource.AvailableScaledUnits);
            }
            else
            {
                AvailableScaledUnits = null;
            }
        }

		/// <summary>
		/// A method that sets the supports data length code.
		/// </summary>
		/// <param name="value">The value.</param>
		public void SetSupportsDataLengthCode(bool value)
        {
            supportsDataLengthCode = value;
        }
        #endregion
        #region Methods
		/// <summary>
		/// Gets the start bit.
		/// </summary>
		/// <returns>Start bit value</returns>
		/// <exception cref="System.ArgumentException">Thrown if byte order is not Motorola or Intel</exception>
		[SuppressMessage("Microsoft.DesignRules", "SJ002:EnumerationSwitchStatementsMustBeComplete", Justification = "Other options not relivent for CAN channels")]
		private byte GetStartBit()
		{
			// Only the low byte of word 2 holds the start bit.
			byte startBit = (byte)ExtraInformation[StartBitIndex];
			switch (ByteOrder)
			{
				case ByteOrder.Motorola:
					// The Motorola raw value is remapped with raw + 56 − (raw / 8) × 16. For
					// example, raw 7 gives 63, raw 0 gives 56, and raw 15 gives 55.
					var byteNum = (byte)(56 - (startBit / 8 * 16));
					startBit += byteNum;
					return startBit;

				case ByteOrder.Intel:
					return startBit;

				default:
					throw new ArgumentException("GetStartBit() - unrecognised ByteOrder ");
			}
		}

		/// <summary>
		/// This method will Raise Property Changed for all properties that need it for the SetExtraInformation method.
		/// Will also be called in the SetExtraInformation method if Application.Current is null (for unit test cases).
		/// </summary>
		private void RaisePropertyChangedForSetExtraInformation()
		{
			RaisePropertyChanged("Identifier");
			RaisePropertyChanged("Length");
			RaisePropertyChanged("ByteOrder");
			RaisePropertyChanged("StartBit");
			RaisePropertyChanged("DataFormat");
			RaisePropertyChanged("DataLengthCode");
			RaisePropertyChanged("IsEncrypted");
			RaisePropertyChanged("IsExtended");
			RaisePropertyChanged("IsExtraInformationModified");
		}

		/// <summary>
		/// Sets the start bit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <exception cref="System.ArgumentException">Thrown if byte order is not Motorola or Intel</exception>
		[SuppressMessage("Microsoft.DesignRules", "SJ002:EnumerationSwitchStatementsMustBeComplete", Justification = "Other options not relivent for CAN channels")]
		private void SetStartBit(byte value)
		{
			switch (ByteOrder)
			{
				case ByteOrder.Motorola:
					// This is the inverse of the GetStartBit mapping, done in byte arithmetic. The
					// subtraction of 56 may wrap, but adding the value restores the result modulo
					// 256. For example, 63 gives (0 × 16) − 56 + 63 = 7, and 7 gives 112 − 56 + 7
					// = 63.
					var byteNum = (byte)((63 - value) / 8);
					byteNum *= 16;
					byteNum -= 56;
					byteNum += value;
					// The high byte holding the length is kept, and the start bit replaces the low
					// byte.
					ExtraInformation[StartBitIndex] &= unchecked((short)0xFF00);
					ExtraInformation[StartBitIndex] |= byteNum;
					break;

				case ByteOrder.Intel:
					ExtraInformation[StartBitIndex] &= unchecked((short)0xFF00);
					ExtraInformation[StartBitIndex] |= value;
					break;

				default:
					throw new ArgumentException("SetStartBit(Byte value) - unrecognised ByteOrder ");
			}
			
			RaisePropertyChanged("StartBit");
			RaisePropertyChanged("IsExtraInformationModified");
		}
		#endregion
	}

}
