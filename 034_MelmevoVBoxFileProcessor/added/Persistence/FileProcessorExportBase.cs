namespace Melmevo.VBoxFileProcessor.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.Libraries.Adas;
    using Resources = Melmevo.VBoxFileProcessor.Properties.Resources;
    using Details = Melmevo.FileRoutines.MelmevoDataFile.File.Details;

    /// <summary>
    /// Base of the exports: a file type that the output of the plug-in chain is saved as. The
    /// program lists the exports found (see <see cref="FileProcessorExportAttribute"/>), checks
    /// the output details against <see cref="RequiredStandardChannel"/> and hands the export the
    /// original data, the details and samples the last plug-in gave out, and the file name.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class FileProcessorExportBase
    {
        /// <summary>Gets the extension of the file type written, without its leading dot.</summary>
        public abstract string FileExtension { get; }

        /// <summary>Gets the description of the file type, shown in the save step.</summary>
        public abstract string FileTypeDescription { get; }

        /// <summary>
        /// Gets a value indicating whether the export is offered to every user. One that is not
        /// is offered where the last plug-in names its file type (FileTypesSupported) or where
        /// several input files are processed together.
        /// </summary>
        public virtual bool IsPublic => true;

        /// <summary>Gets the standard channels the output must hold for this export to write it.</summary>
        public virtual VBoxChannel RequiredStandardChannel => VBoxChannel.None;

        /// <summary>Gets a value indicating whether the values written follow the user's units.</summary>
        public virtual bool UnitConversionApplicable => false;

        /// <summary>
        /// Gets or sets a value indicating whether a lane is written without smoothing (the last
        /// plug-in's VbcNoSmoothing).
        /// </summary>
        public bool VbcExportWithNoSmoothing { get; set; }

        /// <summary>Gets or sets the point of the vehicle a lane is taken at (the last plug-in's VbcReferencePosition).</summary>
        public ReferencePosition ReferencePointPosition { get; set; }

        /// <summary>Gets or sets the samples of a second recording (the last plug-in's SecondaryFileDataForOutput), or null.</summary>
        public List<Sample> SecondaryFileData { get; set; }

        /// <summary>Gets the program that opens the written file, e.g. VBOXTools; empty for none.</summary>
        protected abstract string DefaultSoftware { get; }

        /// <summary>Gets that program's executable, relative to its install folder.</summary>
        protected abstract string DefaultSoftwareExeFileName { get; }

        /// <summary>Gets the folder under Program Files where that program is most often installed.</summary>
        protected abstract string DefaultSoftwareMostCommonInstallLocationInProgramFiles { get; }

        /// <summary>
        /// Writes the output. <paramref name="progressPercentageReceiver"/> gets the percentage
        /// written and stops the export by returning false.
        /// </summary>
        public abstract void FileSave(
            ParsedData originalFileData,
            Details modifiedFileDetails,
            IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath,
            Func<double, bool> progressPercentageReceiver);

        /// <summary>
        /// The export's own check of the data it is given, as a plug-in's CheckIncomingData: the
        /// required standard channels missing from <paramref name="details"/>, in the plug-ins'
        /// missing-channels message, or an empty string when nothing is missing.
        /// </summary>
        public string CheckIncomingData(Details details)
        {
            var missing = new StringBuilder();
            VBoxChannel available = details == null ? VBoxChannel.None : details.AvailableChannels;
            for (int bit = 0; bit < 64; bit++)
            {
                // One bit at a time: the channel's other names share its bit.
                var channel = (VBoxChannel)(1UL << bit);
                if ((this.RequiredStandardChannel & channel) == channel && (available & channel) != channel)
                {
                    if (missing.Length > 0)
                    {
                        missing.Append(", ");
                    }

                    missing.Append(channel.LocalisedString(false));
                }
            }

            return missing.Length == 0 ? string.Empty : string.Format(CultureInfo.CurrentCulture, Resources.MissingChannelsMessage, missing);
        }
    }
}
