using System;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Class representing a ADC02 channel
	/// </summary>
	public class Adc02Channel : CanModuleChannel
	{
		/// <summary>
		/// Gets a value indicating whether extra information should be shown
		/// </summary>
		/// <value><c>true</c> if show extra information; otherwise, <c>false</c>.</value>
		public bool ShowExtraInformation { get; private set; }

		/// <summary>
		/// Gets or sets the sampling frequency range
		/// </summary>
		public ADC02FrequencyRange FrequencyRange
		{
			get
			{
				var range = ADC02FrequencyRange.Off;
				// Channels 8 and 9 share word 0: channel 8 uses the low byte and channel 9 the
				// high byte. Every other channel reads as Off.
				if (ChannelIndex == 8)
				{
					range = (ADC02FrequencyRange)(ExtraInformation[0] & 0x00FF);
				}
				else if (ChannelIndex == 9)
				{
					range = (ADC02FrequencyRange)(ExtraInformation[0] >> 8);
				}

				return range;
			}
            set
            {
	            // The word is handled as unsigned so the byte masks are not affected by the sign
	            // of the short. Only this channel's byte is replaced, so the other channel's range
	            // is kept.
	            var existingValue = (ushort)ExtraInformation[0];
	            if (ChannelIndex == 8)
	            {
		            existingValue &= 0xFF00;
		            existingValue |= (ushort)value;
	            }
	            else if (ChannelIndex == 9)
	            {
		            existingValue &= 0x00FF;
		            existingValue |= (ushort)((ushort)value << 8);
	            }

				ExtraInformation[0] = (short)existingValue;
                this.RaisePropertyChanged("FrequencyRange");
            }
		}

		/// <summary>
		/// Sets the extra information
		/// </summary>
		/// <param name="data">Data to update</param>
		public override void SetExtraInformation(short[] data)
        {
            // Raw words are copied from index 0. A data array longer than ExtraInformation throws.
            for (int i = 0; i < data.Length; i++)
            {
                ExtraInformation[i] = data[i];
            }

            // FrequencyRange is derived from the raw words, so bound views are told to re-read it.
            this.RaisePropertyChanged("FrequencyRange");
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Adc02Channel" /> class.
		/// </summary>
		/// <param name="channelIndex">The channelIndex to use for this channel</param>
		/// <param name="isLoggingEnabled">The callback function that tells what the logging state is for each channel of the module</param>
		public Adc02Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, null)
		{
			// Only channels 8 and 9 and above carry frequency range settings, so only they show
			// extra information.
			this.ShowExtraInformation = channelIndex >= 8;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Adc02Channel" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Adc02Channel" /> instance</param>
		/// <returns><c>true</c> if equal; otherwise, <c>false</c></returns>
		public bool Equals(Adc02Channel other)
		{
			// FrequencyRange is the only setting compared beyond the base class.
			return base.Equals(other) && this.FrequencyRange == other.FrequencyRange;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns><c>true</c> if this instance an Adc02Channel and is the same as the other; otherwise, <c>false</c></returns>
		public override bool Equals(object obj)
		{
			var adc02Channel = obj as Adc02Channel;
			return adc02Channel != null && this.Equals(adc02Channel);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Adc02Channel" /> instances are considered equal.
		/// </summary>
		/// <param name="channel1">The first <see cref="Adc02Channel" /> instance</param>
		/// <param name="channel2">The second <see cref="Adc02Channel" /> instance</param>
		/// <returns><c>true</c> if the objects are the same, <c>false</c> otherwise</returns>
		public static bool operator ==(Adc02Channel channel1, Adc02Channel channel2)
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
		/// Determines whether the specified <see cref="Adc02Channel" /> instances are not equal.
		/// </summary>
		/// <param name="channel1">The first <see cref="Adc02Channel" /> instance</param>
		/// <param name="channel2">The second <see cref="Adc02Channel" /> instance</param>
		/// <returns><c>true</c> if the objects are not the same, <c>false</c> otherwise</returns>
		public static bool operator !=(Adc02Channel channel1, Adc02Channel channel2)
		{
			return !(channel1 == channel2);
		}

		/// <summary>
		/// Serves as a hash function for this instance
		/// </summary>
		/// <returns>The hash code for this instance</returns>
		public override int GetHashCode()
		{
			// This is consistent with Equals: the base hash is combined with the frequency range.
			return base.GetHashCode() ^ this.FrequencyRange.GetHashCode();
		}
	}
}
