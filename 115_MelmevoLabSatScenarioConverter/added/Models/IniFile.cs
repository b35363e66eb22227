using System;
using System.Collections.Generic;
using System.IO;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Reads a scenario .ini file: [section] headers and key=value lines; lines starting with # or ;
    /// are comments. Section and key names are matched without regard to case.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing file reads as a file with no sections.
        /// </summary>
        public IniFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            Dictionary<string, string> section = null;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == ';')
                {
                    continue;
                }

                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(name, section);
                    }

                    continue;
                }

                int equals = line.IndexOf('=');
                if (section != null && equals > 0)
                {
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Returns the section's keys and values in file order, empty when the section is absent.
        /// </summary>
        public Dictionary<string, string> GetSection(string name)
        {
            return sections.TryGetValue(name, out var section)
                ? section
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
