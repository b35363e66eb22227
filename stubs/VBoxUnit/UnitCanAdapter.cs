// Stand-in for a VBOX module on a CAN bus behind a serial CAN adapter (a device): the adapter
// answers the Lawicel (SLCAN) lines and the module's CAN bootloader the frames sent to it
// (Melmevo.Comms.Serial.ComPort.CanBootloaderProtocol, the same definition the programs use).
// The pages programmed go into the unit's flash at their addresses.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial.ComPort;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        private readonly StringBuilder adapterLine = new StringBuilder();
        private readonly List<byte> page = new List<byte>();
        private int pageAddress;
        private int pageLength;
        private byte pageCommand;

        /// <summary>
        /// When set (before anything is sent) the line is a CAN adapter with this unit as a module
        /// on its bus.
        /// </summary>
        public bool IsCanAdapter { get; set; }

        /// <summary>True while the adapter's CAN channel is open.</summary>
        public bool IsCanChannelOpen { get; private set; }

        /// <summary>True after the module was told to run its application.</summary>
        public bool IsRunning { get; private set; }

        private void AnswerCanAdapter(byte[] data)
        {
            foreach (byte b in data)
            {
                if (b != CanBootloaderProtocol.Ok)
                {
                    adapterLine.Append((char)b);
                    continue;
                }
                string command = adapterLine.ToString();
                adapterLine.Clear();
                var answer = new StringBuilder();
                if (command == "C")
                {
                    IsCanChannelOpen = false;
                }
                else if (command == "O")
                {
                    IsCanChannelOpen = true;
                }
                else if (command.StartsWith("t") && IsCanChannelOpen && CanBootloaderProtocol.TryParseFrame(command, out int identifier, out byte[] frame))
                {
                    answer.Append('z');
                    if (identifier == CanBootloaderProtocol.RequestIdentifier)
                    {
                        byte? done = TakeBootloaderFrame(frame);
                        if (done.HasValue)
                        {
                            line.Write(Encoding.ASCII.GetBytes(answer.Append(CanBootloaderProtocol.Ok).ToString()));
                            answer.Clear().Append(CanBootloaderProtocol.Frame(CanBootloaderProtocol.ReplyIdentifier, new byte[] { done.Value, 0 }).TrimEnd(CanBootloaderProtocol.Ok));
                        }
                    }
                }
                else if (!command.StartsWith("S"))
                {
                    line.Write(new[] { (byte)CanBootloaderProtocol.Error });
                    continue;
                }
                line.Write(Encoding.ASCII.GetBytes(answer.Append(CanBootloaderProtocol.Ok).ToString()));
            }
        }

        /// <summary>
        /// Takes a frame sent to the bootloader; the command to answer once it is done.
        /// </summary>
        private byte? TakeBootloaderFrame(byte[] frame)
        {
            if (pageLength > 0)
            {
                page.AddRange(frame);
                if (page.Count < pageLength)
                {
                    return null;
                }
                page.CopyTo(0, Flash, pageAddress, pageLength);
                ProgrammedBytes += pageLength;
                pageLength = 0;
                return pageCommand;
            }

            switch (frame.FirstOrDefault())
            {
                case CanBootloaderProtocol.InitializeProgramming:
                    InBootloader = true;
                    return frame[0];
                case CanBootloaderProtocol.EraseFlash:
                    flash = Erased();
                    return frame[0];
                case CanBootloaderProtocol.ProgramData:
                case CanBootloaderProtocol.ProgramDataAnyOrder:
                    pageCommand = frame[0];
                    pageAddress = (frame[1] << 16) | (frame[2] << 8) | frame[3];
                    pageLength = (frame[4] << 8) | frame[5];
                    page.Clear();
                    return null;
                case CanBootloaderProtocol.Run:
                    InBootloader = false;
                    IsRunning = true;
                    return frame[0];
                default:
                    return null;
            }
        }
    }
}
