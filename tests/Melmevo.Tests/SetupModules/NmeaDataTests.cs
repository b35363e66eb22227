using Melmevo.DataSource.Nmea;
using Xunit;

namespace Melmevo.Tests.SetupModules
{
    /// <summary>
    /// The NMEA sentences a unit sends, as the port keeps them for the modules' live display: the
    /// VBOX Micro reads its date, time and distances from the fields of its TXT sentence and its
    /// position and speed from RMC.
    /// </summary>
    public class NmeaDataTests
    {
        [Fact]
        public void TxtAndRmc_AreReadIntoTheFieldsTheVBoxMicroShows()
        {
            var data = new NmeaData();

            Assert.True(data.Update("$GPTXT,Sun,12,Jan,14,10,20,30,1.5,1234.5*4F"));
            Assert.True(data.Update("$GPRMC,102030.00,A,5204.5000,N,00112.2500,W,10.0,0.0,120114,,*1C"));

            Assert.Equal(new[] { "Sun", "12", "Jan", "14", "10", "20", "30", "1.5", "1234.5*4F" }, data.TXT.Data);
            Assert.Equal(52 * 60 + 4.5, data.RMC.LatitudeMinutes, 6);
            Assert.Equal(-(1 * 60 + 12.25), data.RMC.LongitudeMinutes, 6);
            Assert.Equal(10.0, data.RMC.SpeedOverGroundKnots, 6);
            Assert.Equal(102030.0, data.RMC.UtcFixTime, 6);
        }

        [Fact]
        public void UnknownOrBrokenSentence_LeavesTheLastOnes()
        {
            var data = new NmeaData();
            data.Update("$GPVTG,0.0,T,,M,5.0,N,9.3,K*4E");

            Assert.False(data.Update("$GPGSV,3,1,12*70"));
            Assert.False(data.Update("$GPVTG,0.0,T,,M,5.0,N,x,K*4E"));
            Assert.Equal(9.3, data.VTG.GroundSpeedKilometresPerHour, 6);
        }
    }
}
