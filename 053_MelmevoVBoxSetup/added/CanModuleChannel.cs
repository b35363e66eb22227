using System;
using System.Collections.Generic;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of an external CAN module (ADC, IMU, speed sensor, ...): its name, units, scale
    /// and offset and whether it is logged and sent, with the module-specific extra words.
    /// </summary>
    public abstract class CanModuleChannel : BasePropertyChanged, ICloneable
    {
        protected CanModuleChannel(int channelIndex, ModuleStatus status, Func<CanModuleChannel, bool> isLoggingEnabled, List<string> availableUnits = null)
        {
            ChannelIndex = channelIndex;
            Status = status;
            IsLoggingEnabled = isLoggingEnabled;
            AvailableUnits = availableUnits;
        }

        private string name;
        private string units;

        public int ChannelIndex { get; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged();
            }
        }

        public string Units
        {
            get => units;
            set
            {
                units = value;
                RaisePropertyChanged();
            }
        }

        public ModuleStatus Status { get; }

        public List<string> AvailableUnits { get; }

        protected Func<CanModuleChannel, bool> IsLoggingEnabled { get; }

        /// <summary>
        /// Stores the module-specific words read with the channel.
        /// </summary>
        public abstract void SetExtraInformation(short[] data);

        public virtual object Clone() => MemberwiseClone();
    }
}
