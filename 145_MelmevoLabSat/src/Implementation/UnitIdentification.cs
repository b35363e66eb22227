using System;
using System.Linq;
using System.Text;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Contains serial & hardware/firmware versions from LabSat memory
    /// </summary>
    internal class UnitIdentification : MemoryBlock, IUnitIdentification
    {
        /// <summary>
        /// Start address constant
        /// </summary>
        private const int StartAddress = 24;

        /// <summary>
        /// Length constant
        /// </summary>
        private const int Length = 40;

        /// <summary>
        /// Gets the serial number string.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get
            {
                // The serial field is 10 bytes at offset 26, which leaves room for a
                // three-character prefix, a colon and six characters.
                byte[] value = new byte[10];
                Array.Copy(_memory, 26, value, 0, value.Length);
                string serialNumber = Encoding.ASCII.GetString(value);
                // With a colon at index 3 (e.g. "ABC:123456"), the part after the colon is
                // returned. Otherwise the first 8 characters are returned and the last two bytes
                // are ignored.
                if (serialNumber.IndexOf(':') == 3)
                {
                    return serialNumber.Substring(4);
                }
                else
                {
                    return serialNumber.Substring(0, 8);
                }
            }
            internal set
            {
                string serialNumber = value;
                // The stored serial is always exactly 8 characters. Longer input is truncated and
                // shorter input is zero-padded on the left, so "1234" is stored as "00001234".
                if (serialNumber.Length > 8)
                {
                    serialNumber = serialNumber.Substring(0, 8);
                }

                if (serialNumber.Length < 8)
                {
                    // PadLeft used here rather than padright to maintain backward compatibility
                    serialNumber = serialNumber.PadLeft(8, '0');
                }

                // Only 8 bytes are written, so bytes 34 and 35 keep their previous contents.
                Array.Copy(Encoding.ASCII.GetBytes(serialNumber), 0, _memory, 26, 8);
            }
        }

        /// <summary>
        /// Gets the hardware version string.
        /// </summary>
        /// <value>The unit's hardware version e.g. '1.0.2'</value>
        public string HardwareVersion
        {
            get
            {
                return string.Format("{0}.{1}.{2}", HardwareMajorVersion, HardwareMinorVersion, HardwareBuild);
            }
        }

        /// <summary>
        /// Gets the hardware major version.
        /// </summary>
        public int HardwareMajorVersion
        {
            get
            {
                // A stored major version of 0 is reported as 1, so a blank field reads as "1.0.0"
                // rather than "0.0.0".
                return Math.Max(_memory[0x4], (byte)1);
            }

            internal set
            {
                // The value is cast to a byte, so only the low 8 bits are kept; 300 is stored as
                // 44.
                _memory[0x4] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the hardware minor version.
        /// </summary>
        public int HardwareMinorVersion
        {
            get
            {
                return _memory[0x5];
            }

            internal set
            {
                _memory[0x5] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the hardware build number.
        /// </summary>
        public int HardwareBuild
        {
            get
            {
                // The build is a little-endian 16-bit value, so bytes 0x34 and 0x12 give 0x1234
                // (4660).
                return _memory[0x6] + (_memory[0x7] << 8);
            }

            internal set
            {
                // The setter keeps only the low 16 bits; anything above 65535 wraps.
                _memory[0x6] = (byte)value;
                _memory[0x7] = (byte)(value >> 8);
            }
        }

        /// <summary>
        /// Gets the firmware version string.
        /// </summary>
        /// <value>The unit's firmware version e.g. '1.0.2'</value>
        public string FirmwareVersion
        {
            get
            {
                return string.Format("{0}.{1}.{2}", FirmwareMajorVersion, FirmwareMinorVersion, FirmwareBuild);
            }
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        public Version FirmwareVersionAsVersion
        {
            get
            {
                // The major version is never below 1, and the minor and build values are never
                // negative, so this constructor never receives an out-of-range argument.
                return new Version(FirmwareMajorVersion, FirmwareMinorVersion, FirmwareBuild);
            }
        }

        /// <summary>
        /// Gets the firmware major version.
        /// </summary>
        public int FirmwareMajorVersion
        {
            get
            {
                // A firmware major version of 0 is reported as 1, in the same way as the hardware
                // major version.
                return Math.Max(_memory[0x14], (byte)1);
            }

            internal set
            {
                _memory[0x14] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the firmware minor version.
        /// </summary>
        public int FirmwareMinorVersion
        {
            get
            {
                return _memory[0x15];
            }

            internal set
            {
                _memory[0x15] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the firmware build number.
        /// </summary>
        public int FirmwareBuild
        {
            get
            {
                return _memory[0x16] + (_memory[0x17] << 8);
            }

            internal set
            {
                _memory[0x16] = (byte)value;
                _memory[0x17] = (byte)(value >> 8);
            }
        }

        /// <summary>
        /// Gets the FPGA version string.
        /// </summary>
        /// <value>The unit's FPGA version e.g. '1.0.2'</value>
        public string FpgaVersion
        {
            get
            {
                return string.Format("{0}.{1}.{2}", FpgaMajorVersion, FpgaMinorVersion, FpgaBuild);
            }
        }

        /// <summary>
        /// Gets the FPGA major version.
        /// </summary>
        public int FpgaMajorVersion
        {
            get
            {
                // An FPGA major version of 0 is reported as 1, in the same way as the hardware
                // major version.
                return Math.Max(_memory[0x0C], (byte)1);
            }

            internal set
            {
                // The setter writes offset 12, the same byte (0x0C) that the getter reads.
                _memory[12] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the FPGA minor version.
        /// </summary>
        public int FpgaMinorVersion
        {
            get
            {
                return _memory[0x0D];
            }

            internal set
            {
                _memory[13] = (byte)value;
            }
        }

        /// <summary>
        /// Gets the Fpga build number.
        /// </summary>
        public int FpgaBuild
        {
            get
            {
                return _memory[0x0E] + (_memory[0x0F] << 8);
            }

            internal set
            {
                _memory[0x0E] = (byte)value;
                _memory[0x0F] = (byte)(value >> 8);
            }
        }

        /// <summary>
        /// Default block to use if memory block is corrupt
        /// </summary>
        private static readonly byte[] DefaultBlock =
            {
                0x48, 
                0x57, 
                0x20, 
                0x20, 
                0x20, 
                0x20, 
                0x20, 
                0x20, 
                0x46, 
                0x50, 
                0x47, 
                0x41, 
                0x20, 
                0x20, 
                0x20, 
                0x20, 
                0x41, 
                0x56, 
                0x52, 
                0x20, 
                0x20, 
                0x20, 
                0x20,
                0x20, 
                0x53, 
                0x4E, 
                0x20, 
                0x20, 
                0x20, 
                0x20, 
                0x20,
                0x20,
                0x20,
                0x20,
                0x20,
                0x20,
                0x00, 
                0x00, 
                0x00, 
                0x00,
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitIdentification"/> class.
        /// </summary>
        internal UnitIdentification()
        {
            // This uses the built-in 40-byte block instead of reading from a device.
            Initialise(DefaultBlock, StartAddress, Length);
        }

        internal UnitIdentification(LabSatV2 labSatV2)
        {
            Initialise(labSatV2, StartAddress, Length);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitIdentification"/> class.
        /// </summary>
        /// <param name="memory">The memory.</param>
        internal UnitIdentification(byte[] memory)
        {
            // If this object gets created using an array from memory, there's no need to use the default block
            if (memory.Length == Length)
            {
                // An array that already has the full block length is used as the block itself.
                Initialise(memory, StartAddress, Length);
            }
            else
            {    
                // A shorter array is treated as a compact layout. Byte 0 becomes hardware major,
                // byte 2 becomes hardware minor, and bytes from 4 onward go to the serial area at
                // offset 26. An array longer than 40 bytes throws here, because the serial area
                // overflows.
                byte[] value = new byte[Length];
                Array.Copy(memory, 0, value, 4, 1);
                Array.Copy(memory, 2, value, 5, 1);
                Array.Copy(memory, 4, value, 26, memory.Length - 4);
                Initialise(value, StartAddress, Length);
            }
        }

        internal override void Initialise(LabSatV2 labSat2, int baseAddress, int blockLength)
        {
            _labSat2 = labSat2;
            // The EEPROM block is loaded first so that _memory, _baseAddress and _blockLength are
            // set before the DIO copy is compared against them.
            this.Initialise(_labSat2.ReadEepromBytes(baseAddress, blockLength), baseAddress, blockLength);

            byte[] dIoDataOnLabSat = _labSat2.ReadDioEepromBytes(_baseAddress, _blockLength);
            // When the DIO EEPROM copy differs from the main EEPROM block, the CRC is refreshed
            // and the block is written to the DIO EEPROM so that both copies match.
            if (dIoDataOnLabSat.SequenceEqual(_memory) == false)
            {
                UpdateCrc();
                labSat2.WriteDioEepromBytes(_baseAddress, _memory);
            }
        }
    }
}
