using System.Globalization;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    public static class MelmevoChannelUnitTypeExtension
    {
        /// <summary>The kind of quantity the channel is, from its standard channel.</summary>
        public static ParameterUnitType GetUnitTypeForChannel(this MelmevoChannel channel)
        {
            return (ParameterUnitType)new ChannelToUnitTypeConverter().Convert(channel, typeof(ParameterUnitType), null, CultureInfo.InvariantCulture);
        }
    }
}
