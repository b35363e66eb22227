// Stand-in for a VBOX unit (a device): it answers the standard serial protocol of the set-up
// programs (Melmevo.Comms.Serial.ComPort.StandardProtocol, the same definition the programs use)
// on a pseudo-terminal. It reports its unit type, sub type and serial number when asked who it is,
// and reads and writes its settings memory (the unit's EEPROM image). It does not stream data.
// Its bootloader (UnitBootloader.cs) takes an upgrade and an identity; its modules (UnitModules.cs)
// answer the API's module memory requests and a display on its CAN bus the display's requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;

namespace VBoxUnit
{
    public sealed partial class Unit : IDisposable
    {
        /// <summary>Settings memory of a unit whose size is not given: the 16 KB of the largest module's settings image (GalviVan's).</summary>
        public const int DefaultMemorySize = 16384;

        private readonly PseudoTerminal line;
        private readonly Thread thread;
        private readonly List<byte> received = new List<byte>();
        private readonly Random random = new Random();
        private volatile bool stopping;
        private byte[] seed = new byte[2];

        /// <param name="linkName">A serial device name to give the line (for programs that open only
        /// the ports the system lists), or null for the pseudo-terminal's own name.</param>
        public Unit(byte unitType, char subType, int serialNumber, byte[] memory = null, string linkName = null)
        {
            UnitType = unitType;
            SubType = subType;
            SerialNumber = serialNumber;
            Memory = memory ?? new byte[DefaultMemorySize];
            line = new PseudoTerminal(linkName);
            thread = new Thread(Run) { IsBackground = true, Name = "VBoxUnit " + line.PortName };
            thread.Start();
        }

        public byte UnitType { get; private set; }

        public char SubType { get; private set; }

        public int SerialNumber { get; private set; }

        /// <summary>The settings memory (EEPROM image).</summary>
        public byte[] Memory { get; }

        /// <summary>The port name to open.</summary>
        public string PortName => line.PortName;

        /// <summary>True while the settings memory may be written.</summary>
        public bool IsUnlocked { get; private set; }

        /// <summary>True after the unit was told to keep quiet.</summary>
        public bool IsQuiet { get; private set; }

        /// <summary>How many times the unit was told to reload its settings memory.</summary>
        public int ReloadCount { get; private set; }

        private void Run()
        {
            while (!stopping)
            {
                byte[] data = line.Read(50);
                if (data.Length == 0)
                {
                    continue;
                }
                if (IsCanAdapter)
                {
                    AnswerCanAdapter(data);
                    continue;
                }
                received.AddRange(data);
                while (TryTakeRequest(out byte[] request))
                {
                    byte[] reply = Answer(request);
                    if (reply != null)
                    {
                        line.Write(reply);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the next whole request; a frame whose CRC is wrong is dropped unanswered.
        /// </summary>
        private bool TryTakeRequest(out byte[] request)
        {
            request = null;
            while (received.Count >= 3)
            {
                int length = IsBootloaderCommand(received[0]) ? StrProtocol.RequestLength(received[1], received[2])
                    : received[0] == ApiFrames.Command ? ApiFrames.RequestLength(received[1], received[2])
                    : StandardProtocol.RequestLength(received[0], received[1]);
                if (length < 4)
                {
                    received.RemoveAt(0);
                    continue;
                }
                if (received.Count < length)
                {
                    return false;
                }
                byte[] frame = received.Take(length).ToArray();
                if (!StandardProtocol.IsValid(frame))
                {
                    received.Clear();
                    return false;
                }
                received.RemoveRange(0, length);
                request = frame;
                return true;
            }
            return false;
        }

        private byte[] Answer(byte[] request)
        {
            byte[] body = request.Skip(2).Take(request.Length - 4).ToArray();
            switch (request[0])
            {
                case StandardProtocol.VBoxCommand:
                    return AnswerVBoxCommand(body);

                case StandardProtocol.ReadMemory:
                    {
                        int address = Address(body);
                        int count = body[3];
                        if (address + count > Memory.Length)
                        {
                            return StandardProtocol.Reply(false);
                        }
                        return StandardProtocol.Reply(true, new[] { (byte)count }.Concat(Memory.Skip(address).Take(count)).ToArray());
                    }

                case StandardProtocol.WriteMemory:
                    {
                        int address = Address(body);
                        int count = request[1];
                        if (!IsUnlocked || address + count > Memory.Length)
                        {
                            return StandardProtocol.Reply(false);
                        }
                        Array.Copy(body, 3, Memory, address, count);
                        return StandardProtocol.Reply(true);
                    }

                case StandardProtocol.GetSeed:
                    random.NextBytes(seed);
                    return StandardProtocol.Reply(true, seed[0], seed[1]);

                case StandardProtocol.UnlockMemory:
                    {
                        ushort key = (ushort)((body[0] << 8) | body[1]);
                        IsUnlocked = key == StandardProtocol.Key(seed[0], seed[1], false);
                        return StandardProtocol.Reply(IsUnlocked);
                    }

                default:
                    if (request[0] == ApiFrames.Command)
                    {
                        return AnswerApi(request);
                    }
                    return IsBootloaderCommand(request[0]) ? AnswerBootloader(request) : StandardProtocol.Reply(false);
            }
        }

        private byte[] AnswerVBoxCommand(byte[] body)
        {
            if (body.Length == 0)
            {
                return StandardProtocol.Reply(false);
            }

            switch (body[0])
            {
                case (byte)VBoxSubCommand.GetSerialNumber:
                    return StandardProtocol.Reply(true, new[] { UnitType, (byte)SubType }
                        .Concat(Encoding.ASCII.GetBytes((SerialNumber % 1000000).ToString("D6"))).ToArray());

                case (byte)VBoxSubCommand.Quiet:
                    IsQuiet = body.Length > 1 && body[1] == StandardProtocol.QuietOn;
                    return StandardProtocol.Reply(true);

                case (byte)VBoxSubCommand.ReloadEEPROM:
                    ReloadCount++;
                    return StandardProtocol.Reply(true);

                case (byte)VBoxSubCommand.ReScanCAN:
                case (byte)VBoxSubCommand.CloseMediaFile:
                case (byte)VBoxSubCommand.ReportGPSWorking:
                    return StandardProtocol.Reply(true);

                case StandardProtocol.ImuSynchronising:
                    return StandardProtocol.Reply(true, 0);

                case (byte)VBoxSubCommand.Reboot:
                    InBootloader = true;
                    return StandardProtocol.Reply(true);

                case (byte)VBoxSubCommand.DebugVelocityMode:
                    IsInDebugVelocityMode = body.Length > 1 && body[1] != 0;
                    return StandardProtocol.Reply(true);

                case (byte)VBoxSubCommand.DebugVelocityValue:
                    if (body.Length < 3)
                    {
                        return StandardProtocol.Reply(false);
                    }
                    DebugVelocity = (ushort)((body[1] << 8) | body[2]);
                    return StandardProtocol.Reply(true);

                case MfdProtocol.ReadMemory:
                case MfdProtocol.WriteMemory:
                case MfdProtocol.ReadParameterName:
                case MfdProtocol.ReadEepromVersion:
                    return AnswerDisplay(body);

                case (byte)VBoxSubCommand.CalibrationMode:
                    return AnswerDacCalibration(body);

                case ComPort.InternalA2DCalibrationQueryCommand:
                case ComPort.SaveA2DCalibrationCommand:
                    return AnswerA2DCalibration(body);

                case (byte)VBoxSubCommand.ResetInternalRAMPointer:
                    InternalRamClearCount++;
                    return StandardProtocol.Reply(true);

                case ComPort.ResetTotalDistanceCommand:
                    TotalDistanceResetCount++;
                    return StandardProtocol.Reply(true);

                case ComPort.ConfigureWiFiCommand:
                case ComPort.WiFiStatusCheckCommand:
                case ComPort.WiFiTxTestCommand:
                case ComPort.WiFiVersionCommand:
                case ComPort.WiFiUpgradeCommand:
                case ComPort.FakeSerialTxCommand:
                    return AnswerWiFi(body);

                default:
                    return StandardProtocol.Reply(false);
            }
        }

        /// <summary>True when the byte starts a bootloader request (either form of a command).</summary>
        private static bool IsBootloaderCommand(byte command) =>
            (command & ~StrProtocol.Encrypted) >= StrProtocol.Awake.Command && (command & ~StrProtocol.Encrypted) <= StrProtocol.MassErase.Command;

        private static int Address(byte[] body) => (body[0] << 16) | (body[1] << 8) | body[2];

        public void Dispose()
        {
            stopping = true;
            thread.Join();
            line.Dispose();
        }
    }
}
