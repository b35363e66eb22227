using System;
using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>
        /// Saves raw logger records (a unit's internal memory as downloaded) as a VBO file. The data
        /// is split into records of the length the log channels give (<see cref="RawRecordLayout"/>);
        /// bytes after the last whole record are left out. Each standard channel is scaled as the
        /// DBN reader scales it (time in hundredths of a second, latitude and longitude in
        /// hundred-thousandths of a minute with longitude positive west, speed, heading and height
        /// in hundredths, vertical velocity signed hundredths of m/s); the satellites byte keeps its
        /// flag bits. Logged channels the VBO columns have no place for are skipped. Each CAN
        /// channel (name, units) is a big-endian single.
        /// </summary>
        public static void SaveToVbo(List<byte> data, uint logChannels1, uint logChannels2, List<Tuple<string, string>> canChannels, string fileName)
        {
            canChannels = canChannels ?? new List<Tuple<string, string>>();
            VBoxChannel channels = RawRecordLayout.Channels(logChannels1, logChannels2);
            int recordLength = RawRecordLayout.RecordLength(channels, canChannels.Count);
            int records = recordLength == 0 ? 0 : data.Count / recordLength;

            var file = new ParsedData();
            var values = file.Data;
            bool Has(VBoxChannel channel) => (channels & channel) == channel;
            if (Has(VBoxChannel.Satellites))
            {
                values.Satellites = new List<byte>();
                values.Dgps = new List<byte>();
                values.BrakeTrigger = new List<byte>();
                values.DualAntenna = new List<byte>();
            }
            if (Has(VBoxChannel.Time)) values.UtcTime = new List<TimeSeconds>();
            if (Has(VBoxChannel.Latitude)) values.LatitudeMinutes = new List<LatitudeMinutes>();
            if (Has(VBoxChannel.Longitude)) values.LongitudeMinutes = new List<LongitudeMinutes>();
            if (Has(VBoxChannel.Speed)) values.SpeedKilometresPerHour = new List<SpeedKilometresPerHour>();
            if (Has(VBoxChannel.Heading)) values.Heading = new List<AngleDegrees>();
            if (Has(VBoxChannel.Height)) values.HeightMetres = new List<DistanceMetres>();
            if (Has(VBoxChannel.VerticalVelocity)) values.VerticalVelocityKilometresPerHour = new List<SpeedKilometresPerHour>();
            values.Can = new List<File.CanData>();
            foreach (var can in canChannels)
            {
                values.Can.Add(new File.CanData(can.Item1, can.Item2));
            }

            for (int record = 0; record < records; record++)
            {
                int position = record * recordLength;
                for (int bit = 0; bit < 64; bit++)
                {
                    var channel = (VBoxChannel)(1UL << bit);
                    if (!Has(channel))
                    {
                        continue;
                    }

                    int length = RawRecordLayout.ChannelLength(channel);
                    long raw = 0;
                    for (int i = 0; i < length; i++)
                    {
                        raw = raw << 8 | data[position + i];
                    }

                    position += length;
                    switch (channel)
                    {
                        case VBoxChannel.Satellites:
                            values.Satellites.Add((byte)(raw & 0x1F));
                            values.DualAntenna.Add((byte)((raw & 0x20) != 0 ? 1 : 0));
                            values.BrakeTrigger.Add((byte)((raw & 0x40) != 0 ? 1 : 0));
                            values.Dgps.Add((byte)((raw & 0x80) != 0 ? 1 : 0));
                            break;
                        case VBoxChannel.Time:
                            values.UtcTime.Add(raw / 100.0);
                            break;
                        case VBoxChannel.Latitude:
                            values.LatitudeMinutes.Add((int)raw / 100000.0);
                            break;
                        case VBoxChannel.Longitude:
                            values.LongitudeMinutes.Add(-((int)raw / 100000.0));
                            break;
                        case VBoxChannel.Speed:
                            values.SpeedKilometresPerHour.Add(raw / 100.0);
                            break;
                        case VBoxChannel.Heading:
                            values.Heading.Add(raw / 100.0);
                            break;
                        case VBoxChannel.Height:
                            values.HeightMetres.Add(raw / 100.0);
                            break;
                        case VBoxChannel.VerticalVelocity:
                            values.VerticalVelocityKilometresPerHour.Add((short)raw / 100.0 / Melmevo.Global.Constants.Velocity.KMHtoMetresPerSecond());
                            break;
                    }
                }

                foreach (var can in values.Can)
                {
                    int bits = data[position] << 24 | data[position + 1] << 16 | data[position + 2] << 8 | data[position + 3];
                    can.Data.Add(BitConverter.ToSingle(BitConverter.GetBytes(bits), 0));
                    position += RawRecordLayout.CanChannelLength;
                }
            }

            file.Details.LineCount = records;
            SaveToVbo(file, fileName);
        }
    }
}
