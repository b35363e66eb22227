using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The CAN bootloader of modules on a CAN bus, reached through a serial CAN adapter that
    /// speaks the Lawicel (SLCAN) ASCII protocol: "C" closes the channel, "S6" sets 500 kbit/s,
    /// "O" opens it, "tIIILDD..." sends a standard frame; each line ends with a carriage return,
    /// the adapter answers a command with a carriage return ("z" before it for a sent frame) and
    /// a BELL on an error, and passes on the frames it receives as "tIIILDD...". A bootloader
    /// request is a frame to <see cref="RequestIdentifier"/> whose first byte is the command;
    /// the module answers on <see cref="ReplyIdentifier"/> with the command and 0 for success. A
    /// page to program follows its request as frames of 8 data bytes. The identifiers, command
    /// numbers and bit rate are chosen (README).
    /// </summary>
    public static class CanBootloaderProtocol
    {
        public const int RequestIdentifier = 0x7E0;
        public const int ReplyIdentifier = 0x7E8;

        /// <summary>The SLCAN bit rate code of 500 kbit/s.</summary>
        public const char BitRate500k = '6';

        public const byte InitializeProgramming = 0x01;
        public const byte EraseFlash = 0x02;
        /// <summary>[command, address (3 bytes), page length (2 bytes)], then the page.</summary>
        public const byte ProgramData = 0x03;
        public const byte Run = 0x04;
        /// <summary>As <see cref="ProgramData"/>, for pages that come in any order.</summary>
        public const byte ProgramDataAnyOrder = 0x05;

        public const char Ok = '\r';
        public const char Error = '\a';

        /// <summary>The adapter line that sends a standard frame.</summary>
        public static string Frame(int identifier, IEnumerable<byte> data)
        {
            byte[] bytes = data.ToArray();
            var line = new StringBuilder("t").Append(identifier.ToString("X3")).Append(bytes.Length);
            foreach (byte b in bytes)
            {
                line.Append(b.ToString("X2"));
            }
            return line.Append(Ok).ToString();
        }

        /// <summary>
        /// The identifier and data of a received frame line ("tIIILDD..." without its end), or
        /// false when the line is no standard frame.
        /// </summary>
        public static bool TryParseFrame(string line, out int identifier, out byte[] data)
        {
            identifier = 0;
            data = null;
            if (line.Length < 5 || line[0] != 't')
            {
                return false;
            }
            identifier = System.Convert.ToInt32(line.Substring(1, 3), 16);
            int length = line[4] - '0';
            if (length < 0 || length > 8 || line.Length < 5 + 2 * length)
            {
                return false;
            }
            data = Enumerable.Range(0, length).Select(i => System.Convert.ToByte(line.Substring(5 + 2 * i, 2), 16)).ToArray();
            return true;
        }
    }
}
