extern alias VBoxIISxSl;

using System;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Xunit;
using Model = VBoxIISxSl::Melmevo.VBox.Setup.Model;

namespace Melmevo.Tests.SetupModules.VBoxII_SX_SL
{
    /// <summary>
    /// The VBOX II SX / SL module's settings image (079's Model): the module hands the unit's logged
    /// channel mask to the standard channels at address 66, and writes the image back from the model.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void LogChannelMask_IsReadFromAndWrittenBackToAddress66()
        {
            var image = new byte[Marshal.SizeOf(typeof(Model.EepromDefinition))];
            BitConverter.GetBytes(0x100000FFu).CopyTo(image, 66);

            var model = new Model(image);
            Assert.Equal(0x100000FFu, model.eeprom.LogChannels1);

            model.eeprom.LogChannels1 |= 0x00000100u;
            byte[] written = StructureFunctions.StructureToByteArray(model.eeprom);

            Assert.Equal(image.Length, written.Length);
            Assert.Equal(0x100001FFu, BitConverter.ToUInt32(written, 66));
        }
    }
}
