using System.Collections.Generic;
using System.Linq;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class ParsedData
    {
        /// <summary>The file's data lines as samples, one per line (Details.LineCount), read as they are walked.</summary>
        public IEnumerable<Sample> Samples => Enumerable.Range(0, Details?.LineCount ?? 0).Select(i => new Sample(this, i));
    }
}
