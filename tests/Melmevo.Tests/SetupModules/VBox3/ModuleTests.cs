extern alias VBox3;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = VBox3::Melmevo.VBox.Setup.VBox3;

namespace Melmevo.Tests.SetupModules.VBox3
{
    /// <summary>
    /// The VBOX III module (119) for a unit of type 0x16. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // GPS time minus UTC (s), a signed byte.
        private static readonly int LeapSeconds = ModuleSetupHarness.Offset(Eeprom, "Dtls");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x16, (char)0xAA, Marshal.SizeOf(Eeprom), m =>
            {
                m[LeapSeconds] = 17;
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal((sbyte)17, ModuleSetupHarness.Get(eeprom, "Dtls"));

                ModuleSetupHarness.Set(eeprom, "Dtls", (sbyte)18);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(18, setup.Unit.Memory[LeapSeconds]);
            }
        }
    }
}
