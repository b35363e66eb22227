using System;
using NLog;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Base <see cref="LabSatTypeBase" /> class.
    /// </summary>
    internal class LabSatV2Type : LabSatTypeBase
    {
        /// <summary>
        /// Eeprom header constant.
        /// </summary>
        private const string EepromHeader = "Melmevo LabSat V2";

        /// <summary>
        /// Nlog Logger for errors.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="LabSatV2Type"/> class.
        /// </summary>
        /// <param name="hal">The <see cref="IHardwareAbstractionLayer"/> object.</param>
        public LabSatV2Type(IHardwareAbstractionLayer hal)
            : base(hal)
        {
        }

        /// <summary>
        /// Gets the labsat key.
        /// </summary>
        public override string Key
        {
            // This key is the same string in all three V2 type classes, so the key alone does not
            // tell them apart.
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
                // This signature contains a space ("LabSat V2"), unlike LabSatV2TypeNew's
                // "LabSatV2". It is identical to LabSatV2TypeOld's.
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
