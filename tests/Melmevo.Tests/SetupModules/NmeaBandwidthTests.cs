using Melmevo.DataSource.Nmea;
using Xunit;

namespace Melmevo.Tests.SetupModules
{
    /// <summary>
    /// The 5-100 Hz speed sensor refuses an NMEA output that its baud rate cannot carry: each
    /// chosen sentence is counted at the NMEA 0183 standard's longest sentence.
    /// </summary>
    public class NmeaBandwidthTests
    {
        [Fact]
        public void EachChosenSentence_CountsAtTheStandardsLongestSentence()
        {
            Assert.Equal(3 * 82, NmeaData.GetMessageLength(NmeaMessages.GGA | NmeaMessages.RMC | NmeaMessages.VTG));
            Assert.Equal(0, NmeaData.GetMessageLength(NmeaMessages.None));
        }
    }
}
