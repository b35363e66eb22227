namespace Melmevo.Ephemeris.Receivers
{
    /// <summary>
    /// Binary log ids of the receiver messages that <see cref="NovatelOem6"/> decodes. Same ids as the
    /// (internal) MessageId of Melmevo.Gnss.Receiver.Common, under the names this receiver code uses.
    /// </summary>
    internal enum MessageId : ushort
    {
        gpsEphem = 7,
        gpsIonUtc = 8,
        rawGpsSubframe = 25
    }
}
