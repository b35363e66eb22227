using System.Globalization;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A CAN bit timing: the two bus timing register bytes of the unit's CAN controller and the
    /// baud rate in kbit/s that they give.
    /// </summary>
    public class BitTimingSetting
    {
        public BitTimingSetting(byte btr0, byte btr1, double baudRateKHz)
        {
            Btr = new[] { btr0, btr1 };
            BaudRateKHz = baudRateKHz;
        }

        /// <summary>The timing registers: BTR0 then BTR1.</summary>
        public byte[] Btr { get; }

        public double BaudRateKHz { get; }

        public string BaudRateKHzAsString => BaudRateKHz.ToString("0.###", CultureInfo.CurrentCulture);

        /// <summary>The standard rate this timing is on the given controller (custom when it is none).</summary>
        public DefaultBaudRate GetBaudRate(CanChipType canChipType) => VBoxCan.GetBaudRate(this, canChipType);

        public override string ToString() => BaudRateKHzAsString + " kbit/s";
    }
}
