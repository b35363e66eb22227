using System.Linq;
using System.Text;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// A kind of LabSat, recognised by the signature at the start of the DIO board's custom EEPROM.
    /// </summary>
    internal abstract class LabSatTypeBase : ILabSatType
    {
        protected readonly IHardwareAbstractionLayer _hal;

        protected LabSatTypeBase(IHardwareAbstractionLayer hal)
        {
            _hal = hal;
        }

        public abstract string Key { get; }

        public abstract string EepromSignature { get; }

        public abstract ILabSat Create(uint index);

        /// <summary>
        /// True when the EEPROM starts with this type's signature in ASCII.
        /// </summary>
        public bool DoesHandleCustomEeprom(byte[] eeprom)
        {
            var signature = Encoding.ASCII.GetBytes(EepromSignature);
            return eeprom != null && eeprom.Length >= signature.Length && eeprom.Take(signature.Length).SequenceEqual(signature);
        }
    }
}
