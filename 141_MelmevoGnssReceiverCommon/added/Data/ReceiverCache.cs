using System.Collections.Concurrent;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    /// <summary>
    /// The latest GPS navigation data received, each item with the time it was received: ephemerides by
    /// zero-based satellite index, ionospheric and UTC parameters, the 25 pages of subframes 4 and 5, and
    /// subframes 1 to 3 by satellite index.
    /// </summary>
    public class ReceiverCache
    {
        public const int PagesPerSubframe = 25;

        public ConcurrentDictionary<int, TimeStamped<GpsEphemeris>> GpsEphemerides { get; } = new ConcurrentDictionary<int, TimeStamped<GpsEphemeris>>();

        public TimeStamped<GpsIonosphericData> GpsIonosphericData { get; set; }

        public TimeStamped<GpsUtcData> GpsUtcData { get; set; }

        public TimeStamped<byte[]>[] Subframe4Pages { get; } = new TimeStamped<byte[]>[PagesPerSubframe];

        public TimeStamped<byte[]>[] Subframe5Pages { get; } = new TimeStamped<byte[]>[PagesPerSubframe];

        public ConcurrentDictionary<int, TimeStamped<byte[]>[]> EphemerisSubframes { get; } = new ConcurrentDictionary<int, TimeStamped<byte[]>[]>();
    }
}
