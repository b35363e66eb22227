/*
 * Keeps a recording folder within a size budget and creates each new part file in it. MaximumSize
 * comes from the drive's free space plus the space the folder's recordings already use, less a
 * reserved percentage, and Reset queues the existing files oldest name first. CreateNewScenario
 * first calls ClearSpaceForNextChunk, which, with Overwrite on, deletes queued files until the
 * current bytes, the remaining old files and one chunk fit. It then creates a timestamp-named part
 * for the device type and opens it for writing. The constructor creates the folder before sizing
 * and queueing, since both enumerate it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
namespace Melmevo.LabSat.Implementation
{
    internal class ScenarioDestination : IScenarioDestination
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected string _firstFile;
        protected ILabSat _labSat;
        /// <summary>
        /// Percentage of available space held back when computing MaximumSize.
        /// </summary>
        protected byte _minDriveFreeSpace;

        /// <summary>
        /// Files present at the last Reset, oldest name first; parts created later are not added,
        /// so only these can be deleted.
        /// </summary>
        private readonly Queue<FileInfo> _oldFiles = new Queue<FileInfo>();

        private readonly PartitionedScenario partitionedScenario;
        public ScenarioDestination(ILabSat labSat, PartitionedScenario partitionedScenario, string path,
        byte minDriveFreeSpace,
        bool overwrite)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            _labSat = labSat;
            this.partitionedScenario = partitionedScenario;
            Folder = path;
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            SetMinDriveFreeSpace(minDriveFreeSpace);
            Overwrite = overwrite;
            Reset();
        }
        public long ChunkSize { get; set; }
        public long CurrentBytes
        {
            get
            {
                // The lock keeps 64-bit reads and writes whole when several threads update the
                // count.
                lock (currentBytesLock)
                {
                    return currentBytes;
                }
            }
            set
            {
                lock (currentBytesLock)
                {
                    currentBytes = value;
                }
            }
        }
        private long currentBytes;
        private object currentBytesLock = new object();

        public long CurrentBytesDeleted { get; set; }
        public string FileExtension
        {
            get
            {
                // .lsp for ILabSat2 devices and .bip otherwise; FileFilter and therefore Reset use
                // it, so each destination sees only its device's files.
                return _labSat is ILabSat2 ? ".lsp" : ".bip";
            }
        }
        public string FileFilter
        {
            get { return string.Format("*{0}", FileExtension); }
        }
        public bool Enabled { get; set; }
        public long FilesToDeleteSize
        {
            get
            {
                return _oldFiles.Sum(f => f.Length);
            }
        }
        public string Folder { get; set; }
        public bool IsFull
        {
            get
            {
                var oldFilesTotalSize = _oldFiles.Sum(f => f.Length);
                // For example, with MaximumSize 45 GB, 30 GB of old files, 10 GB written and 5 GB
                // chunks, 45 ≥ 45, so the destination is full.
                return CurrentBytes + oldFilesTotalSize + ChunkSize >= MaximumSize;
            }
        }
        public long MaximumSize { get; set; }
        public bool Overwrite { get; set; }
        public bool ClearSpaceForNextChunk()
        {
            if (Overwrite)
            {
                while (IsFull && _oldFiles.Count > 0)
                {
                    try
                    {
                        // The file is dequeued and counted as deleted before File.Delete runs, so
                        // a failed deletion leaves it out of the queue and returns false at once.
                        var fileToDelete = _oldFiles.Dequeue();
                        CurrentBytesDeleted += fileToDelete.Length;
                        File.Delete(fileToDelete.FullName);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugException("Exception thrown trying to delete file", e);
                        return false;
                    }
                }
            }
            else if (IsFull)
            {
                Logger.Warn("Destination cannot overwrite and is full");
            }

            // Without Overwrite nothing is deleted; the result only says whether one more chunk
            // fits.
            return !IsFull;
        }

        public IScenarioPart CreateNewScenario(ILabSat labSat, DateTime estimatedStartTime)
        {
            return CreateNewScenario(labSat, estimatedStartTime, null);
        }

        public IScenarioPart CreateNewScenario(ILabSat labSat, DateTime estimatedStartTime,
        string lastScenarioName)
        {
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            if (ClearSpaceForNextChunk())
            {
                try
                {
                    // The sortable "s" format gives yyyy-MM-ddTHH:mm:ss; removing the colons makes
                    // a valid file name that still sorts in time order, which the name ordering in
                    // Reset and ReadLastFile depends on.
                    var newFilePath = Path.Combine(Folder,
                    string.Format("{0:s}{1}", estimatedStartTime, FileExtension)
                    .Replace(":", string.Empty));

                    IScenarioPart scenario = null;

                    if (labSat is ILabSat2)
                    {
                        scenario = new LabSat2ScenarioPart(labSat, newFilePath, lastScenarioName)
                        {
                            Destination = this,
                        };
                    }
                    else
                    {
                        scenario = new LabSat1ScenarioPart(labSat, newFilePath, lastScenarioName)
                        {
                            Destination = this,
                        };
                    }

                    scenario.OpenWriteStream();
                    return scenario;
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Exception attempting to create new scenario", ex);
                    // Access errors propagate to the caller; any other failure is logged and gives
                    // null, as a full destination does.
                    if (ex is UnauthorizedAccessException)
                    {
                        throw;
                    }
                }
            }
            else
            {
                Logger.Warn("Could not clear space for the next chunk");
            }

            return null;
        }
        public byte GetMinDriveFreeSpace()
        {
            return _minDriveFreeSpace;
        }
        public void LogScenarioClosed(DateTime timestamp)
        {

        }
        public void LogScenarioOpened(string filename, DateTime timestamp)
        {

        }
        public void Reset()
        {
            _oldFiles.Clear();
            var sortedFileList = new DirectoryInfo(Folder).EnumerateFiles(FileFilter)
            .OrderBy(f => f.Name);
            if (sortedFileList.Any())
            {
                foreach (var fileInfo in sortedFileList)
                {
                    _oldFiles.Enqueue(fileInfo);
                }
            }
            CurrentBytes = 0;
            CurrentBytesDeleted = 0;
        }

        public void SetMinDriveFreeSpace(byte minDriveFreeSpace)
        {
            _minDriveFreeSpace = minDriveFreeSpace;
            var di = new DirectoryInfo(Folder);
            var usedDirectorySpace = di.EnumerateFiles(FileFilter)
            .Sum(f => f.Length);
            // The drive is matched by root name; when none matches, the budget rests on the
            // folder's existing files alone.
            var drive = DriveInfo.GetDrives()
            .SingleOrDefault(d => d.RootDirectory.Name == di.Root.Name);
            var driveAvailableSpace = 0L;
            if (drive != null)
            {
                driveAvailableSpace = drive.AvailableFreeSpace;
            }

            driveAvailableSpace += usedDirectorySpace;
            // Multiplying before dividing keeps precision; for example, 40 GB free plus 10 GB of
            // recordings with 10 reserved gives 50 × 90 / 100 = 45 GB.
            MaximumSize = driveAvailableSpace *
            (100 - minDriveFreeSpace) / 100;

        }
    }
}
