using static Melmevo.Gnss.Rinex.V2.RinexV2Fields;

namespace Melmevo.Gnss.Rinex.V2.Glonass;

/// <summary>
/// Reads a version 2 GLONASS navigation file from the line after the version line: the header, then
/// records of four lines each.
/// </summary>
public class GlonassNavigationMessageV2Parser : ParsingStrategy
{
    public override object Parse(StreamReader reader)
    {
        var message = new GlonassNavigationMessage { FormatVersion = 2.1, FileType = FileType.GlonassNavigationMessage, SatelliteSystem = SatelliteSystem.Glonass };
        string line;
        while ((line = reader.ReadLine()) != null && Label(line) != "END OF HEADER")
        {
            switch (Label(line))
            {
                case "PGM / RUN BY / DATE":
                    message.CreatingProgram = Field(line, 0, 20).Trim();
                    message.CreatingOrganisation = Field(line, 20, 20).Trim();
                    break;
                case "COMMENT":
                    message.Comments.Add(Field(line, 0, 60).Trim());
                    break;
                case "CORR TO SYSTEM TIME":
                    message.CorrectionReferenceDate = new DateTime(ParseInteger(Field(line, 0, 6).Trim()), ParseInteger(Field(line, 6, 6).Trim()), ParseInteger(Field(line, 12, 6).Trim()));
                    message.SystemTimeCorrection = ParseDouble(Field(line, 21, 19).Trim());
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

            string o1 = reader.ReadLine() ?? string.Empty, o2 = reader.ReadLine() ?? string.Empty, o3 = reader.ReadLine() ?? string.Empty;
            message.Records.Add(new GlonassNavigationMessageRecord
            {
                SlotNumber = ParseInteger(Field(line, 0, 2).Trim()),
                Epoch = Epoch(line),
                SvClockBias = ParseDouble(Field(line, 22, 19).Trim()),
                RelativeFrequencyBias = ParseDouble(Field(line, 41, 19).Trim()),
                MessageFrameTime = ParseDouble(Field(line, 60, 19).Trim()),
                X = Orbit(o1, 0), XVelocity = Orbit(o1, 1), XAcceleration = Orbit(o1, 2), Health = (int)Math.Round(Orbit(o1, 3)),
                Y = Orbit(o2, 0), YVelocity = Orbit(o2, 1), YAcceleration = Orbit(o2, 2), FrequencyNumber = (int)Math.Round(Orbit(o2, 3)),
                Z = Orbit(o3, 0), ZVelocity = Orbit(o3, 1), ZAcceleration = Orbit(o3, 2), AgeOfOperation = Orbit(o3, 3),
            });
        }

        return message;
    }
}
