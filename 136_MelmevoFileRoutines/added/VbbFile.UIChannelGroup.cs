namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// The groups of channels shown in the UI that a record can belong to.
        /// </summary>
        public enum UIChannelGroup
        {
            Preview,
            External,
            ADAS,
        }
    }
}
