// Stand-in for a VBOX unit (a device): the channels of the modules behind it, as the API's channel
// requests (Melmevo.Comms.Serial.ComPort.ApiProtocol.ApiFrames) read and set them for the VBOX
// Test Suite's online connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>The modules whose channels the unit reports, by module.</summary>
        public Dictionary<RecordId, LoggedModule> LoggedModules { get; } = new Dictionary<RecordId, LoggedModule>();

        private byte[] AnswerChannels(byte[] body, LoggedModule module)
        {
            var sections = new List<byte[]>();
            switch (body[0])
            {
                case ApiFrames.GetModuleInformation:
                    foreach (ModuleRequests field in ((ModuleRequests)body[2]).ToFlags())
                    {
                        switch (field)
                        {
                            case ModuleRequests.Active: sections.Add(new[] { (byte)ResponseCode.RspOK }); break;
                            case ModuleRequests.ChannelCount: sections.Add(new[] { (byte)module.Channels.Count }); break;
                            case ModuleRequests.SerialNumber: sections.Add(BigEndian(module.SerialNumber)); break;
                            case ModuleRequests.UnitType: sections.Add(new[] { (byte)(module.UnitType >> 8), (byte)module.UnitType }); break;
                            case ModuleRequests.Version: sections.Add(new[] { (byte)module.Version.Major, (byte)module.Version.Minor, (byte)(module.Version.Build >> 8), (byte)module.Version.Build }); break;
                            default: sections.Add(BigEndian(ModuleMemory.TryGetValue((RecordId)body[1], out byte[] memory) ? memory.Length : 0)); break;
                        }
                    }
                    break;

                case ApiFrames.GetActiveChannels:
                    sections.Add(new[] { body[1] }.Concat(module.Channels.SelectMany((c, i) => new[] { (byte)i, (byte)c.Status })).ToArray());
                    break;

                case ApiFrames.GetChannelInformation:
                    if (body.Length < 4 || body[2] >= module.Channels.Count)
                    {
                        return ApiFrames.Reply((byte)ResponseCode.Fail);
                    }
                    foreach (ChannelRequests field in ((ChannelRequests)body[3]).ToFlags())
                    {
                        var channel = module.Channels[body[2]];
                        sections.Add(field == ChannelRequests.Name ? Encoding.UTF8.GetBytes(channel.Name)
                            : field == ChannelRequests.Units ? Encoding.UTF8.GetBytes(channel.Units)
                            : field == ChannelRequests.Status ? new[] { (byte)channel.Status }
                            : field == ChannelRequests.ExtraConfigInfo ? new byte[0]
                            : BigEndian(BitConverter.ToInt32(BitConverter.GetBytes(field == ChannelRequests.Scale ? 1f : 0f), 0)));
                    }
                    break;

                case ApiFrames.SetChannelStatus:
                    if (body.Length < 5 || body[2] >= module.Channels.Count || body[3] != (byte)ChannelRequests.Status)
                    {
                        return ApiFrames.Reply((byte)ResponseCode.Fail);
                    }
                    module.Channels[body[2]].Status = (ChannelStatusBits)body[4];
                    sections.Add(new byte[] { 1 });
                    break;

                default:
                    return null;
            }

            return ApiFrames.Reply(new[] { (byte)ResponseCode.RspOK }.Concat(sections.SelectMany(s => new[] { (byte)s.Length }.Concat(s))).ToArray());
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        /// <summary>A module behind the unit: its unit type, serial number, version and channels.</summary>
        public sealed class LoggedModule
        {
            public LoggedModule(ushort unitType, int serialNumber, Version version, IEnumerable<LoggedChannel> channels)
            {
                UnitType = unitType;
                SerialNumber = serialNumber;
                Version = version;
                Channels = channels.ToList();
            }

            public ushort UnitType { get; }

            public int SerialNumber { get; }

            public Version Version { get; }

            public List<LoggedChannel> Channels { get; }
        }

        /// <summary>A channel of a module: its name, units and where it goes (<see cref="ChannelStatusBits"/>).</summary>
        public sealed class LoggedChannel
        {
            public LoggedChannel(string name, string units, ChannelStatusBits status)
            {
                Name = name;
                Units = units;
                Status = status;
            }

            public string Name { get; }

            public string Units { get; }

            public ChannelStatusBits Status { get; set; }
        }
    }
}
