namespace Melmevo.Core
{
    /// <summary>
    /// The GNSS engine a unit is fitted with, as its unit information reports it.
    /// </summary>
    public enum GpsEngineType
    {
        None,
        Unknown,

        // The engines (and engine options) the set-up program's GPS engine files tell apart by their revision text.
        Ashtech,
        DoubleKalmanFilter,
        JAVAD_DUO_G2,
        JAVAD_DUO_G3D,
        JAVAD_GEODEXEB1,
        JAVAD_GEODEXM6,
        JAVAD_GNSS7,
        JAVAD_GRAIL2,
        JAVAD_RE3L1R,
        JAVAD_RX_0091,
        JAVAD_TRE320,
        JAVAD_TRE_3,
        JAVAD_TRE_G2T,
        JAVAD_TRE_G3T,
        JavadG3,
        JavadG3LS,
        JavadG3T,
        JavadGrAperio,
        JavadGrApollo,
        JavadGrDelta,
        JavadGrEpsilon,
        JavadGrIota,
        JavadTriumph2,
        JavadTriumphG3,
        JavadTriumphLS,
        KalmanFilterExternalSpeedInput,
        NonMated,
        RTK,
        SPS565,
        SPS751,
        SPS755,
        SPS801,
        SPS851_VBox4,
        SPS851_VGPS,
        SPS883,
        SPS951_SingleAntenna_VBox3,
        SPS951_VBOX3,
        SPS992_DF5,
        SPS992_DF5a,
        SPS992_DF5a_Tight_Lock_Capable,
        TrimbleOEMDR7602035,
        TwelveHzKalmanFilter,
        U_Blox_6,
        VboxDeluxe,
        uBloxNeo_7M,

        // the engines the GPS, VBOX II and VBOX III module files name
        NovAtelOem617D,
        VBoxMicro,
        GSV4004A,
        VBoxII,
        // the engines the 5-100 Hz speed sensor module names
        Javad,
        SiRfStarIII,
        NEO_M8T,
        Oem1,
        Oem1Dual,
        B110,
        B251,
        UBloxM9,

        // the VBOX II SX / SL module's engine without satellite-count channels (079)
        ProfilerV30,
        // the VB3i speed sensor module's engines (105)
        Omega,
        MAX2,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        NoviAtel,
        Ublox,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Javad_0_1m_4_5_9_0_17_0,
        Javad_0_01m_4_5_9_0_17_0,
    }
}
