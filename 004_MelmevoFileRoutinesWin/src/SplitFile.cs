using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Windows.Threading;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win.Properties;
using System.Text;
using SplitFileRoutines = Melmevo.FileRoutines.SplitFile;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    /// Loads and Saves Split points from the different file formats
    /// </summary>
    public static class SplitFile
    {
        /// <summary>
        /// Opens a load dialog with all the known split file filters then loads the selected file
        /// </summary>
        public static void Load(Action<SplitFileRoutines.LoadCompleteEventArgs> loadSplitFileComplete = null)
        {
            // Defaults to every split format that can be loaded, including VBO files.
            Load(SplitFileRoutines.FileType.Spl | SplitFileRoutines.FileType.Dsf | SplitFileRoutines.FileType.Vbo, loadSplitFileComplete);
        }

        /// <summary>
        /// Opens a load dialog with a filter of the passed in file type then loads the selected file
        /// </summary>
        public static void Load(SplitFileRoutines.FileType fileType, Action<SplitFileRoutines.LoadCompleteEventArgs> loadSplitFileComplete = null)
        {
            // isLoad adds an all-files entry to the end of the load filter.
            string filter = GetFilter(fileType, out int filterIndex, true);
            if (!string.IsNullOrEmpty(filter))
            {
                // FilterIndex is one-based. GetFilter points it at the combined entry, which is
                // appended after the single-type entries.
                OpenFileDialog openFileDialog = new OpenFileDialog { Filter = filter, FilterIndex = filterIndex, Title = Resources.SelectSplitFile };
                if (openFileDialog.ShowDialog().Value)
                {
                    SplitFileRoutines.Load(openFileDialog.FileName, loadSplitFileComplete);
                }
                else
                {
                    // The caller's callback is still told the load ended without a file.
                    SplitFileRoutines.UserAbortedLoad(loadSplitFileComplete);
                }
            }
        }

        /// <summary>
        /// Opens a save dialog with all the knowm filters then saves all the split points in the correct format
        /// </summary>
        public static void Save(IList<SplitPoint> splits)
        {
            // Only SPL and DSF are offered for saving; VBO is a load-only split source here.
            var filter = GetFilter(SplitFileRoutines.FileType.Spl | SplitFileRoutines.FileType.Dsf, out int filterIndex, false);
            string fileName = GetFileName(filter.ToString());
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                SplitFileRoutines.Save(splits, fileName, false);
            };
        }

        /// <summary>
        /// Opens a save dialog with a filter of the passed in file type then saves all the split points in the correct format
        /// </summary>
        public static void Save(IList<SplitPoint> splits, SplitFileRoutines.FileType fileType)
        {
            var filter = GetFilter(fileType, out int filterIndex, false);
            string fileName = GetFileName(filter.ToString());
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                SplitFileRoutines.Save(splits, fileName, false);
            };
        }

        /// <summary>
        /// Returns null when the user cancels; callers treat null or blank as "do nothing".
        /// </summary>
        private static string GetFileName(string filter)
        {
            string fileName = null;
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = filter, Title = Resources.SaveSplitFile };
            if (saveFileDialog.ShowDialog().Value)
            {
                fileName = saveFileDialog.FileName;
            }
            return fileName;
        }

        /// <summary>
        /// Unlike the data-file filter, entries are joined with a leading pipe, so no trailing
        /// separator ever has to be removed.
        /// </summary>
        private static string GetFilter(SplitFileRoutines.FileType fileType, out int filterIndex, bool isLoad = false)
        {
            filterIndex = 1;
            StringBuilder filter = new StringBuilder();
            List<string> filterNames = new List<string>();
            if ((fileType & SplitFileRoutines.FileType.Spl) == SplitFileRoutines.FileType.Spl)
            {
                filter.Append(Resources.SplFilter);
                filterNames.Add("*.SPL");
            }
            if ((fileType & SplitFileRoutines.FileType.Dsf) == SplitFileRoutines.FileType.Dsf)
            {
                if (filter.Length != 0)
                {
                    filter.Append('|');
                }
                filter.Append(Resources.DsfFilter);
                filterNames.Add("*.DSF");
            }
            if ((fileType & SplitFileRoutines.FileType.Vbo) == SplitFileRoutines.FileType.Vbo)
            {
                if (filter.Length != 0)
                {
                    filter.Append('|');
                }
                filter.Append(Resources.VboFilter);
                filterNames.Add("*.VBO");
            }
            if (filter.Length != 0)
            {
                // Index of the entry after the single types: the combined entry when there are
                // several types. With one type the index is past the last type entry (the
                // all-files entry on load).
                filterIndex = filterNames.Count + 1;
                if (filterNames.Count > 1)
                {
                    // The combined entry is appended last, which is why filterIndex is used to
                    // select it, not its position.
                    StringBuilder allSplitFilesFilter = new StringBuilder(Resources.AllSplitFiles + " (");
                    allSplitFilesFilter.Append(string.Join(",", filterNames)).Append(")|").Append(string.Join(";", filterNames));
                    filter.Append('|').Append(allSplitFilesFilter.ToString());
                }
            }
            // Added after everything else, so it never shifts the index worked out above.
            if (isLoad)
            {
                filter.Append('|');
                filter.Append(Resources.AllFilesFilter);
            }
            return filter.ToString();
        }
    }
}
