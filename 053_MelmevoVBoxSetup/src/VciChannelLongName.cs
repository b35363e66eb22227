/*
 * A VCI channel that adds an optional long display name and falls back to the base channel's Name
 * when no long name has been set.
 */
using System;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public class VciChannelLongName : VciChannel
    {
        public VciChannelLongName(int channelIndex, Func<CanModuleChannel, bool> isLoggingEnabled) : base(channelIndex, isLoggingEnabled)
        {
        }

        private string longName;

        public string LongName
        {
            // An empty, whitespace or null long name yields Name, so the getter never returns a
            // blank long name while Name is set.
            get =>  !String.IsNullOrWhiteSpace(longName) ? longName : Name;

            set
            {
                // The comparison uses the stored field, not the fallback, so setting a value equal
                // to Name while the field is empty still stores it and raises a change.
                if (value != longName)
                {
                    longName = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
