namespace Melmevo.LabSat
{
    /// <summary>
    /// Identity and versions of a unit, also stored with recordings as RecorderIdentification.
    /// </summary>
    public interface IUnitIdentification
    {
        /// <summary>
        /// The top-level LabSat part serial number, e.g. "L1-BW-1378"
        /// </summary>
        string SerialNumber { get; }

        string FirmwareVersion { get; }

        System.Version FirmwareVersionAsVersion { get; }

        int FirmwareMajorVersion { get; }

        int FirmwareMinorVersion { get; }

        int FirmwareBuild { get; }

        int HardwareMajorVersion { get; }

        int FpgaMajorVersion { get; }
    }
}
