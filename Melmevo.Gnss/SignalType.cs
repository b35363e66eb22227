using System;

namespace Melmevo.Gnss
{
    /// <summary>
    /// The satellite signals, one bit each, so that a set of signals is one value (HasFlag tests membership).
    /// The callers use several spellings for some signals (GpsL1CA, GpsL1Ca, MT_GPS_L1_CA); those are the same
    /// values. Names for a whole band (GpsL5, MT_GAL_E1, B1C ...) are the bits of its components together.
    /// </summary>
    [Flags]
    public enum SignalType : ulong
    {
        None = 0,

        GpsL1CA = 1UL << 0,
        GpsL1P = 1UL << 1,
        GpsL1M = 1UL << 2,
        GpsL1C = 1UL << 3,
        GpsL2P = 1UL << 4,
        GpsL2M = 1UL << 5,
        GpsL2C = 1UL << 6,
        GpsL5I = 1UL << 7,
        GpsL5Q = 1UL << 8,

        G1_CA = 1UL << 9,
        G2_CA = 1UL << 10,
        MT_GLONASS_L1SF = 1UL << 11,
        MT_GLONASS_L2SF = 1UL << 12,
        G5_I = 1UL << 13,

        GalE1B = 1UL << 14,
        GalileoE1C = 1UL << 15,
        GalE5AI = 1UL << 16,
        GalE5AQ = 1UL << 17,
        GalE5BI = 1UL << 18,
        GalE5BQ = 1UL << 19,
        GalE6BC = 1UL << 20,
        MT_GAL_E1_PRS = 1UL << 21,
        MT_GAL_E5AltBOC = 1UL << 22,

        B1I = 1UL << 23,
        B2I = 1UL << 24,
        B3I = 1UL << 25,
        B1CI = 1UL << 26,
        B1CQ = 1UL << 27,
        B2aI = 1UL << 28,
        B2aQ = 1UL << 29,
        B2bI = 1UL << 30,
        BeiDouB1ID1 = 1UL << 31,
        BeiDouB1ID2 = 1UL << 32,
        BeiDouB2ID1 = 1UL << 33,
        BeiDouB2ID2 = 1UL << 34,

        NavicL5SPS = 1UL << 35,
        NavicSSPS = 1UL << 36,

        QzsL1Ca = 1UL << 37,
        QzsL1C = 1UL << 38,

        MT_SBAS_L1CA = 1UL << 39,
        MT_SBAS_L5 = 1UL << 40,

        GpsL1Ca = GpsL1CA,
        MT_GPS_L1_CA = GpsL1CA,
        MT_GPS_L1_P = GpsL1P,
        MT_GPS_L1_M = GpsL1M,
        MT_GPS_L1C = GpsL1C,
        MT_GPS_L2_P = GpsL2P,
        MT_GPS_L2_M = GpsL2M,
        MT_GPS_L2C = GpsL2C,
        GpsL2 = GpsL2P | GpsL2M | GpsL2C,
        GpsL5IN = GpsL5I,
        GpsL5QL = GpsL5Q,
        GpsL5 = GpsL5I | GpsL5Q,
        MT_GPS_L5 = GpsL5,

        GlonassL1CA = G1_CA,
        MT_GLONASS_L1OF = G1_CA,
        GlonassL2CA = G2_CA,
        MT_GLONASS_L2OF = G2_CA,

        GalileoE1B = GalE1B,
        MT_GAL_E1 = GalE1B | GalileoE1C,
        GalileoE5AData = GalE5AI,
        GalileoE5APilot = GalE5AQ,
        MT_GAL_E5a = GalE5AI | GalE5AQ,
        MT_GAL_E5b = GalE5BI | GalE5BQ,
        MT_GAL_E6 = GalE6BC,

        MT_BDS_B1I = B1I,
        BeiDouB1CD = B1CI,
        BeiDouB1CP = B1CQ,
        B1C = B1CI | B1CQ,
        MT_BDS_B1C = B1C,
        B2a = B2aI | B2aQ,

        MT_QZSS_L1CA = QzsL1Ca,
    }
}
