// Stand-in for a VBOX unit (a device): the network (Wi-Fi or radio) requests of a unit that sends
// its results over a network, as the GalviVan module (117) sends them through the port
// (131's ComPort.WiFi: the sub-commands and reply layouts defined there).
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial.ComPort;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>The version the unit's network module reports (at most 16 characters).</summary>
        public string WiFiVersion { get; set; } = "WIFI STAND-IN 1";

        /// <summary>How many times the unit was told to apply its network settings; the link is up after the first.</summary>
        public int WiFiConfigureCount { get; private set; }

        /// <summary>How many test messages the unit was asked to send.</summary>
        public int WiFiTestMessageCount { get; private set; }

        /// <summary>How many times the unit was told to update its network module.</summary>
        public int WiFiUpgradeCount { get; private set; }

        /// <summary>True while the unit copies its serial stream to the debug output.</summary>
        public bool IsCopyingSerial { get; private set; }

        private byte[] AnswerWiFi(byte[] body)
        {
            switch (body[0])
            {
                case ComPort.ConfigureWiFiCommand:
                    WiFiConfigureCount++;
                    return StandardProtocol.Reply(true);

                case ComPort.WiFiStatusCheckCommand:
                    return StandardProtocol.Reply(true, WiFiConfigureCount > 0 ? (byte)1 : (byte)0);

                case ComPort.WiFiTxTestCommand:
                    if (WiFiConfigureCount == 0)
                    {
                        return StandardProtocol.Reply(true, 0);
                    }
                    WiFiTestMessageCount++;
                    return StandardProtocol.Reply(true, 1);

                case ComPort.WiFiVersionCommand:
                    byte[] version = new byte[ComPort.WiFiVersionLength];
                    byte[] text = Encoding.ASCII.GetBytes(WiFiVersion ?? string.Empty).Take(ComPort.WiFiVersionLength).ToArray();
                    text.CopyTo(version, 0);
                    return StandardProtocol.Reply(true, version);

                case ComPort.WiFiUpgradeCommand:
                    WiFiUpgradeCount++;
                    return StandardProtocol.Reply(true);

                case ComPort.FakeSerialTxCommand:
                    IsCopyingSerial = body.Length > 1 && body[1] != 0;
                    return StandardProtocol.Reply(true);

                default:
                    return StandardProtocol.Reply(false);
            }
        }
    }
}
