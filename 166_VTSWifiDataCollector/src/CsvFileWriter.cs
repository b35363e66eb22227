/*
 * Turns one test result message into a CSV file with a header row and a single value row. Save
 * first splits the message into sections, keyed by the text before the first comma of each
 * colon-separated piece. It then builds a free file name from the GPS date and time and the fields
 * of the DrabetixData object, and writes the columns that GetColumnHeaderAndData collects.
 * GetFileName must run before the CSV is built, because it sets LocalDateTime, which fills the
 * test time column. Column names are looked up in the resources and can then be overridden by a
 * per-culture text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VTSWifiDataCollector.Properties;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace VTSWifiDataCollector
{
    class CsvFileWriter
    {
        /// <summary>
        /// Lists of values, and bracketed values split on commas, are joined with this space rather
        /// than a comma. This keeps a value from adding cells when the culture's list separator is
        /// a comma.
        /// </summary>
        string CommaReplacement = " ";
        string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleCompany", "VTS WIFI Data Collector");

        /// <summary>
        /// Set by the public GetFileName from the GPS date and time; BuildCsvString reads it for
        /// the TESTTIME column.
        /// </summary>
        DateTime LocalDateTime { get; set; }

        /// <summary>
        /// Filled by GetColumnHeaderAndData before any column is added, and read by GetColumnName,
        /// which fails if this is still null.
        /// </summary>
        Dictionary<string, string> LocalTranslations { get; set; }

        ResourceManager Resources { get; set; }

        ResourceSet ResourceSet { get; set; }

        internal void Save(string result, string outputFolder, string outputFileNameFormat, DrabetixData drabetixData)
        {
            // GetColumnName reads this manager, so it must be created before the CSV is built.
            Resources = new ResourceManager("VTSWifiDataCollector.Properties.Resources", GetType().Assembly);
            Dictionary<String, List<string>> sections = GetSections(result);
            // The first section's key is used as the VIN. GetFileName is called before
            // BuildCsvString so that LocalDateTime is already set when the TESTTIME column is
            // written.
            string path = GetFileName(outputFolder, outputFileNameFormat, sections.ElementAt(0).Key, sections.FirstOrDefault(s => string.Equals(s.Key, "GPSDATE")), sections.FirstOrDefault(s => string.Equals(s.Key, "GPSTIME")), drabetixData);
            // Opened with append set to false, so a file at the returned path would be
            // overwritten. GetFileName only returns a name that does not exist yet.
            using (StreamWriter file = new StreamWriter(path, false, Encoding.UTF8))
            {
                file.Write(BuildCsvString(sections, drabetixData));
            }
        }

        /// <summary>
        /// CENTRELINE entries 0 to 3 are already used for the result, MaxSv, MinSv and drift
        /// columns, so distance check n reads entry n + 4. For example, i = 2 reads entry 6 and is
        /// labelled with DistanceCheck formatted with 2. An entry that is not there adds no column
        /// at all; the AddColumn overloads add an empty one instead.
        /// </summary>
        private void AddCentrelineDistanceCheck(Dictionary<string, string> columnNamesAndValues, string sectionHeader, Dictionary<string, List<string>> sections, int index, bool canLocalise = true)
        {
            index += 4;
            var columnName = canLocalise ? GetColumnName(sectionHeader) : sectionHeader;
            if (sections.ContainsKey(sectionHeader) && sections[sectionHeader].Count > index)
            {
                var results = sections[sectionHeader][index].TrimStart('[').TrimEnd(']').Split(',');
                columnNamesAndValues.Add($"{columnName} ({string.Format(Properties.Resources.DistanceCheck, index - 4)})", string.Join(CommaReplacement, results));
            }
        }

        /// <summary>
        /// Adds a plain value under a possibly localised header. Dictionary.Add throws if the
        /// header already exists.
        /// </summary>
        private void AddColumn(Dictionary<string, string> columnNamesAndValues, string sectionHeader, string value, bool canLocalise = true)
        {
            sectionHeader = canLocalise ? GetColumnName(sectionHeader) : sectionHeader;
            columnNamesAndValues.Add(sectionHeader, value);
        }

        /// <summary>
        /// Writes all of a section's values as one cell, joined by a space. A section that is
        /// missing or has no values still gets its column, with an empty cell.
        /// </summary>
        private void AddColumn(Dictionary<string, string> columnNamesAndValues, string sectionHeader, Dictionary<String, List<string>> sections, bool canLocalise = true)
        {
            var columnName = canLocalise ? GetColumnName(sectionHeader) : sectionHeader;
            if (sections.ContainsKey(sectionHeader) && sections[sectionHeader].Count > 0)
            {
                columnNamesAndValues.Add(columnName, string.Join(CommaReplacement, sections[sectionHeader]));
            }
            else
            {
                columnNamesAndValues.Add(columnName, string.Empty);
            }
        }

        /// <summary>
        /// Picks one entry of a section, strips its outer brackets and splits it on commas. A
        /// subIndex of -1 keeps all parts, joined by a space; any other subIndex keeps that one
        /// part. For example, SETTINGS entry 2 "[a,b,c,d,e,f,g]" with subIndex 5 gives "f". The
        /// header is "name (appendToColumnName)". The name comes from columnName when one is given,
        /// otherwise from the section.
        /// </summary>
        private void AddColumn(Dictionary<string, string> columnNamesAndValues, string sectionHeader, Dictionary<String, List<String>> sections, int index, int subIndex, string appendToColumnName, string columnName = null, bool canLocalise = true)
        {
            var potentialColumnName = string.IsNullOrWhiteSpace(columnName) ? sectionHeader : columnName;
            potentialColumnName = canLocalise ? GetColumnName(potentialColumnName) : potentialColumnName;
            if (sections.ContainsKey(sectionHeader) && sections[sectionHeader].Count > index)
            {
                var results = sections[sectionHeader][index].TrimStart('[').TrimEnd(']').Split(',');
                var resultValue = subIndex != -1 && results.Length > subIndex ? results[subIndex] : string.Join(CommaReplacement, results);
                // With subIndex -1 this test always passes. A subIndex beyond the parts adds no
                // column, so the number of columns can differ between messages.
                if (results.Length > subIndex)
                {
                    columnNamesAndValues.Add($"{potentialColumnName} ({appendToColumnName})", resultValue);
                }
            }
            else
            {
                // A missing section, or too few entries, still yields the column with an empty
                // cell, so most files keep the same headers.
                columnNamesAndValues.Add($"{potentialColumnName} ({appendToColumnName})", string.Empty);
            }
        }

        /// <summary>
        /// Buils the in-memory .CSV string
        /// </summary>
        private string BuildCsvString(Dictionary<string, List<string>> sections, DrabetixData drabetixData)
        {
            // The header row and the value row both walk the same dictionary, so each name stays
            // paired with its value. Every cell ends with the culture's list separator, including
            // the last one.
            var columnNamesAndValues = GetColumnHeaderAndData(sections, drabetixData);
            var columnHeaderString = new StringBuilder();
            foreach (var item in columnNamesAndValues)
            {
                columnHeaderString.Append($"{item.Key}{CultureInfo.CurrentCulture.TextInfo.ListSeparator}");
            }

            columnHeaderString.AppendLine();

            var filledRow = new StringBuilder();
            foreach (var item in columnNamesAndValues)
            {
                filledRow.Append($"{item.Value}{CultureInfo.CurrentCulture.TextInfo.ListSeparator}");
            }

            columnHeaderString.Append(filledRow);
            return columnHeaderString.ToString();
        }

        private Dictionary<string, string> GetColumnHeaderAndData(Dictionary<string, List<String>> sections, DrabetixData drabetixData)
        {
            Dictionary<string, string> columnNamesAndValues = new Dictionary<string, string>();

            // The translation file is named after the current culture, for example "de-DE.txt"
            // inside AppFolder. A missing file leaves the dictionary empty.
            var localFile = Path.Combine(AppFolder, CultureInfo.CurrentCulture.Name + ".txt");
            LocalTranslations = ReadLocalFile(localFile);
            // The test time is the GPS time converted to local time by GetFileName, formatted with
            // the current culture.
            AddColumn(columnNamesAndValues, "TESTTIME", LocalDateTime.ToString());
            AddColumn(columnNamesAndValues, "TestEngineer", drabetixData.TestEngineer);
            AddColumn(columnNamesAndValues, "TestEquipmentNo", drabetixData.TestEquipmentNo);
            AddColumn(columnNamesAndValues, "FactoryCode", drabetixData.FactoryCode);
            AddColumn(columnNamesAndValues, "WorkshopCode", drabetixData.WorkshopCode);
            AddColumn(columnNamesAndValues, "LineCode", drabetixData.LineCode);
            AddColumn(columnNamesAndValues, "VehicleModel", drabetixData.VehicleModel);
            AddColumn(columnNamesAndValues, "VinCode", sections.ElementAt(0).Key);
            AddColumn(columnNamesAndValues, "CCRNo", drabetixData.CCRNo);
            AddColumn(columnNamesAndValues, "GPSTIME", sections);
            AddColumn(columnNamesAndValues, "GPSDATE", sections);
            AddColumn(columnNamesAndValues, "VDMS", sections);
            AddColumn(columnNamesAndValues, "OPERATOR", sections);
            AddColumn(columnNamesAndValues, "TPMS", sections, 0, 0, Properties.Resources.ResultString);
            AddColumn(columnNamesAndValues, "TPMS", sections, 1, 0, Properties.Resources.FrontRight);
            AddColumn(columnNamesAndValues, "TPMS", sections, 2, 0, Properties.Resources.FrontLeft);
            AddColumn(columnNamesAndValues, "TPMS", sections, 3, 0, Properties.Resources.RearRight);
            AddColumn(columnNamesAndValues, "TPMS", sections, 4, 0, Properties.Resources.RearLeft);
            AddColumn(columnNamesAndValues, "CLEARVISION", sections, 0, 0, Properties.Resources.ResultString);
            AddColumn(columnNamesAndValues, "CLEARVISION", sections, 1, 0, Properties.Resources.AverageAngle);
            AddColumn(columnNamesAndValues, "CENTRELINE", sections, 0, 0, Properties.Resources.ResultString);
            AddColumn(columnNamesAndValues, "CENTRELINE2", sections, 0, 0, Properties.Resources.ResultString);
            // Limits stored in the SETTINGS section are labelled with the CENTRELINE name through
            // the columnName argument.
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 2, 5, Properties.Resources.DriftLimitLeft, "CENTRELINE");
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 2, 6, Properties.Resources.DriftLimitRight, "CENTRELINE");
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 3, 3, Properties.Resources.LateralSpeedLimitLeft, "CENTRELINE");
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 3, 4, Properties.Resources.LateralSpeedLimitRight, "CENTRELINE");
            AddColumn(columnNamesAndValues, "CENTRELINE", sections, 1, 0, Properties.Resources.MaxSv);
            AddColumn(columnNamesAndValues, "CENTRELINE", sections, 2, 0, Properties.Resources.MinSv);
            AddColumn(columnNamesAndValues, "CENTRELINE", sections, 3, 0, Properties.Resources.DriftValue);
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 0, -1, Properties.Resources.TPMSSettings);
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 1, -1, Properties.Resources.ClearVisionSettings);
            AddColumn(columnNamesAndValues, "SETTINGS", sections, 2, -1, Properties.Resources.CentreLineSettings);
            // Here the section is SPEEDO TEST but the name comes from SETTINGS. Entry 2 of the
            // speedo section is written whole, because subIndex is -1.
            AddColumn(columnNamesAndValues, "SPEEDO TEST", sections, 2, -1, Properties.Resources.SpeedoTestSettings, "SETTINGS");
            AddColumn(columnNamesAndValues, "BRAKE TEST", sections, 3, -1, Properties.Resources.BrakeTestSettings, "SETTINGS");
            AddColumn(columnNamesAndValues, "SPEEDO TEST", sections, 0, 0, Properties.Resources.ResultString);
            AddColumn(columnNamesAndValues, "SPEEDO TEST", sections, 1, 0, Properties.Resources.MeasuredSpeed);
            AddColumn(columnNamesAndValues, "BRAKE TEST", sections, 0, 0, Properties.Resources.ResultString);
            AddColumn(columnNamesAndValues, "BRAKE TEST", sections, 1, 0, Properties.Resources.MeasuredDistance);
            AddColumn(columnNamesAndValues, "BRAKE TEST", sections, 2, 0, Properties.Resources.SpeedAtBrakeCapture);
            AddColumn(columnNamesAndValues, "POWERBACKDOOR", sections, 0, 0, Properties.Resources.ResultString);
            // Seven distance checks, read from CENTRELINE entries 4 to 10.
            for (int i = 0; i < 7; i++)
            {
                AddCentrelineDistanceCheck(columnNamesAndValues, "CENTRELINE", sections, i);
            }

            return columnNamesAndValues;
        }

        /// <summary>
        /// A header resolves in three steps. The resource key is tried with spaces removed, then in
        /// lower case (so "SPEEDO TEST" tries "SPEEDOTEST" and then "speedotest"), and then the
        /// header itself is used. A translation file entry keyed by the original header, spaces
        /// included, wins over all three.
        /// </summary>
        private string GetColumnName(string sectionHeader)
        {
            // ResourceManager.GetString returns null for a missing key, which the
            // IsNullOrWhiteSpace checks handle.
            string newSectionHeader = Resources.GetString(sectionHeader.Replace(" ", ""));
            if (String.IsNullOrWhiteSpace(newSectionHeader))
            {
                newSectionHeader = Resources.GetString(sectionHeader.Replace(" ", "").ToLower());
            }

            newSectionHeader = String.IsNullOrWhiteSpace(newSectionHeader) ? sectionHeader : newSectionHeader;
            if (LocalTranslations.ContainsKey(sectionHeader))
            {
                newSectionHeader = LocalTranslations[sectionHeader];
            }

            return newSectionHeader;
        }

        /// <summary>
        /// Each line is read as "key:value". Lines that do not split into exactly two non-empty
        /// parts are skipped, so a value that itself contains a colon is ignored. A key that
        /// appears twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, string> ReadLocalFile(string localFile)
        {
            Dictionary<string, string> localTranslations = new Dictionary<string, string>();
            if (File.Exists(localFile))
            {
                using (TextReader sr = new StreamReader(localFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var keyValue = line.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (keyValue.Length == 2)
                        {
                            localTranslations.Add(keyValue[0], keyValue[1]);
                        }
                    }
                }
            }

            return localTranslations;
        }

        /// <summary>
        /// Needs at least one GPSDATE and one GPSTIME value, or it throws with the resource
        /// message. As a side effect it sets LocalDateTime before choosing the name.
        /// </summary>
        internal string GetFileName(string folder, string filenameFormat, string vinNumber, KeyValuePair<string, List<string>> gpsDate, KeyValuePair<string, List<string>> gpsTime, DrabetixData drabetixData)
        {
            if (gpsTime.Value.Count < 1 || gpsDate.Value.Count < 1)
            {
                throw new ArgumentException(Properties.Resources.MessageDoesNotContainGpsTimeAndDate);
            }

            // The message is split on colons, so the time arrives with dots. For example,
            // "01/02/2020" and "12.30.45" become "01/02/2020 12:30:45", which en-US parsing reads
            // as 2 January.
            var dateTime = (gpsDate).Value[0] + " " + (gpsTime).Value[0].Replace(".", ":");
            System.DateTime converted = Convert.ToDateTime(dateTime, new CultureInfo("en-US"));
            LocalDateTime = TimeZone.CurrentTimeZone.ToLocalTime(converted);
            int seconds = 0;
            string fileName = GetFileName(this.LocalDateTime, seconds, drabetixData, filenameFormat, vinNumber);
            string firstFileName = fileName;
            // The file name is bumped by one second until it is unused, for example 10:15:00 then
            // 10:15:01. When the pattern gives the first name again, the second count is appended
            // to that name instead.
            while (File.Exists(Path.Combine(folder, fileName)))
            {
                fileName = GetFileName(this.LocalDateTime, ++seconds, drabetixData, filenameFormat, vinNumber);
                if (string.Equals(fileName, firstFileName))
                {
                    // A name built this way, such as "X (1).CSV", is checked again by the loop,
                    // and the next pass rebuilds it from the pattern.
                    fileName = Path.GetFileNameWithoutExtension(firstFileName) + " (" + seconds + ")" + Path.GetExtension(firstFileName);
                }
            }

            return System.IO.Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Fills the pattern's tokens after adding the seconds offset. The date and time parts use
        /// the invariant culture and a 24-hour {hh}, and the tokens are case sensitive, so {MM} is
        /// the month and {mm} the minutes. A field that is null removes its token, because
        /// string.Replace with a null replacement deletes the match. Only the VIN is cleaned of
        /// invalid file name characters. For example, "{YYYY}{MM}{DD}_{VIN}" gives
        /// "20200102_ABC123.CSV".
        /// </summary>
        private string GetFileName(DateTime testLocalDateTime, int seconds, DrabetixData drabetixData, string outputFilenameFormat, string vinNumber)
        {
            testLocalDateTime = testLocalDateTime.AddSeconds(seconds);
            return outputFilenameFormat.Replace("{YYYY}", testLocalDateTime.ToString("yyyy", CultureInfo.InvariantCulture))
                .Replace("{MM}", testLocalDateTime.ToString("MM", CultureInfo.InvariantCulture))
                .Replace("{DD}", testLocalDateTime.ToString("dd", CultureInfo.InvariantCulture))
                .Replace("{hh}", testLocalDateTime.ToString("HH", CultureInfo.InvariantCulture))
                .Replace("{mm}", testLocalDateTime.ToString("mm", CultureInfo.InvariantCulture))
                .Replace("{ss}", testLocalDateTime.ToString("ss", CultureInfo.InvariantCulture))
                .Replace("{TC}", drabetixData.SelectedFileFormat.ToString())
                .Replace("{TN}", drabetixData.DrabetixTestNumber)
                .Replace("{LC}", drabetixData.LineCode)
                .Replace("{FC}", drabetixData.FactoryCode)
                .Replace("{WC}", drabetixData.WorkshopCode)
                .Replace("{LN}", drabetixData.LineNo)
                .Replace("{EG}", drabetixData.TestEngineer)
                .Replace("{EQ}", drabetixData.TestEquipment)
                .Replace("{EN}", drabetixData.TestEquipmentNo)
                .Replace("{TD}", drabetixData.TestDivision)
                .Replace("{PR}", drabetixData.Process)
                .Replace("{VM}", drabetixData.VehicleModel)
                .Replace("{CN}", drabetixData.ChassyNo)
                .Replace("{CC}", drabetixData.CCRNo)
                .Replace("{LO}", drabetixData.LotNo)
                .Replace("{SC}", drabetixData.SYS18Code)
                .Replace("{HL}", drabetixData.HandleLR)
                .Replace("{EC}", drabetixData.ExportCountry)
                .Replace("{VIN}", ToFileNamePart(vinNumber)) + ".CSV";
        }

        /// <summary>
        /// Each character that Path.GetInvalidFileNameChars lists becomes an underscore, for
        /// example "AB/12" becomes "AB_12". Null or empty input is returned unchanged.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var invalidChars = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                sb.Append(invalidChars.Contains(c) ? '_' : c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// For example, "ABC123:TPMS,PASS,[1,2,3]" gives "ABC123" with no values and "TPMS" with
        /// "PASS" and "[1,2,3]". Commas inside brackets are put back so that a bracketed group
        /// stays one value. Two pieces with the same key make Dictionary.Add throw.
        /// </summary>
        internal Dictionary<string, List<string>> GetSections(string message)
        {
            Dictionary<string, List<string>> splitMessages = new Dictionary<string, List<string>>();
            var sensorMessages = message.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var sensorMessage in sensorMessages)
            {
                var sectionKeysAndValues = sensorMessage.Split(',');
                if (sectionKeysAndValues.Length == 0)
                {
                    continue;
                }
                List<string> values = new List<string>();
                for (int i = 1; i < sectionKeysAndValues.Length; i++)
                {
                    if (!sectionKeysAndValues[i].StartsWith("["))
                    {
                        values.Add(sectionKeysAndValues[i]);
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        // This inner loop shares i with the outer loop, so the outer loop resumes
                        // after the closing bracket. An opening bracket with no closing one adds
                        // nothing for the rest of the piece.
                        for (; i < sectionKeysAndValues.Length; i++)
                        {
                            sb.Append(sectionKeysAndValues[i]);
                            if (sectionKeysAndValues[i].EndsWith("]") || sectionKeysAndValues[i].EndsWith("]:"))
                            {
                                values.Add(sb.ToString());
                                break;
                            }

                            sb.Append(",");
                        }
                    }
                }
                splitMessages.Add(sectionKeysAndValues[0], values);
            }

            return splitMessages;
        }
    }
}
