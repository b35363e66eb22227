extern alias GalviVanJapan;

using Melmevo.DataSource;
using Xunit;
using ToleranceValue = GalviVanJapan::Melmevo.VBox.Setup.ToleranceValue;
using Units = GalviVanJapan::Melmevo.VBox.Setup.Units;
using VehicleDefinition = GalviVanJapan::Melmevo.VBox.Setup.VehicleDefinition;

namespace Melmevo.Tests.SetupModules.GalviVan_Japan
{
    /// <summary>
    /// The GalviVan (Japan) module's vehicle settings (117's VehicleDefinition over its display
    /// Units): a tyre pressure kept in psi is shown in the user's pressure units, and follows a change
    /// of units. (The module's image classes copy its 16 KB settings image by value, which Mono's JIT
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
    }
}
