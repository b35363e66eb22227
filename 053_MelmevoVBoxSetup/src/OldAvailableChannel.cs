/*
 * Wraps one channel object of any type with its byte index and whether it is being sent over
 * serial, all fixed at construction, and turns it into display text. ToString picks a name by the
 * channel's type, and OutputConfigureName uses that text except for the index 0xFF.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class for bitting available channels for Old style unit
    /// </summary>
    public class OldAvailableChannel : BasePropertyChanged
    {
        #region [Constructor]
        public OldAvailableChannel(byte index, object channel, bool isBeingSentOverSerial)
        {
            this.Index = index;
            this.Channel = channel;
            this.IsBeingSentOverSerial = isBeingSentOverSerial;
        }
        #endregion [Constructor]

        #region [Properties]
        public readonly byte Index;
        public readonly object Channel;
        public readonly bool IsBeingSentOverSerial;
        public readonly int SerialNumber;
        public readonly short UnitType;
        public readonly byte SubType;

        /// <summary>
        /// Index 0xFF shows the localized logging-state text instead of a channel name; any other
        /// index, such as 3, falls through to ToString.
        /// </summary>
        public string OutputConfigureName => Index == 0xFF ? BaseModulesResources.LoggingState : ToString();

        #endregion [Properties]

        #region [ToString]
        /// <summary>
        /// Type tests run in order and the first match wins; a channel of none of these types gives
        /// its own ToString, and a null Channel throws there.
        /// </summary>
        public override string ToString()
        {
            if (Channel is CanModuleChannel)
                return ((CanModuleChannel)Channel).Name;
            if (Channel is StandardChannel)
                return ((StandardChannel)Channel).Name;
            if (Channel is InternalAnalogueToDigitalChannel)
                return ((InternalAnalogueToDigitalChannel)Channel).Name;
            if (Channel is ExternalOutputChannel)
                return ((ExternalOutputChannel)Channel).LocalisedString();
            return Channel.ToString();
        }

        #endregion [ToString]
    }
}
