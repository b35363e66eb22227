/*
 * Version 1 LabSat, using the base implementation unchanged apart from its configuration. Config
 * returns one static LabSatConfig shared by every LabSatV1 instance, so a change to it affects all
 * of them.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.LabSat.Implementation
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Lab",
        Justification = "Is correct"),
     SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "_hal",
         Justification = "This is for our internal DLL, not callable")]
    internal class LabSatV1 : LabSatBase
    {
        internal static LabSatConfig _config = new LabSatConfig();

        protected internal LabSatV1(IHardwareAbstractionLayer hal)
            : base(hal)
        {
        }

        public override int Version
        {
            get { return 1; }
        }

        internal override LabSatConfig Config { get { return _config; } }
    }
}
