/*
 * Splits a raw byte buffer into one framed message plus leftover bytes, and decodes that message
 * into channel values. ExtractData calls AnalyseData, which drops bytes before the first '$',
 * matches the ASCII header up to the first comma and reads the 32-bit channel flags. It then works
 * out the payload length: CalculateMessageLength and CalculateStandardChannelsMessageLength for
 * $VBOX3i, and four bytes per set flag for $NEWCAN. A $VBOX3i payload is decoded by GetVBOXData,
 * which walks it with ReadFromMessage in a fixed flag order, while a $NEWCAN payload fills copies
 * of the channels from the definitions file through PopulateCanData. Each decoded VBoxData is kept
 * in oldVboxData so the next message's time can be compared with it to estimate the sample rate,
 * which makes the order of calls matter.
 */
namespace Melmevo.NetworkComms
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Reflection;
    using Melmevo.DataSource;
    using Melmevo.Core;

    /// <summary>
    /// Class that contains methods to help deal with the binary network data
    /// </summary>
    public class VB3iBinaryDataHelper
    {
        /// <summary>
        /// The vb3i header string
        /// </summary>
        private const string VB3iHeader = "$VBOX3i";

        /// <summary>
        /// The new can header
        /// </summary>
        private const string NewCanHeader = "$NEWCAN";

        /// <summary>
        /// The vb3i message data offset
        /// </summary>
        private const int Vb3iMessageDataOffset = 17;

        /// <summary>
        /// The new can message data offset
        /// </summary>
        private const int NewCanMessageDataOffset = 13;

        /// <summary>
        /// The name of the channel definitions file
        /// </summary>
        private const string ChannelDefinitionConfigFileName = "ChannelsDefinition.xml";

        /// <summary>
        /// Available channels
        /// </summary>
        private List<CanChannel> availableCanChannels;

        /// <summary>
        /// Holds the old VBox data - so we can check the sample rate
        /// </summary>
        private VBoxData oldVboxData = new VBoxData();

        /// <summary>
        /// Gets the list of available channels
        /// </summary>
        private List<CanChannel> AvailableCanChannels
        {
            // Loads the channel definitions on first access only and caches them in
            // availableCanChannels, so later calls on the same instance reuse the list and do not
            // reread the file.
            get
            {
                if (this.availableCanChannels == null)
                {
                    // The definitions file is looked up in the directory that holds the executing
                    // assembly, not in the current working directory.
                    string configFile = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, VB3iBinaryDataHelper.ChannelDefinitionConfigFileName);
                    this.availableCanChannels = ChannelDefinitionsHelper.Instance.ReadChannelsForConfigurationFile(configFile);
                }

                return this.availableCanChannels;
            }
        }

        /// <summary>
        /// Extracts the data from the data buffer
        /// </summary>
        /// <param name="data">The buffer of data</param>
        /// <param name="unProcessedData">Unprocessed data</param>
        /// <returns>Data from the message</returns>
        public IChannelData ExtractData(byte[] data, out byte[] unProcessedData)
        {
            byte[] dataToProcess;
            NetworkDataType datatype;
            uint channels;
            // AnalyseData sets datatype to None when the header is unknown or the buffer is too
            // short for a whole message; the caller then gets null and every byte from the first
            // '$' onward back in unProcessedData.
            this.AnalyseData(data, out dataToProcess, out unProcessedData, out datatype, out channels);
            switch (datatype)
            {
                case NetworkDataType.Vb3i:
                    // The flags read from the header choose which fields GetVBOXData reads, and
                    // the previous decoded sample is passed in for the sample-rate check.
                    var vboxData = this.GetVBOXData(dataToProcess, VBoxType.VBoxIIIDashboard, (VBoxChannel)channels, this.oldVboxData);
                    var standardData = new StandardChannelData();
                    standardData.Data = vboxData;
                    standardData.AvailableChannels = (VBoxChannel)channels;
                    // Replaced only after a $VBOX3i decode, so $NEWCAN messages and incomplete
                    // buffers leave the time reference for the next sample-rate estimate
                    // untouched.
                    this.oldVboxData = vboxData;
                    return standardData;
                case NetworkDataType.NewCan:
                    // Each message gets new CanChannel objects that copy only Name and Units, so
                    // values written by PopulateCanData never touch the cached definitions and a
                    // returned result is not changed by later messages.
                    var canChannels = AvailableCanChannels.Select(c => new CanChannel() { Name = c.Name, Units = c.Units }).ToList();
                    this.PopulateCanData(dataToProcess, VBoxType.VBoxIIIDashboard, canChannels);
                    return new CanChannelData { CanChannels = canChannels };
                // Reached for NetworkDataType.None, meaning no complete message was found in this
                // buffer.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Populates can data channels
        /// </summary>
        /// <param name="data">Input data</param>
        /// <param name="vboxtype">VBox type</param>
        /// <param name="canChannels">Available channels</param>
        private void PopulateCanData(byte[] data, VBoxType vboxtype, List<CanChannel> canChannels)
        {
            Union bu;
            // The i-th channel in the list reads payload bytes 4i to 4i+3, most significant byte
            // first; index counts only channels that found data.
            int index = 0;
            foreach (CanChannel curchannel in canChannels)
            {
                curchannel.IsBeingSentOverSerial = true;
                curchannel.Value = 0;
                // Once a channel finds too few bytes, index is not advanced, so this test stays
                // true and every later channel is also left at 0. Example: a 10-byte payload fills
                // channels 0 and 1 from bytes 0 to 7 and zeroes the rest, since 4*2+3 = 11 is not
                // below 10.
                if (((4 * index) + 3) >= data.Length)
                {
                    curchannel.Value = 0;
                    continue;
                }

                // temp and data are both cleared before the four bytes are stored, so no value
                // from the previous channel carries over.
                bu.temp = 0;
                bu.data = 0;
                bu.b3_MSB = data[index * 4];
                bu.b2 = data[(index * 4) + 1];
                bu.b1 = data[(index * 4) + 2];
                bu.b0_LSB = data[(index * 4) + 3];

                // ExtractData always passes VBoxIIIDashboard, so on that path the value comes from
                // bu.data; the parsed-string branch runs only for VBoxII.
                if (vboxtype == VBoxType.VBoxII)
                {
                    curchannel.Value = double.Parse(CanSignal.ConvertMelmevoUnits(bu.temp), CultureInfo.InvariantCulture);
                }
                else
                {
                    curchannel.Value = bu.data;
                }

                index++;
            }
        }

        /// <summary>
        /// Gets the VBox data
        /// </summary>
        /// <param name="data">Data being read</param>
        /// <param name="vboxtype">Type of the vbox</param>
        /// <param name="availableChannels">Channels that are available</param>
        /// <param name="previousData">The previous data</param>
        /// <returns>VBox data</returns>
        private VBoxData GetVBOXData(byte[] data, VBoxType vboxtype, VBoxChannel availableChannels, VBoxData previousData)
        {
            short ss;
            uint tempInt;
            Union bu;
            // A new VBoxData is built for each message; previousData is only read here, never
            // changed.
            VBoxData vbData = new VBoxData();
            vbData.VBoxType = vboxtype;
            // The previous message's rate, used below to detect a change in rate.
            double sampleRate = previousData.SampleRateHz;
            double sampleRateEstimate;
            // startIndex is advanced by every ReadFromMessage call, so the reads must follow the
            // same flag order and byte widths that CalculateStandardChannelsMessageLength summed;
            // fields that are not kept are still read to step past them.
            int startIndex = 0;

            if ((availableChannels & VBoxChannel.Satellites) == VBoxChannel.Satellites)
            {
                // Status byte: bit 7 is Dgps, bit 6 BrakeTrigger, bit 5 DualAntenna and the low
                // five bits the satellite count. Example: 0xC7 gives Dgps and BrakeTrigger true,
                // DualAntenna false and Satellites 7.
                byte stat1 = (byte)this.ReadFromMessage(data, ref startIndex, 1);
                vbData.Dgps = (stat1 & 0x80) == 0x80;
                stat1 = (byte)(stat1 & (~0x80));
                vbData.BrakeTrigger = (stat1 & 0x40) == 0x40;
                stat1 = (byte)(stat1 & (~0x40));
                vbData.DualAntenna = (stat1 & 0x20) == 0x20;
                stat1 = (byte)(stat1 & (~0x20));
                vbData.Satellites = stat1;
            }

            if ((availableChannels & VBoxChannel.Time) == VBoxChannel.Time)
            {
                // Time is a three-byte count of hundredths of a second. Example: a previous
                // UtcTime of 123.40 is 12340 hundredths; a new count of 12345 gives a gap of 5 and
                // a rate of 100 / 5 = 20 Hz.
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 3);
                sampleRateEstimate = tempInt - ((double)previousData.UtcTime * 100);
                // A gap of zero or less, such as a repeated time or a count that restarted, gives
                // no usable rate, so 20 Hz is used instead.
                if (sampleRateEstimate > 0)
                {
                    vbData.SampleRateHz = Math.Round(100 / sampleRateEstimate, MidpointRounding.AwayFromZero);
                }
                else
                {
                    vbData.SampleRateHz = 20;
                }

                // SampleError is raised when Maths.Compare does not report the new estimate equal
                // to the previous rate; a previous rate of 0 means there is nothing to compare
                // with.
                if ((sampleRate != 0) && !Maths.Compare(vbData.SampleRateHz, sampleRate).Equals(ValueIs.Equal))
                {
                    vbData.SampleError++;
                }

                vbData.UtcTime = tempInt / 100.0;
            }

            // Both coordinates stay 0 when their flag is clear, and they are still converted
            // below.
            int latitude = 0;
            if ((availableChannels & VBoxChannel.Latitude) == VBoxChannel.Latitude)
            {
                latitude = this.ReadFromMessage(data, ref startIndex, 4);
            }

            int longitude = 0;
            if ((availableChannels & VBoxChannel.Longitude) == VBoxChannel.Longitude)
            {
                longitude = this.ReadFromMessage(data, ref startIndex, 4);
            }

            // For these types the raw value divided by 100000 is taken as minutes directly; every
            // other type goes through VBOXIILatLong.
            if (vbData.VBoxType == VBoxType.VBox3 || vbData.VBoxType == VBoxType.VBoxIIIDashboard
                || vbData.VBoxType == VBoxType.VBoxRT1003 || vbData.VBoxType == VBoxType.VBoxRT2002
                || vbData.VBoxType == VBoxType.VBoxRT3003 || vbData.VBoxType == VBoxType.V1302L)
            {
                vbData.LatitudeYMinutes = latitude / 100000.0;
                vbData.LongitudeXMinutes = longitude / 100000.0;
            }
            else
            {
                vbData.LatitudeYMinutes = this.VBOXIILatLong(latitude, vboxtype);
                vbData.LongitudeXMinutes = this.VBOXIILatLong(longitude, vboxtype);
            }

            // The longitude sign is inverted for every type, after either conversion.
            vbData.LongitudeXMinutes = vbData.LongitudeXMinutes * -1;

            if ((availableChannels & VBoxChannel.Speed) == VBoxChannel.Speed)
            {
                // Speed is a two-byte count of hundredths. Example: 1234 becomes 12.34 before
                // division by the constant.
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 2);
                vbData.SpeedKilometresPerHour = tempInt / 100.0 / SpeedConstants.KilometresPerHourToKnots;
            }

            if ((availableChannels & VBoxChannel.Heading) == VBoxChannel.Heading)
            {
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 2);
                vbData.Heading = tempInt / 100.0;
            }

            if ((availableChannels & VBoxChannel.Height) == VBoxChannel.Height)
            {
                // Height is a 24-bit two's-complement value in hundredths. Example: 0xFFFF9C has
                // bit 23 set and 0x1000000 - 0xFFFF9C = 100, giving -1.00 m, while 0x000064 gives
                // 1.00 m.
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 3);
                if ((tempInt & 0x800000) == 0x800000)
                {
                    vbData.HeightMetres = 0x1000000 - (double)tempInt;
                    vbData.HeightMetres = vbData.HeightMetres / -100;
                }
                else
                {
                    vbData.HeightMetres = (float)tempInt / 100f;
                }
            }

            if ((availableChannels & VBoxChannel.VerticalVelocity) == VBoxChannel.VerticalVelocity)
            {
                // Casting to short makes the two bytes signed, so 0xFF38 becomes -200 and then
                // -2.00 before the division.
                ss = (short)this.ReadFromMessage(data, ref startIndex, 2);
                vbData.VerticalVelocityKilometresPerHour = ss / 100.0;
                vbData.VerticalVelocityKilometresPerHour = vbData.VerticalVelocityKilometresPerHour / SpeedConstants.KilometresPerHourToMetresPerSecond;
            }

            if ((availableChannels & VBoxChannel.LongAccelerationG) == VBoxChannel.LongAccelerationG)
            {
                // Signed hundredths of g, read the same way as vertical velocity; 0x00C8 gives
                // 2.00.
                ss = (short)this.ReadFromMessage(data, ref startIndex, 2);
                vbData.LongitudinalAccelerationG = ss / 100.0;
            }

            if ((availableChannels & VBoxChannel.LatAccelerationG) == VBoxChannel.LatAccelerationG)
            {
                    ss = (short)this.ReadFromMessage(data, ref startIndex, 2);
                    vbData.LateralAccelerationG = ss / 100.0;
            }

            // V1302L messages carry a different block after the accelerations, which is handled in
            // the else branch.
            if (vbData.VBoxType != VBoxType.V1302L)
            {
                //  angular velocity
                if ((availableChannels & VBoxChannel.AngularVelocity) == VBoxChannel.AngularVelocity) //// AngularVelocity
                {
                        // Read only to skip the four bytes; the value is not stored.
                        this.ReadFromMessage(data, ref startIndex, 4);
                }

                //  TRACK DISTANCE
                if ((availableChannels & VBoxChannel.Distance) == VBoxChannel.Distance) //// TrackDistanceMetres
                {
                        this.ReadFromMessage(data, ref startIndex, 4);
                }

                // Width of each A2D field is 2 bytes for VBoxII, VBoxProfessional, Shortrange,
                // Remote, Race550 and Race450, and 4 otherwise.
                // CalculateStandardChannelsMessageLength picks the same widths.
                int length = 4;
                switch (vboxtype)
                {
                    case VBoxType.VBoxII:
                    case VBoxType.VBoxProfessional:
                    case VBoxType.Shortrange: // short-range
                    case VBoxType.Remote: // remote
                        length = 2;
                        break;
                    default:
                        if (vboxtype == VBoxType.Race550 || vboxtype == VBoxType.Race450)
                        {
                            length = 2;
                        }

                        break;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_0) == VBoxChannel.InternalA2D_0) //// A2D Channel 1
                {
                    // The raw bits go into bu.temp and the channel value is read back from
                    // bu.data; default(Union) clears the struct first so nothing from an earlier
                    // field remains.
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, length);
                    bu = default(Union);
                    bu.temp = (int)tempInt;
                    vbData.InternalA2D[0].Value = bu.data;
                    vbData.InternalA2D[0].IsBeingSentOverSerial = true;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_1) == VBoxChannel.InternalA2D_1) //// A2D Channel 2
                {
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, length);
                    bu = default(Union);
                    bu.temp = (int)tempInt;
                    vbData.InternalA2D[1].Value = bu.data;
                    vbData.InternalA2D[1].IsBeingSentOverSerial = true;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_2) == VBoxChannel.InternalA2D_2) //// A2D Channel 3
                {
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, length);
                    bu = default(Union);
                    bu.temp = (int)tempInt;
                    vbData.InternalA2D[2].Value = bu.data;
                    vbData.InternalA2D[2].IsBeingSentOverSerial = true;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_3) == VBoxChannel.InternalA2D_3) //// A2D Channel 4
                {
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, length);
                    bu = default(Union);
                    bu.temp = (int)tempInt;
                    vbData.InternalA2D[3].Value = bu.data;
                    vbData.InternalA2D[3].IsBeingSentOverSerial = true;
                }

                if ((availableChannels & VBoxChannel.GlonassSatellites) == VBoxChannel.GlonassSatellites)
                {
                    vbData.GlonassSatellites = (byte)this.ReadFromMessage(data, ref startIndex, 1);
                }

                if ((availableChannels & VBoxChannel.GpsSatellites) == VBoxChannel.GpsSatellites)
                {
                    vbData.GpsSatellites = (byte)this.ReadFromMessage(data, ref startIndex, 1);
                }

                if ((availableChannels & VBoxChannel.DisplacementXVelocity) == VBoxChannel.DisplacementXVelocity) //// DisplacementXAxisVelocity
                {
                    // The three displacement velocities are only skipped, two bytes each.
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.DisplacementYVelocity) == VBoxChannel.DisplacementYVelocity) //// DisplacementYAxisVelocity
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.DisplacementZVelocity) == VBoxChannel.DisplacementZVelocity) //// DisplacementZAxisVelocity
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.Drift) == VBoxChannel.Drift)
                {
                    // The same two bytes are drift in hundredths for ActSmart and a serial number
                    // for every other type.
                    ss = (short)this.ReadFromMessage(data, ref startIndex, 2);
                    if (vboxtype == VBoxType.ActSmart)
                    {
                        vbData.Drift = ss / 100.0;
                    }
                    else
                    {
                        vbData.SerialNumber = ss;
                    }
                }

                string status, info;
                // KalmanFilterCode is set to -1 first and replaced only when the VBoxIIIDashboard
                // path decodes a code; for ActSmart the two bytes are skipped instead.
                if ((availableChannels & VBoxChannel.KalmanFilterStatus) == VBoxChannel.KalmanFilterStatus)
                {
                    vbData.KalmanFilterCode = -1;

                    if (vboxtype == VBoxType.VBoxIIIDashboard)
                    {
                        this.ExtractKalmanFilterStatus(vbData, data, ref startIndex);
                    }
                    else
                    {
                        VBoxData.GetKalmanFilterStatusAsString(-1, out status, out info);
                        if (vboxtype == VBoxType.ActSmart)
                        {
                            this.ReadFromMessage(data, ref startIndex, 2);
                        }
                    }
                }
                else
                {
                    // When the flag is clear, a dashboard sample gets fixed resource strings
                    // saying that no Kalman data was sent.
                    if (vboxtype == VBoxType.VBoxIIIDashboard)
                    {
                        vbData.KalmanFilterStatus = Resources.KalmanFilterStatus_NoData;
                        vbData.KalmanFilterStatusExtraInformation = Resources.KalmanFilterStatusExtraInformation_SendOverSerialNotSelected;
                    }
                    else
                    {
                        VBoxData.GetKalmanFilterStatusAsString(-1, out status, out info);
                    }
                }

                if ((availableChannels & VBoxChannel.SolutionType) == VBoxChannel.SolutionType)
                {
                    // The short cast keeps the sign of the two-byte code before it becomes a
                    // SolutionType.
                    vbData.SolutionType = (SolutionType)(short)this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.HorizontalVelocityAccuracy) == VBoxChannel.HorizontalVelocityAccuracy)
                {
                    // Four-byte count of hundredths, scaled by the same constant as speed.
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 4);
                    vbData.SpeedQualityKilometersPerHour = tempInt / 100.0 / SpeedConstants.KilometresPerHourToKnots;
                }

                if ((availableChannels & VBoxChannel.Latency) == VBoxChannel.Latency) //// MessageOutputTime
                {
                    this.ReadFromMessage(data, ref startIndex, 4);
                }

                if ((availableChannels & VBoxChannel.LatencyDGPS) == VBoxChannel.LatencyDGPS) //// DGPSOutputTime
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.MemoryUsed) == VBoxChannel.MemoryUsed)
                {
                    // The three-byte count becomes a percentage of 980991 and is capped at 100.
                    // Example: 490496 gives about 50.0. 100 * tempInt stays within uint, since the
                    // largest 24-bit count times 100 is below 2^32.
                    tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 3);
                    sampleRateEstimate = (100 * tempInt) / 980991.0;
                    if (sampleRateEstimate > 100)
                    {
                        sampleRateEstimate = 100;
                    }

                    vbData.MemoryUsed = sampleRateEstimate;
                }

                if ((availableChannels & VBoxChannel.Timer) == VBoxChannel.Timer)
                {
                    // Timer is two bytes for VBoxII and VBoxProfessional and four bytes otherwise,
                    // matching the length calculation.
                    if (vboxtype == VBoxType.VBoxII || vboxtype == VBoxType.VBoxProfessional)
                    {
                        tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 2);
                    }
                    else
                    {
                        tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 4);
                    }

                    // For these types the raw bits are passed through bu.temp and read back from
                    // bu.data, as for the A2D channels; other types use the count as is, divided
                    // by 100000 for every type except VBoxII.
                    if (vboxtype == VBoxType.VBox3 || vboxtype == VBoxType.VBoxIIIDashboard ||
                        vboxtype == VBoxType.VBoxRT1003 || vboxtype == VBoxType.VBoxRT2002 ||
                        vboxtype == VBoxType.VBoxRT3003 || vboxtype == VBoxType.ActSmart)
                    {
                        bu = default(Union);
                        bu.temp = (int)tempInt;
                        vbData.TriggerEventTimeSeconds = bu.data;
                    }
                    else
                    {
                        vbData.TriggerEventTimeSeconds = tempInt;
                        if (vboxtype != VBoxType.VBoxII)
                        {
                            vbData.TriggerEventTimeSeconds = vbData.TriggerEventTimeSeconds / 100000;
                        }
                    }
                }

                if ((availableChannels & VBoxChannel.VerticalAccuracy) == VBoxChannel.VerticalAccuracy) //// VerticalAccuracy
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.PitchRateOfChange) == VBoxChannel.PitchRateOfChange) //// PitchRateOfChange
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }

                if ((availableChannels & VBoxChannel.YawRateOfChange) == VBoxChannel.YawRateOfChange) //// YawRateOfChange
                {
                    this.ReadFromMessage(data, ref startIndex, 2);
                }
            }
            else
            {
                // BLACKLIGHT RESERVED
                this.ReadFromMessage(data, ref startIndex, 2);

                // SD Packets
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 4);
                // The packet count is kept in sampleRateEstimate as the divisor for the percentage
                // below. Example: 1000 packets and 250 free give 100 - 25 = 75.
                sampleRateEstimate = Convert.ToDouble(tempInt);

                // SD Free
                tempInt = (uint)this.ReadFromMessage(data, ref startIndex, 4);

                vbData.MemoryUsed = 100 - ((tempInt * 100.0) / sampleRateEstimate);

                // SD Format Status
                this.ReadFromMessage(data, ref startIndex, 2);

                // SD Used (reserved)
                vbData.MemoryUsed = 100;
            }

            return vbData;
        }

        /// <summary>
        /// Extracts the kalman filter status
        /// </summary>
        /// <param name="vboxData">Extract kalman filter data</param>
        /// <param name="data">Byte array for input data</param>
        /// <param name="startIndex">Pointer to the start index in the array</param>
        private void ExtractKalmanFilterStatus(VBoxData vboxData, byte[] data, ref int startIndex)
        {
            // Only the low 12 bits of the two-byte field are kept. Example: 0xF123 becomes 0x123,
            // that is 291, which is then turned into the status and extra-information strings.
            vboxData.KalmanFilterCode = (short)((short)this.ReadFromMessage(data, ref startIndex, 2) & 0x0FFF);
            string status, info;
            VBoxData.GetKalmanFilterStatusAsString(vboxData.KalmanFilterCode, out status, out info);
            vboxData.KalmanFilterStatus = status;
            vboxData.KalmanFilterStatusExtraInformation = info;
        }

        /// <summary>
        /// Reads the specified value from the message
        /// </summary>
        /// <param name="data">Input data</param>
        /// <param name="startIndex">pointer to the start index of the data we want</param>
        /// <param name="count">Length of the data</param>
        /// <returns>Containing message data</returns>
        private int ReadFromMessage(byte[] data, ref int startIndex, int count)
        {
            // Builds a big-endian value by shifting each new byte in below the earlier ones.
            // Example: bytes 01 02 03 with count 3 give 0x010203 = 66051 and move startIndex on by
            // 3.
            int value = 0;
            while (count-- > 0)
            {
                value <<= 8;
                // Bytes are unsigned, so OR-ing them in never sign-extends; only a four-byte read
                // with the top bit set gives a negative int, which callers cast to uint or short
                // as each field needs. Reading past the end of data throws
                // IndexOutOfRangeException, so callers rely on AnalyseData having checked the
                // length.
                value |= data[startIndex++];
            }

            return value;
        }

        /// <summary>
        /// Convert Latitude and longitude data to minutes
        /// </summary>
        /// <param name="value">Input value</param>
        /// <param name="vboxtype">vboxType</param>
        /// <returns>Converted latitude in minutes value</returns>
        private double VBOXIILatLong(int value, VBoxType vboxtype)
        {
            // The sign is held in bit 31 and the magnitude in the remaining bits, so the bit is
            // cleared and the remainder negated.
            if ((value & 0x80000000) == 0x80000000)
            {
                value &= 0x7FFFFFFF;
                value *= -1;
            }

            // The scaled value is split into the part above its last two whole digits, multiplied
            // by 60, plus the rest. Example: 512345678 gives 5123.45678; 5123 / 100 = 51;
            // 5123.45678 - 5100 = 23.45678; adding 51 * 60 = 3060 returns 3083.45678.
            double returnval = value / 100000.0;
            // The integer cast and division truncate toward zero, so a negative input gives the
            // mirrored result, for example -3083.45678.
            value = (int)returnval;
            value /= 100;
            returnval -= value * 100;
            value *= 60;
            returnval += value;
            // ActSmart results are negated again, on top of the sign taken from bit 31.
            if (vboxtype == VBoxType.ActSmart)
            {
                returnval *= -1;
            }

            return returnval;
        }

        /// <summary>
        /// Analyses the data and gets it ready to be processed
        /// </summary>
        /// <param name="data">Original data</param>
        /// <param name="dataToProcess">Data to be processed</param>
        /// <param name="unprocessedData">Data that has not been processed</param>
        /// <param name="datatype">Type of data that is coming in</param>
        /// <param name="channels">List of channels</param>
        private void AnalyseData(byte[] data, out byte[] dataToProcess, out byte[] unprocessedData, out NetworkDataType datatype, out uint channels)
        {
            // These defaults mean no message and survive to the end when the header is unknown.
            datatype = NetworkDataType.None;
            channels = 0;
            int messageLength = 0;
            int dataOffset = 0;

            // first strip off any data
            data = data.SkipWhile(c => c != '$').ToArray();

            // The header is everything up to the first comma, compared as ASCII against the two
            // known header strings.
            var header = data.TakeWhile(c => c != ',').ToArray();
            string headerString = Encoding.ASCII.GetString(header);

            switch (headerString)
            {
                case VB3iBinaryDataHelper.VB3iHeader:
                    {
                        // Needs at least 16 bytes so that the channel flags at offsets 8 to 11 and
                        // the CAN flags at 12 to 15 can be read; the payload itself starts at
                        // offset 17.
                        if (data.Length > VB3iBinaryDataHelper.Vb3iMessageDataOffset - 2)
                        {
                            dataOffset = VB3iBinaryDataHelper.Vb3iMessageDataOffset;
                            datatype = NetworkDataType.Vb3i;

                            // convert to VBox type
                            uint vbox = 0;
                            // Both flag words are big-endian. Example: bytes 00 00 00 03 at offset
                            // 8 give channels 3.
                            for (int index = 0; index < 4; index++)
                            {
                                channels = channels << 8;
                                channels = channels | data[8 + index];
                                vbox <<= 8;
                                vbox |= data[12 + index];
                            }

                            messageLength = this.CalculateMessageLength(VBoxType.VBoxIIIDashboard, (VBoxChannel)channels, vbox);
                        }
                    }

                    break;
                case NewCanHeader:
                    {
                        // Needs at least 12 bytes for the flag word at offsets 8 to 11; the
                        // payload starts at offset 13.
                        if (data.Length > VB3iBinaryDataHelper.NewCanMessageDataOffset - 2)
                        {
                            dataOffset = VB3iBinaryDataHelper.NewCanMessageDataOffset;
                            datatype = NetworkDataType.NewCan;
                            for (int index = 0; index < 4; index++)
                            {
                                channels = channels << 8;
                                channels = channels | data[8 + index];
                            }

                            dataToProcess = new byte[0];
                            unprocessedData = new byte[0];

                            // Each channel flag that is set adds four bytes of data
                            uint size = 0;
                            // Counts the set bits. Example: channels 0x00000007 has three set
                            // bits, so the payload is 4 * 3 + 2 = 14 bytes.
                            for (int i = 0; i < 32; i++)
                            {
                                if ((channels & (1u << i)) == 1u << i)
                                {
                                    size++;
                                }
                            }

                            messageLength = (int)(4 * size) + 2;
                        }
                    }

                    break;
            }

            // The whole message must be present, offset plus payload length. Example: a $VBOX3i
            // payload of 6 bytes needs at least 23 bytes counted from the '$'.
            if (messageLength != 0 && (data.Length >= dataOffset + messageLength))
            {
                dataToProcess = new byte[messageLength];
                Buffer.BlockCopy(data, dataOffset, dataToProcess, 0, messageLength);
                // Any bytes after the message, which may begin the next one, are returned
                // separately; null means the buffer ended exactly at the end of the message.
                int remainingBytes = data.Length - (dataOffset + messageLength);
                if (remainingBytes != 0)
                {
                    unprocessedData = new byte[remainingBytes];
                    Buffer.BlockCopy(data, dataOffset + messageLength, unprocessedData, 0, data.Length - (dataOffset + messageLength));
                }
                else
                {
                    unprocessedData = null;
                }
            }
            else
            {
                // For an incomplete or unknown message, the stripped buffer is returned whole and
                // datatype is forced to None.
                dataToProcess = null;
                unprocessedData = data;
                datatype = NetworkDataType.None;
            }
        }

        /// <summary>
        /// Calculates the message length
        /// </summary>
        /// <param name="vboxType">Type of VBox</param>
        /// <param name="availableChannels">Channels that are available</param>
        /// <param name="oldStyleAvailableCanChannels">Flags of the old style can channels</param>
        /// <returns>Message length</returns>
        private int CalculateMessageLength(VBoxType vboxType, VBoxChannel availableChannels, uint oldStyleAvailableCanChannels)
        {
            int messageLength = 2; // this is the $ and the checksum
            // Standard channels come first, then the old-style CAN fields. GetVBOXData reads only
            // the standard channels, so the CAN bytes counted here stay unread at the end of
            // dataToProcess.
            messageLength += this.CalculateStandardChannelsMessageLength(vboxType, availableChannels);
            // Example: CAN flags 0x01000101 set bits 0, 8 and 24, adding 1 + 2 + 4 = 7 bytes.
            for (int i = 0; i < 32; i++)
            {
                if ((oldStyleAvailableCanChannels & (1u << i)) == 1u << i)
                {
                    if (i < 8)
                    {
                        //// Flags below 8 are one byte, 8 to 23 are two bytes and 24 and above are four bytes
                        messageLength++;
                    }
                    else if (i < 24)
                    {
                        messageLength += 2;
                    }
                    else
                    {
                        messageLength += 4;
                    }
                }
            }

            return messageLength;
        }

        /// <summary>
        /// Calculates the standard channels message length
        /// </summary>
        /// <param name="vboxType">Type of vbox</param>
        /// <param name="availableChannels">Available channels</param>
        /// <returns>Message length</returns>
        private int CalculateStandardChannelsMessageLength(VBoxType vboxType, VBoxChannel availableChannels)
        {
            // Sums one width per set flag. For VBoxIIIDashboard, the type ExtractData passes, the
            // order and every width match the reads in GetVBOXData field for field, and changing
            // one side without the other shifts every later field. Example: only Satellites and
            // Time set gives 1 + 3 = 4.
            int length = 0;
            if ((availableChannels & VBoxChannel.Satellites) == VBoxChannel.Satellites) //// if Status
            {
                length += 1;
            }

            if ((availableChannels & VBoxChannel.Time) == VBoxChannel.Time) //// if Time
            {
                length += 3;
            }

            if ((availableChannels & VBoxChannel.Latitude) == VBoxChannel.Latitude) //// if Latitude
            {
                length += 4;
            }

            if ((availableChannels & VBoxChannel.Longitude) == VBoxChannel.Longitude) //// if Longitude
            {
                length += 4;
            }

            if ((availableChannels & VBoxChannel.Speed) == VBoxChannel.Speed) //// if Velocity
            {
                length += 2;
            }

            if ((availableChannels & VBoxChannel.Heading) == VBoxChannel.Heading) //// if Heading
            {
                length += 2;
            }

            if ((availableChannels & VBoxChannel.Height) == VBoxChannel.Height) //// if Height
            {
                length += 3;
            }

            if ((availableChannels & VBoxChannel.VerticalVelocity) == VBoxChannel.VerticalVelocity) //// if VerticalVelocity
            {
                length += 2;
            }

            if ((availableChannels & VBoxChannel.LongAccelerationG) == VBoxChannel.LongAccelerationG) //// if LongitudinalAcceleration
            {
                length += 2;
            }

            if ((availableChannels & VBoxChannel.LatAccelerationG) == VBoxChannel.LatAccelerationG) //// if LateralAcceleration
            {
                length += 2;
            }

            // For V1302L, no field after the lateral acceleration is counted.
            if (vboxType != VBoxType.V1302L)
            {
                if ((availableChannels & VBoxChannel.AngularVelocity) == VBoxChannel.AngularVelocity) //// if RollAngularVelocity
                {
                    length += 4;
                }

                if ((availableChannels & VBoxChannel.Distance) == VBoxChannel.Distance) //// if TrackDistanceMetres
                {
                    length += 4;
                }

                // Uses the same width rule as GetVBOXData: 2 bytes for the listed older and Race
                // types, 4 otherwise.
                int vbA2DSize = 4;
                switch (vboxType)
                {
                    case VBoxType.VBoxII:
                    case VBoxType.VBoxProfessional:
                    case VBoxType.Shortrange: // short-range
                    case VBoxType.Remote: // remote
                        vbA2DSize = 2;
                        break;
                    default:
                        if (vboxType == VBoxType.Race550 || vboxType == VBoxType.Race450)
                        {
                            vbA2DSize = 2;
                        }

                        break;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_0) == VBoxChannel.InternalA2D_0) //// if A2DChannel 0
                {
                    length += vbA2DSize;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_1) == VBoxChannel.InternalA2D_1) //// if A2DChannel 1
                {
                    length += vbA2DSize;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_2) == VBoxChannel.InternalA2D_2) //// if A2DChannel 2
                {
                    length += vbA2DSize;
                }

                if ((availableChannels & VBoxChannel.InternalA2D_3) == VBoxChannel.InternalA2D_3) //// if A2DChannel 3
                {
                    length += vbA2DSize;
                }

                if ((availableChannels & VBoxChannel.GlonassSatellites) == VBoxChannel.GlonassSatellites) //// if SatellitesUsedInGLONASS
                {
                    length += 1;
                }

                if ((availableChannels & VBoxChannel.GpsSatellites) == VBoxChannel.GpsSatellites) //// if SatellitesUsedInGPS
                {
                    length += 1;
                }

                if ((availableChannels & VBoxChannel.DisplacementXVelocity) == VBoxChannel.DisplacementXVelocity) //// if DisplacementXVelocity
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.DisplacementYVelocity) == VBoxChannel.DisplacementYVelocity) //// if DisplacementYVelocity
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.DisplacementZVelocity) == VBoxChannel.DisplacementZVelocity) //// if DisplacementZVelocity
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.Drift) == VBoxChannel.Drift) //// if Drift
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.KalmanFilterStatus) == VBoxChannel.KalmanFilterStatus) //// if KalmanFilterStatus
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.SolutionType) == VBoxChannel.SolutionType) //// if SolutionType
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.HorizontalVelocityAccuracy) == VBoxChannel.HorizontalVelocityAccuracy) //// if SpeedQuality
                {
                    length += 4;
                }

                if ((availableChannels & VBoxChannel.Latency) == VBoxChannel.Latency) //// if MessageOutputTime
                {
                    length += 4;
                }

                if ((availableChannels & VBoxChannel.LatencyDGPS) == VBoxChannel.LatencyDGPS) //// if DGPSOutputTime
                {
                    length += 2;
                }

                // Three bytes, matching the MemoryUsed read.
                if ((availableChannels & VBoxChannel.MemoryUsed) == VBoxChannel.MemoryUsed) //// if SSDUsed
                {
                    length += 3;
                }

                // Two bytes only for VBoxII and VBoxProfessional, four for every other type.
                if ((availableChannels & VBoxChannel.Timer) == VBoxChannel.Timer) //// if Timer
                {
                    if (vboxType == VBoxType.VBoxII || vboxType == VBoxType.VBoxProfessional)
                    {
                        length += 2;
                    }
                    else
                    {
                        length += 4;
                    }
                }

                if ((availableChannels & VBoxChannel.VerticalAccuracy) == VBoxChannel.VerticalAccuracy) //// if VerticalAccuracy
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.PitchRateOfChange) == VBoxChannel.PitchRateOfChange) //// if PitchRateOfChange
                {
                    length += 2;
                }

                if ((availableChannels & VBoxChannel.YawRateOfChange) == VBoxChannel.YawRateOfChange) //// if YawRateOfChange
                {
                    length += 2;
                }
            }

            return length;
        }

        /// <summary>
        /// Type of network data that is being received
        /// </summary>
        private enum NetworkDataType
        {
            /// <summary>
            /// No valid data
            /// </summary>
            None,

            /// <summary>
            /// Vbox 3i data
            /// </summary>
            Vb3i,

            /// <summary>
            /// New can data
            /// </summary>
            NewCan,
        }
    }
}
