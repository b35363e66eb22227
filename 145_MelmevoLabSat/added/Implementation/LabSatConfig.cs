namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// The DIO pins and FPGA addresses by which a LabSat is driven, and where its EEPROM data lie.
    /// Pins 0-7 (port A) are the FPGA data bus; the read strobe is pin 10 and the FPGA ready flag
    /// port A line 7, as LabSatBase uses them; address 7 is the data bus control register and
    /// command 0x80 resets the EEPROM counter.
    /// </summary>
    internal class LabSatConfig
    {
        public LabSatConfig()
        {
            RecordReplay = 8;
            PinWrite = 9;
            PinRead = 10;
            PinAddress0 = 11;
            PinAddress1 = 12;
            PinAddress2 = 13;
            AddressEepromCommand = 2;
            AddressEepromData = 3;
            AddressOutAtten = 4;
            AddressFifoReset = 5;
            AddressDioControl = 7;
            DataReadAndIncrement = 0x01;
            DataWriteAndIncrement = 0x02;
            EepromLength = 256;
            SacrificialHeader = 1;
            SerialNumberStart = 54;
            SerialNumberLength = 6;
        }

        /// <summary>Pin that selects record (high) or replay (low).</summary>
        public uint RecordReplay { get; set; }

        /// <summary>Write strobe, active low.</summary>
        public uint PinWrite { get; set; }

        /// <summary>Read strobe, active low.</summary>
        public uint PinRead { get; set; }

        public uint PinAddress0 { get; set; }

        public uint PinAddress1 { get; set; }

        public uint PinAddress2 { get; set; }

        public uint AddressEepromCommand { get; set; }

        public uint AddressEepromData { get; set; }

        public uint AddressOutAtten { get; set; }

        public uint AddressFifoReset { get; set; }

        public uint AddressDioControl { get; set; }

        public byte DataReadAndIncrement { get; set; }

        public byte DataWriteAndIncrement { get; set; }

        public int EepromLength { get; set; }

        /// <summary>Bytes the FPGA returns before the first EEPROM byte.</summary>
        public int SacrificialHeader { get; set; }

        public int SerialNumberStart { get; set; }

        public int SerialNumberLength { get; set; }
    }
}
