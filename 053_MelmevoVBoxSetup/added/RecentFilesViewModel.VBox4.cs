using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 module's (091) list of recent .Rsf and .Rcf files: as the two-list form, without
    /// the module's backup file (which its restore command opens).
    /// </summary>
    public partial class RecentFilesViewModel
    {
        public RecentFilesViewModel(IList<string> rcfVBox, (short, List<byte>) rsfVBox, string backupFileName)
            : this(rcfVBox, rsfVBox)
        {
            foreach (var backup in RecentFiles.Where(f => IsSameFile(f.FileName, backupFileName)).ToList())
            {
                RecentFiles.Remove(backup);
            }
        }

        private static bool IsSameFile(string fileName, string otherFileName) =>
            !string.IsNullOrEmpty(otherFileName) && string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(otherFileName), StringComparison.OrdinalIgnoreCase);
    }
}
