extern alias Vb3iSpeedSensor;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Tests.VBoxSetup;
using Xunit;
using Module = Vb3iSpeedSensor::Melmevo.VBox.Setup.SpeedSensorWithKalmanFilter;

namespace Melmevo.Tests.SetupModules.VB3iSpeedSensor
{
    /// <summary>
    /// The VB3i speed sensor module (105) for a unit of type 0x3C, sub type 'S'. The module itself cannot be made
    /// under Mono (its GPS engine raises its busy flag through the WPF Application's dispatcher
    /// while the module is made), so the test goes as far as the module's Model: made from the
    /// settings read from the unit, a setting changed in it and its layout written back.
    /// </summary>
    [Collection(VBoxUnitCollection.Name)]
    public class ModuleTests
    {
        private static readonly Type Eeprom = ModuleSetupHarness.Layout(typeof(Module));

        // The dual antenna separation (m), a float held most significant byte first.
        private static readonly int Separation = ModuleSetupHarness.Offset(Eeprom, "DANT_separation");

        private static byte[] BigEndian(float value) => BitConverter.GetBytes(value).Reverse().ToArray();

        [Fact]
        public void SettingsReadFromTheUnit_MakeTheModulesModel_AndASettingChangedIsWrittenToTheUnit()
        {
            using (var setup = new ModuleSetupHarness(0x3C, 'S', Marshal.SizeOf(Eeprom), m =>
            {
                BigEndian(1.5f).CopyTo(m, Separation);
            }))
            {
                object eeprom = setup.ReadModel(typeof(Module));
                Assert.Equal(1.5f, ((float)ModuleSetupHarness.Get(eeprom, "DANT_separation")).ByteSwap());

                ModuleSetupHarness.Set(eeprom, "DANT_separation", 2.25f.ByteSwap());
                setup.WriteSettings(StructureFunctions.StructureToByteArray(eeprom));

                Assert.Equal(BigEndian(2.25f), setup.Unit.Memory.Skip(Separation).Take(4).ToArray());
            }
        }

        private static CanFullSignal Signal0x32A(string name) =>
            ((Melmevo.VBox.Setup.VBoxCanChannel)typeof(Module).Assembly.GetType("Melmevo.VBox.Setup.DefaultVboxCanOutput", true).GetProperty("Default0x32A", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Signals.Single(s => s.Signal.Name == name).Signal;

        [Fact]
        public void A0x32AFrame_GivesThePositionQualityAndTheSolutionTypeFromTheirOwnBytes()
        {
            // Byte 4 holds the position quality (100) and byte 5 the solution type (4).
            var frame = new byte[] { 0, 0, 0, 0, 100, 4, 0, 0 };

            Assert.Equal(1.0, AscFile2.ExtractCanSignalFromRawData(Signal0x32A("Position_Quality_Elririx"), frame, 0).Value, 6);
            Assert.Equal(4.0, AscFile2.ExtractCanSignalFromRawData(Signal0x32A("Solution_Type_Elririx"), frame, 0).Value, 6);
        }

        [Fact]
        public void TheWholeSettingsBlock_GivesTheConstellationsStoredAt0x1FE8()
        {
            // The unit's 0x2000-byte block with GPS, GLONASS and Galileo (0xB) in the constellations word.
            var block = new byte[0x2000];
            BitConverter.GetBytes(0xBu).CopyTo(block, 0x1FE8);

            object model = Activator.CreateInstance(typeof(Module).Assembly.GetType("Melmevo.VBox.Setup.Model", true), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { block }, null);

            Assert.Equal(0xBu, (uint)ModuleSetupHarness.Get(ModuleSetupHarness.Get(model, "eeprom"), "Constellations"));
        }
    }
}
