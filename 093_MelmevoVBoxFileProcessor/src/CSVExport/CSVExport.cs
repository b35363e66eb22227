/*
 * Writes processed VBox samples to a comma-separated file by handing the whole save to the
 * MelmevoDataFile CSV writer. The caller's progress callback is passed through so that it receives
 * percentage updates while the file is written. The class provides export metadata and that single
 * save call, and it keeps no state of its own.
 */
namespace Melmevo.VBoxFileProcessor.CSVExport
{
    using Melmevo.FileRoutines;
    using Melmevo.VBoxFileProcessor.Persistence;
    using System;
    using System.Collections.Generic;
    using RLDF = Melmevo.FileRoutines.MelmevoDataFile;

    [FileProcessorExport]
    public class CSVExport : FileProcessorExportBase
    {
        /// <summary>
        /// The extension is given without a leading dot.
        /// </summary>
        public override string FileExtension => "csv";

        /// <summary>
        /// The description text comes from the project's resource file, so it can be localised.
        /// </summary>
        public override string FileTypeDescription => Properties.Resources.Description;

        public override bool UnitConversionApplicable => true;

        protected override string DefaultSoftware => string.Empty;

        protected override string DefaultSoftwareExeFileName => string.Empty;

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => string.Empty;

        /// <inheritdoc/>
        public override void FileSave(
            RLDF.ParsedData originalFileData,
            RLDF.File.Details modifiedFileDetails,
            IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath,
            Func<double, bool> progressPercentageReceiver)
        {
            // Save the samples to the CSV file.
            RLDF.SaveToCsv(
                originalFileData.Details,
                modifiedFileSamples,
                exportFileNameFullPath,
                true,
                progressPercentageReceiver);
        }
    }
}
