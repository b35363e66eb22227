using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;
using Xunit;

namespace Melmevo.Tests.SetupModules.VBox3i
{
    /// <summary>
    /// The VBOX 3i v3 settings image the module (050) decodes whole (its Model): the stop-log
    /// delay, which the module keeps in the logger settings' post-trigger delay in 200 ms steps,
    /// read from its place most significant byte first and written back there.
    /// </summary>
    public class EepromImageTests
    {
        [Fact]
        public void StopLogDelay_IsReadFromAndWrittenBackToThePostTriggerDelay()
        {
            var image = new byte[8192];
            int delay = (int)Marshal.OffsetOf(typeof(VBox3iv3.EepromDefinition), nameof(VBox3iv3.EepromDefinition.LoggerSettings))
                + (int)Marshal.OffsetOf(typeof(LoggerSettings_t), nameof(LoggerSettings_t.PostTriggerDelay));
            image[delay + 3] = 15;

            var eeprom = (VBox3iv3.EepromDefinition)StructureFunctions.Create(image, typeof(VBox3iv3.EepromDefinition));
            Assert.Equal(15u, (uint)eeprom.LoggerSettings.PostTriggerDelay);

            eeprom.LoggerSettings.PostTriggerDelay = 5u * 5;
            byte[] written = StructureFunctions.StructureToByteArray(eeprom);

            Assert.Equal(image.Length, written.Length);
            Assert.Equal(new byte[] { 0, 0, 0, 25 }, written.Skip(delay).Take(4).ToArray());
        }
    }
}
