namespace Melmevo.DataSource.Nmea
{
    /// <summary>
    /// The serial bandwidth a set of NMEA sentences takes: each sentence is counted at the NMEA
    /// 0183 standard's longest sentence, 82 characters with the leading '$' and the closing CR LF.
    /// </summary>
    public partial class NmeaData
    {
        /// <summary>The NMEA 0183 standard's longest sentence, in characters.</summary>
        public const int MaximumSentenceLength = 82;

        /// <summary>The characters one output of the given sentences takes at most.</summary>
        public static int GetMessageLength(NmeaMessages messages)
        {
            int count = 0;
            for (int bits = (int)messages; bits != 0; bits &= bits - 1)
            {
                count++;
            }

            return count * MaximumSentenceLength;
        }
    }
}
