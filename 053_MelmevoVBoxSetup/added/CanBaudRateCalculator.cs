namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Works out the CAN baud rate from a controller's bus timing registers. BTR0 holds the baud
    /// rate prescaler (bits 0-5) and the jump width (bits 6-7); BTR1 the time segment before the
    /// sample point (bits 0-3), the one after it (bits 4-6) and three-sample mode (bit 7). A bit
    /// lasts 3 + TSEG1 + TSEG2 time quanta of (BRP + 1) clock periods; the Intel controller counts
    /// its clock divided by two.
    /// </summary>
    public static class CanBaudRateCalculator
    {
        public static BitTimingSetting GetBaudRateKhz(CanChipType chip, double clockRateMhz, byte btr0, byte btr1)
        {
            return GetBaudRateKhz(chip, clockRateMhz, btr0, btr1, out _);
        }

        public static BitTimingSetting GetBaudRateKhz(CanChipType chip, double clockRateMhz, byte btr0, byte btr1, out NumberOfSamples numberOfSamples)
        {
            int prescaler = (btr0 & 0x3F) + 1;
            int quanta = 3 + (btr1 & 0x0F) + ((btr1 >> 4) & 0x07);
            double clockKhz = chip == CanChipType.Intel ? clockRateMhz * 1000.0 / 2.0 : clockRateMhz * 1000.0;
            numberOfSamples = (btr1 & 0x80) == 0x80 ? NumberOfSamples.Three : NumberOfSamples.One;
            return new BitTimingSetting(btr0, btr1, clockKhz / (prescaler * quanta));
        }
    }
}
