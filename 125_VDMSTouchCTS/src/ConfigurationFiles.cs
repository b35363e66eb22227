/*
 * Recognises a configuration file by scanning its XML for a GalviVan element and, on a match,
 * marks the caller's unit information as a GalviVan with no subtype. The file must exist before it
 * is scanned. The scan runs under the en-GB culture and then restores the previous one. Any read
 * or parse error is swallowed and counts as no match.
 */
namespace VDMSTouchCTS
{
    using System;
    using System.Globalization;
    using Melmevo.DataSource;
    using System.IO;
    using System.Threading;
    using System.Xml;

    internal class ConfigurationFiles
    {
        /// <summary>
        /// True only if the file exists and contains a GalviVan element. On false, unitInfo is
        /// left as passed in.
        /// </summary>
        internal static bool IsValidConfigurationFile(string fileName, ref UnitInformation unitInfo)
        {
            bool success = false;
            if (File.Exists(fileName) && CheckForVdms(fileName))
            {
                unitInfo.UnitType = (byte)UnitTypes.GalviVan;
                unitInfo.SubType = '\0';
                success = true;
            }

            return success;
        }

        private static bool CheckForVdms(string fileName)
        {
            bool success = false;
            // The current culture is copied by name so that it can be put back after the scan.
            CultureInfo oldCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            try
            {
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    // A null resolver stops external resources referenced by the file from being
                    // resolved.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // The comparison is ordinal and case-sensitive on the full name, so a
                        // prefixed element such as "x:GalviVan" does not match.
                        if (reader.NodeType == XmlNodeType.Element && string.Equals(reader.Name, "GalviVan"))
                        {
                            success = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            // This runs after both a normal scan and a swallowed exception.
            Thread.CurrentThread.CurrentCulture = oldCulture;
            return success;
        }
    }
}
