namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Defines the "Result" argument in the FileStatusCompleteEventArgs, SplitFileStatusCompleteEventArgs and CANSignalFileStatusCompleteEventArgs event arguments.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// Result values for completion events; the Cancelled values mean no load was attempted.
        /// </summary>
        DataStoresUpdated,
        FileStreamUpdated,
        Aborted,
        CancelledNoFileSelected,
        ErrorLoadingFile,
        CancelledInvalidFileTypeSelected,
        DataNotFound
    }

    /// <summary>
    /// Defines the different Melmevo data files.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Any type of Melmevo data file
        /// </summary>
        ALL,
        /// <summary>
        /// Melmevo Performance Box circuit file
        /// </summary>
        CIR,
        /// <summary>
        /// Melmevo Data File
        /// </summary>
        DBN,
        /// <summary>
        /// Melmevo PDF job file
        /// </summary>
        PDF,
        /// <summary>
        /// Genesys RCF calibration file
        /// </summary>
        RCF,
        /// <summary>
        /// Melmevo Text File
        /// </summary>
        TXT,
        /// <summary>
        /// Melmevo VBOX file
        /// </summary>
        VBO,
        /// <summary>
        /// Melmevo split file
        /// </summary>
        SPL,
        /// <summary>
        /// Melmevo DataShare file
        /// </summary>
        DSF,
        /// <summary>
        /// Vehicle circuit file
        /// </summary>
        CIR_VBO
    }

    /// <summary>
    /// Defines the different CAN Database files types.
    /// </summary>
    public enum CANFileTypes
    {
        /// <summary>
        /// Any type of CAN data base file
        /// </summary>
        ALL,
        /// <summary>
        /// Melmevo CAN files.
        /// </summary>
        DBC,
        /// <summary>
        /// Melmevo CAN references file
        /// </summary>
        REF,
        /// <summary>
        /// VCI CAN configuration files.
        /// </summary>
        VCI,
        /// <summary>
        /// CANTran XML files.
        /// </summary>
        CANTRAN
    }
}
