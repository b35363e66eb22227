/*
 * Opens an upgrade file, either named by the caller or picked in an open-file dialog, reads it
 * whole into memory and identifies its format from a header before handing the stream to the
 * matching loader. Names ending in .UPGRADE are identified by a NUL-terminated header and go to
 * UpgradeFile loaders; any other name is identified by a CR LF-terminated first line and goes to
 * RufFile loaders. Each header check advances the shared stream past the header, so the loader it
 * selects starts at the first byte after it.
 */
namespace ObraLix
{
    using System.IO;

    internal static class FileRoutines
    {
        /// <summary>
        /// CheckFile only yields NotRecognised, NotSupported or a V value, and CheckUpgradeFile
        /// only yields the rest; NotSupported means a known header family with an unlisted version.
        /// </summary>
        internal enum UpgradeFileVersions
        {
            NotRecognised,
            NotSupported,
            V4,
            V4S,
            V5,
            V5S,
            V6,
            V10,
            V10S,
            VB3iV2_01,
            CanGatewayV1_0,
            CanGatewayV2_0,
            VipsBeaconV1_0,
            VipsV2_0,
            HdLiteV1_0
        }

        /// <summary>
        /// Returns true only when a loader succeeds. If the dialog is cancelled, fileName and
        /// message stay empty, upgradeInformation is left as passed in and false is returned. Once
        /// a name is known, upgradeInformation is replaced by a fresh instance even if loading then
        /// fails. Errors reading the file from disk are not caught here.
        /// </summary>
        internal static bool Load(out string fileName, ref UpgradeUnitInformation upgradeInformation, out string message, string inFile = null)
        {
            bool retVal = false;
            string notLoadedMessage;

            fileName = string.Empty;
            message = string.Empty;

            if (string.IsNullOrEmpty(inFile))
            {
                // The dialog is a local function, so the rest of the method runs where WPF does
                // not (the tests under Mono).
                AskForFile();
                void AskForFile()
                {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = Properties.Resources.UpgradeFileFilter;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    inFile = dialog.FileName;
                }
                }
            }
                
            if (!string.IsNullOrEmpty(inFile))
            {
                upgradeInformation = new UpgradeUnitInformation();
                notLoadedMessage = string.Empty;
                fileName = inFile;
                // The whole file is copied into one MemoryStream so the header check and the
                // loader share a single read position.
                using (var source = new MemoryStream(File.ReadAllBytes(fileName)))
                {
                    if (inFile.EndsWith(".UPGRADE", System.StringComparison.OrdinalIgnoreCase))
                    {
                        upgradeInformation.FileVersion = CheckUpgradeFile(source);
                        switch (upgradeInformation.FileVersion)
                        {
                            case FileRoutines.UpgradeFileVersions.NotSupported:
                                notLoadedMessage = Properties.Resources.UpgradeFileNotSupported;
                                break;
                            case FileRoutines.UpgradeFileVersions.VB3iV2_01:
                                // Set before the loader runs so that, if it returns false, this
                                // text replaces whatever the loader left in message.
                                notLoadedMessage = Properties.Resources.ErrorLoadingFile;
                                // Only the .UPGRADE branch records the file name on
                                // upgradeInformation; the other branch leaves it unset.
                                upgradeInformation.FileName = fileName;
                                retVal = UpgradeFile.LoadV2_01(source, upgradeInformation, ref message);
                                break;
                            case FileRoutines.UpgradeFileVersions.CanGatewayV1_0:
                            case FileRoutines.UpgradeFileVersions.CanGatewayV2_0:
                            // Four different header types share the CanGateway loader.
                            case FileRoutines.UpgradeFileVersions.VipsBeaconV1_0:
                            case FileRoutines.UpgradeFileVersions.HdLiteV1_0:
                                notLoadedMessage = Properties.Resources.ErrorLoadingFile;
                                upgradeInformation.FileName = fileName;
                                retVal = UpgradeFile.LoadCanGatewayV1_0(source, upgradeInformation, ref message);
                                break;
                            case FileRoutines.UpgradeFileVersions.VipsV2_0:
                                notLoadedMessage = Properties.Resources.ErrorLoadingFile;
                                upgradeInformation.FileName = fileName;
                                retVal = UpgradeFile.LoadVipsV2_0(source, upgradeInformation, ref message);
                                break; 
                            // Reached for NotRecognised, and for any value the header check cannot
                            // produce in this branch.
                            default:
                                notLoadedMessage = Properties.Resources.FileTypeNotRecognised;
                                break;
                        }
                    }
                    else
                    {
                        upgradeInformation.FileVersion = CheckFile(source);
                        switch (upgradeInformation.FileVersion)
                        {
                            case FileRoutines.UpgradeFileVersions.NotSupported:
                                notLoadedMessage = Properties.Resources.UpgradeFileNotSupported;
                                break;
                            case FileRoutines.UpgradeFileVersions.V4:
                            case FileRoutines.UpgradeFileVersions.V4S:
                            case FileRoutines.UpgradeFileVersions.V5:
                            case FileRoutines.UpgradeFileVersions.V5S:
                                notLoadedMessage = Properties.Resources.ErrorLoadingFile;
                                // V4 and V5 variants use LoadV4; the V6 and V10 variants below use
                                // LoadV6, which reads one extra sub-type byte after the model
                                // byte.
                                retVal = RufFile.LoadV4(source, upgradeInformation, ref message);
                                break;
                            case FileRoutines.UpgradeFileVersions.V6:
                            case FileRoutines.UpgradeFileVersions.V10:
                            case FileRoutines.UpgradeFileVersions.V10S:
                                notLoadedMessage = Properties.Resources.ErrorLoadingFile;
                                retVal = RufFile.LoadV6(source, upgradeInformation, ref message);
                                break;                   
                            default:
                                notLoadedMessage = Properties.Resources.FileTypeNotRecognised;
                                break;
                        }
                    }
                }

                // On success message keeps whatever the loader wrote, such as text read from the
                // file; on failure it is overwritten.
                if (!retVal)
                {
                    message = notLoadedMessage;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads bytes one at a time, each cast to a character, until the first CR LF, and
        /// classifies only that first line, leaving the stream just after the CR LF. Example: a
        /// file starting "Melmevo Upgrade File V7" followed by CR LF yields NotSupported, while a
        /// file with no CR LF is read to its end and yields NotRecognised.
        /// </summary>
        private static FileRoutines.UpgradeFileVersions CheckFile(MemoryStream source)
        {
            var retVal = FileRoutines.UpgradeFileVersions.NotRecognised;
            var stringBuilder = new System.Text.StringBuilder();
            string delimiter = '\r'.ToString() + '\n'.ToString();

            while (source.Position < source.Length)
            {
                var bite = (char)source.ReadByte();
                stringBuilder.Append(bite);
                if (stringBuilder.ToString().EndsWith(delimiter))
                {
                    // Drops the CR LF so the line is compared without it.
                    stringBuilder.Remove(stringBuilder.Length - 2, 2);
                    switch (stringBuilder.ToString())
                    {
                        case "Melmevo Upgrade File V4":
                            retVal = FileRoutines.UpgradeFileVersions.V4;
                            break;
                        case "Melmevo Upgrade File V5":
                            retVal = FileRoutines.UpgradeFileVersions.V5;
                            break;
                        case "Melmevo Upgrade File V6":
                            retVal = FileRoutines.UpgradeFileVersions.V6;
                            break;
                        case "Melmevo Upgrade File V4S":
                            retVal = FileRoutines.UpgradeFileVersions.V4S;
                            break;
                        case "Melmevo Upgrade File V5S":
                            retVal = FileRoutines.UpgradeFileVersions.V5S;
                            break;
                        case "Melmevo Upgrade File V10":
                            retVal = FileRoutines.UpgradeFileVersions.V10;
                            break;
                        case "Melmevo Upgrade File V10S":
                            retVal = FileRoutines.UpgradeFileVersions.V10S;
                            break;
                        default:
                            // Separates an unlisted version of a known header from an unknown
                            // file.
                            if (stringBuilder.ToString().StartsWith("Melmevo Upgrade File"))
                            {
                                retVal = FileRoutines.UpgradeFileVersions.NotSupported;
                            }

                            break;
                    }   

                    // Leaves the loop after the first line, whether or not it matched.
                    break;
                }              
            }

            return retVal;
        }
        
        /// <summary>
        /// Collects bytes up to the first zero byte as the header text, leaving the stream just
        /// after that zero; if there is no zero byte the whole stream is consumed and NotRecognised
        /// is returned.
        /// </summary>
        private static FileRoutines.UpgradeFileVersions CheckUpgradeFile(MemoryStream source)
        {
            var retVal = FileRoutines.UpgradeFileVersions.NotRecognised;
            var stringBuilder = new System.Text.StringBuilder();

            while (source.Position < source.Length)
            {
                var bite = (byte)source.ReadByte();
                // The terminating zero is never appended, so the comparison sees only the text.
                if (bite != 0)
                {
                    stringBuilder.Append((char)bite);
                }
                else
                {
                    switch (stringBuilder.ToString())
                    {
                        case "VB3i Upgrade File Version 02.01":
                            retVal = FileRoutines.UpgradeFileVersions.VB3iV2_01;
                            break;
                        case "CanGateway Upgrade File Version 01.00":
                            retVal = FileRoutines.UpgradeFileVersions.CanGatewayV1_0;
                            break;
                        case "CanGateway Upgrade File Version 02.00":                        
                            retVal = FileRoutines.UpgradeFileVersions.CanGatewayV2_0;
                            break;
                        case "VIPS Beacon Upgrade File Version 01.00":
                            retVal = FileRoutines.UpgradeFileVersions.VipsBeaconV1_0;
                            break;
                        // Several different header texts map to VipsV2_0 and so reach the same
                        // loader.
                        case "VIPS Rover Upgrade File Version 02.00":                        
                        case "VIPS Beacon Upgrade File Version 02.00":
                            retVal = FileRoutines.UpgradeFileVersions.VipsV2_0;
                            break;
                        case "HD Lite Upgrade File Version 01.00":
                            retVal = FileRoutines.UpgradeFileVersions.HdLiteV1_0;
                            break;
                        case "Ntrip modem Upgrade File Version 01.00":
                        case "VBOX ADAS Audible Sensor File Version 01.00":
                            retVal = FileRoutines.UpgradeFileVersions.VipsV2_0;
                            break;
                        default:
                            // Only an unknown VB3i version becomes NotSupported; for example
                            // "CanGateway Upgrade File Version 03.00" stays NotRecognised.
                            if (stringBuilder.ToString().StartsWith("VB3i Upgrade File Version "))
                            {
                                retVal = FileRoutines.UpgradeFileVersions.NotSupported;
                            }

                            break;
                    }

                    break;
                }
            }

            return retVal;
        }
    }
}
