extern alias VBoxII;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = VBoxII::Melmevo.VBox.Setup.VBoxIIViewModel;

namespace Melmevo.Tests.SetupModules.VBoxII
{
    /// <summary>
    /// The VBOX II module (120) for a unit of type 0x02, sub type '0'. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // The mask of the standard channels the unit logs, one bit per channel.
        private static readonly int LogChannels = ModuleSetupHarness.Offset(Eeprom, "LogChannels1");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x02, '0', Marshal.SizeOf(Eeprom), m =>
            {
                BitConverter.GetBytes(0x0000001Fu).CopyTo(m, LogChannels);
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal(0x0000001Fu, ModuleSetupHarness.Get(eeprom, "LogChannels1"));

                ModuleSetupHarness.Set(eeprom, "LogChannels1", 0x0000000Fu);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(0x0000000Fu, BitConverter.ToUInt32(setup.Unit.Memory, LogChannels));
            }
        }
    }
}
