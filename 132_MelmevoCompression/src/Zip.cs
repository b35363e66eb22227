/*
 * Extracts a zip archive into a directory by reading the archive twice. Extract first reads every
 * entry to count them and to find the first entry's directory, then ExtractFiles reads the archive
 * again and writes the selected entries to disk. Progress goes out through OnProgressChanged as a
 * whole percentage of the counted entries, and OnComplete carries a CompressionCompleteEventArgs
 * with Ok or Error. Both events are static, so every subscriber hears about every extraction, and
 * both are raised with a null sender.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace Melmevo.Compression
{
    /// <summary>
    /// Immutable result handed to OnComplete: which operation ran, how it ended, and the archive
    /// and target paths it used.
    /// </summary>
    public class CompressionCompleteEventArgs : EventArgs
    {
        public readonly CompressionOperation action;
        public readonly CompressionStatus status;
        public readonly string input;
        public readonly string output;

        public CompressionCompleteEventArgs(CompressionOperation action, CompressionStatus status, string input, string output)
        {
            this.action = action;
            this.status = status;
            this.input = input;
            this.output = output;
        }
    }

    public static class Zip
    {
        public static event EventHandler<ProgressChangedEventArgs> OnProgressChanged;
        public static event EventHandler<CompressionCompleteEventArgs> OnComplete;

        /// <summary>
        /// Raises no event at all when the archive file does not exist or holds no entries. The
        /// target directory gets a trailing backslash before it is used.
        /// </summary>
        public static void Extract(string archiveFile, string directoryToExtractTo, string password = "")
        {
            if (File.Exists(archiveFile))
            {
                string firstEntryDirectory = string.Empty;
                int numberOfFiles = 0;

                if (!directoryToExtractTo.EndsWith("\\"))
                {
                    directoryToExtractTo = directoryToExtractTo + "\\";
                }

                // The first pass only counts entries and records the first entry's directory; it
                // writes nothing.
                using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(archiveFile)))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zipInputStream.Password = password;
                    }
                    
                    ZipEntry theEntry;
                    while ((theEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        if (string.IsNullOrEmpty(firstEntryDirectory))
                        {
                           firstEntryDirectory = directoryToExtractTo + "\\" + Path.GetDirectoryName(theEntry.Name);
                        }
                        numberOfFiles++;
                    }
                }

                // This is non-empty exactly when at least one entry was read, so numberOfFiles is
                // at least 1 and the progress percentage never divides by zero. A file sitting at
                // the first entry's directory path is deleted before extraction.
                if (!string.IsNullOrEmpty(firstEntryDirectory))
                {
                    if (File.Exists(firstEntryDirectory))
                    {
                        File.Delete(firstEntryDirectory);
                    }
                    ExtractFiles(archiveFile, directoryToExtractTo, numberOfFiles, password);
                }
            }
        }

        /// <summary>
        /// When fileToExtract is given, only the entry with exactly that name is written. Any
        /// exception stops extraction and sets Error, and OnComplete is raised either way.
        /// </summary>
        private static void ExtractFiles(string archiveFile, string directoryToExtractTo, int numberOfEntries, string password, string fileToExtract = "")
        {
            CompressionStatus status = CompressionStatus.Ok;
            try
            {
                string fileName = string.Empty;
                string directoryName = string.Empty;

                using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(archiveFile)))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zipInputStream.Password = password;
                    }

                    ZipEntry theEntry;
                    double numberOfExtractions = 0;
                    double totalNumberOfEntries = numberOfEntries;
                    int progress = 0;
                    int lastProgressAmt = 0;
                    if (!string.IsNullOrEmpty(directoryToExtractTo))
                    {
                        Directory.CreateDirectory(directoryToExtractTo);
                    }
                    while ((theEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        // Directory entries, whose file name is empty, and any name containing
                        // .ini are not written, but they still count toward progress.
                        if (!string.IsNullOrEmpty(Path.GetFileName(theEntry.Name)) && theEntry.Name.IndexOf(".ini") < 0)
                        {
                            // An entry whose combined path resolves outside the target, such as
                            // ..\x.txt, is skipped.
                            if ((string.IsNullOrEmpty(fileToExtract) || string.Equals(fileToExtract, theEntry.Name))
                                && IsInsideDirectory(directoryToExtractTo, Path.Combine(directoryToExtractTo, theEntry.Name)))
                            {
                                fileName = Path.Combine(directoryToExtractTo, theEntry.Name);
                                fileName.Replace("\\ ", "\\");
                                directoryName = Path.GetDirectoryName(fileName);
                                if (!Directory.Exists(directoryName))
                                {
                                    Directory.CreateDirectory(directoryName);
                                }

                                using (FileStream fileStreamOut = File.Create(fileName))
                                {
                                    int size = 2048;
                                    byte[] data = new byte[size];
                                    while (true)
                                    {
                                        // Read returns 0 at the end of the current entry, so the
                                        // loop copies one entry's data and then moves on to the
                                        // next entry.
                                        size = zipInputStream.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            fileStreamOut.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    fileStreamOut.Close();
                                }
                            }
                        }
                        numberOfExtractions++;
                        // With 3 counted entries, progress goes 33, 66, 100. The event fires only
                        // when the whole percentage rises, so it fires at most 100 times.
                        progress = (int)(((numberOfExtractions / totalNumberOfEntries) * 100));
                        if (progress > lastProgressAmt)
                        {
                            lastProgressAmt = progress;
                            OnProgressChanged?.Invoke(null, new ProgressChangedEventArgs(progress, string.Empty));
                        }
                    }
                    zipInputStream.Close();
                }
            }
            catch
            {
                status = CompressionStatus.Error;
            }
            OnComplete?.Invoke(null, new CompressionCompleteEventArgs(CompressionOperation.Extract, status, archiveFile, directoryToExtractTo));
        }

        /// <summary>
        /// Both paths are resolved to full form, and the base gets a trailing separator, so a base
        /// of C:\out does not accept C:\outdoor\f.txt. Case is ignored, and an empty base means the
        /// current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
