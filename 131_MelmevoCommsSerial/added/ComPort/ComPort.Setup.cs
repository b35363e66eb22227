using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The port members the set-up modules (053) call: revisions, GPS engine messages, CAN module
    /// channels and their live data, the ADAS lines kept in the unit's flash, the CAN bus switch,
    /// the VBOX Manager display and the ADAS set-up sent to the targets. All go over the standard
    /// protocol (<see cref="StandardProtocol"/>): a <see cref="StandardProtocol.VBoxCommand"/> with a
    /// sub-command, answered with [FF, 01, n, n data bytes, CRC] (<see cref="SetupProtocol"/>), or
    /// memory reads and writes. The sub-commands that <see cref="VBoxSubCommand"/> does not name are
    /// chosen in <see cref="SetupProtocol"/> (README).
    /// </summary>
    public partial class ComPort
    {
        /// <summary>
        /// The u-blox acknowledgement (class 05, id 01) of the SBAS configuration message (06 16)
        /// that the VBOX Lite's DGPS switch sends, as the GPS message text holds it.
        /// </summary>
        public const string VboxLiteEnableDisableDgpsReply = "\u00B5\u0062\u0005\u0001\u0002\u0000\u0006\u0016";

        private VBoxData vboxData;

        /// <summary>
        /// The last VBOX sample the port received; bindings hear of a new one by its name.
        /// </summary>
        public VBoxData VBoxData
        {
            get => vboxData;
            set
            {
                vboxData = value;
                RaisePropertyChanged(nameof(VBoxData));
            }
        }

        private Melmevo.DataSource.Nmea.NmeaData nmeaData;

        /// <summary>
        /// The last NMEA sentences the port received from a unit that sends NMEA; bindings hear of
        /// a new one by its name.
        /// </summary>
        public Melmevo.DataSource.Nmea.NmeaData NmeaData
        {
            get => nmeaData;
            set
            {
                nmeaData = value;
                RaisePropertyChanged(nameof(NmeaData));
            }
        }

        /// <summary>True when the unit is streaming its VBOX data on the open port.</summary>
        public bool IsReceivingVBoxComms => IsReceivingComms;

        /// <summary>
        /// Stops the unit's GPS engine without quieting the unit first.
        /// </summary>
        public bool StopGPS() => StopGPS(true, false);

        /// <summary>
        /// Makes the unit load its settings memory again and then changes the port to the baud rate.
        /// </summary>
        public bool ReloadEEPROM_StandardProtocol(SerialBaudRate newBaudRate) => ReloadEEPROM_StandardProtocol(newBaudRate.ToString());

        /// <summary>
        /// Asks the unit to take the settings named (flags, high byte first) from its settings
        /// memory; the unit answers with an ACK.
        /// </summary>
        public bool UpdateSettings(VBoxSettingsToUpdate settings) =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.UpdateSettings, BigEndian((int)settings)), 5000);

        /// <summary>
        /// Writes the blocks of the settings memory from the address that differ from the
        /// original bytes (all of them when there are none).
        /// </summary>
        public bool UploadToUnit_StandardProtocol(int address, List<byte> data, List<byte> originalData, bool unlockRequired) =>
            UploadEEPROM(ProtocolTypes.Standard, address, data, originalData, unlockRequired);

        /// <summary>Re-initialises the unit's CAN bus (after a change of speed).</summary>
        public bool ReinitialiseCAN_StandardProtocol() =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ReinitialiseCAN), 5000);

        /// <summary>Fully initialises the unit's GPS engine (a cold start).</summary>
        public bool ColdStart_StandardProtocol() =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.GpsColdStart), 5000);

        /// <summary>The unit's firmware revision, the first byte of its revisions reply.</summary>
        public bool GetFirmwareRevision(out byte revision) => FirstByte(VBoxQuery((byte)VBoxSubCommand.ReportRevision), out revision);

        /// <summary>The unit's hardware revision.</summary>
        public bool GetHardwareRevision(out byte revision) => FirstByte(VBoxQuery((byte)VBoxSubCommand.ReportHardware), out revision);

        /// <summary>The revision text of the GPS engine's firmware; empty when the unit did not answer.</summary>
        public string GetGpsRevision() => Text(VBoxQuery((byte)VBoxSubCommand.ReportGPSVersion));

        /// <summary>
        /// The internal battery's voltage as text (the reply is the voltage in millivolts, high
        /// byte first); empty when the unit did not answer.
        /// </summary>
        public string GetInternalVoltage()
        {
            byte[] reply = VBoxQuery((byte)VBoxSubCommand.ReportInternalBattery);
            return reply == null || reply.Length < 2 ? string.Empty : ((reply[0] << 8 | reply[1]) / 1000.0).ToString("0.00 V", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The unit's internal analogue inputs, one float per input (high byte first); null when
        /// the unit did not answer.
        /// </summary>
        public float[] WatchInternalADC_StandardProtocol()
        {
            byte[] reply = VBoxQuery((byte)VBoxSubCommand.WatchInternalADC);
            return reply == null ? null : Enumerable.Range(0, reply.Length / 4).Select(i => ToSingle(reply, i * 4)).ToArray();
        }

        /// <summary>
        /// Sends a message to the unit's (first) GPS engine and returns its reply as text.
        /// </summary>
        public string SendGpsEngineMessage_StandardProtocol(string message, short unitType, GpsEngineType engineType, byte firmwareRevision)
        {
            SendGpsEngineMessage_StandardProtocol(message, unitType, engineType, firmwareRevision, out byte[] response);
            return Text(response);
        }

        /// <summary>
        /// Sends a message to the unit's first GPS engine; response is its reply (empty when none came).
        /// </summary>
        public bool SendGpsEngineMessage_StandardProtocol(string message, short unitType, GpsEngineType engineType, byte firmwareRevision, out byte[] response) =>
            SendToGpsEngine(SetupProtocol.GpsEngineMessage, message, out response);

        /// <summary>
        /// Sends a message to the unit's second GPS engine; response is its reply (empty when none came).
        /// </summary>
        public bool SendGpsEngine2Message_StandardProtocol(string message, short unitType, GpsEngineType engineType, byte firmwareRevision, out byte[] response) =>
            SendToGpsEngine(SetupProtocol.GpsEngine2Message, message, out response);

        /// <summary>
        /// The Javad engine's type and revision, from the GPS revision text (the extended form
        /// asks the engine to send its firmware revision again first).
        /// </summary>
        public (GpsEngineType, string) GetJavadEngineTypeAndRevision(short unitType, byte firmwareRevision, bool useExtended)
        {
            if (useExtended)
            {
                StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ForceGPSFirmware));
            }
            return EngineTypeAndRevision(GetGpsRevision());
        }

        /// <summary>The SX/SL engine's type and revision, from the GPS revision text.</summary>
        public (GpsEngineType, string) GetSxSlEngineTypeAndRevision() => EngineTypeAndRevision(GetGpsRevision());

        /// <summary>
        /// Asks the CAN module with the serial number to send the live value of the channel.
        /// </summary>
        public bool CanChannelSetupLiveDataRequest(int serialNumber, int channelIndex) =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.CanLiveDataSetup, SerialAndChannel(serialNumber, channelIndex)));

        /// <summary>Stops the live value requested from a CAN module channel.</summary>
        public bool CanChannelClearLiveDataRequest() =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.CanLiveDataClear));

        /// <summary>
        /// The live value of a CAN module channel: 4 bytes, high byte first, a float when the
        /// module sends floats, else a signed integer.
        /// </summary>
        public bool CanChannelRequestLiveData(int serialNumber, int channelIndex, bool isMelmevoFloat, out float value)
        {
            value = 0;
            byte[] reply = VBoxQuery(SetupProtocol.CanLiveDataRead, SerialAndChannel(serialNumber, channelIndex));
            if (reply == null || reply.Length < 4)
            {
                return false;
            }
            value = isMelmevoFloat ? ToSingle(reply, 0) : reply[0] << 24 | reply[1] << 16 | reply[2] << 8 | reply[3];
            return true;
        }

        /// <summary>
        /// Reads or writes one section of a CAN module channel's configuration (8 bytes): a read
        /// fills data with the module's bytes, a write sends them and data takes the module's echo.
        /// </summary>
        public bool CanModuleReadWriteChannelData(int serialNumber, int channel, ReadWriteConfig readWrite, Enum configBit, List<byte> data)
        {
            byte[] request = SerialAndChannel(serialNumber, channel).Concat(new[] { (byte)readWrite, Convert.ToByte(configBit) }).Concat(data).ToArray();
            byte[] reply = VBoxQuery(SetupProtocol.CanModuleChannelData, request);
            if (reply == null)
            {
                return false;
            }
            data.Clear();
            data.AddRange(reply);
            return true;
        }

        /// <summary>
        /// Switches the unit's CAN bus configuration; actualOutput is the configuration the unit
        /// then has (its reply), else the one asked for.
        /// </summary>
        public bool SetMelmevoBus(byte configuration, out byte actualOutput)
        {
            byte[] reply = VBoxQuery(SetupProtocol.CanBusConfiguration, configuration);
            actualOutput = reply?.Length > 0 ? reply[0] : configuration;
            return reply != null && actualOutput == configuration;
        }

        /// <summary>
        /// Reads the settings of the VBOX Manager display with the serial number into rawData.
        /// </summary>
        public bool VBoxManagerReadData(int serialNumber, List<byte> rawData)
        {
            byte[] reply = VBoxQuery(SetupProtocol.VBoxManagerRead, Serial(serialNumber));
            if (reply == null)
            {
                return false;
            }
            rawData.Clear();
            rawData.AddRange(reply);
            return true;
        }

        /// <summary>Writes the settings of the VBOX Manager display with the serial number.</summary>
        public bool VBoxManagerWriteData(int serialNumber, byte[] data) =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.VBoxManagerWrite, Serial(serialNumber).Concat(data).ToArray()), 3000);

        /// <summary>
        /// Sends the unit's ADAS set-up to each target over the radio link; the result says for
        /// each target whether it acknowledged.
        /// </summary>
        public Task<List<(AdasSyncTargetNumber Target, bool Result)>> SendAdasSetupToTargetAsync(List<AdasSyncTargetNumber> targets) =>
            Task.Run(() => targets.Select(t => (t, StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.AdasSetupToTarget, (byte)t), 5000))).ToList());

        /// <summary>
        /// Where the unit keeps the ADAS lines in its flash: [base address (3 bytes), slot size
        /// (3 bytes), slot count], high bytes first.
        /// </summary>
        public bool GetFlashInfo(out byte[] flashInfoData)
        {
            flashInfoData = VBoxQuery(SetupProtocol.FlashInfo);
            return flashInfoData != null && flashInfoData.Length >= SetupProtocol.FlashInfoLength;
        }

        /// <summary>
        /// The bytes of an ADAS line slot (1-based): [line type, expected start point (4 bytes),
        /// data length (4 bytes), data]; empty when the slot could not be read.
        /// </summary>
        public List<byte> DownloadLaneDataFromFlash(int slot, IProgress<int> progress, byte[] flashInfoData)
        {
            if (!LaneSlot(slot, flashInfoData, out int address, out int size))
            {
                return new List<byte>();
            }
            List<byte> header = DownloadFromUnit_StandardProtocol(address, SetupProtocol.LaneHeaderLength);
            if (header.Count < SetupProtocol.LaneHeaderLength)
            {
                return new List<byte>();
            }
            int length = header[5] << 24 | header[6] << 16 | header[7] << 8 | header[8];
            if (header[0] == SetupProtocol.ErasedByte || length <= 0 || length > size - SetupProtocol.LaneHeaderLength)
            {
                return header;
            }
            progress?.Report(50);
            header.AddRange(DownloadFromUnit_StandardProtocol(address + SetupProtocol.LaneHeaderLength, length));
            progress?.Report(100);
            return header;
        }

        /// <summary>Writes an ADAS line into its slot (1-based) of the flash.</summary>
        public bool UploadLaneDataToFlash(int slot, List<byte> data, LaneDefinition.LaneTypeIndicator laneType, int expectedStartPoint, IProgress<int> progress, byte[] flashInfoData)
        {
            if (!LaneSlot(slot, flashInfoData, out int address, out int size) || data.Count > size - SetupProtocol.LaneHeaderLength)
            {
                return false;
            }
            bool result = UploadToUnit_StandardProtocol(address, SetupProtocol.LaneSlot(laneType, expectedStartPoint, data), false);
            progress?.Report(100);
            return result;
        }

        /// <summary>Marks an ADAS line slot (1-based) of the flash as empty.</summary>
        public bool ClearLaneDataInFlash(int slot, IProgress<int> progress, byte[] flashInfoData, bool unlockRequired)
        {
            if (!LaneSlot(slot, flashInfoData, out int address, out _))
            {
                return false;
            }
            var erased = Enumerable.Repeat(SetupProtocol.ErasedByte, SetupProtocol.LaneHeaderLength).ToList();
            bool result = UploadToUnit_StandardProtocol(address, erased, unlockRequired);
            progress?.Report(100);
            return result;
        }

        /// <summary>
        /// The length of the unit's serial message with the channels: the header, the channel
        /// bits, each channel's bytes (<see cref="SetupProtocol.ChannelLength"/>) and the CRC.
        /// </summary>
        public static int CalculateStandardChannelsMessageLength(VBoxType vboxType, VBoxChannel channels)
        {
            int length = (vboxType == VBoxType.VBox3i ? SetupProtocol.Vbox3iHeaderLength : SetupProtocol.VboxHeaderLength) + 4 + 2;
            for (int bit = 0; bit < 64; bit++)
            {
                var channel = (VBoxChannel)(1UL << bit);
                if ((channels & channel) == channel)
                {
                    length += SetupProtocol.ChannelLength(channel);
                }
            }
            return length;
        }

        /// <summary>
        /// Sends a VBOX sub-command and returns the data of its [FF, 01, n, data, CRC] reply;
        /// null when the unit did not answer, answered with a NACK or the CRC is wrong.
        /// </summary>
        public byte[] VBoxQuery(byte subCommand, params byte[] arguments)
        {
            if (!IsOpen)
            {
                return null;
            }

            FlushRxTx();
            TxData(StandardProtocol.VBoxRequest((VBoxSubCommand)subCommand, arguments));
            var head = new Queue<byte>();
            if (!WaitChar(3, head, 1500))
            {
                return null;
            }
            var reply = head.ToList();
            if (reply[0] != StandardProtocol.ReplyStart || reply[1] != StandardProtocol.Ack)
            {
                return null;
            }
            var rest = new Queue<byte>();
            if (!WaitChar((ushort)(reply[2] + 2), rest, 1500))
            {
                return null;
            }
            reply.AddRange(rest);
            return StandardProtocol.IsValid(reply) ? reply.Skip(3).Take(reply[2]).ToArray() : null;
        }

        private bool SendToGpsEngine(byte subCommand, string message, out byte[] response)
        {
            response = VBoxQuery(subCommand, (message ?? string.Empty).Select(c => (byte)c).ToArray());
            bool result = response != null;
            response = response ?? new byte[0];
            return result;
        }

        private static (GpsEngineType, string) EngineTypeAndRevision(string revision)
        {
            if (string.IsNullOrEmpty(revision))
            {
                return (GpsEngineType.NonMated, revision);
            }
            string text = revision.Replace(" ", string.Empty).Replace("-", "_");
            var type = Enum.GetValues(typeof(GpsEngineType)).Cast<GpsEngineType>()
                .Where(t => t > GpsEngineType.Unknown && text.IndexOf(t.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(t => t.ToString().Length)
                .DefaultIfEmpty(GpsEngineType.Unknown)
                .First();
            return (type, revision);
        }

        private static bool LaneSlot(int slot, byte[] flashInfoData, out int address, out int size)
        {
            address = 0;
            size = 0;
            if (flashInfoData == null || flashInfoData.Length < SetupProtocol.FlashInfoLength || slot < 1 || slot > flashInfoData[6])
            {
                return false;
            }
            size = flashInfoData[3] << 16 | flashInfoData[4] << 8 | flashInfoData[5];
            address = (flashInfoData[0] << 16 | flashInfoData[1] << 8 | flashInfoData[2]) + (slot - 1) * size;
            return true;
        }

        private static bool FirstByte(byte[] reply, out byte value)
        {
            value = reply?.Length > 0 ? reply[0] : (byte)0;
            return reply?.Length > 0;
        }

        private static string Text(byte[] reply) => reply == null ? string.Empty : new string(reply.Select(b => (char)b).ToArray()).TrimEnd('\0');

        private static float ToSingle(byte[] data, int offset) =>
            BitConverter.ToSingle(BitConverter.IsLittleEndian ? data.Skip(offset).Take(4).Reverse().ToArray() : data.Skip(offset).Take(4).ToArray(), 0);

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        private static byte[] Serial(int serialNumber) => new[] { (byte)(serialNumber >> 16), (byte)(serialNumber >> 8), (byte)serialNumber };

        private static byte[] SerialAndChannel(int serialNumber, int channelIndex) => Serial(serialNumber).Concat(new[] { (byte)channelIndex }).ToArray();
    }

    /// <summary>
    /// The VBOX sub-commands and layouts the set-up modules use that the sources give no number
    /// for (chosen, README); they follow <see cref="StandardProtocol.ImuSynchronising"/> (0x34).
    /// </summary>
    public static class SetupProtocol
    {
        public const byte GpsEngineMessage = 0x35;
        public const byte GpsEngine2Message = 0x36;
        public const byte CanLiveDataSetup = 0x37;
        public const byte CanLiveDataClear = 0x38;
        public const byte CanLiveDataRead = 0x39;
        public const byte CanModuleChannelData = 0x3A;
        public const byte CanBusConfiguration = 0x3B;
        public const byte AdasSetupToTarget = 0x3C;
        public const byte VBoxManagerRead = 0x3D;
        public const byte VBoxManagerWrite = 0x3E;
        public const byte FlashInfo = 0x3F;
        public const byte UpdateSettings = 0x40;

        /// <summary>A test-mode request: the first data byte is the <see cref="TestSubCommand"/>, the rest its arguments (the unit answers with an ACK).</summary>
        public const byte TestCommand = 0x41;

        /// <summary>[base address (3 bytes), slot size (3 bytes), slot count].</summary>
        public const int FlashInfoLength = 7;

        /// <summary>[line type, expected start point (4 bytes), data length (4 bytes)].</summary>
        public const int LaneHeaderLength = 9;

        /// <summary>
        /// The bytes of an ADAS line slot in the flash: [line type, expected start point (4 bytes),
        /// data length (4 bytes), data], high bytes first.
        /// </summary>
        public static List<byte> LaneSlot(LaneDefinition.LaneTypeIndicator laneType, int expectedStartPoint, IList<byte> data)
        {
            var bytes = new List<byte>(LaneHeaderLength + data.Count) { (byte)laneType };
            bytes.AddRange(new[] { (byte)(expectedStartPoint >> 24), (byte)(expectedStartPoint >> 16), (byte)(expectedStartPoint >> 8), (byte)expectedStartPoint });
            bytes.AddRange(new[] { (byte)(data.Count >> 24), (byte)(data.Count >> 16), (byte)(data.Count >> 8), (byte)data.Count });
            bytes.AddRange(data);
            return bytes;
        }

        /// <summary>The value of an erased flash byte: a slot starting with it holds no line.</summary>
        public const byte ErasedByte = 0xFF;

        /// <summary>"$VBOX3i$" and "$VB2$".</summary>
        public const int Vbox3iHeaderLength = 8;
        public const int VboxHeaderLength = 5;

        /// <summary>
        /// The bytes of a channel in the serial message: satellites 1, time 3, latitude and
        /// longitude 4, every other channel 2, as in the unit's raw records.
        /// </summary>
        public static int ChannelLength(VBoxChannel channel) => Melmevo.FileRoutines.MelmevoDataFile.RawRecordLayout.ChannelLength(channel);
    }
}
