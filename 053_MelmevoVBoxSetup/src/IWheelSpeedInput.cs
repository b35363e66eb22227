using Melmevo.VBox.Setup.Eeprom;
using System.Collections.Generic;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    public interface IWheelSpeedInput
    {
        /// <summary>
        /// Lever arm offset from the antenna to the wheel speed source.
        /// </summary>
        ImuLeverArmOffsets AntennaToWheelSpeedOffset { get; set; }

        /// <summary>
        /// This array can be any wheel speed input,
        /// It can either be a module on the CAN network or an internal A2D.
        /// </summary>
        CanModuleChannel[] WheelSpeedInputs { get; set; }

        /// <summary>
        /// This is a vehicle data base that is designed to be used
        /// </summary>
        VehicleEcuDataBase WheelSpeedVehicleDataBase { get; }

        /// <summary>
        /// Command to clear the WheelSpeedInput, therefore sets inputIdentifier to 0.
        /// Not always required but has been implemented in some modules.
        /// </summary>
        ICommand ClearWheelSpeedInput { get; }

        /// <summary>
        /// Returns true if the module CAN Rx identifier is set, and therefore all Rx identifiers as internal analogue to digital sources are always available.
        /// </summary>
        bool IsWheelSpeedInputSupported { get; }

        /// <summary>
        /// Each entry pairs an eeprom address with the bytes stored there.
        /// </summary>
        List<(uint eepromAddress, byte[] data)> GetWheelSpeedEepromData();

        /// <summary>
        /// Takes entries in the same address and byte form that GetWheelSpeedEepromData returns.
        /// </summary>
        void SetWheelSpeedEepromData(List<(uint eepromAddress, byte[] data)> newData);
    }
}
