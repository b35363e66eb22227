using System;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Class representing a ADC03 channel
	/// </summary>
	public class Adc03Channel : CanModuleChannel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Adc03Channel" /> class.
		/// </summary>
		/// <param name="channelIndex">The channelIndex to use for this channel</param>
		/// <param name="isLoggingEnabled">The callback function that tells what the logging state is for each channel of the module</param>
		public Adc03Channel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, null)
		{
		}

		/// <summary>
		/// Sets the extra information
		/// </summary>
		/// <param name="data">Extra data to send</param>
		public override void SetExtraInformation(short[] data)
		{
			// Raw words are copied with no change notification raised. A data array longer than
			// ExtraInformation throws.
			for (int i = 0; i < data.Length; i++)
			{
				ExtraInformation[i] = data[i];
			}
		}
	}
}
