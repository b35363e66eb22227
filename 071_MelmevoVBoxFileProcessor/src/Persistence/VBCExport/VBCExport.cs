/*
 * Exports lane data from the modified samples to a file with the vbc extension, and is not listed
 * as public. It first loads permission ids from files in the application folder. It then builds a
 * WGS84 lane from the samples, with the final argument of that call chosen by the permission. If
 * SecondaryFileData is set, that data gives a second lane, and the two lanes are averaged. The
 * resulting lane is saved down-sampled, using the primary origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Permissions;
using Melmevo.VBoxFileProcessor.Persistence.VBCExport.Properties;

namespace Melmevo.VBoxFileProcessor.Persistence.VBCExport
{
    [FileProcessorExport]
    public class VBCExport : FileProcessorExportBase
    {

        public override string FileExtension => "vbc";

        public override string FileTypeDescription => Resources.Description;

        public override bool IsPublic => false;

        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Heading;

        /// <summary>
        /// These default-software members all return empty strings.
        /// </summary>
        protected override string DefaultSoftware
        {
            get { return string.Empty; }
        }

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles
        {
            get { return string.Empty; }
        }

        protected override string DefaultSoftwareExeFileName
        {
            get { return string.Empty; }
        }

        public override void FileSave(ParsedData originalFileData,
                                      Melmevo.FileRoutines.MelmevoDataFile.File.Details modifiedFileDetails, 
                                      IEnumerable<Sample> modifiedFileSamples, 
                                      string exportFileNameFullPath, 
                                      Func<double, bool> progressPercentageReceiver)
        {

            int[] permissionsIds;



            // Permission files are read from the entry assembly's folder. When there is no entry
            // assembly, the calling assembly's location is used instead.
            PermissionsFile.LoadPermissionFromFiles(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? Assembly.GetCallingAssembly().Location), "VBOXFileProcessor", out permissionsIds);

            // Permission holds only when at least one id was loaded and the first id equals 56.
            // The length check keeps an empty array from being indexed.
            bool permission = permissionsIds.Length != 0 && 56 == permissionsIds[0];

            Geodetic? laneOriginWGS84;
            List<LocalTangentPlane> laneWGS84;

            // Both branches differ only in the final argument, which is 4096 with permission and
            // 440 without. Smoothing is on unless VbcExportWithNoSmoothing is set.
            if (permission)
            {
                HelperFunctions.GetLaneDataWGS84(modifiedFileSamples, out laneOriginWGS84, out laneWGS84, false, false, null, true, !VbcExportWithNoSmoothing, ReferencePointPosition, 4096);
                
            }
            else
            {
                HelperFunctions.GetLaneDataWGS84(modifiedFileSamples, out laneOriginWGS84, out laneWGS84, false, false, null, true, !VbcExportWithNoSmoothing, ReferencePointPosition, 440);
            }

            // Nothing is written when no lane was produced.
            if (laneWGS84 != null)
            {
                List<LocalTangentPlane> laneToSave;
                if (SecondaryFileData != null)
                {
                    Geodetic? laneOriginWGS842;
                    List<LocalTangentPlane> laneWGS842;

                    // The secondary lane always passes 4096, whatever the permission.
                    HelperFunctions.GetLaneDataWGS84((IEnumerable<Sample>)SecondaryFileData, out laneOriginWGS842, out laneWGS842, false, false, null, true, !VbcExportWithNoSmoothing, ReferencePointPosition, 4096);
                    laneToSave = HelperFunctions.GetAverageLane(laneOriginWGS84.Value, laneWGS84, laneOriginWGS842.Value, laneWGS842);
                }
                else
                {
                    laneToSave = laneWGS84;
                }
                // The primary origin is saved even when the lane has been averaged.
                VBoxConfigurationFiles.SaveDownSampledLane(laneOriginWGS84.ToOldGeodetic(),
                                                           laneToSave, null,
                                                           exportFileNameFullPath);
            }
        }
    }
}
