using System.Collections.Generic;
using System.IO;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// Reads named header sections of a VBO file without loading its data.
    /// </summary>
    public static class ReadDataFileSection
    {
        /// <summary>
        /// Every section whose header equals sectionHeader (ignoring case), with its lines up to
        /// the next "[" line; the search stops at [data]. An empty header returns every section.
        /// </summary>
        public static List<File.Section> ReadFileSection(FileInfo file, string sectionHeader)
        {
            var sections = new List<File.Section>();
            File.Section current = null;
            using (var reader = new StreamReader(file.FullName, VboFileReader.FileEncoding))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("["))
                    {
                        if (string.Equals(line, "[data]", System.StringComparison.OrdinalIgnoreCase))
                            break;
                        current = string.IsNullOrEmpty(sectionHeader) || string.Equals(line, sectionHeader, System.StringComparison.OrdinalIgnoreCase)
                            ? new File.Section(line) : null;
                        if (current != null) sections.Add(current);
                    }
                    else if (current != null)
                    {
                        current.Lines.Add(line);
                    }
                }
            }
            return sections;
        }
    }
}
