extern alias Fim;

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBox.Setup;
using Xunit;
using Model = Fim::Melmevo.VBox.Setup.Model;
using ViewModel = Fim::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.Fim
{
    /// <summary>
    /// The FIM module (087), loaded by ModuleSetup for a unit of type 0x20, sub type '0'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = typeof(Model).GetNestedType("EepromDefinition", BindingFlags.NonPublic);

        // The CAN baud rate (kbit/s) in the module's CAN settings, low byte first.
        private static readonly int BaudOffset = (int)Marshal.OffsetOf(Eeprom, "VBoxCanSettings") + 1;

        private static ModuleSetupHarness Unit() =>
            new ModuleSetupHarness(0x20, '0', Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)250).CopyTo(m, BaudOffset));

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = Unit())
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(DefaultBaudRate.TwoHundredFiftyKHz, module.BaudRate);

                module.BaudRate = DefaultBaudRate.OneMHz;
                setup.WriteSettings(module.GetEepromDataAsByteList());

                Assert.Equal(1000, BitConverter.ToUInt16(setup.Unit.Memory, BaudOffset));
            }
        }

        [Fact]
        public void AnEditCancelled_RestoresTheSetting_AndAnEditEnded_KeepsIt()
        {
            using (var setup = Unit())
            {
                var module = (ViewModel)setup.Connect();

                module.BeginEdit();
                module.BaudRate = DefaultBaudRate.OneMHz;
                module.CancelEdit();
                Assert.Equal(DefaultBaudRate.TwoHundredFiftyKHz, module.BaudRate);

                module.BeginEdit();
                module.BaudRate = DefaultBaudRate.OneHundredTwentyFiveKHz;
                module.EndEdit();
                Assert.Equal(125, BitConverter.ToUInt16(module.GetEepromDataAsByteList().ToArray(), BaudOffset));
            }
        }
    }
}
