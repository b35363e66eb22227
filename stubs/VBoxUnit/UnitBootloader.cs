// Stand-in for a VBOX unit (a device): its bootloader, answering the bootloader protocol
// (Melmevo.Comms.Serial.ComPort.StrProtocol, the same definition the programs use). It keeps a
// flash image that an upgrade is programmed into and read back from, sums it as the programs
// check it, and takes a new identity (unit type, sub type, serial number) once unlocked.
using System;
using System.Linq;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>Bytes of flash: 8 MB, past the highest address an update programs.</summary>
        public const int FlashSize = 0x800000;

        private readonly byte[] bootloaderSeed = new byte[2];
        private byte[] flash;

        /// <summary>The flash image, erased (0xFF) until something is programmed.</summary>
        public byte[] Flash => flash ?? (flash = Erased());

        /// <summary>True after the unit was told to restart in its bootloader, until it is reset.</summary>
        public bool InBootloader { get; private set; }

        /// <summary>True while the flash and the identity may be written.</summary>
        public bool IsFlashUnlocked { get; private set; }

        /// <summary>Data bytes programmed since the unit started.</summary>
        public int ProgrammedBytes { get; private set; }

        /// <summary>How many times the unit was reset into its application.</summary>
        public int ResetCount { get; private set; }

        /// <summary>The hardware version; FFFFFFFF until one is written.</summary>
        public uint HardwareVersion { get; private set; } = uint.MaxValue;

        private byte[] AnswerBootloader(byte[] request)
        {
            byte command = (byte)(request[0] & ~StrProtocol.Encrypted);
            byte[] body = request.Skip(3).Take(request.Length - 5).ToArray();

            if (command == StrProtocol.Awake.Command || command == StrProtocol.InitialiseTransfer.Command
                || command == StrProtocol.Initialise.Command || command == StrProtocol.DownloadEnd.Command)
            {
                return StrProtocol.Reply(true);
            }
            if (command == StrProtocol.GetSerial.Command)
            {
                return StrProtocol.Reply(true, new[] { UnitType, (byte)SubType }.Concat(StrProtocol.Bytes((uint)SerialNumber)).Concat(new byte[] { 0 }).ToArray());
            }
            if (command == StrProtocol.GetBootloaderVersion.Command)
            {
                return StrProtocol.Reply(true, 1, 0, 1);
            }
            if (command == StrProtocol.GetSeed.Command)
            {
                random.NextBytes(bootloaderSeed);
                return StrProtocol.Reply(true, bootloaderSeed[0], bootloaderSeed[1]);
            }
            if (command == StrProtocol.Unlock.Command)
            {
                IsFlashUnlocked = body.Length == 2 && ((body[0] << 8) | body[1]) == StandardProtocol.Key(bootloaderSeed[0], bootloaderSeed[1], false);
                return IsFlashUnlocked ? StrProtocol.Reply(true) : ErrorReply(StrProtocol.FailUnlock);
            }
            if (command == StrProtocol.GetHardwareVersion.Command)
            {
                return StrProtocol.Reply(true, StrProtocol.Bytes(HardwareVersion));
            }
            if (command == StrProtocol.GetUnitInformation.Command)
            {
                return StrProtocol.Reply(true, new[] { UnitType, (byte)SubType }.Concat(StrProtocol.Bytes((uint)SerialNumber)).ToArray());
            }
            if (command == StrProtocol.GetSecurity.Command)
            {
                return StrProtocol.Reply(true, 0);
            }
            if (command == StrProtocol.Upload.Command)
            {
                int address = Address(body.Skip(1).ToArray());
                int count = (body[4] << 8) | body[5];
                return address + count > FlashSize ? ErrorReply(StrProtocol.InvalidAddress) : StrProtocol.Reply(true, Flash.Skip(address).Take(count).ToArray());
            }
            if (command == StrProtocol.GetChecksum.Command)
            {
                int start = (int)(StrProtocol.ToUInt32(body, 0) & (FlashSize - 1));
                int end = (int)Math.Min(StrProtocol.ToUInt32(body, 4), (uint)FlashSize);
                uint sum = 0;
                for (int i = start; i + 3 < end; i += 4)
                {
                    sum += (uint)(Flash[i] | (Flash[i + 1] << 8) | (Flash[i + 2] << 16) | (Flash[i + 3] << 24));
                }
                return StrProtocol.Reply(true, StrProtocol.Bytes(sum));
            }
            if (command == StrProtocol.Reset.Command)
            {
                InBootloader = false;
                IsFlashUnlocked = false;
                ResetCount++;
                return StrProtocol.Reply(true);
            }
            if (command == StrProtocol.ClearSecurity.Command)
            {
                return StrProtocol.Reply(true);
            }

            // The rest change the flash or the identity.
            if (!IsFlashUnlocked)
            {
                return ErrorReply(StrProtocol.MemoryLocked);
            }
            if (command == StrProtocol.Erase.Command || command == StrProtocol.EraseSectorNumber.Command
                || command == StrProtocol.EraseApplication.Command || command == StrProtocol.MassErase.Command)
            {
                flash = Erased();
                return StrProtocol.Reply(true);
            }
            if (command == StrProtocol.Download.Command)
            {
                int address = Address(body.Skip(1).ToArray());
                int count = body.Length - 4;
                if (address + count > FlashSize)
                {
                    return ErrorReply(StrProtocol.InvalidAddress);
                }
                Array.Copy(body, 4, Flash, address, count);
                ProgrammedBytes += count;
                return StrProtocol.Reply(true);
            }
            if (command == StrProtocol.SetSerial.Command)
            {
                UnitType = body[0];
                SubType = (char)body[1];
                SerialNumber = (int)StrProtocol.ToUInt32(body, 2);
                return StrProtocol.Reply(true);
            }
            if (command == StrProtocol.SetHardwareVersion.Command)
            {
                HardwareVersion = StrProtocol.ToUInt32(body, 0);
                return StrProtocol.Reply(true);
            }
            return ErrorReply(StrProtocol.UnknownCommand);
        }

        private static byte[] ErrorReply(byte errorCode) => StrProtocol.Reply(false, errorCode);

        private static byte[] Erased()
        {
            var image = new byte[FlashSize];
            image[0] = 0xFF;
            for (int filled = 1; filled < image.Length; filled *= 2)
            {
                Array.Copy(image, 0, image, filled, Math.Min(filled, image.Length - filled));
            }
            return image;
        }
    }
}
