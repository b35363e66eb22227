using System;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// A LabSat 2, driven with the same pin and address map as a version 1 unit.
    /// </summary>
    internal class LabSatV2 : LabSatBase
    {
        internal static LabSatConfig _config = new LabSatConfig();

        protected internal LabSatV2(IHardwareAbstractionLayer hal)
            : base(hal)
        {
        }

        public override int Version
        {
            get { return 2; }
        }

        internal override LabSatConfig Config { get { return _config; } }

        /// <summary>
        /// Gets bytes of the unit's EEPROM as read by Initialise.
        /// </summary>
        internal byte[] ReadEepromBytes(int startAddress, int length)
        {
            var bytes = new byte[length];
            Array.Copy(_eeprom, startAddress, bytes, 0, length);
            return bytes;
        }
    }
}
