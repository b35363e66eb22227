/*
 * Carries the results of the file routines to their subscribers: completion status, the file, a
 * message, progress percentage, section lines, loaded splits or CAN signals. Status and file are
 * held in small value structs, which EventArgs classes wrap; the split and CAN classes add their
 * payload on top of the base completion data. Every constructor is internal, so only this assembly
 * builds these arguments and sets File and Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melmevo.DataTypes;
using Melmevo.DataTypes.CAN;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Result and File have internal setters, so subscribers can read them but not change them;
    /// Message stays publicly settable.
    /// </summary>
    public struct FileInformation
    {
        private FileStatus result;
        private FileInfo file;
        private string message;

        public FileStatus Result
        {
            get { return result; }
            internal set { result = value; }
        }

        public FileInfo File
        {
            get { return file; }
            internal set { file = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }

    public struct FileProgressInformation
    {
        private FileInfo file;
        private int percentComplete;

        public FileInfo File
        {
            get { return file; }
            internal set { file = value; }
        }

        public int PercentComplete
        {
            get { return percentComplete; }
            set { percentComplete = value; }
        }
    }

    public class FileStatusCompleteEventArgs : EventArgs
    {
        private FileInformation info;

        public FileInformation Info
        {
            get { return info; }
            internal set { info = value; }
        }

        /// <summary>
        /// Writes through the info field rather than the Info property: Info returns a copy of the
        /// struct, so assigning members of that copy would be lost.
        /// </summary>
        internal FileStatusCompleteEventArgs(FileInfo file, FileStatus status, string message)
        {
            info.File = file;
            info.Result = status;
            info.Message = message;
        }
    }

    public class FileSectionCompleteEventArgs : EventArgs
    {
        private FileInformation info;

        public FileInformation Info
        {
            get { return info; }
            internal set { info = value; }
        }

        public readonly List<string> SectionData;

        /// <summary>
        /// Message is not set here, so Info.Message stays null for section events.
        /// </summary>
        internal FileSectionCompleteEventArgs(FileInfo file, FileStatus status, List<string> SectionData)
        {
            info.File = file;
            info.Result = status;
            this.SectionData = SectionData;
        }
    }

    public class SplitFileStatusCompleteEventArgs : FileStatusCompleteEventArgs
    {
        private Splits splits;

        public Splits Splits
        {
            get { return splits; }
            internal set { splits = value; }
        }

        /// <summary>
        /// Splits is null when LoadSplitFile reports a cancelled dialog, an aborted load or a
        /// failed load.
        /// </summary>
        internal SplitFileStatusCompleteEventArgs(FileInfo file, FileStatus status, Splits splits, string message)
            : base(file, status, message)
        {
            Splits = splits;
        }
    }

    public class CANSignalFileStatusCompleteEventArgs : FileStatusCompleteEventArgs
    {
        private List<FullCAN> canSignals;

        public List<FullCAN> CANSignals
        {
            get { return canSignals; }
            internal set { canSignals = value; }
        }

        internal CANSignalFileStatusCompleteEventArgs(FileInfo file, FileStatus status, List<FullCAN> CANSignals, string message)
            : base(file, status, message)
        {
            this.CANSignals = CANSignals;
        }
    }

    public class FileProgressEventArgs : EventArgs
    {
        private FileProgressInformation info;
        public FileProgressInformation Info
        {
            get { return info; }
            internal set { info = value; }
        }

        /// <summary>
        /// PercentComplete is passed through as given; nothing here limits it to 0 to 100.
        /// </summary>
        internal FileProgressEventArgs(FileInfo file, int percentComplete)
        {
            info.File = file;
            info.PercentComplete = percentComplete;
        }
    }
}
