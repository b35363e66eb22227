using System.Linq;
using System.Text;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The Wi-Fi (or radio) requests of a unit that sends its results over a network (the GalviVan
    /// module, 117): each is <see cref="StandardProtocol.VBoxCommand"/> with its sub-command; the
    /// text given is shown as the port's <see cref="ProgressText"/> while the request runs. The
    /// sub-command numbers and the reply layouts are chosen (README).
    /// </summary>
    public partial class ComPort
    {
        /// <summary>The unit applies the network settings of its memory; answered with an ACK.</summary>
        public const byte ConfigureWiFiCommand = 0x50;

        /// <summary>The unit reports whether its network link is up: [FF, 01, 0 or 1].</summary>
        public const byte WiFiStatusCheckCommand = 0x51;

        /// <summary>The unit sends a test message over its network link: [FF, 01, 0 or 1] (1 when it was sent).</summary>
        public const byte WiFiTxTestCommand = 0x52;

        /// <summary>The unit reports the version of its network module: [FF, 01, 16 ASCII characters, zero-padded].</summary>
        public const byte WiFiVersionCommand = 0x53;

        /// <summary>The unit updates its network module's firmware; answered with an ACK once done.</summary>
        public const byte WiFiUpgradeCommand = 0x54;

        /// <summary>[.., 1] makes the unit copy its serial stream to the debug output, [.., 0] stops it; answered with an ACK.</summary>
        public const byte FakeSerialTxCommand = 0x55;

        /// <summary>Characters of the network module's version in its reply.</summary>
        public const int WiFiVersionLength = 16;

        /// <summary>How long the unit may take to join a network or to update its network module.</summary>
        private const ushort WiFiTimeOut = 10000;

        public bool ConfigureWiFi_StandardProtocol(string progressText)
        {
            ProgressText = progressText;
            return StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)ConfigureWiFiCommand), WiFiTimeOut);
        }

        /// <summary>True when the link is up, false when down, null when the unit did not answer.</summary>
        public bool? WiFiStatusCheck_StandardProtocol(string progressText)
        {
            ProgressText = progressText;
            return FlagRequest(WiFiStatusCheckCommand);
        }

        /// <summary>True when the test message was sent, false when not, null when the unit did not answer.</summary>
        public bool? WiFiTxTest_StandardProtocol(string progressText)
        {
            ProgressText = progressText;
            return FlagRequest(WiFiTxTestCommand);
        }

        public bool WiFiVersion_StandardProtocol(string progressText, out string version)
        {
            ProgressText = progressText;
            version = null;
            byte[] reply = StandardRequest(StandardProtocol.VBoxRequest((VBoxSubCommand)WiFiVersionCommand), 2 + WiFiVersionLength + 2);
            if (reply == null || !StandardProtocol.IsAck(reply))
            {
                return false;
            }

            version = Encoding.ASCII.GetString(reply.Skip(2).Take(WiFiVersionLength).ToArray()).TrimEnd('\0', ' ');
            return true;
        }

        public bool WiFiUpgrade_StandardProtocol(string progressText)
        {
            ProgressText = progressText;
            return StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)WiFiUpgradeCommand), WiFiTimeOut);
        }

        public bool FakeSerialTx_StandardProtocol(bool start) =>
            StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)FakeSerialTxCommand, start ? (byte)1 : (byte)0));

        private bool? FlagRequest(byte subCommand)
        {
            byte[] reply = StandardRequest(StandardProtocol.VBoxRequest((VBoxSubCommand)subCommand), 5, WiFiTimeOut);
            if (reply == null || !StandardProtocol.IsAck(reply))
            {
                return null;
            }

            return reply[2] != 0;
        }
    }
}
