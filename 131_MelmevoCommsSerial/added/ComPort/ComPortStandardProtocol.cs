using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The unit's standard serial protocol on the port (<see cref="StandardProtocol"/> frames).
    /// </summary>
    public partial class ComPort
    {
        private ComPortUserSettings userSettings;
        private bool frameErrorHandlerAdded;
        private bool hasFrameError;

        /// <summary>The user's port choices.</summary>
        public ComPortUserSettings UserSettings => userSettings ?? (userSettings = new ComPortUserSettings());

        /// <summary>True while the unit is being asked for its CAN channels; other requests wait.</summary>
        public bool RequestingCanChannelInformation { get; set; }

        /// <summary>True while the port list is being refreshed.</summary>
        public bool IsRefreshingPortDetails { get; set; }

        /// <summary>
        /// True once the port has reported a framing error (a wrong baud rate); opening the port
        /// again clears it.
        /// </summary>
        public bool HasFrameError
        {
            get
            {
                if (!frameErrorHandlerAdded)
                {
                    frameErrorHandlerAdded = true;
                    SerialErrorReceived += (s, e) => hasFrameError |= e.EventType == SerialError.Frame;
                    PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(IsOpen))
                        {
                            hasFrameError = false;
                        }
                    };
                }
                return hasFrameError;
            }
        }

        /// <summary>
        /// The unit's own USB serial ports. The USB identifiers of the maker's units are not in
        /// the sources, so no port is known as a unit's.
        /// </summary>
        public List<MelmevoPort> GetAllMelmevoUsbPorts() => new List<MelmevoPort>();

        /// <summary>
        /// Closes the port and forgets what was received.
        /// </summary>
        public void ClosePortAndCleanup()
        {
            Close();
            FlushRxTx();
        }

        /// <summary>
        /// Sends the request and waits for a reply of the given length; null when none came or
        /// its CRC is wrong.
        /// </summary>
        private byte[] StandardRequest(byte[] request, int replyLength, ushort timeOut = 1500)
        {
            if (!IsOpen)
            {
                return null;
            }

            FlushRxTx();
            TxData(request);
            var reply = new Queue<byte>();
            return WaitChar((ushort)replyLength, reply, timeOut) && StandardProtocol.IsValid(reply.ToList()) ? reply.ToArray() : null;
        }

        private bool StandardCommand(byte[] request, ushort timeOut = 1500)
        {
            byte[] reply = StandardRequest(request, 4, timeOut);
            return reply != null && StandardProtocol.IsAck(reply);
        }

        /// <summary>
        /// Silences the unit's serial output (quiet) or lets it stream again.
        /// </summary>
        public bool SetQuiet_StandardProtocol(bool quiet, bool waitForSilence, bool flush = true)
        {
            bool result = StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.Quiet, quiet ? StandardProtocol.QuietOn : (byte)0));
            if (flush)
            {
                FlushRxTx();
            }
            if (result && quiet && waitForSilence)
            {
                new DelayTimer(500).Delay(500);
                result = BytesToRead == 0;
            }
            return result;
        }

        /// <summary>
        /// Asks the unit who it is (unit type, sub type and serial number, into unitInfo) and so
        /// which protocol it speaks; <see cref="ProtocolTypes.Unknown"/> when nothing answered.
        /// </summary>
        public ProtocolTypes GetProtocolType(UnitInformation unitInfo)
        {
            byte[] reply = StandardRequest(StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber), StandardProtocol.SerialNumberReplyLength);
            if (reply == null || reply[0] != StandardProtocol.ReplyStart || reply[1] != StandardProtocol.Ack)
            {
                return ProtocolTypes.Unknown;
            }

            int serialNumber = 0;
            for (int i = 4; i < 10; i++)
            {
                serialNumber = serialNumber * 10 + (reply[i] - '0');
            }

            if (unitInfo != null)
            {
                unitInfo.UnitType = reply[2];
                unitInfo.SubType = (char)reply[3];
                unitInfo.SerialNumber = serialNumber;
            }
            return ProtocolTypes.Standard;
        }

        /// <summary>
        /// True while the unit's IMU is synchronising (the unit is busy).
        /// </summary>
        public bool IsImuSynchronising_StandardProtocol()
        {
            byte[] reply = StandardRequest(StandardProtocol.Request(StandardProtocol.VBoxCommand, StandardProtocol.ImuSynchronising), 5);
            return reply != null && StandardProtocol.IsAck(reply) && reply[2] != 0;
        }

        /// <summary>
        /// Closes the log file that the unit has open.
        /// </summary>
        public bool CloseLogFile(bool showError, bool waitForSilence, bool setQuiet)
        {
            if (setQuiet)
            {
                SetQuiet_StandardProtocol(true, waitForSilence);
            }
            return StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.CloseMediaFile), 5000);
        }

        /// <summary>
        /// Stops (or starts again) the unit's GPS engine.
        /// </summary>
        public bool StopGPS(bool stop, bool setQuiet)
        {
            if (setQuiet)
            {
                SetQuiet_StandardProtocol(true, false);
            }
            return StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ReportGPSWorking, stop ? (byte)0xFF : (byte)0));
        }

        /// <summary>
        /// Makes the unit check the CAN bit rate again; this can take several seconds.
        /// </summary>
        public bool ReScanCan(ProtocolTypes protocolType) =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ReScanCAN), 7500);

        /// <summary>
        /// Makes the unit load its settings memory again; the baud rate, when given, is the rate
        /// the port then changes to.
        /// </summary>
        public bool ReloadEEPROM_StandardProtocol(string newBaudRate = null)
        {
            bool result = StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.ReloadEEPROM), 5000);
            if (result && !string.IsNullOrEmpty(newBaudRate) && Enum.TryParse(newBaudRate, out SerialBaudRate baudRate))
            {
                BaudRate = baudRate;
            }
            return result;
        }

        /// <summary>
        /// Unlocks the settings memory for writing (seed and key).
        /// </summary>
        public bool Unlock_StandardProtocol(bool lockMemory)
        {
            byte[] seed = StandardRequest(StandardProtocol.Request(StandardProtocol.GetSeed), 6, 500);
            if (seed == null || !StandardProtocol.IsAck(seed))
            {
                return false;
            }

            ushort key = StandardProtocol.Key(seed[2], seed[3], lockMemory);
            bool acknowledged = StandardCommand(StandardProtocol.Request(StandardProtocol.UnlockMemory, (byte)(key >> 8), (byte)key), 500);
            return lockMemory ? !acknowledged : acknowledged;
        }

        /// <summary>
        /// Locks the settings memory again.
        /// </summary>
        public bool Lock_StandardProtocol() => Unlock_StandardProtocol(true);

        /// <summary>
        /// Reads count bytes of the settings memory from the address, in blocks; the bytes read
        /// before a block failed when one did.
        /// </summary>
        public List<byte> DownloadFromUnit_StandardProtocol(int address, int count, bool setQuiet = false, bool unlockRequired = false)
        {
            var data = new List<byte>(count);
            if (setQuiet)
            {
                SetQuiet_StandardProtocol(true, false);
            }
            if (unlockRequired && !Unlock_StandardProtocol(false))
            {
                return data;
            }

            while (data.Count < count)
            {
                int blockSize = Math.Min(StandardProtocol.MaximumBlockSize, count - data.Count);
                byte[] reply = StandardRequest(StandardProtocol.ReadRequest(address + data.Count, blockSize), blockSize + 5);
                if (reply == null || !StandardProtocol.IsAck(reply))
                {
                    break;
                }
                data.AddRange(reply.Skip(3).Take(blockSize));
            }

            if (unlockRequired)
            {
                Lock_StandardProtocol();
            }
            return data;
        }

        /// <summary>
        /// Writes the bytes to the settings memory at the address, in blocks.
        /// </summary>
        public bool UploadToUnit_StandardProtocol(int address, List<byte> data, bool unlockRequired = true)
        {
            if (unlockRequired && !Unlock_StandardProtocol(false))
            {
                return false;
            }

            bool result = true;
            for (int offset = 0; result && offset < data.Count; offset += StandardProtocol.MaximumBlockSize)
            {
                var block = data.Skip(offset).Take(StandardProtocol.MaximumBlockSize).ToList();
                result = StandardCommand(StandardProtocol.WriteRequest(address + offset, block));
            }

            if (unlockRequired)
            {
                Lock_StandardProtocol();
            }
            return result;
        }

        /// <summary>
        /// Reads the unit's settings memory (EEPROM) from the start address.
        /// </summary>
        public List<byte> DownloadEEPROM(ProtocolTypes protocolType, int startAddress, int size) =>
            DownloadFromUnit_StandardProtocol(startAddress, size, false, protocolType != ProtocolTypes.Unlocked_protocol);

        /// <summary>
        /// Writes the blocks of the new settings that differ from the original ones.
        /// </summary>
        public bool UploadEEPROM(ProtocolTypes protocolType, int startAddress, List<byte> newEeprom, List<byte> originalEeprom, bool unlock)
        {
            if (unlock && !Unlock_StandardProtocol(false))
            {
                return false;
            }

            bool result = true;
            for (int offset = 0; result && offset < newEeprom.Count; offset += StandardProtocol.MaximumBlockSize)
            {
                var block = newEeprom.Skip(offset).Take(StandardProtocol.MaximumBlockSize).ToList();
                if (originalEeprom == null || !block.SequenceEqual(originalEeprom.Skip(offset).Take(block.Count)))
                {
                    result = StandardCommand(StandardProtocol.WriteRequest(startAddress + offset, block));
                }
            }

            if (unlock)
            {
                Lock_StandardProtocol();
            }
            return result;
        }
    }
}
