/*
 * Writes a recording out as a .vbo file. It first copies edits from the modified details onto the
 * original parsed data, then passes that data to MelmevoDataFile.SaveToVbo. FileSave takes the AVI
 * base name and extension from the modified details, or from a matching entry in a
 * MultipleFileInfo custom object when one is found. It adds an [avi] extra section only when both
 * video channels are set and a base name exists. The original data object is changed in place
 * before the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.VBoxFileProcessor.PluginBase;
using Melmevo.FileRoutines;
using Melmevo.VBoxFileProcessor.Persistence;
using Channels = Melmevo.FileRoutines.MelmevoDataFile.File.Channels;

namespace Melmevo.VBoxFileProcessor.VBOExport
{
    [FileProcessorExport]
    public class VBOExport : FileProcessorExportBase
    {
        /// <summary>
        /// Matched against existing section names with an exact, case-sensitive comparison.
        /// </summary>
        private const string AVISectionName = "[avi]";

        public override string FileExtension
        {
            get
            {
                return "vbo";
            }
        }

        protected override string DefaultSoftware
        {
            get
            {
                return @"VBOXTools";
            }
        }

        protected override string DefaultSoftwareExeFileName
        {
            get
            {
                return @"VBOXTools\VBOXTools.exe";
            }
        }

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles
        {
            get
            {
                return @"Melmevo";
            }
        }

        public override string FileTypeDescription
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        public override void FileSave(MelmevoDataFile.ParsedData originalFileData,
            MelmevoDataFile.File.Details modifiedFileDetails,
            IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath,
            Func<double, bool> progressPercentageReceiver)
        {
            // These assignments overwrite the caller's originalFileData, so the caller sees the
            // merged details after FileSave returns.
            originalFileData.Details.AvailableChannels = modifiedFileDetails.AvailableChannels; // creation and deletion of channels
            originalFileData.Details.AvailableCanChannels = modifiedFileDetails.AvailableCanChannels; // creation and deletion of channels
            originalFileData.Details.AvailableCalculatedChannels = modifiedFileDetails.AvailableCalculatedChannels; // creation and deletion of channels
            originalFileData.Details.LogRateHz = modifiedFileDetails.LogRateHz;	// log rate change
            originalFileData.Details.LineCount = modifiedFileDetails.LineCount;	// line count change
            //Update AVI details if it has been moved/renamed
            string aviRootName = modifiedFileDetails.AVIFileBase;
            string aviExtension = modifiedFileDetails.AVIFileExtension;

            // When CustomObject is null or not a MultipleFileInfo, the cast yields null and the
            // AVI values from the modified details stay in use.
            var multiFileInfo = modifiedFileDetails.CustomObject as MultipleFileInfo;
            if (multiFileInfo != null && multiFileInfo.FileInfos != null)
            {
                // Only the first entry whose Name equals the original file's name is used, so any
                // later entries with the same name are ignored.
                var fileInfo = multiFileInfo.FileInfos.FirstOrDefault(c => c.Name == originalFileData.Details.TheFile.Name);
                if (fileInfo != null)
                {
                    aviRootName = fileInfo.AviFileBase;
                    aviExtension = fileInfo.AviFileExt;
                }
            }

            //Creation (or re-creation) of a link to an AVI file shown in VBOXTools
            if ((modifiedFileDetails.AvailableChannels & Channels.VideoFileName) != 0 &&
                (modifiedFileDetails.AvailableChannels & Channels.VideoSyncTime) != 0 &&
                !string.IsNullOrEmpty(aviRootName))
            {
                //pass on any existing extra sections
                if (originalFileData.Details.ExtraSections == null)
                    originalFileData.Details.ExtraSections = new List<MelmevoDataFile.File.Section>();

                // An existing [avi] section is kept unchanged, so a newly chosen AVI name is not
                // written when such a section is already present.
                if (originalFileData.Details.ExtraSections.All(c => c.Name != AVISectionName))
                {
                    var sectionLines = new List<string>();
                    sectionLines.Add(aviRootName);
                    // The first line of the section is always the base name. A second line is
                    // added only for a non-empty extension other than .avi in any letter case:
                    // ".mp4" adds "mp4", ".AVI" adds nothing, and "." is added unchanged because
                    // its length is 1.
                    if (!string.IsNullOrEmpty(aviExtension) && (aviExtension.ToUpper() != ".AVI"))
                    {
                        if (aviExtension.StartsWith(".") && aviExtension.Length > 1)
                        {
                            sectionLines.Add(aviExtension.Substring(1));
                        }
                        else
                        {
                            sectionLines.Add(aviExtension);
                        }
                    }
                    var aviSection = new MelmevoDataFile.File.Section(AVISectionName, sectionLines);
                    //link to AVI file
                    originalFileData.Details.ExtraSections.Add(aviSection);
                }
            }

            // The progress callback is passed straight through to SaveToVbo, along with the merged
            // original data and the modified samples.
            MelmevoDataFile.SaveToVbo(originalFileData, modifiedFileSamples, exportFileNameFullPath, true, null, null, progressPercentageReceiver, false);
        }
    }
}
