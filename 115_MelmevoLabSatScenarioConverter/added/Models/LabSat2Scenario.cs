using System.IO;
using Melmevo.LabSat;
using ChannelMode = Melmevo.LabSatScenarioConverter.ViewModels.ChannelMode;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Reads the recorder settings from the header of a .LS2 or .LS3 file. The file stays open until
    /// <see cref="Close"/>.
    /// </summary>
    public class LabSat2Scenario
    {
        private readonly FileStream stream;

        /// <param name="labSat">The unit the scenario is for; reading the header needs none.</param>
        /// <param name="path">The .LS2 or .LS3 file.</param>
        public LabSat2Scenario(ILabSat labSat, string path)
        {
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var settings = ReadRadioSettings();
            // Section 2: byte 1 is the quantization code (4 means 2-bit), bytes 4 and 5 the
            // constellations of channels A and B (0 GPS, 1 GLONASS, 2 BeiDou, 255 unused), and byte
            // 19 is 1 when byte 20 holds a third.
            RecorderUserConfiguration = new UserConfiguration
            {
                ChannelABand = (ChannelBand)settings[4],
                ChannelBBand = (ChannelBand)settings[5],
            };
            bool channelA = settings[4] <= (byte)ChannelBand.Beidou;
            bool channelB = settings[5] <= (byte)ChannelBand.Beidou;
            bool twoBit = settings[1] == 4;
            if (settings.Length > 20 && settings[19] == 1)
            {
                ChannelMode = ChannelMode.Unknown;
            }
            else if (channelA && channelB)
            {
                ChannelMode = twoBit ? ChannelMode.Unknown : ChannelMode.SingleBitCombined;
            }
            else if (channelA)
            {
                ChannelMode = twoBit ? ChannelMode.DoubleBitA : ChannelMode.SingleBitA;
            }
            else if (channelB)
            {
                ChannelMode = twoBit ? ChannelMode.DoubleBitB : ChannelMode.SingleBitB;
            }
            else
            {
                ChannelMode = ChannelMode.Unknown;
            }
        }

        public ChannelMode ChannelMode { get; }

        public UserConfiguration RecorderUserConfiguration { get; }

        public void Close()
        {
            stream.Dispose();
        }

        /// <summary>
        /// The header length is a little-endian 32-bit value at offset 12; sections follow from
        /// offset 16 as a 1-byte id, one more byte, a 4-byte little-endian payload length and the
        /// payload.
        /// </summary>
        private byte[] ReadRadioSettings()
        {
            var reader = new BinaryReader(stream);
            stream.Seek(12, SeekOrigin.Begin);
            long headerEnd = reader.ReadInt32();
            long sectionStart = 16;
            while (sectionStart + 6 <= headerEnd)
            {
                stream.Seek(sectionStart, SeekOrigin.Begin);
                int id = reader.ReadByte();
                reader.ReadByte();
                int length = reader.ReadInt32();
                if (id == 2)
                {
                    return reader.ReadBytes(length);
                }

                sectionStart += 6 + length;
            }

            throw new InvalidDataException($"{stream.Name} has no radio settings in its header");
        }

        /// <summary>
        /// The recorder's channel bands.
        /// </summary>
        public class UserConfiguration
        {
            public ChannelBand ChannelABand { get; set; }

            public ChannelBand ChannelBBand { get; set; }
        }
    }
}
