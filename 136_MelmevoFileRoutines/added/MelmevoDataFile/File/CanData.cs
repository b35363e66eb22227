using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile.File
{
    /// <summary>
    /// The values of one non-standard column of a loaded file, one per data line.
    /// </summary>
    public class CanData
    {
        public CanData(string name, string units)
        {
            Name = name;
            Units = units;
            Data = new List<DataSource.CanData>();
        }

        public string Name { get; set; }

        public string Units { get; set; }

        public List<DataSource.CanData> Data { get; set; }

        public override string ToString() => Name;
    }
}
