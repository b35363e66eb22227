namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// A block of a LabSat's EEPROM held in memory; its last four bytes are a CRC-32 of the rest.
    /// </summary>
    internal abstract class MemoryBlock
    {
        protected byte[] _memory;

        protected int _baseAddress;

        protected int _blockLength;

        protected LabSatV2 _labSat2;

        internal void Initialise(byte[] memory, int baseAddress, int blockLength)
        {
            _memory = memory;
            _baseAddress = baseAddress;
            _blockLength = blockLength;
        }

        internal abstract void Initialise(LabSatV2 labSat2, int baseAddress, int blockLength);

        /// <summary>
        /// Writes the CRC-32 (IEEE) of the block's data into its last four bytes, low byte first.
        /// </summary>
        protected void UpdateCrc()
        {
            var dataLength = _memory.Length - 4;
            uint crc = 0xFFFFFFFF;
            for (var i = 0; i < dataLength; i++)
            {
                crc ^= _memory[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            crc = ~crc;
            for (var i = 0; i < 4; i++)
            {
                _memory[dataLength + i] = (byte)(crc >> (8 * i));
            }
        }
    }
}
