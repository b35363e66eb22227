using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Synchronise Splits Options.
    /// </summary>
    public enum MfdSynchroniseSplits
    {
        /// <summary>
        /// No synchronisation
        /// </summary>
        [LocalizableDescription("MfdSynchroniseSplits_NoSynchronisation", typeof(BaseModulesResources))]
        NoSynchronisation = 0,

        /// <summary>
        /// Upload channels selected in the list to the MFD.
        /// </summary>
        [LocalizableDescription("MfdSynchroniseSplits_UploadToMfd", typeof(BaseModulesResources))]
        UploadToMfd,

        /// <summary>
        /// Download channels from the MFD and update the selection in the list.
        /// </summary>
        [LocalizableDescription("MfdSynchroniseSplits_DownloadFromMfd", typeof(BaseModulesResources))]
        DownloadFromMfd
    }
}
