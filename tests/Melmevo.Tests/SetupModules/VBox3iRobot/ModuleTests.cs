extern alias VBox3iRobot;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = VBox3iRobot::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.VBox3iRobot
{
    /// <summary>
    /// The VBOX 3i robot module (108) for a unit of type 0x3C, sub type '1'. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        private static readonly int ElevationMask = ModuleSetupHarness.Offset(Eeprom, "ElevationMask");

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x3C, '1', Marshal.SizeOf(Eeprom), m =>
            {
                BitConverter.GetBytes((ushort)10).CopyTo(m, ElevationMask);
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal((ushort)10, ModuleSetupHarness.Get(eeprom, "ElevationMask"));

                ModuleSetupHarness.Set(eeprom, "ElevationMask", (ushort)20);
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(20, BitConverter.ToUInt16(setup.Unit.Memory, ElevationMask));
            }
        }
    }
}
