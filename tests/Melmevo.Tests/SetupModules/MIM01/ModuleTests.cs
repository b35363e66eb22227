extern alias Mim01;

using System;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = Mim01::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.MIM01
{
    /// <summary>
    /// The MIM01 module (156), loaded by ModuleSetup for a unit of type 0x28.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        // The interval (ms) at which the module sends its CAN messages.
        private static readonly int Timer = ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.Timer");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x28, (char)0xAA, Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)10).CopyTo(m, Timer)))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(10, module.TimerMilliSeconds);

                module.TimerMilliSeconds = 40;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(40, BitConverter.ToUInt16(setup.Unit.Memory, Timer));
            }
        }
    }
}
