using System;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Output types supported by SatGen.
    /// </summary>
    [Serializable()]
    public enum OutputDevice
    {
        /// <summary>
        /// Melmevo LabSat 1.
        /// </summary>
        LabSat1 = 1,
        /// <summary>
        /// Melmevo LabSat 2.
        /// </summary>
        LabSat2 = 2,
        /// <summary>
        /// Melmevo LabSat 3.
        /// </summary>
        LabSat3 = 3,
        /// <summary>
        /// Melmevo LabSat 4.
        /// </summary>
        LabSat4 = 4,
        /// <summary>
        /// Melmevo LabSat RT.
        /// </summary>
        LabSatRT = 11,
        /// <summary>
        /// Melmevo LabSat 4 RT.
        /// </summary>
        LabSat4RT = 12,

        /// <summary>
        /// Melmevo LabSat 3 Wideband.
        /// </summary>
        LabSat3W = 21,

        /// <summary>
        /// An NMEA output. 
        /// </summary>
        NMEA = 31,

        /// <summary>
        /// A KML output.
        /// </summary>
        KML = 35,

        /// <summary>
        /// A CSV output.
        /// </summary>
        CSV = 37,

        /// <summary>
        /// Melmevo TunnelSat.
        /// </summary>
        TunnelSat = 51,

        // Values of the devices that the callers name and the list above does not hold (file
        // targets, the fake devices and the LabSat hardware variants).
        /// <summary>LabSat file output (Pro).</summary>
        LabSatPro = 61,
        /// <summary>LabSat file output (Plus).</summary>
        LabSatPlus = 62,
        /// <summary>A plain file, also the export from the settings page.</summary>
        File = 63,
        /// <summary>LabSat 3 Plus file.</summary>
        File_LabSat3_Plus = 64,
        /// <summary>LabSat 3 file on an SD card.</summary>
        SdCard_File_LabSat_3 = 65,
        /// <summary>Output independent of a GNSS receiver (export modes only).</summary>
        GnssReceiverIndependent = 66,
        /// <summary>A network output.</summary>
        Network = 67,
        /// <summary>A serial output.</summary>
        Serial = 68,
        /// <summary>Fake LabSat 1.</summary>
        FakeLabSat1 = 71,
        /// <summary>Fake LabSat 2.</summary>
        FakeLabSat2 = 72,
        /// <summary>Fake LabSat 3.</summary>
        FakeLabSat3 = 73,
        /// <summary>LabSat hardware variants with split bandwidth.</summary>
        LabSatCmpact = 81,
        LabSatLegacyMicroAndSimpleBox = 82,
        LabSatLegacyStandard = 83,
        LabSatHighPower = 84,
        LabSatSatGenSimpleBox = 85,
        LabSat3Compact = 86,
        LabSat3Standard = 87,
        LabSatStandardSimpleBox = 88,
        LabSatHighPowerSimpleBox = 89,
        LabSatStandard12Channel = 90,
        LabSatHighPowerGNSSOnly = 91,

        // Devices the SatGen program (148) names: the two streaming outputs, the wideband variants, the
        // test boxes and the USB real-time LabSat.
        FSGPS = 101,
        MelmevoCAN = 102,
        LabSatW = 103,
        LabSat3WAlpha = 104,
        LabSatW4 = 105,
        MultipleTest = 111,
        MultipleTestAlpha = 112,
        MultipleTestBeta = 113,
        MultipleTestMini = 114,
        MultipleTestLegacy = 115,
        USBRealTime = 121,

    }
}
