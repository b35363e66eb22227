/*
 * Exports edited samples as a vbc file by reducing them to lane data, an origin plus a list of
 * local tangent plane points, and passing those to the configuration-file writer to save a
 * down-sampled lane. The export requires the GPS channel and reports itself as not public.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBoxFileProcessor.Persistence;
using Melmevo.Libraries.Adas;

namespace Melmevo.VBoxFileProcessor.VBCExport
{
    [FileProcessorExport]
    public class VBCExport : FileProcessorExportBase
    {
        public override string FileExtension
        {
            get { return "vbc"; }
        }

        public override string FileTypeDescription
        {
            get { return Properties.Resources.Description; }
        }

        public override bool IsPublic
        {
            get { return false; }
        }

        public override VBoxChannel RequiredStandardChannel
        {
            get
            {
                return VBoxChannel.GPS;
            }
        }

        protected override string DefaultSoftware
        {
            get { return String.Empty; }
        }

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles
        {
            get { return String.Empty; }
        }

        protected override string DefaultSoftwareExeFileName
        {
            get { return String.Empty; }
        }

        private double maximumErrorAllowedCm = 2;
        private short maximumSamplesAllowed = 490;
        private double minimumSpeedKmh = 2;
        private double startTolerance = .001;
        /// <summary>
        /// Lane data is derived from the modified samples alone, then saved to the given path.
        /// </summary>
        public override void FileSave(ParsedData originalFileData, File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples, string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver)
        {
            // Both initial values are replaced, because GetLaneData assigns them through out
            // parameters.
            List<LocalTangentPlane> ExportedPoints = new List<LocalTangentPlane>();
            Geodetic Origin = null;

			HelperFunctions.GetLaneData(modifiedFileSamples, out Origin, out ExportedPoints);

            // A null point list means there is no lane to save, so no file is written and no error
            // is raised.
            if (ExportedPoints != null)
            {
                VBoxConfigurationFiles.SaveDownSampledLane(Origin, ExportedPoints, null, exportFileNameFullPath);
            }
        }
    }
}
