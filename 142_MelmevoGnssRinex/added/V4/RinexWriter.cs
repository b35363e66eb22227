using System.Globalization;
using Melmevo.Gnss.Rinex.V4.GPS;

namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// Writes a version 4 navigation file in the columns that <see cref="GpsNavigationMessageV4Parser"/> reads:
/// the header, then one "&gt; EPH" record per GPS LNAV ephemeris.
/// </summary>
public static class RinexWriter
{
    public static bool WriteRinexMessageToFile(string filePath, RinexMessage message)
    {
        if (message is not NavigationMessage navigation)
        {
            return false;
        }

        using (var writer = new StreamWriter(filePath))
        {
            char system = navigation.SatelliteSystem == SatelliteSystem.Unknown ? 'M' : (char)navigation.SatelliteSystem;
            Header(writer, string.Format(CultureInfo.InvariantCulture, "{0,9:0.00}{1,11}{2,-20}{3,-20}", navigation.FormatVersion, string.Empty, "N: GNSS NAV DATA", system), "RINEX VERSION / TYPE");
            Header(writer, $"{Fit(navigation.CreatingProgram, 20)}{Fit(navigation.CreatingOrganisation, 20)}{(navigation.CreationDate ?? DateTime.Now).ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture) + " LCL",-20}", "PGM / RUN BY / DATE");
            foreach (string comment in navigation.Comments)
            {
                Header(writer, Fit(comment, 60), "COMMENT");
            }

            Header(writer, $"{navigation.LeapSeconds,6}", "LEAP SECONDS");
            Header(writer, string.Empty, "END OF HEADER");

            foreach (GpsLNavNavigationMessageRecord r in navigation.NavigationMessageRecords.OfType<GpsLNavNavigationMessageRecord>())
            {
                string prn = $"G{r.SatellitePRN:00}";
                writer.WriteLine($"> EPH {prn} LNAV");
                writer.WriteLine($"{prn} {r.TimeOfClock.ToString("yyyy MM dd HH mm ss", CultureInfo.InvariantCulture)}{D(r.SvClockBias)}{D(r.SvClockDrift)}{D(r.SvClockDriftRate)}");
                Orbit(writer, r.IssueOfDataEphemeris, r.C_rs, r.Delta_n, r.M0);
                Orbit(writer, r.C_uc, r.E_Eccentricity, r.C_us, r.SquareRootA);
                Orbit(writer, r.TimeOfEphemeris, r.C_ic, r.BigOmega0, r.C_is);
                Orbit(writer, r.I0, r.C_rc, r.Omega, r.BigOmegaDot);
                Orbit(writer, r.IDOT, r.CodesOnL2, r.GpsWeekNumberContinuous, r.L2PDataFlag);
                Orbit(writer, r.SvAccuracy, r.SvHealth, r.TGD, r.IssueOfDataClock);
                writer.WriteLine($"    {D(r.TransmitionTimeOfMessage)}{D(r.FitInterval)}");
            }
        }

        return true;
    }

    private static void Header(StreamWriter writer, string content, string label) => writer.WriteLine($"{content,-60}{label,-20}");

    private static string Fit(string text, int width) => (text ?? string.Empty).Length > width ? text.Substring(0, width) : (text ?? string.Empty).PadRight(width);

    private static void Orbit(StreamWriter writer, double a, double b, double c, double d) => writer.WriteLine($"    {D(a)}{D(b)}{D(c)}{D(d)}");

    /// <summary>A D19.12 field, e.g. " 1.234567890123E-04".</summary>
    private static string D(double value) => value.ToString("0.000000000000E+00", CultureInfo.InvariantCulture).PadLeft(19);
}
