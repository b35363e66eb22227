/*
 * Exports processed samples to a CSV file by handing them to MelmevoDataFile.SaveToCsv; the class
 * is marked with the FileProcessorExport attribute and reports a csv extension.
 */
using System;
using System.Collections.Generic;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBoxFileProcessor.Persistence.CSVExport.Properties;
using static Melmevo.VBoxFileProcessor.Persistence.CSVExport.Properties.Resources;

namespace Melmevo.VBoxFileProcessor.Persistence.CSVExport
{
    [FileProcessorExport]
    public class CSVExport : FileProcessorExportBase
    {
        public override string FileExtension => "csv";

        /// <summary>
        /// Description comes from the statically imported Resources class.
        /// </summary>
        public override string FileTypeDescription => Description;

        public override bool UnitConversionApplicable => true;

        /// <summary>
        /// These three members return empty strings, so no default software name, executable or
        /// install location is supplied.
        /// </summary>
        protected override string DefaultSoftware => string.Empty;

        protected override string DefaultSoftwareExeFileName => string.Empty;

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => string.Empty;

        /// <summary>
        /// The samples passed in are the modified ones, but the details come from originalFileData,
        /// so modifiedFileDetails is not used here. The progress callback is passed through
        /// unchanged.
        /// </summary>
        public override void FileSave(ParsedData originalFileData, File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples, string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver) =>
            MelmevoDataFile.SaveToCsv(originalFileData.Details, modifiedFileSamples, exportFileNameFullPath, true, progressPercentageReceiver);
    }
}
