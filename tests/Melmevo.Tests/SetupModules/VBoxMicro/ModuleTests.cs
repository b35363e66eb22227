extern alias VBoxMicro;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = VBoxMicro::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.VBoxMicro
{
    /// <summary>
    /// The VBOX Micro module (122) for a unit of type 0x3D. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // The unit's time zone, in seconds.
        private static readonly int TimeZone = ModuleSetupHarness.Offset(Eeprom, "LocalTimeZoneOffset");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x3D, (char)0xAA, Marshal.SizeOf(Eeprom), m =>
            {
                BitConverter.GetBytes(3600).CopyTo(m, TimeZone);
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal(3600, ModuleSetupHarness.Get(eeprom, "LocalTimeZoneOffset"));

                ModuleSetupHarness.Set(eeprom, "LocalTimeZoneOffset", -5 * 3600);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(-5 * 3600, BitConverter.ToInt32(setup.Unit.Memory, TimeZone));
            }
        }
    }
}
