using System;
using System.Linq;

namespace Melmevo.DataSource.Nmea
{
    public partial class NmeaData
    {
        /// <summary>
        /// The longest an NMEA 0183 sentence may be, "$" to the line end included (the standard's
        /// 82 characters).
        /// </summary>
        public const int MaximumSentenceLength = 82;

        /// <summary>
        /// The characters one output of the sentences selected takes on the serial line, each
        /// sentence counted at the standard's longest (the VB3i speed sensor module, 105, checks its
        /// NMEA output against the baud rate with it).
        /// </summary>
        public static int GetMessageLength(NmeaMessages messages) =>
            Enum.GetValues(typeof(NmeaMessages)).Cast<NmeaMessages>().Count(m => m != NmeaMessages.None && (messages & m) == m) * MaximumSentenceLength;
    }
}
