using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Utilities;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The API's requests of the VBOX 3i v3 and VBOX 4 modules (050, 091): the modules the unit
    /// reaches, their channels' live values, and the fields of a module's channels set. Request
    /// types and argument layouts are chosen (README); the reply bodies are the ones the reply
    /// readers (<see cref="ApiExtensions"/>) take.
    /// </summary>
    public static partial class ApiFrames
    {
        /// <summary>[no module (0)]; answered with [RspOK, one section a module: the module and its
        /// <see cref="ResponseCode"/>].</summary>
        public const byte GetAvailableModules = 0x08;

        /// <summary>[no module (0), the modules asked]; answered with [RspOK, then for each module:
        /// the module, its channel count and each channel's value as a 4-byte single, high byte
        /// first].</summary>
        public const byte GetLiveChannelData = 0x09;

        /// <summary>[module, <see cref="ChannelRequests"/>, then for each channel: its index and one
        /// length-prefixed section a requested field, lowest bit first]; answered with [RspOK, one
        /// section a field of each channel, holding 1 when the unit took it]. With no field
        /// requested, the one section given is the status that every channel of the module takes
        /// (the module's channel requests cleared), answered with [RspOK].</summary>
        public const byte SetChannelInformation = 0x0A;

        /// <summary>
        /// The arguments of <see cref="SetChannelInformation"/> for the channels: each channel's
        /// index, then one section a requested field (<see cref="ChannelSection"/>).
        /// </summary>
        public static List<byte> ChannelInformationArguments(IEnumerable<IApiChannel> channels, ChannelRequests requests)
        {
            var arguments = new List<byte> { (byte)requests };
            foreach (var channel in channels)
            {
                arguments.Add(channel.Index);
                foreach (ChannelRequests field in requests.ToFlags())
                {
                    arguments.AddRange(Section(ChannelSection(channel, field)));
                }
            }
            return arguments;
        }

        /// <summary>
        /// The arguments of <see cref="SetChannelInformation"/> for one channel: its index, then one
        /// section a value given (<see cref="ValueSection"/>), in the requested fields' order.
        /// </summary>
        public static List<byte> ChannelInformationArguments(byte channelIndex, ChannelRequests requests, IEnumerable<object> values)
        {
            var arguments = new List<byte> { (byte)requests, channelIndex };
            foreach (var value in values)
            {
                arguments.AddRange(Section(ValueSection(value)));
            }
            return arguments;
        }

        /// <summary>
        /// A field of the channel as the unit takes it: name and units as UTF-8 text, scale and
        /// offset as 4-byte singles (high byte first), the status byte, the extra bytes; the flags
        /// that carry no value (<see cref="ChannelRequests.VisibleChannel"/>,
        /// <see cref="ChannelRequests.LogBitsLength20"/>) an empty section.
        /// </summary>
        public static byte[] ChannelSection(IApiChannel channel, ChannelRequests field)
        {
            switch (field)
            {
                case ChannelRequests.Name: return ValueSection(channel.Name ?? string.Empty);
                case ChannelRequests.Units: return ValueSection(channel.Units ?? string.Empty);
                case ChannelRequests.Scale: return ValueSection(channel.Scale);
                case ChannelRequests.Offset: return ValueSection(channel.Offset);
                case ChannelRequests.Status: return ValueSection(Status(channel));
                case ChannelRequests.ExtraConfigInfo: return channel.ExtraInformation ?? new byte[0];
                default: return new byte[0];
            }
        }

        /// <summary>
        /// A value as a section: text as UTF-8, a status or byte as one byte, a number as a 4-byte
        /// single (high byte first), bytes as they are.
        /// </summary>
        public static byte[] ValueSection(object value)
        {
            switch (value)
            {
                case string text:
                    return Encoding.UTF8.GetBytes(text);
                case ChannelStatusBits status:
                    return new[] { (byte)status };
                case byte b:
                    return new[] { b };
                case byte[] bytes:
                    return bytes;
                default:
                    int bits = BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0);
                    return new[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits };
            }
        }

        /// <summary>
        /// The channel's status byte: logged, sent over CAN, sent over serial (ports 2 to 4 all
        /// set, as the reply readers take it), not usable, from the external CAN bus.
        /// </summary>
        public static ChannelStatusBits Status(IApiChannel channel)
        {
            var status = ChannelStatusBits.None;
            if (channel.IsBeingLogged)
            {
                status |= ChannelStatusBits.LogRequired;
            }
            if (channel.IsBeingSentOverCan)
            {
                status |= ChannelStatusBits.SendCanRequired;
            }
            if (channel.IsBeingSentOverSerial)
            {
                status |= ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required;
            }
            if (!channel.IsUsable)
            {
                status |= ChannelStatusBits.NotInUse;
            }
            if (channel.IsExternalCan)
            {
                status |= ChannelStatusBits.ExternalCanBus;
            }
            return status;
        }

        private static IEnumerable<byte> Section(byte[] data) => new[] { (byte)data.Length }.Concat(data);
    }
}
