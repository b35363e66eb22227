/*
 * Sets a channel's scale and offset from its unit text by matching it against the localised
 * Celsius, Fahrenheit and Kelvin names, or their English names, ignoring case. Localised names are
 * cut to the same nine-character limit that the channel's Units setter applies, so a trimmed unit
 * still matches. Units that match none of the three leave scale and offset unchanged.
 */
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public class VBoxApiChannelHelper
    {
        private const int MaxLengthUnits = 9;

        internal static void SetTemperatureUnits(IVBoxApiChannel channel)
        {
            var units = channel.Units;

            var celsiusName = TemperatureUnit.Celsius.LocalisedString();
            var fahrenheitName = TemperatureUnit.Fahrenheit.LocalisedString();
            var kelvinName = TemperatureUnit.Kelvin.LocalisedString();

            if (string.Equals(units, celsiusName.Length > MaxLengthUnits ? celsiusName.Substring(0, MaxLengthUnits) : celsiusName, System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(units, "Celsius", System.StringComparison.OrdinalIgnoreCase))
            {
                channel.Scale = 1;
                channel.Offset = 0;
            }
            else if (string.Equals(units, fahrenheitName.Length > MaxLengthUnits ? fahrenheitName.Substring(0, MaxLengthUnits) : fahrenheitName, System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(units, "Fahrenheit".Substring(0, MaxLengthUnits), System.StringComparison.OrdinalIgnoreCase))
            {
                channel.Scale = 1.79927599430084228515625;
                channel.Offset = 32.072357177734375;
            }
            else if (string.Equals(units, kelvinName.Length > MaxLengthUnits ? kelvinName.Substring(0, MaxLengthUnits) : kelvinName, System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(units, "Kelvin", System.StringComparison.OrdinalIgnoreCase))
            {
                channel.Scale = 1;
                channel.Offset = 273.14999389648437;
            }
        }
    }
}
