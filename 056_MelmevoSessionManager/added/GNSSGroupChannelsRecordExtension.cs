using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Channel look-ups on a GNSS group record with no test context.
    /// </summary>
    public static class GNSSGroupChannelsRecordExtension
    {
        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord, string additionalChannelKey)
        {
            return gpsGroupRecord.GetChannelValueFromAnyGroup(additionalChannelKey, null);
        }

        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord, MelmevoChannel channel)
        {
            return gpsGroupRecord.GetChannelValueFromAnyGroup(channel, null);
        }
    }
}
