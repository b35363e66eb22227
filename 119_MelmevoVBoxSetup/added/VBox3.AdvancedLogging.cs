namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The advanced logging conditions in the settings memory as the log options take them: each
    /// slot's channel is the index into the available channels; an undefined condition or an
    /// unknown channel marks the slot not used and points it at the first available channel.
    /// </summary>
    public partial class VBox3
    {
        private List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)> GetAdvancedLoggingSettings()
        {
            var filters = this.model.eeprom.AdvancedLoggingFilter;
            var result = new List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)>(filters.Length);
            foreach (var filter in filters)
            {
                var channel = MelmevoModule.GetAvailableChannel(this.AvailableChannels, filter.Channel);
                int condition = Enum.IsDefined(typeof(AdvancedLogCondition), (int)filter.Condition) && channel != null ? filter.Condition : -1;
                if (condition == -1)
                {
                    channel = this.AvailableChannels[0];
                }

                result.Add((channel, (AdvancedLogCondition)condition, filter.Value));
            }

            return result;
        }
    }
}
