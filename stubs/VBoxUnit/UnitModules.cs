// Stand-in for a VBOX unit (a device): the modules behind it. It answers the API's module memory
// requests (Melmevo.Comms.Serial.ComPort.ApiProtocol.ApiFrames) for the modules it is given, and
// the requests of a multi-function display (DSP03) on its CAN bus (MfdProtocol), the same
// definitions the programs use, and keeps the debug velocity its outputs are tested with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>The memory of each module the unit reaches through its API.</summary>
        public Dictionary<RecordId, byte[]> ModuleMemory { get; } = new Dictionary<RecordId, byte[]>();

        /// <summary>The display on the unit's CAN bus, or null when there is none.</summary>
        public Display Dsp03 { get; set; }

        /// <summary>True while the outputs follow <see cref="DebugVelocity"/>.</summary>
        public bool IsInDebugVelocityMode { get; private set; }

        /// <summary>The velocity last sent for debug velocity mode, in hundredths.</summary>
        public ushort DebugVelocity { get; private set; }

        /// <summary>Bytes of an API request before its request type.</summary>
        private const int ApiRequestHeaderLength = 3;

        private byte[] AnswerApi(byte[] request)
        {
            byte[] body = request.Skip(ApiRequestHeaderLength).Take(request.Length - ApiRequestHeaderLength - 2).ToArray();
            if (body.Length >= 2 && AnswerModules(body) is byte[] modules)
            {
                return modules;
            }
            if (body.Length >= 2 && LoggedModules.TryGetValue((RecordId)body[1], out LoggedModule module))
            {
                byte[] answer = AnswerChannels(body, module);
                if (answer != null)
                {
                    return answer;
                }
            }

            if (body.Length < 2 || !ModuleMemory.TryGetValue((RecordId)body[1], out byte[] memory))
            {
                return ApiFrames.Reply((byte)ResponseCode.Fail);
            }

            switch (body[0])
            {
                case ApiFrames.GetModuleInformation:
                    // one section: the memory size, most significant byte first
                    return ApiFrames.Reply((byte)ResponseCode.RspOK, 4, 0, 0, (byte)(memory.Length >> 8), (byte)memory.Length);

                case ApiFrames.GetModuleEeprom:
                    {
                        int address = (body[2] << 8) | body[3];
                        int count = body[4];
                        if (address + count > memory.Length)
                        {
                            return ApiFrames.Reply((byte)ResponseCode.RspOK, 0, (byte)count);
                        }
                        return ApiFrames.Reply(new byte[] { (byte)ResponseCode.RspOK, 1, (byte)count }.Concat(memory.Skip(address).Take(count)).ToArray());
                    }

                case ApiFrames.SetModuleEeprom:
                    {
                        int address = (body[2] << 8) | body[3];
                        int count = body[4];
                        if (address + count > memory.Length || body.Length < 5 + count)
                        {
                            return ApiFrames.Reply((byte)ResponseCode.RspOK, 0, 1);
                        }
                        Array.Copy(body, 5, memory, address, count);
                        return ApiFrames.Reply((byte)ResponseCode.RspOK, 1, 0);
                    }

                default:
                    return ApiFrames.Reply((byte)ResponseCode.Fail);
            }
        }

        private byte[] AnswerDisplay(byte[] body)
        {
            if (Dsp03 == null || body.Length < 5 || ((body[1] << 24) | (body[2] << 16) | (body[3] << 8) | body[4]) != Dsp03.SerialNumber)
            {
                return StandardProtocol.Reply(false);
            }

            byte[] arguments = body.Skip(5).ToArray();
            switch (body[0])
            {
                case MfdProtocol.ReadMemory:
                    {
                        int address = (arguments[0] << 8) | arguments[1];
                        int count = arguments[2];
                        return address + count > Dsp03.Memory.Length
                            ? StandardProtocol.Reply(false)
                            : DataReply(Dsp03.Memory.Skip(address).Take(count).ToList());
                    }

                case MfdProtocol.WriteMemory:
                    {
                        int address = (arguments[0] << 8) | arguments[1];
                        int count = arguments[2];
                        if (address + count > Dsp03.Memory.Length || arguments.Length < 3 + count)
                        {
                            return StandardProtocol.Reply(false);
                        }
                        Array.Copy(arguments, 3, Dsp03.Memory, address, count);
                        return StandardProtocol.Reply(true);
                    }

                case MfdProtocol.ReadParameterName:
                    return DataReply(arguments[0] < Dsp03.Parameters.Count
                        ? Encoding.ASCII.GetBytes(Dsp03.Parameters[arguments[0]])
                        : new byte[0]);

                default:
                    return DataReply(new[] { Dsp03.EepromVersion });
            }
        }

        /// <summary>A display's reply carrying data: [FF, 01, n, data, CRC].</summary>
        private static byte[] DataReply(IList<byte> data) =>
            StandardProtocol.Reply(true, new[] { (byte)data.Count }.Concat(data).ToArray());

        /// <summary>
        /// A multi-function display (DSP03) on the unit's CAN bus: its serial number, memory image,
        /// parameter names and the version of its memory layout.
        /// </summary>
        public sealed class Display
        {
            /// <summary>Bytes of the display's memory image (the set-up program reads that many).</summary>
            public const int MemorySize = 2680;

            public Display(int serialNumber, byte eepromVersion, IEnumerable<string> parameters, byte[] memory = null)
            {
                SerialNumber = serialNumber;
                EepromVersion = eepromVersion;
                Parameters = parameters.ToList();
                Memory = memory ?? new byte[MemorySize];
            }

            public int SerialNumber { get; }

            public byte EepromVersion { get; }

            public List<string> Parameters { get; }

            public byte[] Memory { get; }
        }
    }
}
