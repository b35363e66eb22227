/*
 * Defines a serial IMU module type that adds no members of its own and inherits all its behaviour
 * from VboxApiModuleWithCalibration.
 */
using System;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public class VBoxApiSerialImu : VboxApiModuleWithCalibration
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor and does no further setup.
        /// </summary>
        public VBoxApiSerialImu(ComPort port, IVBoxApi vboxApi, RecordId id, ushort unitType, int serialNumber,
            Version version, ApiProtocol.ResponseCode code) : base(port, vboxApi, id, unitType, serialNumber,
            version, code)
        {
        }
    }
}
