extern alias GalviVanJapan;

using System.IO;
using System.Text;
using System.Xml;
using Melmevo.DataSource;
using Xunit;
using ToleranceValue = GalviVanJapan::Melmevo.VBox.Setup.ToleranceValue;
using Units = GalviVanJapan::Melmevo.VBox.Setup.Units;
using VehicleDefinition = GalviVanJapan::Melmevo.VBox.Setup.VehicleDefinition;

namespace Melmevo.Tests.SetupModules.GalviVan_Japan
{
    /// <summary>
    /// The GalviVan (Japan) module's vehicle settings (117's VehicleDefinition over its display
    /// Units): a tyre pressure kept in psi is shown in the user's pressure units, follows a change
    /// of units, and is kept when the vehicle is copied or saved and loaded back. (The module's image classes copy its 16 KB settings image by value, which Mono's JIT
    /// cannot compile, so the image itself is not read here.)
    /// </summary>
    public class VehicleUnitsTests
    {
        [Fact]
        public void FrontTyrePressure_HeldInPsi_FollowsTheDisplayUnits()
        {
            var units = new Units { PressureUnits = PressureUnit.Kpa };
            var vehicle = new VehicleDefinition(units, 0, string.Empty);
            vehicle.FrontTyrePressure = new ToleranceValue(30, 2, GpsUnitsConverter.PressurePsiToUserUnitsScale(units.PressureUnits));

            // 30 psi x 6.894757 = 206.84271 kPa, 2 psi = 13.789514 kPa (three decimals)
            Assert.Equal(206.843, vehicle.FrontTyrePressure.Value, 3);
            Assert.Equal(13.790, vehicle.FrontTyrePressure.Tolerance, 3);

            units.PressureUnits = PressureUnit.Bar;

            // 30 psi x 0.06894757 = 2.0684271 bar, 2 psi = 0.13789514 bar
            Assert.Equal(2.068, vehicle.FrontTyrePressure.Value, 3);
            Assert.Equal(0.138, vehicle.FrontTyrePressure.Tolerance, 3);
        }

        [Fact]
        public void CopiedVehicle_KeepsItsTyrePressureAndDriveSide()
        {
            var units = new Units { PressureUnits = PressureUnit.Kpa };
            var vehicle = new VehicleDefinition(units, 0, string.Empty) { IsRightHandDrive = true };
            vehicle.FrontTyrePressure = new ToleranceValue(30, 2, GpsUnitsConverter.PressurePsiToUserUnitsScale(units.PressureUnits));

            var copy = (VehicleDefinition)vehicle.Clone();

            Assert.Equal(206.843, copy.FrontTyrePressure.Value, 3);
            Assert.True(copy.IsRightHandDrive);
        }

        [Fact]
        public void SavedVehicle_LoadsBackInTheDisplayUnits()
        {
            var units = new Units { PressureUnits = PressureUnit.Kpa, DistanceUnits = DistanceUnit.Feet };
            var vehicle = new VehicleDefinition(units, 0, string.Empty) { Name = "Van", ClearVisionStandardDeviationTolerance = 3 };
            vehicle.FrontTyrePressure = new ToleranceValue(30, 2, GpsUnitsConverter.PressurePsiToUserUnitsScale(units.PressureUnits));
            var file = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("Vehicle");
                vehicle.WriteXml(writer);
                writer.WriteEndElement();
            }

            var loaded = new VehicleDefinition(units, 0, string.Empty);
            using (XmlReader reader = XmlReader.Create(new StringReader(file.ToString())))
            {
                loaded.ReadXml(reader);
            }

            Assert.Equal(3, loaded.ClearVisionStandardDeviationTolerance, 3);
            Assert.Equal(206.843, loaded.FrontTyrePressure.Value, 3);
        }
    }
}
