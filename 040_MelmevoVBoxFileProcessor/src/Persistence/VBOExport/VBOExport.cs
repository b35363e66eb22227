/*
 * Saves a modified VBO data set by copying the edited channel flags, log rate and line count onto
 * the original parsed data. When video channels are present, it may add an "[avi]" section that
 * names the video file, then hands everything to MelmevoDataFile.SaveToVbo. The video base name
 * and extension come from the modified details, unless a MultipleFileInfo custom object holds an
 * entry for the original file's name. The remaining members describe the file type and the
 * software launched for it.
 */
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.FileRoutines.MelmevoDataFile.File;

namespace Melmevo.VBoxFileProcessor.Persistence.VBOExport
{
    [FileProcessorExport]
    public class VBOExport : FileProcessorExportBase
    {
        /// <summary>
        /// Used both to look for an existing video section and to name a new one.
        /// </summary>
        private const string AVISectionName = "[avi]";

        /// <summary>
        /// Gets the file extension of the associated file type supported by the file plugin
        /// </summary>
        public override string FileExtension => "vbo";

        /// <summary>
        /// The software that we launch as default.
        /// e.g. VBOXTools
        /// </summary>
        protected override string DefaultSoftware => "VBOXTools";

        /// <summary>
        /// The software executable file name.
        /// e.g. VBOXTools.exe
        /// </summary>
        protected override string DefaultSoftwareExeFileName => @"VBOXTools\VBOXTools.exe";

        /// <summary>
        /// The folder name in Program Files where the software is most commonly installed.
        /// </summary>
        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => "Melmevo";

        /// <summary>
        /// Gets a description of a particular file type
        /// </summary>
        public override string FileTypeDescription => Properties.Resources.Description;

        public override void FileSave(
            ParsedData originalFileData, 
            File.Details modifiedFileDetails,
            IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath,
            Func<double, bool> progressPercentageReceiver)
        {
            // These assignments change the caller's originalFileData in place, so the object keeps
            // the edited values after the save.
            originalFileData.Details.AvailableChannels = modifiedFileDetails.AvailableChannels;
            originalFileData.Details.AvailableCanChannels = modifiedFileDetails.AvailableCanChannels;
            originalFileData.Details.AvailableCalculatedChannels = modifiedFileDetails.AvailableCalculatedChannels;
            originalFileData.Details.LogRateHz = modifiedFileDetails.LogRateHz;
            originalFileData.Details.LineCount = modifiedFileDetails.LineCount;

            var aviFileBase = modifiedFileDetails.AVIFileBase;
            var aviFileExt = modifiedFileDetails.AVIFileExtension;

            if (modifiedFileDetails.CustomObject is VBoxFileProcessor.MultipleFileInfo customObject && customObject.FileInfos != null)
            {
                // Entries are matched on the original file's name, and the first match wins.
                var fileInfo = customObject.FileInfos.FirstOrDefault(c => c.Name == originalFileData.Details.TheFile.Name);

                if (fileInfo != null)
                {
                    aviFileBase = fileInfo.AviFileBase;
                    aviFileExt = fileInfo.AviFileExt;
                }
            }

            // Check for AVI video file
            if ((modifiedFileDetails.AvailableChannels & ChannelFlags.VideoFileName) != 0 &&
                (modifiedFileDetails.AvailableChannels & ChannelFlags.VideoSyncTime) != 0 &&
                !string.IsNullOrEmpty(aviFileBase))
            {
                // Add the new section
                if (originalFileData.Details.ExtraSections == null)
                {
                    originalFileData.Details.ExtraSections = new List<Section>();
                }

                // This is true only when no existing section has the "[avi]" name, so an existing
                // video section is kept and never duplicated.
                var sectionAlreadyFound = originalFileData.Details.ExtraSections.All(c => c.Name != AVISectionName);

                if (sectionAlreadyFound)
                {
                    var sectionData = new List<string>();

                    // The first line of the section is always the base name.
                    sectionData.Add(aviFileBase);

                    // The comparison ignores case, so ".avi" and ".AVI" both leave the extension
                    // line out. For example, ".mp4" becomes "mp4", "mp4" is added unchanged, and
                    // "." alone is added as ".".
                    if (!string.IsNullOrEmpty(aviFileExt) && aviFileExt.ToUpper() != ".AVI")
                    {
                        if (aviFileExt.StartsWith(".") && aviFileExt.Length > 1)
                        {
                            sectionData.Add(aviFileExt.Substring(1));
                        }
                        else
                        {
                            sectionData.Add(aviFileExt);
                        }
                    }

                    var newAVISection = new Section(AVISectionName, sectionData);
                    originalFileData.Details.ExtraSections.Add(newAVISection);
                }
            }

            // Writes the merged details and the modified samples to the export path, and passes
            // the progress receiver through unchanged.
            MelmevoDataFile.SaveToVbo(originalFileData, modifiedFileSamples, exportFileNameFullPath, true, null, null, progressPercentageReceiver, false);
        }
    }
}
