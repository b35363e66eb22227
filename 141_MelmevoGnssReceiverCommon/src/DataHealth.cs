namespace Melmevo.Gnss.Receiver.Common
{
    /// <summary>
    /// Values 0 to 7 fit in three bits; anything above 7 has no named member.
    /// </summary>
    enum DataHealth : int
    {
        /// <summary>
        /// All Data Ok. Normal operations.
        /// </summary>
        OK = 0,
        /// <summary>
        /// Bit Errors present
        /// </summary>
        ParityFailure = 1,
        /// <summary>
        /// Telemetry or HOW format error
        /// </summary>
        TelemetryHowFormatFailure = 2,
        /// <summary>
        /// Z-count in HOW failure.
        /// </summary>
        ZCountInHowBad = 3,
        /// <summary>
        /// Subframes 1, 2 & 3 are invalid
        /// </summary>
        SubFrames123Bad = 4,
        /// <summary>
        /// Subframes 4 & 5 are invalid
        /// </summary>
        SubFrames45Bad = 5,
        /// <summary>
        /// All the uploaded data is invalid
        /// </summary>
        AllUploadedDataBad = 6,
        /// <summary>
        /// All data is invalid. Do Not Use
        /// </summary>
        AllDataBad = 7
    }
}
