extern alias Can02;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = Can02::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.CAN02
{
    /// <summary>
    /// The CAN02 module (153), loaded by ModuleSetup for a unit of type 0x23, sub type '0'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        // The interval (ms) of the timed output mode.
        private static readonly int Timer = ModuleSetupHarness.Offset(Eeprom, "CanSettings.timer");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x23, '0', Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)50).CopyTo(m, Timer)))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(50, module.TimedModeTimer);

                module.TimedModeTimer = 200;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(200, BitConverter.ToUInt16(setup.Unit.Memory, Timer));
            }
        }
    }
}
