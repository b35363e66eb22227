/*
 * Extends a VCI channel with a long name that falls back to the base Name when unset.
 */
using System;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;

namespace Melmevo.VBox.Setup
{
    public class VciChannelLongName : VciChannel
    {
        private string longName = null;

        public VciChannelLongName(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, isLoggingEnabled)
        {
            
        }

        public string LongName
        {
            // A null, empty or whitespace long name reads back as Name.
            get => string.IsNullOrWhiteSpace(longName) ? Name : longName;
            set
            {
                // The change notification fires only when the stored value actually changes.
                if (value != longName)
                {
                    longName = value;
                    RaisePropertyChanged(nameof(LongName));
                }
            }
        }
    }
}
