namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The ids of the common records in any VBO format
    /// </summary>
    public enum VbbRecordId : byte
    {
        /// <summary>
        /// The unique record id has not been set
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// GPS date
        /// </summary>
        Gnss = 1,

        /// <summary>
        /// Pod ADC values
        /// </summary>
        ADC,

        /// <summary>
        /// CAN modules
        /// </summary>
        CanModules = 10,

        /// <summary>
        /// Contains the mean latitude and longitud in radians.  To be used with other gps records
        /// </summary>
        GnssExtra = 20,

        /// <summary>
        /// Contains the pod serial number.  To be used with other gps records
        /// </summary>
        GnssEvent,

        /// <summary>
        /// Estimated position.
        /// </summary>
        PreKalmanFilter,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasSubject = 30,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasTarget1,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasTarget2,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasTarget3,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasStaticTarget1,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasStaticTarget2,

        /// <summary>
        /// Tagged section
        /// </summary>
        AdasStaticTarget3,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineSubjectP1,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineSubjectP2,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineSubjectP3,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineTarget1P1,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineTarget2P1,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasLineTarget3P1,

        /// <summary>
        /// Position of line points
        /// </summary>
        AdasSignPosts,

        /// <summary>
        /// Debug data for development use only
        /// </summary>
        Debug = 100,

        /// <summary>
        /// The last record in the group
        /// </summary>
        End = 101,
    }
}
