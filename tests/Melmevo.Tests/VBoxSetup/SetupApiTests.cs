using System.IO;
using Melmevo.FileRoutines;
using Melmevo.SetupApi;
using Xunit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// The set-up API (123): a settings file loaded into a VBOX 3i's settings memory image, and a
    /// port where no unit answers. (Its serial port can't open a pseudo-terminal under Mono, so
    /// the transfer to the unit is not run here.)
    /// </summary>
    public class SetupApiTests
    {
        private const string CanSettingsFile =
            "rcf 1.0.0.0.9\r\n" +
            "[Sections Saved]\r\n" +
            "VBOX Settings\r\n" +
            "[VBOX Options]\r\n" +
            "VBOX - {VB3i}\r\n" +
            "can settings - {0 5 7 3 28}\r\n";

        [Fact]
        public void RcfFile_LoadedIntoTheSettingsImage_AsLoadConfigurationFileDoes()
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, CanSettingsFile);
            try
            {
                byte moduleId = 0x3C;
                var profile = RcfFile.Load(moduleId, fileName, RcfFile.AllSections);
                Assert.Equal(RcfFile.FileStatus.OK, profile.Status & RcfFile.FileStatus.OK);

                byte[] eeprom = new byte[4096];
                VB3i.LoadSettings(profile, new CommsRoutines(), 123456, ref eeprom);

                Assert.Equal(3, eeprom[105]);
                Assert.Equal(28, eeprom[106]);
                Assert.Equal(5, eeprom[177]);
                Assert.Equal(7, eeprom[3545]);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void ConnectOnAPortWithNoUnit_FailsWithNoSerialNumber()
        {
            var api = new VBoxSetupApi();

            Assert.False(api.Connect("/dev/ttyUSB-no-unit", out int serialNumber));
            Assert.Equal(0, serialNumber);
        }

        [Fact]
        public void LoadConfigurationFile_OfAMissingFile_SendsNothing()
        {
            var api = new VBoxSetupApi();

            Assert.False(api.LoadConfigurationFile(Path.Combine(Path.GetTempPath(), "no-such-settings.rcf"), out string error));
            Assert.Equal("File does not exist.", error);
        }
    }
}
