/*
 * Base for checks run on lists of input data. Derived classes override Inspect to examine
 * VBOReader or ParsedData lists and report through Issues, Message and ReportsProblem, and
 * override Process to change a list. Process takes its list by ref, so an override may replace the
 * caller's list with a new one. Every member here is an empty default.
 */
namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.Libraries.Adas;
    using Melmevo.Utilities;
    using FileRoutines = Melmevo.FileRoutines;

    [CLSCompliant(false)]
    public abstract class FileCompatibility
    {
        public virtual bool Issues
        {
            get { return false; }
        }

        public virtual string Message
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// A getter-only auto property that no constructor sets, so it is false unless a derived
        /// class overrides it.
        /// </summary>
        public virtual bool ReportsProblem { get; }

        public virtual void Inspect(List<VBOReader> source)
        {
        }

        public virtual void Inspect(List<ParsedData> source)
        {
        }

        public virtual void Process(ref List<string> source)
        {
        }

        public virtual void Process(ref List<VBOReader> source)
        {
        }

        public virtual void Process(ref List<ParsedData> source)
        {
        }

        public virtual void Process(ref List<FileRoutines.MelmevoDataFile.File.Details> source)
        {
        }
    }
}
