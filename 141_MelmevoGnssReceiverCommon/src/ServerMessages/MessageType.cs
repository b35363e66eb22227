using Newtonsoft.Json;

namespace Melmevo.Gnss.Receiver.Common.ServerMessages
{
    /// <summary>
    /// Types of message we send to our clients.
    /// </summary>
    public enum MessageType : int
	{
        /// <summary>
        /// GPS subframe is sent to clients.
        /// </summary>
		GpsSubframe,

        /// <summary>
        /// Iono corrections sent to clients.
        /// </summary>
        GpsIonosphericData,

        /// <summary>
        /// GPS ephemeris sent to clients.
        /// </summary>
        GpsEphemeris,

        /// <summary>
        /// UTC data sent to Clients.
        /// </summary>
        UtcData,

        ///<summary>
        ///Sent if cache has all available data, also used to check connection is open.
        ///</summary>
        ServerCacheInfo,

        // The names the message clients use for the same values.
        SubFrame = GpsSubframe,
        Ion = GpsIonosphericData,
        Ephemeris = GpsEphemeris,
        Utc = UtcData
	}
}
