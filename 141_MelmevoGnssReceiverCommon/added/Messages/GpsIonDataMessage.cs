using System;
using Melmevo.Gnss.Receiver.Common.Data;

namespace Melmevo.Gnss.Receiver.Common.Messages
{
    /// <summary>
    /// GPS ionospheric (Klobuchar alpha and beta) parameters.
    /// </summary>
    public class GpsIonDataMessage : MessageBase
    {
        public GpsIonosphericData IonosphericData { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
