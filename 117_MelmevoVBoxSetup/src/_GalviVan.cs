using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Test IDs Used by GalviVan
    /// </summary>
    public enum TestId : byte
    {
        /// <summary>
        /// TPMS Test.
        /// </summary>
        [LocalizableDescription("TestId_TPMSTest", typeof(GalviVan_JapanResources))]
        TPMSTest = 0,

        /// <summary>
        /// Clear Vision Test.
        /// </summary>
        [LocalizableDescription("TestId_ClearVisionTest", typeof(GalviVan_JapanResources))]
        ClearVisionTest = 1,

        /// <summary>
        /// Drift Test.
        /// </summary>
        [LocalizableDescription("TestId_DriftTest", typeof(GalviVan_JapanResources))]
        DriftTest = 2,

        /// <summary>
        /// PRC Test.
        /// </summary>
        [LocalizableDescription("TestId_PRCTest", typeof(GalviVan_JapanResources))]
        PRCTest = 3,

        /// <summary>
        /// Brake Test.
        /// </summary>
        [LocalizableDescription("TestId_BrakeTest", typeof(GalviVan_JapanResources))]
        BrakeTest = 4,

        /// <summary>
        /// Wifi Test.
        /// </summary>
        [LocalizableDescription("TestId_WifiTest", typeof(GalviVan_JapanResources))]
        WifiTest = 5,

        /// <summary>
        /// Repeat Test.
        /// </summary>
        [LocalizableDescription("TestId_RepeatTest", typeof(GalviVan_JapanResources))]
        RepeatTest = 6,

        /// <summary>
        /// Power Back Door Calibration Test.
        /// </summary>
        [LocalizableDescription("TestId_PowerBackDoorCalibrationTest", typeof(GalviVan_JapanResources))]
        PowerBackDoorCalibrationTest = 7,

        /// <summary>
        /// Create Result Record Number Test.
        /// </summary>
        [LocalizableDescription("TestId_CreateResultRecordNumberTest", typeof(GalviVan_JapanResources))]
        CreateResultRecordNumberTest = 8,

        /// <summary>
        /// Exit Number Test.
        /// </summary>
        [LocalizableDescription("TestId_ExitNumberTest", typeof(GalviVan_JapanResources))]
        ExitNumberTest = 9,

        // The speedometer accuracy and braking distance tests of subtype 0 (their gates are in
        // SpeedometerAndBrakeTest); numbered after the others.
        SpeedometerAccuracy = 10,

        BrakingDistance = 11,
    }

    /// <summary>
    /// Broadcast Signal Type.
    /// </summary>
    internal enum CanSignalType : ushort
    {
        /// <summary>
        /// Values sit in separate bits so a type can be OR-ed into a ushort with other data:
        /// Control sets bit 14 (0x4000), Obd sets bit 15 (0x8000), and Broadcast leaves both clear.
        /// Any other field packed into the same word must stay within bits 0 to 13.
        /// </summary>
        Broadcast = 0,
        /// <summary>
        /// Control and Obd occupy different bits, so a word carrying both flags would read as
        /// 0xC000 and match neither member on its own.
        /// </summary>
        Control = 1 << 14,
        /// <summary>
        /// Bit 15 is the top bit of a ushort, so this member cannot be moved any higher without
        /// widening the underlying type.
        /// </summary>
        Obd = 1 << 15,
    }

    /// <summary>
    /// DHCP mode.
    /// </summary>
    public enum DhcpMode : int
    {
        /// <summary>
        /// These values are stored as an int, so a value read back from the device that falls
        /// outside 0 to 4 still casts to DhcpMode without an error. Callers have to range-check it
        /// themselves.
        /// </summary>
        Off = 0,
        On = 1,
        Auto = 2,
        /// <summary>
        /// The explicit numbers make up the stored encoding, so reordering or inserting members
        /// would change what a saved setting means.
        /// </summary>
        CacheMode = 3,
        /// <summary>
        /// Reserved is the last defined value, and new modes need a number above it.
        /// </summary>
        Reserved = 4,
    }

    /// <summary>
    /// Interface to allow part of vdms structure to be written to and read from the vdms registry
    /// </summary>
    internal interface IGalviVan
    {
        /// <summary>
        /// Gets address location.
        /// </summary>
        int AddressLocation { get; }

        /// <summary>
        /// Gets number location.
        /// </summary>
        int NumberLocation { get; }

        /// <summary>
        /// Gets structure id location
        /// </summary>
        int StructureIdLocation { get; }

        /// <summary>
        /// Gets id inside structure located at StructureIdLocation e.g. the test id in a Test structure
        /// </summary>
        ushort StructureId { get; }

        /// <summary>
        /// Gets the size of the data block used by the structure. This does not include the header.
        /// </summary>
        /// <returns>Size of the data block used by the structure. This does not include the header.</returns>
        int GetDataSize();

        /// <summary>
        /// Return the size of the vehicle structure in bytes, including any bits needed to pad the structure to a multiple of 2.
        /// </summary>
        /// <returns>Size of the structure in bytes.</returns>
        int RequiredStructureSize();

        /// <summary>
        /// Add data to the index location and increase the index by number of elements added
        /// </summary>
        /// <param name="data">Data to be updated</param>
        /// <param name="index">Index where data is added</param>
        /// <returns>Uploaded data</returns>
        List<byte> AddData(List<byte> data, ref int index);

        /// <summary>
        /// Add the address, the number and the structure id to the data
        /// </summary>
        /// <param name="data">Data to be updated</param>
        /// <param name="location">Address where data should be added</param>
        /// <param name="count">Numbers of elements</param>
        /// <returns>Updated data</returns>
        List<byte> AddAddressNumberAndIdData(List<byte> data, int location, ushort count);

        /// <summary>
        /// Gets a value indicating whether the settings has been modified since last saved
        /// </summary>
        bool IsModified { get; }
    }
}
