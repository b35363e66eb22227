namespace Melmevo.VBox.Setup
{
    public partial class VehicleDefinition
    {
        /// <summary>Bytes of the plain VIN mask (one per VIN character), as the settings file reads it.</summary>
        public const int LengthOfVehicleIdentificationNumberMask = 17;

        /// <summary>Bytes of the bar-code mask, as the settings file reads it.</summary>
        public const int LengthOfVehicleIdentificationNumberBarCodeMask = 23;
    }
}
