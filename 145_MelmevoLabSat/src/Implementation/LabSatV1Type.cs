/*
 * Factory entry for version 1 units, identified by the key "LabSat.V1" and an EEPROM signature
 * string. Create builds a LabSatV1 on the hardware layer and initialises it at the given index, so
 * an invalid index or product id surfaces as ArgumentException from Create.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.LabSat.Implementation
{
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "_hal", Justification = "This is for our internal DLL, not callable")]
    internal class LabSatV1Type : LabSatTypeBase
    {
        private const string EepromHeader = "Melmevo LabSat V1";

        public LabSatV1Type(IHardwareAbstractionLayer hal) : base(hal) { }

        public override string Key
        {
            get { return "LabSat.V1"; }
        }

        public override string EepromSignature
        {
            get { return EepromHeader; }
        }

        public override ILabSat Create(uint index)
        {
            ILabSat labSat = new LabSatV1(_hal);
            labSat.Initialise(index);
            return labSat;
        }
    }
}
