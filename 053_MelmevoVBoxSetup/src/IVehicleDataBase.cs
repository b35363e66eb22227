/*
 * Exposes a vehicle ECU database and a settable database that is currently in use.
 */
namespace Melmevo.VBox.Setup
{
    public interface IVehicleDataBase
    {
        VehicleEcuDataBase VehicleDataBase { get; }

        VehicleEcuDataBase VehicleEcuDataBaseInUse { get; set; }
    }
}
