using System.Collections.Generic;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class ParsedData
    {
        /// <summary>
        /// The video columns of a file (avifileindex, avisynctime) and the [avi] section naming the
        /// video files.
        /// </summary>
        public class AviFileData
        {
            public string BaseName { get; set; }
            public string FileExtension { get; set; } = "avi";
            public List<int> FileIndex { get; set; }
            public List<int> SyncTime { get; set; }

            /// <summary>
            /// File names of the distinct video files the index column refers to, e.g. base
            /// "run_" with index 1 gives "run_0001.avi".
            /// </summary>
            public List<string> Files
            {
                get
                {
                    var files = new List<string>();
                    if (FileIndex == null) return files;
                    foreach (var i in FileIndex)
                    {
                        var name = BaseName + i.ToString("0000") + "." + FileExtension;
                        if (!files.Contains(name)) files.Add(name);
                    }
                    return files;
                }
            }
        }
    }
}
