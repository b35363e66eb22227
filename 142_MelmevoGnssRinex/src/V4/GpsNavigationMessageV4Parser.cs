/*
 * Decodes a RINEX 4 GPS navigation file into a NavigationMessage. Parse passes the already-read
 * version/type line to ParseHeader, which reads header lines up to END OF HEADER. It then loops:
 * FindRecord skips ahead to the next line starting with '>', and ParseRecord chooses an LNAV, CNAV
 * or CNV2 decoder from that line. Each decoder reads its fixed number of lines from the same
 * reader and takes fields from 19-character columns at 4, 23, 42 and 61. Every step continues
 * exactly where the previous one stopped.
 */
using System.Globalization;

namespace Melmevo.Gnss.Rinex.V4;

public class GpsNavigationMessageV4Parser : V4Parser
{
    public override object Parse(StreamReader reader, double version, string rinexVersionTypeHeaderString)
    {
        var nav = new NavigationMessage();

        // The header must be consumed first, because it leaves the reader on the first line after
        // END OF HEADER, where the record search begins.
        ParseHeader(reader, nav, rinexVersionTypeHeaderString);

        nav.NavigationMessageRecords = new List<NavigationMessageRecord>();

        string line;
        // A null from ParseRecord is added to the list as well; that happens for an unknown record
        // type or a record cut short by the end of the stream. The loop ends when FindRecord finds
        // no further '>' line.
        while (!reader.EndOfStream)
        {
            line = FindRecord(reader);
            if (line == null)
                break;
            nav.NavigationMessageRecords.Add(ParseRecord(reader, line));
        }

        return nav;
    }

    /// <summary>
    /// Discards lines until one begins with '&gt;', which marks the start of a record, and returns
    /// that line. Body lines of a record that ParseRecord declined are passed over here. Returns
    /// null if the stream ends first.
    /// </summary>
    private string FindRecord(StreamReader reader)
    {
        while (!reader.EndOfStream)
        {
            var line = reader.ReadLine();
            if (line.StartsWith('>'))
                return line;
        }

        return null;
    }

    public NavigationMessageRecord ParseRecord(StreamReader reader, string recordFirstLine)
    {
        // Works on fixed columns of the record line: for "> EPH G01 LNAV", Substring(2, 3) is
        // "EPH" and Substring(10, 4) is "LNAV", so ParseLnavRecord runs. Non-EPH records and EPH
        // types other than the three listed return null without reading further lines. A line too
        // short for these columns makes Substring throw.
        return recordFirstLine.Substring(2, 3) != "EPH" ? null : recordFirstLine.Substring(10, 4) switch
        {
            "LNAV" => ParseLnavRecord(reader, recordFirstLine),
            "CNAV" => ParseCnavRecord(reader, recordFirstLine),
            "CNV2" => ParseCnv2Record(reader, recordFirstLine),
            _ => null,
        };
    }

    /// <summary>
    /// Reads 11 lines in all: the '&gt;' line as index 0, the clock line, then nine lines of orbit,
    /// accuracy, group-delay and transmission-time fields. The loop index is the line's position in
    /// the record, and the loop's increment reads the next line, so case i always sees line i.
    /// </summary>
    private GPS.GpsCNv2NavigationMessageRecord? ParseCnv2Record(StreamReader reader, string line)
    {
        var record = new GPS.GpsCNv2NavigationMessageRecord();

        // The loop stops when ReadLine returns null at the end of the stream.
        for (var i = 0; i < 11 && line is not null; i++, line = reader.ReadLine())
        {
            switch (i)
            {
                // Columns 7–8 of the '>' line hold the PRN; for "> EPH G01 CNV2" that is "01",
                // parsed as 1. A non-numeric value gives 0 through ParseInteger.
                case 0:
                    record.NavigationDataRecordType = NavigationDataRecordType.EPH;
                    record.SatelliteSystem = SatelliteSystem.GPS;
                    record.SatellitePRN = ParseInteger(line.Substring(7, 2));
                    record.NavigationMessageType = NavigationMessageType.CNAV;
                    break;
                case 1:
                    // Columns 4–22 hold the clock time as space-separated fields. If parsing
                    // fails, TryParseExact leaves TimeOfClock at DateTime.MinValue and the record
                    // is still built.
                    DateTime.TryParseExact(line.Substring(4, 19), "yyyy MM dd HH mm ss", CultureInfo.InvariantCulture,
                        DateTimeStyles.AllowWhiteSpaces, out record.TimeOfClock);
                    // Each data line carries up to four 19-character fields, so a line needs 80
                    // characters for the fourth field to be read. ParseDouble accepts D exponents,
                    // so " 1.250000000000D-05" trimmed becomes 1.25e-05. A blank field becomes 0.
                    record.SvClockBias = ParseDouble(line.Substring(23, 19).Trim());
                    record.SvClockDrift = ParseDouble(line.Substring(42, 19).Trim());
                    record.SvClockDriftRate = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 2:
                    // This field is 19 characters wide, like the other fields on this line.
                    record.A_Dot = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rs = ParseDouble(line.Substring(23, 19).Trim());
                    record.Delta_n = ParseDouble(line.Substring(42, 19).Trim());
                    record.M0 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 3:
                    record.C_uc = ParseDouble(line.Substring(4, 19).Trim());
                    record.E_Eccentricity = ParseDouble(line.Substring(23, 19).Trim());
                    record.C_us = ParseDouble(line.Substring(42, 19).Trim());
                    record.SquareRootA = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 4:
                    record.T_op = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_ic = ParseDouble(line.Substring(23, 19).Trim());
                    record.BigOmega0 = ParseDouble(line.Substring(42, 19).Trim());
                    record.C_is = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 5:
                    record.I0 = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rc = ParseDouble(line.Substring(23, 19).Trim());
                    record.Omega = ParseDouble(line.Substring(42, 19).Trim());
                    record.BigOmegaDot = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 6:
                    record.IDOT = ParseDouble(line.Substring(4, 19).Trim());
                    record.Delta_n0_dot = ParseDouble(line.Substring(23, 19).Trim());
                    // Integer fields are read as doubles and then rounded. Math.Round rounds half
                    // to even by default, so 2.5 becomes 2 and 3.0 becomes 3.
                    record.URAI_NED0 = (int)Math.Round(ParseDouble(line.Substring(42, 19).Trim()));
                    record.URAI_NED1 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 7:
                    record.URAI_ED = ParseDouble(line.Substring(4, 19).Trim());
                    record.SvHealth = (int)Math.Round(ParseDouble(line.Substring(23, 19).Trim()));
                    record.TGD = ParseDouble(line.Substring(42, 19).Trim());
                    record.URAI_NED2 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 8:
                    record.ISC_L1CA = ParseDouble(line.Substring(4, 19).Trim());
                    record.ISC_L2C = ParseDouble(line.Substring(23, 19).Trim());
                    record.ISC_L5I5 = ParseDouble(line.Substring(42, 19).Trim());
                    record.ISC_L5Q5 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 9:
                    // This line carries only two fields; the rest of it is not read.
                    record.ISC_L1Cd = ParseDouble(line.Substring(4, 19).Trim());
                    record.ISC_L1Cp = ParseDouble(line.Substring(23, 19).Trim());
                    break;
                case 10:
                    // The last line returns the finished record before the loop's increment runs.
                    // No extra line is consumed, so FindRecord resumes on the line after the
                    // record.
                    record.TransmitionTimeOfMessage = ParseDouble(line.Substring(4, 19).Trim());
                    record.GpsWeekNumberContinuous = ParseDouble(line.Substring(23, 19).Trim());
                    return record;
                default:
                    return null;
            }
        }

        // Reached only when ReadLine returned null before the last line, so a record truncated by
        // the end of the stream is dropped and reported as null.
        return null;
    }
    
    /// <summary>
    /// Same layout as ParseCnv2Record without the L1C group-delay line, so the record spans 10
    /// lines and the transmission time sits on index 9.
    /// </summary>
    private GPS.GpsCNavNavigationMessageRecord ParseCnavRecord(StreamReader reader, string line)
    {
        var record = new GPS.GpsCNavNavigationMessageRecord();

        // The loop stops when ReadLine returns null at the end of the stream.
        for (var i = 0; i < 10 && line is not null; i++, line = reader.ReadLine())
        {
            switch (i)
            {
                case 0:
                    record.NavigationDataRecordType = NavigationDataRecordType.EPH;
                    record.SatelliteSystem = SatelliteSystem.GPS;
                    record.SatellitePRN = ParseInteger(line.Substring(7, 2));
                    record.NavigationMessageType = NavigationMessageType.CNAV;
                    break;
                case 1:
                    DateTime.TryParseExact(line.Substring(4, 19), "yyyy MM dd HH mm ss", CultureInfo.InvariantCulture,
                        DateTimeStyles.AllowWhiteSpaces, out record.TimeOfClock);
                    record.SvClockBias = ParseDouble(line.Substring(23, 19).Trim());
                    record.SvClockDrift = ParseDouble(line.Substring(42, 19).Trim());
                    record.SvClockDriftRate = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 2:
                    record.A_Dot = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rs = ParseDouble(line.Substring(23, 19).Trim());
                    record.Delta_n = ParseDouble(line.Substring(42, 19).Trim());
                    record.M0 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 3:
                    record.C_uc = ParseDouble(line.Substring(4, 19).Trim());
                    record.E_Eccentricity = ParseDouble(line.Substring(23, 19).Trim());
                    record.C_us = ParseDouble(line.Substring(42, 19).Trim());
                    record.SquareRootA = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 4:
                    record.T_op = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_ic = ParseDouble(line.Substring(23, 19).Trim());
                    record.BigOmega0 = ParseDouble(line.Substring(42, 19).Trim());
                    record.C_is = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 5:
                    record.I0 = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rc = ParseDouble(line.Substring(23, 19).Trim());
                    record.Omega = ParseDouble(line.Substring(42, 19).Trim());
                    record.BigOmegaDot = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 6:
                    record.IDOT = ParseDouble(line.Substring(4, 19).Trim());
                    record.Delta_n0_dot = ParseDouble(line.Substring(23, 19).Trim());
                    record.URAI_NED0 = (int)Math.Round(ParseDouble(line.Substring(42, 19).Trim()));
                    record.URAI_NED1 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 7:
                    record.URAI_ED = ParseDouble(line.Substring(4, 19).Trim());
                    record.SvHealth = (int)Math.Round(ParseDouble(line.Substring(23, 19).Trim()));
                    record.TGD = ParseDouble(line.Substring(42, 19).Trim());
                    record.URAI_NED2 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 8:
                    record.ISC_L1CA = ParseDouble(line.Substring(4, 19).Trim());
                    record.ISC_L2C = ParseDouble(line.Substring(23, 19).Trim());
                    record.ISC_L5I5 = ParseDouble(line.Substring(42, 19).Trim());
                    record.ISC_L5Q5 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 9:
                    record.TransmitionTimeOfMessage = ParseDouble(line.Substring(4, 19).Trim());
                    record.GpsWeekNumberContinuous = ParseDouble(line.Substring(23, 19).Trim());
                    return record;
                default:
                    return null;
            }
        }

        // As in ParseCnv2Record, null here means the stream ended partway through the record.
        return null;
    }

    
    private GPS.GpsLNavNavigationMessageRecord? ParseLnavRecord(StreamReader reader, string line)
    {
        var record = new GPS.GpsLNavNavigationMessageRecord();

        // The condition ends the loop if ReadLine returns null before index 8 is reached, which
        // leads to the null return below.
        for (var i = 0; i < 9 && line is not null; i++, line = reader.ReadLine())
        {
            switch (i)
            {
                case 0:
                    record.NavigationDataRecordType = NavigationDataRecordType.EPH;
                    record.SatelliteSystem = SatelliteSystem.GPS;
                    record.SatellitePRN = ParseInteger(line.Substring(7, 2));
                    record.NavigationMessageType = NavigationMessageType.LNAV;
                    break;
                case 1:
                    DateTime.TryParseExact(line.Substring(4, 19), "yyyy MM dd HH mm ss", CultureInfo.InvariantCulture,
                        DateTimeStyles.AllowWhiteSpaces, out record.TimeOfClock);
                    record.SvClockBias = ParseDouble(line.Substring(23, 19).Trim());
                    record.SvClockDrift = ParseDouble(line.Substring(42, 19).Trim());
                    record.SvClockDriftRate = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 2:
                    record.IssueOfDataEphemeris = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rs = ParseDouble(line.Substring(23, 19).Trim());
                    record.Delta_n = ParseDouble(line.Substring(42, 19).Trim());
                    record.M0 = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 3:
                    record.C_uc = ParseDouble(line.Substring(4, 19).Trim());
                    record.E_Eccentricity = ParseDouble(line.Substring(23, 19).Trim());
                    record.C_us = ParseDouble(line.Substring(42, 19).Trim());
                    record.SquareRootA = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 4:
                    record.TimeOfEphemeris = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_ic = ParseDouble(line.Substring(23, 19).Trim());
                    record.BigOmega0 = ParseDouble(line.Substring(42, 19).Trim());
                    record.C_is = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 5:
                    record.I0 = ParseDouble(line.Substring(4, 19).Trim());
                    record.C_rc = ParseDouble(line.Substring(23, 19).Trim());
                    record.Omega = ParseDouble(line.Substring(42, 19).Trim());
                    record.BigOmegaDot = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 6:
                    record.IDOT = ParseDouble(line.Substring(4, 19).Trim());
                    record.CodesOnL2 = ParseDouble(line.Substring(23, 19).Trim());
                    // The continuous week number is stored here as a rounded int, while the CNAV
                    // decoders keep it as a double.
                    record.GpsWeekNumberContinuous = (int)Math.Round(ParseDouble(line.Substring(42, 19).Trim()));
                    record.L2PDataFlag = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 7:
                    record.SvAccuracy = ParseDouble(line.Substring(4, 19).Trim());
                    record.SvHealth = (int)Math.Round(ParseDouble(line.Substring(23, 19).Trim()));
                    record.TGD = ParseDouble(line.Substring(42, 19).Trim());
                    record.IssueOfDataClock = ParseDouble(line.Substring(61, 19).Trim());
                    break;
                case 8:
                    record.TransmitionTimeOfMessage = ParseDouble(line.Substring(4, 19).Trim());
                    record.FitInterval = ParseDouble(line.Substring(23, 19).Trim());
                    // Returning on index 8 leaves the reader just after the record's last line.
                    return record;
                default:
                    return null;
            }
        }

        return null;
    }


    /// <summary>
    /// Fills the message from the version/type line given by the caller, then reads header lines
    /// until END OF HEADER. Labels not matched below are ignored. If END OF HEADER never appears,
    /// the whole stream is consumed and Parse finds no records.
    /// </summary>
    internal void ParseHeader(StreamReader reader, NavigationMessage message, string rinexVersionTypeHeaderString)
    {
        message.FormatVersion = ParseDouble(rinexVersionTypeHeaderString.Substring(0, 9).Trim());
        message.FileType = FileType.Navigation;
        // The character at index 40 is cast directly, so the enum value is that character's code.
        // A line shorter than 41 characters throws here.
        message.SatelliteSystem = (SatelliteSystem)rinexVersionTypeHeaderString[40];
        string line = null;
        while ((line = reader.ReadLine()) != null)
        {
            // Lines shorter than 60 characters carry no label and are skipped. The label is
            // everything from column 60 on, trimmed, so trailing spaces do not matter.
            if (line.Length >= 60)
            {
                var message2 = line;
                var label = message2[60..].Trim();
                switch (label)
                {
                    case "PGM / RUN BY / DATE":
                        message.CreatingProgram = line.Substring(0, 20).Trim();
                        message.CreatingOrganisation = line.Substring(20, 20).Trim();
                        // Columns 40–54 hold the creation time as yyyyMMdd HHmmss. The result is
                        // assigned even when parsing fails, which gives DateTime.MinValue instead
                        // of null.
                        DateTime.TryParseExact(line.Substring(40, 15), "yyyyMMdd HHmmss", CultureInfo.InvariantCulture,
                            DateTimeStyles.AllowWhiteSpaces, out var time);
                        message.CreationDate = time;
                        break;
                    case "REC # / TYPE / VERS":
                        message.ReceiverNumber = line.Substring(0, 20).Trim();
                        message.Type = line.Substring(20, 20).Trim();
                        message.Version = line.Substring(40, 20).Trim();
                        break;
                    case "COMMENT":
                        // Only the first 60 columns are comment text; the rest is the label.
                        message.Comments.Add(line.Substring(0, 60).Trim());
                        break;
                    case "LEAP SECONDS":
                        // Four 6-character columns at 0, 6, 12 and 18. The first falls back to 0
                        // through ParseInteger, and the other three go through
                        // ParseNullableInteger.
                        message.LeapSeconds = ParseInteger(line.Substring(0, 6));
                        message.DeltaLeapSeconds = ParseNullableInteger(line.Substring(6, 6));
                        message.ContinuousWeekNumberSince1980_01_06 = ParseNullableInteger(line.Substring(12, 6));
                        message.RespectiveDayNumber = ParseNullableInteger(line.Substring(18, 6));
                        break;
                    case "MERGED FILE":
                        message.MergedFilesCount = ParseNullableInteger(line.Substring(0, 9));
                        break;
                    case "DOI":
                        message.DigitalObjectIdentifier = line.Substring(0, 60).Trim();
                        break;
                    // Returning here leaves the reader on the first line after the header, where
                    // Parse starts looking for records.
                    case "END OF HEADER":
                        return;
                }
            }
        }
    }
}
