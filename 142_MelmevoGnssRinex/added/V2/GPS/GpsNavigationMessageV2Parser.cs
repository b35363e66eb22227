using System.Globalization;
using static Melmevo.Gnss.Rinex.V2.RinexV2Fields;

namespace Melmevo.Gnss.Rinex.V2.GPS;

/// <summary>
/// Reads a version 2 GPS navigation file from the line after the version line: the header, then
/// records of eight lines each.
/// </summary>
public class GpsNavigationMessageV2Parser : ParsingStrategy
{
    public override object Parse(StreamReader reader)
    {
        var message = new GpsNavigationMessage { FormatVersion = 2, FileType = FileType.Navigation, SatelliteSystem = SatelliteSystem.GPS, Records = new List<GpsNavigationMessageRecord>() };
        string line;
        while ((line = reader.ReadLine()) != null && Label(line) != "END OF HEADER")
        {
            switch (Label(line))
            {
                case "PGM / RUN BY / DATE":
                    message.GeneratingProgram = message.CreatingProgram = Field(line, 0, 20).Trim();
                    message.RunBy = message.CreatingOrganisation = Field(line, 20, 20).Trim();
                    if (DateTime.TryParseExact(Field(line, 40, 20).Trim(), new[] { "yyyyMMdd HHmmss", "dd-MMM-yy HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var timestamp))
                    {
                        message.Timestamp = timestamp;
                        message.CreationDate = timestamp;
                    }
                    break;
                case "COMMENT":
                    message.Comment = Field(line, 0, 60).Trim();
                    message.Comments.Add(message.Comment);
                    break;
                case "ION ALPHA":
                    message.IonoA0 = Iono(line, 0);
                    message.IonoA1 = Iono(line, 1);
                    message.IonoA2 = Iono(line, 2);
                    message.IonoA3 = Iono(line, 3);
                    break;
                case "ION BETA":
                    message.IonoB0 = Iono(line, 0);
                    message.IonoB1 = Iono(line, 1);
                    message.IonoB2 = Iono(line, 2);
                    message.IonoB3 = Iono(line, 3);
                    break;
                case "DELTA-UTC: A0,A1,T,W":
                    message.TimeA0 = ParseDouble(Field(line, 3, 19).Trim());
                    message.TimeA1 = ParseDouble(Field(line, 22, 19).Trim());
                    message.ReferenceTime = ParseInteger(Field(line, 41, 9).Trim());
                    message.GpsWeek = ParseInteger(Field(line, 50, 9).Trim());
                    break;
                case "LEAP SECONDS":
                    message.LeapSeconds = ParseInteger(Field(line, 0, 6).Trim());
                    break;
            }
        }

        while ((line = reader.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }

            var orbit = new string[8];
            orbit[0] = line;
            for (var i = 1; i < 8; i++)
            {
                orbit[i] = reader.ReadLine() ?? string.Empty;
            }

            message.Records.Add(ParseRecord(orbit));
        }

        return message;
    }

    private static double Iono(string line, int slot) => ParseDouble(Field(line, 2 + (12 * slot), 12).Trim());

    private static GpsNavigationMessageRecord ParseRecord(string[] l)
    {
        return new GpsNavigationMessageRecord
        {
            Prn = ParseInteger(Field(l[0], 0, 2).Trim()),
            Epoch = Epoch(l[0]),
            SvClockBias = ParseDouble(Field(l[0], 22, 19).Trim()),
            SvClockDrift = ParseDouble(Field(l[0], 41, 19).Trim()),
            SvClockDriftRate = ParseDouble(Field(l[0], 60, 19).Trim()),
            Iode = Orbit(l[1], 0), Crs = Orbit(l[1], 1), DeltaN = Orbit(l[1], 2), M0 = Orbit(l[1], 3),
            Cuc = Orbit(l[2], 0), Eccentricity = Orbit(l[2], 1), Cus = Orbit(l[2], 2), SqrtA = Orbit(l[2], 3),
            Toe = Orbit(l[3], 0), Cic = Orbit(l[3], 1), BigOmega = Orbit(l[3], 2), Cis = Orbit(l[3], 3),
            I0 = Orbit(l[4], 0), Crc = Orbit(l[4], 1), Omega = Orbit(l[4], 2), BigOmegaDot = Orbit(l[4], 3),
            IDot = Orbit(l[5], 0), CodesOnL2 = Orbit(l[5], 1), GpsWeek = (int)Math.Round(Orbit(l[5], 2)), L2PDataFlag = Orbit(l[5], 3),
            SvAccuracy = Orbit(l[6], 0), SvHealth = (int)Math.Round(Orbit(l[6], 1)), Tgd = Orbit(l[6], 2), Iodc = Orbit(l[6], 3),
            TransmissionTime = Orbit(l[7], 0), FitInterval = Orbit(l[7], 1), Spare1 = Orbit(l[7], 2), Spare2 = Orbit(l[7], 3),
        };
    }
}
