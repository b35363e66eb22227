namespace VBOXTestSuite.Online
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.Comms.Serial.ComPort;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using ResponseCode = Melmevo.Comms.Serial.ComPort.ApiProtocol.ResponseCode;

    /// <summary>
    /// The unit's module API as the online connection asks it (<see cref="LoggedChannelsManager"/>):
    /// the modules behind the unit and each module's information, over the port's API
    /// (<see cref="ApiPort"/>).
    /// </summary>
    public class ApiProtocol
    {
        private readonly ApiPort api;

        public ApiProtocol(ApiPort api)
        {
            this.api = api;
        }

        /// <summary>The module fields asked.</summary>
        public enum ModuleRequests : byte
        {
            /// <summary>The module's identity (its serial number).</summary>
            ios = Melmevo.Comms.Serial.ComPort.ApiProtocol.ModuleRequests.SerialNumber,
        }

        /// <summary>The modules that answer, each with its answer's response code.</summary>
        public IEnumerable<(RecordId Module, ResponseCode Status)> GetAvailableModules()
        {
            foreach (RecordId module in Enum.GetValues(typeof(RecordId)).Cast<RecordId>().Where(c => c != RecordId.None))
            {
                var reply = this.api.GetModuleInformation(module, Melmevo.Comms.Serial.ComPort.ApiProtocol.ModuleRequests.Active);
                if (reply.ok && reply.information.active == ResponseCode.RspOK)
                {
                    yield return (module, ResponseCode.RspOK);
                }
            }
        }

        /// <summary>The module's answer to the fields asked.</summary>
        public (ResponseCode status, ModuleInformation moduleInformation) GetModuleInformation(RecordId module, ModuleRequests requests)
        {
            var reply = this.api.GetModuleInformation(module, (Melmevo.Comms.Serial.ComPort.ApiProtocol.ModuleRequests)requests);
            return (reply.ok ? ResponseCode.RspOK : ResponseCode.Fail, new ModuleInformation(reply.information.serialNumber, reply.information.unitType, reply.information.version));
        }

        /// <summary>What a module says of itself.</summary>
        public class ModuleInformation
        {
            public ModuleInformation(int serialNo, ushort unitType, Version version)
            {
                this.SerialNo = serialNo;
                this.UnitType = unitType;
                this.Version = version;
            }

            public int SerialNo { get; }

            public ushort UnitType { get; }

            public Version Version { get; }
        }
    }
}
