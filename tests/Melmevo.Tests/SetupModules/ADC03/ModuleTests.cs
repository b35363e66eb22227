extern alias ADC03Module;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melmevo.FileRoutines;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using ViewModel = ADC03Module::Melmevo.VBox.Setup.ViewModel;

namespace Melmevo.Tests.SetupModules.ADC03
{
    /// <summary>
    /// The ADC03 module (116), loaded by ModuleSetup for a unit of type 0x0F, sub type '0'.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(ViewModel));

        // The interval (ms) at which the module sends its CAN messages.
        private static readonly int Timer = ModuleSetupHarness.Offset(Eeprom, "VBoxCanSettings.Timer");

        [Fact]
        public void ModuleSetup_LoadsTheModuleForTheUnit_ASettingChangedIsWrittenToTheUnit_AndTheNextConnectReadsItAfresh()
        {
            using (var setup = new ModuleSetupHarness(0x0F, '0', Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)100).CopyTo(m, Timer)))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                Assert.Equal(100, module.TimerMilliSeconds);

                // the write command writes only a changed module (its IsChanged); Mono's port stops
                // the command, so the harness writes the image as the unit update does
                module.TimerMilliSeconds = 250;
                Assert.True(module.IsChanged);
                setup.WriteSettings(module.GetEepromDataAsByteList());
                Assert.Equal(250, BitConverter.ToUInt16(setup.Unit.Memory, Timer));

                // disconnected, the unit's settings changed, and connected again
                setup.ModuleSetup.DisconnectFromUnit(true);
                BitConverter.GetBytes((ushort)400).CopyTo(setup.Unit.Memory, Timer);
                var again = Assert.IsType<ViewModel>(setup.Connect());
                Assert.NotSame(module, again);
                Assert.Equal(400, again.TimerMilliSeconds);
            }
        }

        [Fact]
        public void ASettingSavedToASettingsFile_LoadsBackIntoTheModule()
        {
            string file = Path.Combine(Path.GetTempPath(), "ADC03_" + Guid.NewGuid().ToString("N") + ".rsf");
            using (var setup = new ModuleSetupHarness(0x0F, '0', Marshal.SizeOf(Eeprom), m => BitConverter.GetBytes((ushort)100).CopyTo(m, Timer)))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());
                module.TimerMilliSeconds = 250;

                // the save and load commands ask for the file name through WPF's dialogs, which
                // Mono has not: the file routines are given what the module's save gives them, and
                // the module its model from what the load reads, as its load makes it
                Assert.True(MelmevoSettingsFiles.Save(file, module.UnitType, module.SubType, module.Version, module.SerialNumber, module.GetEepromDataAsByteList().ToArray()).Item1);
                module.TimerMilliSeconds = 500;
                byte[] data = null;
                var extraData = new List<(MelmevoSettingsFiles.RsfExtraData, object)>();
                Assert.True(MelmevoSettingsFiles.Load(file, module.UnitType, 0xAA, new Version(0, 0, 0), null, ref data, ref extraData, out string error, out _), error);
                typeof(ViewModel).GetMethod("CreateModel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, new object[] { data });

                Assert.Equal(250, module.TimerMilliSeconds);
            }
            File.Delete(file);
        }

        [Fact]
        public void AModuleSettingsFileMadeForAnotherUnitType_IsRefusedNamingBothUnits()
        {
            string file = Path.Combine(Path.GetTempPath(), "DAC02_" + Guid.NewGuid().ToString("N") + ".rms");
            File.WriteAllBytes(file, System.Text.Encoding.ASCII.GetBytes("DAC02 - $26 - 123456\n").Concat(new byte[16]).ToArray());
            using (var setup = new ModuleSetupHarness(0x0F, '0', Marshal.SizeOf(Eeprom), null, SetupUI.SetupCatalogueTests.ProgramFolder()))
            {
                var module = Assert.IsType<ViewModel>(setup.Connect());

                // the load command asks for the file through WPF's dialog, which Mono has not: the
                // file is read as the command reads an .rms file
                var arguments = new object[] { file, (short)module.UnitType, null, null, null };
                Assert.False((bool)typeof(Melmevo.VBox.Setup.MelmevoModule).GetMethod("LoadRmsFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, arguments));

                string nl = Environment.NewLine;
                Assert.Equal("Melmevo Subtype File for incorrect unit" + nl + nl + "Melmevo Subtype File for DAC02" + nl + "Unit connected is ADC03", arguments[4]);
            }
            File.Delete(file);
        }
    }
}
