using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The user's list of recently used settings files, kept in RecentFiles.xml in the set-up
    /// program's folder of the user's application data (or in the folder given).
    /// </summary>
    public class RecentFileSettings
    {
        private readonly string fileName;

        public RecentFileSettings(string folder)
        {
            folder = folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melmevo", "VBox Setup");
            fileName = Path.Combine(folder, "RecentFiles.xml");
            UsersRecentFilesList = Load(fileName);
        }

        /// <summary>The files, the one used last first.</summary>
        public List<RecentFile> UsersRecentFilesList { get; }

        public void AddFile(RecentFile file)
        {
            UsersRecentFilesList.Insert(0, file);
        }

        public void RemoveFile(RecentFile file)
        {
            UsersRecentFilesList.RemoveAll(f => string.Equals(f.FileName, file.FileName, StringComparison.OrdinalIgnoreCase));
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            new XElement("RecentFiles",
                UsersRecentFilesList.Select(f => new XElement("File",
                    new XAttribute("Name", f.FileName),
                    new XAttribute("IsPinned", f.IsPinned),
                    new XAttribute("LastAccessed", f.LastAccessed.ToString("o")))))
                .Save(fileName);
        }

        private static List<RecentFile> Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new List<RecentFile>();
            }

            return XElement.Load(fileName).Elements("File")
                .Select(e => new RecentFile((string)e.Attribute("Name"))
                {
                    IsPinned = (bool)e.Attribute("IsPinned"),
                    LastAccessed = DateTime.Parse((string)e.Attribute("LastAccessed"), null, System.Globalization.DateTimeStyles.RoundtripKind),
                })
                .ToList();
        }
    }
}
