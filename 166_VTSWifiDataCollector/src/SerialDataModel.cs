/*
 * Parses one colon-separated text record into named string properties. The constructor splits the
 * record into entries and takes the VIN from the first entry. It reads each later entry as a
 * caption, a comma and a value, and dispatches on the upper-cased caption. Multi-field values go
 * through GetIndividualData, which splits on commas but keeps a bracketed group together as one
 * field. Fields that are absent, or lists that are too short, leave their properties null;
 * TsvFileWriter turns the result into columns and derives the record's local time from GpsDate and
 * GpsTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VTSWifiDataCollector
{
    public class SerialDataModel
    {
        /// <summary>
        /// Entries are split on this separator, so no value can contain a colon. TsvFileWriter
        /// replaces the dots in GpsTime with colons before it parses the time.
        /// </summary>
        private const string IndividualEntitySeparator = ":";
        private const string CaptionValueSeparator = ",";
        /// <summary>
        /// Stands in for commas inside brackets during GetIndividualData and is turned back into
        /// commas afterwards. Any value that already contains this sequence gets it turned into
        /// commas as well.
        /// </summary>
        private const string IntermittentCaptionValueSeparatorReplacementWithinSquareBracket = "~¦¬";

        public SerialDataModel(string input)
        {
            // Empty entries are dropped, so repeated or trailing colons are ignored, and an empty
            // input leaves every property null. For example, "VIN1,x:GPSTIME,10.15.30:VDMS,7"
            // gives three entries.
            var individualValues = input.Split(new[] { IndividualEntitySeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (individualValues.Length <= 0)
                return;
            // Only the text before the first comma of the first entry is kept. In the example,
            // VinNumber is "VIN1" and "x" is discarded.
            var vinNumbers = individualValues[0].Split(new[] { CaptionValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
            VinNumber = vinNumbers[0];
            if (individualValues.Length <= 1)
                return;
            for (var i = 1; i < individualValues.Length; i++)
            {
                // Only the first comma splits caption from value, so "VDMS,7,8" gives the caption
                // VDMS and the value "7,8". A trailing comma yields an empty value.
                var firstCommaIndex = individualValues[i].IndexOf(CaptionValueSeparator, StringComparison.Ordinal);
                // Upper-casing with the invariant culture makes captions match regardless of case,
                // so "gpstime" matches GPSTIME.
                var caption = individualValues[i].Substring(0, firstCommaIndex).ToUpper(CultureInfo.InvariantCulture);
                var value = (firstCommaIndex < individualValues[i].Length - 1)
                                ? individualValues[i].Substring(firstCommaIndex + 1)
                                : string.Empty;
                // Unknown captions are ignored. A caption repeated within one record overwrites
                // the earlier value; for list captions, it overwrites only the positions that the
                // later list actually has.
                switch (caption)
                {
                    case "GPSTIME":
                        GpsTime = value;
                        break;
                    case "GPSDATE":
                        GpsDate = value;
                        break;
                    case "VDMS":
                        VDMS = value;
                        break;
                    case "TPMS":
                        // The fields are positional: result, then FR, FL, RR and RL. A list
                        // shorter than five leaves the remaining wheel properties unset.
                        List<string> tpmsData = GetIndividualData(value);
                        if (tpmsData.Count > 0)
                        {
                            TmpsResult = tpmsData[0];
                        }
                        if (tpmsData.Count > 1)
                        {
                            TmpsFR = tpmsData[1];
                        }
                        if (tpmsData.Count > 2)
                        {
                            TmpsFL = tpmsData[2];
                        }
                        if (tpmsData.Count > 3)
                        {
                            TmpsRR = tpmsData[3];
                        }
                        if (tpmsData.Count > 4)
                        {
                            TmpsRL = tpmsData[4];
                        }
                        break;
                    case "OPERATOR":
                        Operator = value;
                        break;
                    case "CLEARVISION":
                        var clearVisionData = GetIndividualData(value);
                        if (clearVisionData.Count > 0)
                        {
                            ClearvisionResult = clearVisionData[0];
                        }
                        if (clearVisionData.Count > 1)
                        {
                            ClearvisionAverageAngle = clearVisionData[1];
                        }
                        break;
                    case "CENTRELINE":
                        // Positions 0 to 3 are result, MaxSV, MinSV and drift, and positions 4 to
                        // 10 fill the seven distance checks. TsvFileWriter passes the distance
                        // checks through ValueFormat. A group such as [5m/s,6m/s] therefore stays
                        // a single field here and is converted item by item there.
                        var centreLineData = GetIndividualData(value);
                        if (centreLineData.Count > 0)
                        {
                            CentrelineResult = centreLineData[0];
                        }
                        if (centreLineData.Count > 1)
                        {
                            CentrelineMaxSV = centreLineData[1];
                        }
                        if (centreLineData.Count > 2)
                        {
                            CentrelineMinSV = centreLineData[2];
                        }
                        if (centreLineData.Count > 3)
                        {
                            CentrelineDriftValue = centreLineData[3];
                        }
                        if (centreLineData.Count > 4)
                        {
                            CentrelineDistanceCheck0 = centreLineData[4];
                        }
                        if (centreLineData.Count > 5)
                        {
                            CentrelineDistanceCheck1 = centreLineData[5];
                        }
                        if (centreLineData.Count > 6)
                        {
                            CentrelineDistanceCheck2 = centreLineData[6];
                        }
                        if (centreLineData.Count > 7)
                        {
                            CentrelineDistanceCheck3 = centreLineData[7];
                        }
                        if (centreLineData.Count > 8)
                        {
                            CentrelineDistanceCheck4 = centreLineData[8];
                        }
                        if (centreLineData.Count > 9)
                        {
                            CentrelineDistanceCheck5 = centreLineData[9];
                        }
                        if (centreLineData.Count > 10)
                        {
                            CentrelineDistanceCheck6 = centreLineData[10];
                        }
                        break;
                    case "SETTINGS":
                        // TsvFileWriter also passes the third field, the centreline settings,
                        // through ValueFormat, so any m/s items in it are converted to km/h.
                        List<string> settingsData = GetIndividualData(value);
                        if (settingsData.Count > 0)
                        {
                            SettingsTpms = settingsData[0];
                        }
                        if (settingsData.Count > 1)
                        {
                            SettingsClearvision = settingsData[1];
                        }
                        if (settingsData.Count > 2)
                        {
                            SettingsCentreline = settingsData[2];
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public string VinNumber { get; set; }
        public string GpsTime { get; set; }
        public string GpsDate { get; set; }
        public string VDMS { get; set; }
        public string Operator { get; set; }
        public string TmpsResult { get; set; }
        public string TmpsFR { get; set; }
        public string TmpsFL { get; set; }
        public string TmpsRR { get; set; }
        public string TmpsRL { get; set; }
        public string ClearvisionAverageAngle { get; set; }
        public string ClearvisionResult { get; set; }

        public string CentrelineResult { get; set; }
        public string CentrelineMaxSV { get; set; }
        public string CentrelineMinSV { get; set; }
        public string CentrelineDriftValue { get; set; }
        public string CentrelineDistanceCheck0 { get; set; }
        public string CentrelineDistanceCheck1 { get; set; }
        public string CentrelineDistanceCheck2 { get; set; }
        public string CentrelineDistanceCheck3 { get; set; }
        public string CentrelineDistanceCheck4 { get; set; }
        public string CentrelineDistanceCheck5 { get; set; }
        public string CentrelineDistanceCheck6 { get; set; }

        public string SettingsTpms { get; set; }
        public string SettingsClearvision { get; set; }
        public string SettingsCentreline { get; set; }

        /// <summary>
        /// Each [...] group has its brackets removed and its commas hidden behind the placeholder
        /// before the value is split on commas. The commas are restored in every item afterwards.
        /// For example, "PASS,[1,2],3" gives the three items PASS, "1,2" and 3.
        /// </summary>
        private static List<string> GetIndividualData(string value)
        {
            var squareBracketStart = value.IndexOf("[", StringComparison.Ordinal);
            var squareBracketEnd = -1;
            if (squareBracketStart != -1)
            {
                squareBracketEnd = value.IndexOf("]", squareBracketStart, StringComparison.Ordinal);
            }
            // The loop stops when no [ remains, or when the next [ has no ] after it; an unmatched
            // [ stays in the text and is split normally. Replace handles every identical group at
            // once, and an empty group [] disappears.
            while (squareBracketStart != -1 && squareBracketEnd != -1)
            {
                var orig = value.Substring(squareBracketStart, squareBracketEnd - squareBracketStart + 1);
                var repl = orig.Length > 2 ? orig.Substring(1, orig.Length - 2) : string.Empty;
                repl = repl.Replace(CaptionValueSeparator, IntermittentCaptionValueSeparatorReplacementWithinSquareBracket);
                value = value.Replace(orig, repl);
                squareBracketStart = value.IndexOf("[", StringComparison.Ordinal);
                if (squareBracketStart != -1)
                {
                    squareBracketEnd = value.IndexOf("]", squareBracketStart, StringComparison.Ordinal);
                }
            }
            // StringSplitOptions.None keeps empty fields, so positions stay aligned. For example,
            // "PASS,,3" gives three items, and its second item is an empty string rather than
            // null.
            var lstValues = value.Split(new[] { CaptionValueSeparator }, StringSplitOptions.None);
            var lstIndividualValues = new List<string>();
            foreach (var strValue in lstValues)
            {
                lstIndividualValues.Add(strValue.Replace(IntermittentCaptionValueSeparatorReplacementWithinSquareBracket, CaptionValueSeparator));
            }
            return lstIndividualValues;
        }
    }
}
