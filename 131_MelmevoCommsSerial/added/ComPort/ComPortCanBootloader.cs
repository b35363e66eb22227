using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The CAN bootloader of modules on a CAN bus, through a serial CAN adapter
    /// (<see cref="CanBootloaderProtocol"/>).
    /// </summary>
    public partial class ComPort
    {
        private const int CanReplyTimeOut = 2000;

        /// <summary>
        /// Closes the adapter's CAN channel; with flush, what it had received is dropped.
        /// </summary>
        public bool CanBootloaderCloseChannel(bool flush)
        {
            bool result = AdapterCommand("C");
            if (flush)
            {
                FlushRxTx();
            }
            return result;
        }

        /// <summary>
        /// Sets the bus to 500 kbit/s and opens the adapter's channel.
        /// </summary>
        public bool CanBootloaderSetBaudRate() =>
            AdapterCommand("S" + CanBootloaderProtocol.BitRate500k) && AdapterCommand("O");

        public bool CanBootloaderInitializeProgramming() =>
            CanBootloaderRequest(new CanBootloaderCommandDefinition(CanBootloaderProtocol.RequestIdentifier, new[] { CanBootloaderProtocol.InitializeProgramming }));

        public bool CanBootloaderEraseFlash() =>
            CanBootloaderRequest(new CanBootloaderCommandDefinition(CanBootloaderProtocol.RequestIdentifier, new[] { CanBootloaderProtocol.EraseFlash }));

        /// <summary>Programs a page at the address.</summary>
        public bool CanBootloaderProgramData(int address, List<byte> page) => ProgramPage(CanBootloaderProtocol.ProgramData, address, page);

        /// <summary>Programs a page at the address; the pages may come in any order.</summary>
        public bool CanBootloaderProgramData2(int address, List<byte> page) => ProgramPage(CanBootloaderProtocol.ProgramDataAnyOrder, address, page);

        /// <summary>Leaves the bootloader and starts the module's application.</summary>
        public bool CanBootloaderRun() =>
            CanBootloaderRequest(new CanBootloaderCommandDefinition(CanBootloaderProtocol.RequestIdentifier, new[] { CanBootloaderProtocol.Run }));

        private bool ProgramPage(byte command, int address, List<byte> page)
        {
            var request = new CanBootloaderCommandDefinition(CanBootloaderProtocol.RequestIdentifier,
                new[] { command, (byte)(address >> 16), (byte)(address >> 8), (byte)address, (byte)(page.Count >> 8), (byte)page.Count });
            if (!SendFrame(request))
            {
                return false;
            }
            for (int offset = 0; offset < page.Count; offset += 8)
            {
                if (!SendFrame(new CanBootloaderCommandDefinition(CanBootloaderProtocol.RequestIdentifier, page.Skip(offset).Take(8).ToArray())))
                {
                    return false;
                }
            }
            return WaitForBootloaderReply(command);
        }

        private bool CanBootloaderRequest(CanBootloaderCommandDefinition request) =>
            SendFrame(request) && WaitForBootloaderReply(request.Data[0]);

        private bool SendFrame(CanBootloaderCommandDefinition frame)
        {
            LogOnError.TxCmd = "CAN frame " + frame.Identifier.ToString("X3");
            return AdapterCommand(CanBootloaderProtocol.Frame(frame.Identifier, frame.Data).TrimEnd(CanBootloaderProtocol.Ok), "z");
        }

        /// <summary>
        /// Sends an adapter line and waits for its answer (the prefix, then a carriage return).
        /// </summary>
        private bool AdapterCommand(string command, string answerPrefix = "")
        {
            if (!IsOpen)
            {
                return false;
            }
            TxData(Encoding.ASCII.GetBytes(command + CanBootloaderProtocol.Ok));
            string line = ReadAdapterLine(CanReplyTimeOut);
            return line == answerPrefix;
        }

        /// <summary>
        /// Waits for the module's answer to the command: a frame from the reply identifier with
        /// the command and 0.
        /// </summary>
        private bool WaitForBootloaderReply(byte command)
        {
            string line;
            while ((line = ReadAdapterLine(CanReplyTimeOut)) != null)
            {
                if (CanBootloaderProtocol.TryParseFrame(line, out int identifier, out byte[] data)
                    && identifier == CanBootloaderProtocol.ReplyIdentifier && data.Length >= 2 && data[0] == command)
                {
                    return data[1] == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// The next line from the adapter without its carriage return; null on a BELL or when
        /// none came in time.
        /// </summary>
        private string ReadAdapterLine(int timeOut)
        {
            var line = new StringBuilder();
            var data = new Queue<byte>();
            while (WaitChar(1, data, (ushort)timeOut))
            {
                char c = (char)data.Dequeue();
                if (c == CanBootloaderProtocol.Ok)
                {
                    return line.ToString();
                }
                if (c == CanBootloaderProtocol.Error)
                {
                    return null;
                }
                line.Append(c);
            }
            return null;
        }
    }
}
