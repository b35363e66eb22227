/*
 * Turns one parsed record, plus the operator-entered fields, into a tab-separated text file
 * encoded in Shift-JIS. The constructor parses the raw result string with SerialDataModel and
 * fixes LocalDateTime from the record's GPS date and time. Save writes to a caller-supplied
 * IOStream and leaves it open. When no stream is set and an output folder is given, Save instead
 * picks an unused name from the file name template, then creates, writes and closes that file.
 * BuildTsvString lays out the header rows and one data row from the ordered map that
 * GetColumnHeaderAndData returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Melmevo.Core;
using Melmevo.DataSource;

namespace VTSWifiDataCollector
{
    internal class TsvFileWriter
    {
        private const string FileName = "{0}{1}{2}";

        internal DateTime LocalDateTime { get; set; }
        /// <summary>
        /// A stream set by the caller before Save receives the output and is left open. When this
        /// is null, Save opens its own file and sets this back to null after closing it.
        /// </summary>
        internal Stream IOStream
        {
            get { return this.iostream; }
            set { this.iostream = value; }
        }
        private Stream iostream = null;

        private readonly SerialDataModel serialModel;
        private readonly DrabetixData drabetix;
        private readonly string outputFolder;
        private readonly string outputFilenameFormat;

        public TsvFileWriter(string result, string outputFolder, string outputFilenameFormat, DrabetixData drabetixData)
        {
            serialModel = new SerialDataModel(result);
            drabetix = drabetixData;
            this.outputFolder = outputFolder;
            this.outputFilenameFormat = outputFilenameFormat;
            // Computed once here, so the date and time columns keep this value unless a caller
            // sets LocalDateTime. A missing or unparsable GPS date or time makes the constructor
            // throw.
            LocalDateTime = GetLocalDateTime(0);
        }

        internal void Save()
        {
            var closeOnFinish = false;

            if (IOStream == null)
            {
                if (!string.IsNullOrEmpty(outputFolder))
                {
                    var index = 0;
                    var tsvFile = GetFileName(index);
                    var baseFile = tsvFile;
                    var filePath = Path.Combine(outputFolder, tsvFile);
                    // Each retry feeds index into GetFileName as extra seconds; when that yields
                    // the first name again, the index is added to the name to keep it unique.
                    while (File.Exists(filePath))
                    {
                        index++;
                        tsvFile = GetFileName(index);
                        if (tsvFile == baseFile)
                            tsvFile = string.Format(FileName, baseFile.Substring(0, baseFile.Length - 4), "_" + index, ".tsv");
                        filePath = Path.Combine(outputFolder, tsvFile);
                    }
                    IOStream = new FileStream(filePath, FileMode.Create);
                    closeOnFinish = true;
                }
            }

            if (IOStream != null)
            {
                var tsvData = BuildTsvString();
                var writerStream = new StreamWriter(IOStream, Encoding.GetEncoding("shift-jis"));
                writerStream.Write(tsvData);
                // Flushing makes sure a caller-owned stream holds the data even though this method
                // does not close it.
                writerStream.Flush();

                // Only a stream opened here is closed. Resetting IOStream to null lets a later
                // Save on the same instance choose a fresh file.
                if (closeOnFinish)
                {
                    writerStream.Close();
                    IOStream.Close();
                    IOStream = null;
                }
            }
        }

        /// <summary>
        /// Builds these rows, each ended by CRLF: a fixed label line, the format name joined to the
        /// test number, a group-label row, the column headers, two fixed label lines, and one data
        /// row whose first cell is 1. The header loop and the data loop both walk the same Keys, so
        /// each value sits under its header. Null values become empty cells.
        /// </summary>
        private string BuildTsvString()
        {
            var columnValues = GetColumnHeaderAndData();

            var sb = new StringBuilder();
            sb.Append("データ種別");
            sb.Append("\r\n");
            sb.Append(drabetix.SelectedFileFormat.ToString() + drabetix.DrabetixTestNumber);
            sb.Append("\r\n");
            sb.Append("\t");
            sb.Append("計測データ\t");
            // The first group label sits in column 1, after the leading empty cell. Its tab plus
            // 24 more place the second label in column 26, the first column after the 25
            // serial-data keys. Its tab plus 7 more place the third label in column 34, after the
            // next 8 keys.
            sb.Append(new string('\t', 24));
            sb.Append("計測情報\t");
            sb.Append(new string('\t', 7));
            sb.Append("車両情報\t");
            sb.Append("\r\n");
            sb.Append("\t");
            foreach (var strHeader in columnValues.Keys)
            {
                sb.Append(strHeader);
                sb.Append("\t");
            }
            // Removes the tab that follows the last header; the data row does the same below.
            sb.Remove(sb.Length - 1, 1);
            sb.Append("\r\n");
            sb.Append("計測値or上下限");
            sb.Append("\r\n");
            sb.Append("単位→");
            sb.Append("\r\n");
            sb.Append("1");
            sb.Append("\t");
            foreach (var strheader in columnValues.Keys)
            {
                sb.Append(columnValues[strheader]);
                sb.Append("\t");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append("\r\n");
            return sb.ToString();
        }

        private Dictionary<string, string> GetColumnHeaderAndData()
        {
            // Insertion order sets the column order. Each header must be unique, because the
            // initializer calls Add, which throws on a duplicate key. Of the serial values, only
            // the distance checks and the centreline settings go through ValueFormat.
            var columnValues = new Dictionary<string, string>
            {
                { "GPSTIME", serialModel.GpsTime },
                { "GPSDATE", serialModel.GpsDate },
                { "VDMS", serialModel.VDMS },
                { "OPERATOR", serialModel.Operator },
                { "TMPS(result string)", serialModel.TmpsResult },
                { "TMPS(FR)", serialModel.TmpsFR },
                { "TMPS(FL)", serialModel.TmpsFL },
                { "TMPS(RR)", serialModel.TmpsRR },
                { "TMPS(RL)", serialModel.TmpsRL },
                { "CLEARVISION(result string)", serialModel.ClearvisionResult },
                { "CLEARVISION(average angle)", serialModel.ClearvisionAverageAngle },

                { "CENTRELINE(result string)", serialModel.CentrelineResult },
                { "CENTRELINE(MaxSV)", serialModel.CentrelineMaxSV },
                { "CENTRELINE(MinSV)", serialModel.CentrelineMinSV },
                { "CENTRELINE(DriftValue)", serialModel.CentrelineDriftValue },
                { "CENTRELINE(distance check0)", ValueFormat(serialModel.CentrelineDistanceCheck0) },
                { "CENTRELINE(distance check1)", ValueFormat(serialModel.CentrelineDistanceCheck1) },
                { "CENTRELINE(distance check2)", ValueFormat(serialModel.CentrelineDistanceCheck2) },
                { "CENTRELINE(distance check3)", ValueFormat(serialModel.CentrelineDistanceCheck3) },
                { "CENTRELINE(distance check4)", ValueFormat(serialModel.CentrelineDistanceCheck4) },
                { "CENTRELINE(distance check5)", ValueFormat(serialModel.CentrelineDistanceCheck5) },
                { "CENTRELINE(distance check6)", ValueFormat(serialModel.CentrelineDistanceCheck6) },

                { "SETTINGS(TPMS settings)", serialModel.SettingsTpms },
                { "SETTINGS(ClearVision settings)", serialModel.SettingsClearvision },
                { "SETTINGS(CentreLine Settings)", ValueFormat(serialModel.SettingsCentreline) },

                { "工場コード", drabetix.FactoryCode },
                { "ラインNo.", drabetix.LineNo },
                { "計測器", drabetix.TestEquipment },
                { "計測器No.", drabetix.TestEquipmentNo },
                { "計測日付", LocalDateTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) },
                { "計測時刻", LocalDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture) },
                { "計測区分", drabetix.TestDivision },
                { "工程", drabetix.Process },
                { "車系", drabetix.VehicleModel },
                { "車台番号", serialModel.VinNumber },
                { "シャシー No.", drabetix.ChassyNo },
                { "CCR No.", drabetix.CCRNo },
                { "ロット No.", drabetix.LotNo },
                { "SYS１８桁コード", drabetix.SYS18Code },
                { "ハンドル左右", drabetix.HandleLR },
                { "仕向地", drabetix.ExportCountry },
            };
            return columnValues;
        }

        /// <summary>
        /// Tokens are matched case-sensitively, so {MM} (month) and {mm} (minute) stay distinct,
        /// and a null field simply removes its token. For example, the template "{LN}_{hh}{mm}{ss}"
        /// with LineNo 3, local time 10:15:30 and seconds 1 gives "3_101531.tsv".
        /// </summary>
        internal string GetFileName(int seconds)
        {
            var localDateTime = GetLocalDateTime(seconds);
            return outputFilenameFormat
                .Replace("{YYYY}", localDateTime.ToString("yyyy", CultureInfo.InvariantCulture))
                .Replace("{MM}", localDateTime.ToString("MM", CultureInfo.InvariantCulture))
                .Replace("{DD}", localDateTime.ToString("dd", CultureInfo.InvariantCulture))
                .Replace("{hh}", localDateTime.ToString("HH", CultureInfo.InvariantCulture))
                .Replace("{mm}", localDateTime.ToString("mm", CultureInfo.InvariantCulture))
                .Replace("{ss}", localDateTime.ToString("ss", CultureInfo.InvariantCulture))
                .Replace("{TC}", drabetix.SelectedFileFormat.ToString())
                .Replace("{TN}", drabetix.DrabetixTestNumber)
                .Replace("{LC}", drabetix.LineCode)
                .Replace("{FC}", drabetix.FactoryCode)
                .Replace("{WC}", "")                               // Workshop Code
                .Replace("{LN}", drabetix.LineNo)
                .Replace("{EG}", "")                               // TestEquipmentGroup
                .Replace("{EQ}", drabetix.TestEquipment)
                .Replace("{EN}", drabetix.TestEquipmentNo)
                .Replace("{TD}", drabetix.TestDivision)
                .Replace("{PR}", drabetix.Process)
                .Replace("{VM}", drabetix.VehicleModel)
                .Replace("{CN}", drabetix.ChassyNo)
                .Replace("{CC}", drabetix.CCRNo)
                .Replace("{LO}", drabetix.LotNo)
                .Replace("{SC}", drabetix.SYS18Code)
                .Replace("{HL}", drabetix.HandleLR)
                .Replace("{EC}", drabetix.ExportCountry)
                .Replace("{VIN}", ToFileNamePart(serialModel.VinNumber))
                + ".tsv";
        }

        /// <summary>
        /// Each character that is invalid in a file name becomes '_', so "AB/12" gives "AB_12".
        /// Null or empty input is returned unchanged.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var invalidChars = Path.GetInvalidFileNameChars();
            var chars = value.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        /// <summary>
        /// Converts each comma-separated item ending in "m/s" to km/h with two decimals and three
        /// integer digits, e.g. "5m/s" gives "018.00km/h". A null argument returns null.
        /// </summary>
        internal string ValueFormat(string data)
        {
            if (data == null)
                return null;
            var values = data.Split(',');
            for (var i = 0; i < values.Length; i++)
            {
                var value = values[i];
                if (value.Contains("m/s"))
                {
                    // Drops the last three characters, so "m/s" must end the item. If the rest
                    // does not parse as a number under the current culture, it is kept as it is
                    // and still gets km/h appended; for example, "abcm/s" gives "abckm/h".
                    value = value.Remove(value.Length - 3);
                    if (double.TryParse(value, out var doubleValue))
                        value = Maths.Round(
                            GpsUnitsConverter.SpeedUserUnitsToKmh(
                                Convert.ToDouble(value), SpeedUnit.MetersPerSecond), 2).ToString("000.00");
                    value += "km/h";
                }
                values[i] = value;
            }
            return string.Join(",", values);
        }

        /// <summary>
        /// Joins GpsDate and GpsTime, with dots turned into colons so that 10.15.30 becomes
        /// 10:15:30. It then parses the result with en-US rules, treats it as UTC, converts it to
        /// this machine's local time and adds the given seconds.
        /// </summary>
        private DateTime GetLocalDateTime(int seconds)
        {
            var dateTimeUtc = serialModel.GpsDate + " " + serialModel.GpsTime.Replace(".", ":");
            var utcDateTime = Convert.ToDateTime(
                dateTimeUtc, new CultureInfo("en-US"));
            var localDateTime = TimeZone.CurrentTimeZone.ToLocalTime(utcDateTime);
            localDateTime = localDateTime.AddSeconds(seconds);
            return localDateTime;
        }
    }
}
