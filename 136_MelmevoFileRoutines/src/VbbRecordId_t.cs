namespace Melmevo.FileRoutines
{
    /// <summary>
    /// A list of record ids that are in a VBB file
    /// </summary>
    public enum VbbRecordId_t
    {
        /// <summary>
        /// Record id is not set
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// The id of a GNSS data record
        /// </summary>
        GnssData = 1,
        /// <summary>
        /// The id of an ADC data record
        /// </summary>
        AdcData = 2,
        /// <summary>
        /// The id of a CAN bus data record
        /// </summary>
        CanModules = 10,
        /// <summary>
        /// The id of a GNSS extra data record
        /// </summary>
        GnssExtraData = 20,
        /// <summary>
        /// The id of a GNSS event data record
        /// </summary>
        GnssEventData = 21,
        /// <summary>
        /// The id of a PreKF record
        /// </summary>
        PreKFData = 22,
        /// <summary>
        /// The id of the ADAS subject data record
        /// </summary>
        AdasSubjectData = 30,
        /// <summary>
        /// The id of ADAS target 1 data record
        /// </summary>
        AdasTarget1Data = 31,
        /// <summary>
        /// The id of the ADAS target 2 data record
        /// </summary>
        AdasTarget2Data = 32,
        /// <summary>
        /// The id of the ADAS target 3 data record
        /// </summary>
        AdasTarget3Data = 33,
        /// <summary>
        /// The id of the ADAS stationary target 1 data record
        /// </summary>
        AdasStaticTarget1Data = 34,
        /// <summary>
        /// the id of the ADAS stationary target 2 data record
        /// </summary>
        AdasStaticTarget2Data = 35,
        /// <summary>
        /// The id of the ADAS stationary target 3 data record
        /// </summary>
        AdasStaticTarget3Data = 36,
        /// <summary>
        /// The id of the ADAS SV lane P1 data record
        /// </summary>
        ADASLane_svP1Data = 37,
        /// <summary>
        /// The id of the ADAS SV lane P2 data record
        /// </summary>
        ADASLane_svP2Data = 38,
        /// <summary>
        /// The id of the ADAS SV lane P3 data record
        /// </summary>
        ADASLane_svP3Data = 39,
        /// <summary>
        /// The id of the ADAS TV1 lane P1 data record
        /// </summary>
        ADASLane_tv1P1Data = 40,
        /// <summary>
        /// The id of the ADAS TV2 lane P1 data record
        /// </summary>
        AdasLane_tv2P1Data = 41,
        /// <summary>
        /// The id of the ADAS TV3 lane P1 data record
        /// </summary>
        AdasLane_tv3P1Data = 42,
        /// <summary>
        /// The id of the ADAS sign post data record
        /// </summary>
        AdasSignPostsData = 43,
        /// <summary>
        /// The id of the debug data record
        /// </summary>
        DebugData = 100,
        /// <summary>
        /// The id of the end data
        /// </summary>
        End = 101,
    }
}
