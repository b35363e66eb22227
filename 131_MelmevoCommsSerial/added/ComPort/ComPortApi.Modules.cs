using System;
using System.Collections.Generic;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    public partial class ApiPort
    {
        /// <summary>
        /// Asks the module the fields requested: ok with the module's answer (whether it is active,
        /// its unit type, serial number, version and channel count) when the unit replied.
        /// </summary>
        public (bool ok, (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels) information) GetModuleInformation(RecordId moduleId, ModuleRequests requests) =>
            Send(ApiFrames.GetModuleInformation, moduleId, new[] { (byte)requests }, DefaultTimeout).ModuleInformation(requests);
    }
}
