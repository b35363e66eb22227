extern alias VBox4Module;

using System;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = VBox4Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.VBox4
{
    /// <summary>
    /// The VBOX 4 module (091) for a unit of type 0x6B, sub type 'a'. ModuleSetup cannot load the
    /// module under Mono: its assembly's parts are not read there (a closure of its settings load
    /// holds the unit selection dialog, a WPF Window, which the tests do not stand in), and its
    /// GPS engine raises its busy flag through the WPF Application's dispatcher while the module is
    /// made. So the test goes as far as the module's Model: made from the settings read from the
    /// unit, the second CAN bus's and second VCI's timings (the VBOX 4 image's own CAN bus
    /// settings) read, one changed and the layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = typeof(Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition);

        private static readonly int Can2Timing = ModuleSetupHarness.Offset(Eeprom, "CanBusSettings.Can2BaudRate");

        private static readonly int Vci2Timing = ModuleSetupHarness.Offset(Eeprom, "CanBusSettings.Vci2BaudRate");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndTheSecondCanBusTimingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x6B, 'a', Marshal.SizeOf(Eeprom), m =>
            {
                m[Can2Timing] = 0x01;
                m[Can2Timing + 1] = 0x1C;
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal((byte)0x1C, ModuleSetupHarness.Get(eeprom, "CanBusSettings.Can2BaudRate.Btr1"));

                ModuleSetupHarness.Set(eeprom, "CanBusSettings.Vci2BaudRate.Btr0", (byte)0x03);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(new byte[] { 0x01, 0x1C, 0x03 }, new[] { setup.Unit.Memory[Can2Timing], setup.Unit.Memory[Can2Timing + 1], setup.Unit.Memory[Vci2Timing] });
            }
        }
    }
}
