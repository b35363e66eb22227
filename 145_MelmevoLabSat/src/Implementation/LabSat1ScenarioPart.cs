/*
 * Treats the .bip files in one folder as a chain of recording parts ordered by file name.
 * ReadLastFile finds the file whose name sorts just below a given file. NextScenario inverts that:
 * it finds the file whose predecessor is this one and returns a new part for it.
 * LastScenarioFilename prefers a name passed in at construction, falls back to the folder lookup,
 * and can only be changed before the stream is opened.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
namespace Melmevo.LabSat.Implementation
{
    internal class LabSat1ScenarioPart : Scenario, IScenarioPart
    {
        private string _lastScenarioName;
        /// <summary>
        /// lastScenarioName may be null, as NextScenario passes it, in which case the getter
        /// derives the name from the folder.
        /// </summary>
        public LabSat1ScenarioPart(ILabSat labSat, string filename, string lastScenarioName)
        : base(labSat, filename)
        {
            _lastScenarioName = lastScenarioName;
        }
        public int BytesPerSecond
        {
            get
            {
                return SingleBitBytesPerSecond;
            }
        }
        public IScenarioDestination Destination { get; set; }
        public string LastScenarioFilename
        {
            get
            {
                if (!string.IsNullOrEmpty(_lastScenarioName))
                {
                    return _lastScenarioName;
                }
                return ReadLastFile(_fileInfo);
            }
            set
            {
                // Once a read or write stream exists the link is fixed, so setting it afterwards
                // throws.
                if (_stream == null)
                {
                    _lastScenarioName = value;
                }
                else
                {
                    throw new InvalidOperationException("Last scenario file name can only be set prior to scenario creation");
                }
            }
        }
        public IScenarioPart NextScenario
        {
            get
            {
                var dirInfo = _fileInfo.Directory;
                var scenarios = dirInfo.EnumerateFiles("*.bip")
                .OrderByDescending(f => f.Name)
                .Select(f => new
                {
                    f,
                    fi = f
                })
                .Select(b => new FilePart
                {
                    Filename = b.f.Name,
                    Fullname = b.f.FullName,
                    Size = b.f.Length,
                    PreviousFileName = ReadLastFile(b.fi)
                })
                .ToList();
                // Matches the file whose name-ordered predecessor is this file, which is the next
                // higher name; with a, b and c in the folder, the part for b finds c.
                var nextScenario = scenarios.SingleOrDefault(f => f.PreviousFileName == _fileInfo.FullName);
                if (nextScenario == null || string.IsNullOrEmpty(nextScenario.Fullname)
                 || !File.Exists(nextScenario.Fullname))
                {
                    return null;
                }
                return new LabSat1ScenarioPart(_labSat, nextScenario.Fullname, null);
            }
        }
        /// <summary>
        /// Returns null when the file is absent, the full path of the next lower-named .bip file
        /// when there is one, and an empty string when the file is the lowest or is not listed;
        /// with c, b, a in descending order, ReadLastFile(b) gives a.
        /// </summary>
        public string ReadLastFile(FileInfo fileInfo)
        {
            if (!fileInfo.Exists)
            {
                return null;
            }

            var dirInfo = fileInfo.Directory;
            var next = false;
            foreach (var file in dirInfo.EnumerateFiles("*.bip").OrderByDescending(f => f.Name))
            {
                if (next)
                {
                    return file.FullName;
                }

                if (file.FullName == fileInfo.FullName)
                {
                    next = true;
                }
            }

            return string.Empty;
        }
    }
}
