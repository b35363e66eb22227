using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of a frequency input (fuel flow) module. What the channel outputs
    /// (<see cref="FimDataType"/>) is the first word of its extra information, as the input
    /// modules keep a channel's mode.
    /// </summary>
    public class FimChannel : CanModuleChannel
    {
        public FimChannel(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled)
            : base(channelIndex, ModuleStatus.Detected, isLoggingEnabled, null)
        {
        }

        public FimDataType OutputMode
        {
            get => (FimDataType)ExtraInformation[0];
            set
            {
                ExtraInformation[0] = (short)value;
                RaisePropertyChanged();
            }
        }

        public override void SetExtraInformation(short[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                ExtraInformation[i] = data[i];
            }
            RaisePropertyChanged(nameof(OutputMode));
        }
    }
}
