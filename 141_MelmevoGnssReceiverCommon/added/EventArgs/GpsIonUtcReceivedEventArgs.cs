using System;
using Melmevo.Gnss.Receiver.Common.Data;

namespace Melmevo.Gnss.Receiver.Common.EventArgs
{
    /// <summary>
    /// GPS ionospheric and UTC parameters were received together.
    /// </summary>
    public class GpsIonUtcReceivedEventArgs : System.EventArgs
    {
        public GpsIonUtcReceivedEventArgs(GpsIonosphericData ionData, GpsUtcData utcData, DateTime timeStamp)
        {
            IonosphericData = ionData;
            UtcData = utcData;
            TimeStamp = timeStamp;
        }

        public GpsIonosphericData IonosphericData { get; }
        public GpsUtcData UtcData { get; }
        public DateTime TimeStamp { get; }
    }
}
