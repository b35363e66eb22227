using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The unit's bootloader protocol on the port (<see cref="StrProtocol"/> frames): entering the
    /// bootloader, who the unit is, unlocking, erasing, programming, reading back and checking
    /// its flash, and writing its identity.
    /// </summary>
    public partial class ComPort
    {
        private byte lastErrorCode;
        private LogOnError logOnError;
        private Queue<byte> unrecognisedData;

        /// <summary>What is logged when a request fails.</summary>
        public LogOnError LogOnError => logOnError ?? (logOnError = new LogOnError());

        /// <summary>Bytes received that no request has taken.</summary>
        public int UnrecognisedRxCount => unrecognisedData?.Count ?? 0;

        public byte[] UnrecognisedReceivedDataBuffer => unrecognisedData?.ToArray() ?? new byte[0];

        /// <summary>
        /// Forgets the bytes received so far; from now on the bytes no request takes are kept
        /// for <see cref="UnrecognisedReceivedDataBuffer"/>.
        /// </summary>
        public void FlushUnrecognisedBuffer()
        {
            if (unrecognisedData == null)
            {
                DataReceived += (s, e) => unrecognisedData = e.Data;
            }
            FlushRxTx();
            unrecognisedData?.Clear();
        }

        public bool TxData(List<byte> data) => TxData(data.ToArray());

        /// <summary>
        /// The unit's last error as "code - error": "0 - " when the last request succeeded.
        /// </summary>
        public string GetLastErrorCode() =>
            lastErrorCode == StrProtocol.NoError || lastErrorCode > StrErrors.List.Count
                ? lastErrorCode + " - "
                : lastErrorCode + " - " + StrErrors.List[lastErrorCode - 1].Error;

        /// <summary>
        /// Restarts the unit in its bootloader (standard protocol).
        /// </summary>
        public bool EnterBootloader_StandardProtocol(ModuleDefinition module)
        {
            LogOnError.TxCmd = "Enter bootloader " + module?.UserFriendlyName;
            return StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.Reboot), 3000);
        }

        public bool Str_Awake() => StrRequest(StrProtocol.Awake, new byte[0], false) != null;

        /// <summary>
        /// Reads the unit type, sub type and serial number into unitInfo; unitFlag tells whether the
        /// unit may take another unit type's firmware, which only a bootloader with the flag
        /// reports.
        /// </summary>
        public bool Str_GetSerial(UnitInformation unitInfo, bool bootloaderFlag, out bool unitFlag, bool showError)
        {
            unitFlag = false;
            byte[] reply = StrRequest(StrProtocol.GetSerial, new byte[0], showError);
            if (reply == null)
            {
                return false;
            }
            unitInfo.UnitType = reply[0];
            unitInfo.SubType = (char)reply[1];
            unitInfo.SerialNumber = (int)StrProtocol.ToUInt32(reply, 2);
            unitFlag = bootloaderFlag && (reply[6] & 0x01) != 0;
            return true;
        }

        public bool Str_GetBootloaderVersion(int unitType, out bool bootloaderFlag, bool showError)
        {
            byte[] reply = StrRequest(StrProtocol.GetBootloaderVersion, new[] { (byte)unitType }, showError);
            bootloaderFlag = reply != null && (reply[2] & 0x01) != 0;
            return reply != null;
        }

        /// <summary>
        /// Unlocks the unit's flash for erasing and writing (seed and key).
        /// </summary>
        public bool Str_Unlock(bool showError)
        {
            byte[] seed = StrRequest(StrProtocol.GetSeed, new byte[0], showError);
            if (seed == null)
            {
                return false;
            }
            ushort key = StandardProtocol.Key(seed[0], seed[1], false);
            return StrRequest(StrProtocol.Unlock, new[] { (byte)(key >> 8), (byte)key }, showError) != null;
        }

        public bool Str_InitialiseTransfer(int count, bool showError) =>
            StrRequest(StrProtocol.InitialiseTransfer, StrProtocol.Bytes((uint)count), showError) != null;

        public bool Str_Erase(short sizeOrSectors, bool showError) =>
            StrRequest(StrProtocol.Erase, new[] { (byte)(sizeOrSectors >> 8), (byte)sizeOrSectors }, showError) != null;

        public bool Str_EraseSectorNumber(short sector, bool showError) =>
            StrRequest(StrProtocol.EraseSectorNumber, new[] { (byte)(sector >> 8), (byte)sector }, showError) != null;

        public bool Str_EraseApplication(bool showError, EncryptionType encryption) =>
            StrRequest(StrProtocol.EraseApplication, new byte[0], showError, encryption) != null;

        /// <summary>
        /// Tells the unit where the image goes, how long it is and the IV of its encryption.
        /// </summary>
        public bool Str_Initialise(int startAddress, int length, byte[] iv, bool showError) =>
            StrRequest(StrProtocol.Initialise, StrProtocol.Bytes((uint)startAddress).Concat(StrProtocol.Bytes((uint)length)).Concat(iv.Take(8)).ToArray(), showError) != null;

        /// <summary>
        /// Programs a packet: [address prefix, address (3 bytes), data...].
        /// </summary>
        public bool Str_Download(List<byte> packet, bool showError, EncryptionType encryption) =>
            StrRequest(StrProtocol.Download, packet, showError, encryption) != null;

        /// <summary>
        /// Reads back what the request ([address prefix, address (3 bytes), count (2 bytes)]) asks
        /// for; the debug file, when given, gets a line for each failed read.
        /// </summary>
        public bool Str_Upload(List<byte> request, out List<byte> data, bool showError, TextWriter debugFile, EncryptionType encryption)
        {
            byte[] reply = StrRequest(StrProtocol.Upload, request, showError, encryption);
            int count = (request[4] << 8) | request[5];
            if (reply != null && reply.Length != count)
            {
                lastErrorCode = StrProtocol.UploadLength;
                reply = null;
            }
            if (reply == null)
            {
                debugFile?.WriteLine("Upload failed: " + GetLastErrorCode());
            }
            data = reply?.ToList() ?? new List<byte>();
            return reply != null;
        }

        /// <summary>
        /// The unit's sum of the little-endian 32-bit words from start to end.
        /// </summary>
        public bool Str_GetChecksum(int start, int end, out int checksum, bool showError)
        {
            byte[] reply = StrRequest(StrProtocol.GetChecksum, StrProtocol.Bytes((uint)start).Concat(StrProtocol.Bytes((uint)end)).ToArray(), showError);
            checksum = reply == null ? 0 : (int)StrProtocol.ToUInt32(reply, 0);
            return reply != null;
        }

        public bool Str_DownloadEnd(bool showError, EncryptionType encryption) =>
            StrRequest(StrProtocol.DownloadEnd, new byte[0], showError, encryption) != null;

        /// <summary>
        /// Restarts the unit in its application.
        /// </summary>
        public bool Str_Reset() => StrRequest(StrProtocol.Reset, new byte[0], false) != null;

        /// <summary>
        /// The unit's hardware version; uint.MaxValue when it was never set or could not be read.
        /// </summary>
        public uint Str_GetHardwareVersion(bool showError, EncryptionType encryption)
        {
            byte[] reply = StrRequest(StrProtocol.GetHardwareVersion, new byte[0], showError, encryption);
            return reply == null ? uint.MaxValue : StrProtocol.ToUInt32(reply, 0);
        }

        public bool Str_SetHardwareVersion(int hardwareVersion, bool showError) =>
            StrRequest(StrProtocol.SetHardwareVersion, StrProtocol.Bytes((uint)hardwareVersion), showError) != null;

        /// <summary>
        /// The unit information block as the unit holds it (encrypted when asked for so).
        /// </summary>
        public bool Str_GetUnitInformation(out byte[] unitInformation, EncryptionType encryption)
        {
            unitInformation = StrRequest(StrProtocol.GetUnitInformation, new byte[0], false, encryption);
            return unitInformation != null;
        }

        /// <summary>
        /// Writes the unit's identity: its unit type, sub type and serial number.
        /// </summary>
        public bool Str_SetSerial(byte unitType, byte subType, int serialNumber, bool showError) =>
            StrRequest(StrProtocol.SetSerial, new[] { unitType, subType }.Concat(StrProtocol.Bytes((uint)serialNumber)).ToArray(), showError) != null;

        /// <summary>
        /// Whether debug security is set, as a message; the error when it could not be read.
        /// </summary>
        public string Str_GetSecurity(bool showError)
        {
            byte[] reply = StrRequest(StrProtocol.GetSecurity, new byte[0], showError);
            if (reply == null)
            {
                return GetLastErrorCode();
            }
            return reply[0] != 0 ? "Debug security is set." : "Debug security is clear.";
        }

        /// <summary>
        /// Clears debug security; an empty string when it was cleared, else the error.
        /// </summary>
        public string Str_ClearSecurity() =>
            StrRequest(StrProtocol.ClearSecurity, new byte[0], false) != null ? string.Empty : GetLastErrorCode();

        public bool Str_MassErase() => StrRequest(StrProtocol.MassErase, new byte[0], false) != null;

        /// <summary>
        /// Sends the request, retrying as its definition allows, and returns the reply's body;
        /// null when no valid ACK came, with the error code kept for <see cref="GetLastErrorCode"/>.
        /// </summary>
        private byte[] StrRequest(StrCommandDefinition command, IList<byte> body, bool showError, EncryptionType encryption = EncryptionType.None)
        {
            byte[] result = null;
            lastErrorCode = StrProtocol.NoResponse;
            for (int attempt = 0; attempt <= command.RetryCount && result == null && IsOpen; attempt++)
            {
                FlushRxTx();
                TxData(StrProtocol.Request(command, body, encryption == EncryptionType.TDES));
                var header = new Queue<byte>();
                if (!WaitChar(StrProtocol.ReplyHeaderLength, header, (ushort)command.Timeout))
                {
                    lastErrorCode = StrProtocol.NoResponse;
                    continue;
                }
                var frame = header.ToList();
                var rest = new Queue<byte>();
                if (!WaitChar((ushort)(StrProtocol.ReplyBodyLength(frame) + 2), rest, (ushort)command.Timeout))
                {
                    lastErrorCode = StrProtocol.NoResponse;
                    continue;
                }
                frame.AddRange(rest);
                if (frame[0] != StandardProtocol.ReplyStart || !StandardProtocol.IsValid(frame))
                {
                    lastErrorCode = StrProtocol.FailChecksum;
                    continue;
                }
                byte[] replyBody = frame.Skip(StrProtocol.ReplyHeaderLength).Take(frame.Count - StrProtocol.ReplyHeaderLength - 2).ToArray();
                if (frame[1] != StandardProtocol.Ack)
                {
                    lastErrorCode = replyBody.Length > 0 ? replyBody[0] : StrProtocol.IncorrectResponse;
                    break;
                }
                if (command.ResponseLength.HasValue && replyBody.Length != command.ResponseLength.Value)
                {
                    lastErrorCode = StrProtocol.IncorrectResponse;
                    continue;
                }
                lastErrorCode = StrProtocol.NoError;
                result = replyBody;
            }

            if (result == null && showError)
            {
                MessageBox.Show(GetLastErrorCode() + " (" + LogOnError.TxCmd + ")");
            }
            return result;
        }
    }
}
