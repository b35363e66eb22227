// Stand-in for a VBOX unit (a device): the channels of the modules behind it, as the API's channel
// requests (Melmevo.Comms.Serial.ComPort.ApiProtocol.ApiFrames) read and set them for the VBOX
// Test Suite's online connection and the VBOX 3i v3 and VBOX 4 set-up modules: the modules it
// reaches, their channels' fields and live values.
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
                    // [module, the channel indices, the requests]: the sections channel by channel
                    var indices = body.Skip(2).Take(body.Length - 3).ToList();
                    if (body.Length < 4 || indices.Any(i => i >= module.Channels.Count))
                    {
                        return ApiFrames.Reply((byte)ResponseCode.Fail);
                    }
                    foreach (var index in indices)
                    foreach (ChannelRequests field in ((ChannelRequests)body[body.Length - 1]).ToFlags())
                    {
                        var channel = module.Channels[index];
                        sections.Add(field == ChannelRequests.Name ? Encoding.UTF8.GetBytes(channel.Name)
                            : field == ChannelRequests.Units ? Encoding.UTF8.GetBytes(channel.Units)
                            : field == ChannelRequests.Status ? new[] { (byte)channel.Status }
                            : field == ChannelRequests.ExtraConfigInfo ? channel.ExtraConfig
                            : BigEndian(BitConverter.ToInt32(BitConverter.GetBytes(field == ChannelRequests.Scale ? channel.Scale : channel.Offset), 0)));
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

                case ApiFrames.SetChannelInformation:
                    if (body.Length < 3)
                    {
                        return ApiFrames.Reply((byte)ResponseCode.Fail);
                    }
                    SetChannels(body, module, sections);
                    break;

                default:
                    return null;
            }

            return ApiFrames.Reply(new[] { (byte)ResponseCode.RspOK }.Concat(sections.SelectMany(s => new[] { (byte)s.Length }.Concat(s))).ToArray());
        }

        /// <summary>
        /// Answers the requests that name no module: the modules the unit reaches (those it has
        /// channels or memory for), and the live values of the modules' channels asked; null for
        /// the others.
        /// </summary>
        private byte[] AnswerModules(byte[] body)
        {
            switch (body[0])
            {
                case ApiFrames.GetAvailableModules:
                    return ApiFrames.Reply(new[] { (byte)ResponseCode.RspOK }
                        .Concat(LoggedModules.Keys.Union(ModuleMemory.Keys).SelectMany(m => new byte[] { 2, (byte)m, (byte)ResponseCode.RspOK })).ToArray());

                case ApiFrames.GetLiveChannelData:
                    var reply = new List<byte> { (byte)ResponseCode.RspOK };
                    foreach (RecordId id in body.Skip(2))
                    {
                        if (LoggedModules.TryGetValue(id, out LoggedModule module))
                        {
                            reply.Add((byte)id);
                            reply.Add((byte)module.Channels.Count);
                            reply.AddRange(module.Channels.SelectMany(c => BigEndian(BitConverter.ToInt32(BitConverter.GetBytes(c.Value), 0))));
                        }
                    }
                    return ApiFrames.Reply(reply.ToArray());

                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the fields given for each channel ([requests, then index and one section a field
        /// for each channel]); with no field requested, every channel of the module takes the
        /// status given.
        /// </summary>
        private static void SetChannels(byte[] body, LoggedModule module, List<byte[]> sections)
        {
            var fields = ((ChannelRequests)body[2]).ToFlags().Cast<ChannelRequests>().ToList();
            if (fields.Count == 0)
            {
                var status = body.Length > 5 ? (ChannelStatusBits)body[5] : ChannelStatusBits.None;
                module.Channels.ForEach(c => c.Status = status);
                return;
            }

            for (int i = 3; i < body.Length;)
            {
                byte index = body[i++];
                foreach (var field in fields)
                {
                    if (i >= body.Length || i + 1 + body[i] > body.Length)
                    {
                        sections.Add(new byte[] { 0 });
                        continue;
                    }
                    byte[] value = body.Skip(i + 1).Take(body[i]).ToArray();
                    i += 1 + value.Length;
                    bool taken = index < module.Channels.Count;
                    if (taken)
                    {
                        var channel = module.Channels[index];
                        switch (field)
                        {
                            case ChannelRequests.Name: channel.Name = Encoding.UTF8.GetString(value); break;
                            case ChannelRequests.Units: channel.Units = Encoding.UTF8.GetString(value); break;
                            case ChannelRequests.Scale: channel.Scale = Single(value); break;
                            case ChannelRequests.Offset: channel.Offset = Single(value); break;
                            case ChannelRequests.Status: channel.Status = (ChannelStatusBits)value[0]; break;
                            case ChannelRequests.ExtraConfigInfo: channel.ExtraConfig = value; break;
                        }
                    }
                    sections.Add(new[] { taken ? (byte)1 : (byte)0 });
                }
            }
        }

        private static float Single(byte[] value) =>
            BitConverter.ToSingle(BitConverter.GetBytes((value[0] << 24) | (value[1] << 16) | (value[2] << 8) | value[3]), 0);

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

            public string Name { get; set; }

            public string Units { get; set; }

            public ChannelStatusBits Status { get; set; }

            public float Scale { get; set; } = 1f;

            public float Offset { get; set; }

            public byte[] ExtraConfig { get; set; } = new byte[0];

            /// <summary>The channel's live value.</summary>
            public float Value { get; set; }
        }
    }
}
