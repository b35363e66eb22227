namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to hold the Slip Module configuration
    /// </summary>
    public struct RcfSlipModule
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serialNumber">Module Serial Number</param>
        /// <param name="channelCount">Module Channel Count</param>
        /// <param name="logStatus">Logging Status</param>
        /// <param name="serialStatus">Serial Status</param>
        internal RcfSlipModule(int serialNumber, int channelCount, int logStatus, int serialStatus)
        {
            // Every field is readonly, so a record is fixed once built; change a value by building
            // a new one.
            this.SerialNumber = serialNumber;
            // Values are stored as given with no range checks; a default instance holds zero in
            // every field.
            this.ChannelCount = channelCount;
            this.LogStatus = logStatus;
            this.SerialStatus = serialStatus;
        }

        #endregion

        #region Readonly Public Fields

        /// <summary>
        /// Module Serial Number
        /// </summary>
        public readonly int SerialNumber;

        /// <summary>
        /// Module Channel Count
        /// </summary>
        public readonly int ChannelCount;

        /// <summary>
        /// Logging Status
        /// </summary>
        public readonly int LogStatus;

        /// <summary>
        /// Serial Status
        /// </summary>
        public readonly int SerialStatus;

        #endregion
    }
}
