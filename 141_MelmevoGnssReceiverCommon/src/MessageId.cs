namespace Melmevo.Gnss.Receiver.Common
{
    /// <summary>
    /// These numbers must match the receiver's message IDs; Unknown is -1 so it cannot clash with
    /// any real ID.
    /// </summary>
    enum MessageId : int
    {
        Unknown = -1,    
         /// <summary>
        /// SV Satelite message.
        /// Subframe 1,2,3
        /// </summary>
        GpsEphem = 7,

         /// <summary>
         /// Iono Corrections message
         /// Subframe 4.
         /// </summary>
         GpsIonUtc = 8,

            /// <summary>
            /// Raw subframe data message
            /// </summary>
        GpsSubframe = 25
    }
}
