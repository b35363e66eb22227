using System;
using NLog;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// <see cref="LabSatTypeBase" /> base class for the New platform series from LabSat.
    /// </summary>
    internal class LabSatV2TypeNew : LabSatTypeBase
    {
        /// <summary>
        /// eeprom header constant.
        /// </summary>
        private const string EepromHeader = "Melmevo LabSatV2";

        /// <summary>
        /// Nlog Logger for errors.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="LabSatV2TypeNew"/> class.
        /// </summary>
        /// <param name="hal">The <see cref="IHardwareAbstractionLayer"/> object.</param>
        public LabSatV2TypeNew(IHardwareAbstractionLayer hal)
            : base(hal)
        {
        }

        /// <summary>
        /// Gets the labsat key.
        /// </summary>
        public override string Key
        {
            // This type shares its key with the other V2 types. Only the signature without a space
            // ("LabSatV2") distinguishes it.
            get
            {
                return "LabSat.V2";
            }
        }

        /// <summary>
        /// Gets the eeprom signature string.
        /// </summary>
        public override string EepromSignature
        {
            get
            {
                // This signature has no space between "LabSat" and "V2", so it matches a different
                // memory signature than the other V2 types.
                return EepromHeader;
            }
        }

        /// <summary>
        /// Creates a <see cref="ILabSat"/> object.
        /// </summary>
        /// <param name="index">The index the <see cref="ILabSat"/> object.</param>
        /// <returns>A <see cref="ILabSat"/> object.</returns>
        public override ILabSat Create(uint index)
        {
            // Any failure while creating or initialising the device is logged, and null is
            // returned instead of an exception. Callers must check for null.
            try
            {
                // This type creates the same LabSatV2 device class as the other V2 types; only
                // signature matching differs.
                ILabSat device = new LabSatV2(_hal);
                device.Initialise(index);
                return device;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

            return null;
        }
    }
}
