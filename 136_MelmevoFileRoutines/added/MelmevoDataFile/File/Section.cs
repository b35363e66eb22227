using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// A bracketed section of a data file header, e.g. "[comments]", and the lines under it.
    /// </summary>
    public class Section
    {
        public Section(string name) : this(name, new List<string>())
        {
        }

        public Section(string name, List<string> lines)
        {
            Name = name;
            Lines = lines ?? new List<string>();
        }

        public string Name { get; set; }

        public List<string> Lines { get; set; }

        public Section Clone() => new Section(Name, new List<string>(Lines));
    }
}
