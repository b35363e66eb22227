/*
 * Sequential layout with Pack = 1 makes these structs match the receiver's byte layouts field for
 * field, with no padding. It covers a message header, a message-ID enum, the GPS ephemeris body
 * and the time-status codes.
 */
using System.Runtime.InteropServices;

namespace Melmevo.Ephemeris.BinaryMessageStructures.NovatelOem6;

/// <summary>
/// Describes a Novatel OEM6 log
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct BinaryMessageHeader
{
    /// <summary>
    /// Marshalled inline as exactly three bytes, so headerLength lands at offset 3, messageID at 4
    /// and messageLength at 8, the offsets the parser reads.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public byte[] sync;
    public byte headerLength;
    public ushort messageID;
    public byte messageType;
    public byte portAddress;
    public ushort messageLength;
    public ushort sequence;
    public byte idleTime;
    public byte timeStatus;
    public ushort week;
    public uint ms;
    public uint receiverStatus;
    public ushort reserved;
    public ushort receiverSoftwareVersion;
}

internal enum MessageId : ushort
{
    gpsEphem = 7
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct GpsEphemLog
{
    /// <summary>
    /// With no padding the double follows at offset 4, giving health at 12, week at 24 and toe at
    /// 32, as the ephemeris parser reads them.
    /// </summary>
    private uint prn;
    double timestampOfSubfram1;
    uint health;
    uint issueOfEphemerisData1;
    uint issueOfEphemerisData2;
    uint week;
    uint zweek;
    double toe;
    double semiMajorAxis;
    double meanMotionCorrection;
    double meanAnomaly;
    double eccentricity;
    double argumentOfPerigee;
    double cuc;
    double cus;
    double crc;
    double crs;
    double cic;
    double cis;
    double inclination;
    double rateOfInclination;
    double longitudeOfAscendingNode;
    double rateOfLongitudeOfAscendingNode;
    uint issueOfDataClock;
    double toc;
    double af0;
    double af1;
    double af2;
}

internal enum GpsReferenceTimeStatus
{
    unknown = 0,
    approximate = 60,
    coarseAdjusting = 80,
    coarse = 100,
    coarseSteering = 120,
    freewheeling = 130,
    fineadjusting = 140,
    fine = 160,
    fineBackupSteering = 170,
    fineSteering = 180,
    satTime = 200
}
