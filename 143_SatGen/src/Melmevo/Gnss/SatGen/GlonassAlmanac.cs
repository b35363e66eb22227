/*
 * Turns a text GLONASS almanac into slot-indexed Kepler satellite records, and from those records
 * derives broadcast epochs and ephemeris snapshots. ParseAlmanac reads the stream in 15-line
 * blocks and fills a slot array. It then zeroes the clock terms and keeps the full text, and the
 * overrides serve the Almanac base type. GetLeapAdjustedTime floors times to 58-minute boundaries
 * of the GLONASS day, and both the epoch in ConvertSignalTime and the validity range in
 * PropagateSatellite are built from it. PropagateSatellite turns an almanac record into an
 * Ephemeris-status record carrying position and velocity at that epoch.
 */
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.Gnss.SatGen
{
  internal sealed class GlonassAlmanac : Almanac
  {
    public static GnssTimeSpan ValidityWindow { get; } = GnssTimeSpan.FromMinutes(58);
    /// <summary>
    /// Window length in whole seconds, 3480 for 58 minutes; it is both the divisor and the
    /// multiplier of the flooring below, so it must stay non-zero.
    /// </summary>
    readonly static int RollOverTimeInSeconds = (int)ValidityWindow.Seconds;
    private static readonly char[] Separator = { ' ' };

    /// <inheritdoc />
    private protected override GnssTime GetLeapAdjustedTime(in GnssTime dateTime, LeapSeconds leapSeconds)
    {
      // The second of day is an integer, so the division truncates and the product floors it to a
      // window boundary: second 7000 gives 7000 / 3480 = 2, then 2 × 3480 = 6960. The four-year
      // period and its day number pass through unchanged.
      double num = dateTime.GlonassSecondOfDay(leapSeconds) / RollOverTimeInSeconds * RollOverTimeInSeconds;
      return GnssTime.FromGlonass(dateTime.GlonassFourYearPeriodNumber(leapSeconds), dateTime.GlonassFourYearPeriodDayNumber(leapSeconds), num, null);
    }

    /// <inheritdoc />
    private protected override GnssTime ConvertSignalTime(in GnssTime dateTime, SignalType signalType, LeapSeconds leapSeconds)
    {
      var weekRolloverDateTime = GetLeapAdjustedTime(in dateTime, leapSeconds);
      // The epoch sits 45 minutes after the window start, inside the 58-minute window; from the
      // 6960 s boundary it lands at second 9660 of the day.
      GnssTime toe = weekRolloverDateTime + GnssTimeSpan.FromMinutes(45);
      return toe;
    }

    /// <inheritdoc />
    private protected override Satellite PropagateSatellite(in GnssTime dateTime, in GnssTime toe, Satellite satelliteData, LeapSeconds leapSeconds)
    {
      // The cast throws InvalidCastException for any other Satellite type, so the almanac must
      // hold KeplerSatellite3 records.
      KeplerSatellite3 glonassSatellite = (KeplerSatellite3)satelliteData;
      // The epoch's second of day becomes the DataIssue of the returned record.
      int secondOfDay = toe.GlonassSecondOfDay(leapSeconds);

      // Only the position and velocity at the epoch are used; the out result is discarded.
      var state = glonassSatellite.GetPositionAndTime(in toe, 0.0, out _);
      var toeForCourse = GetLeapAdjustedTime(in dateTime, leapSeconds);
      // The range starts at the floored window of the requested time, not at toe, and spans the
      // full 58 minutes.
      var courseTimeRange = new Range<GnssTime, GnssTimeSpan>(toeForCourse, ValidityWindow);
      // Fields not set here, such as the orbit elements, keep the defaults of a new
      // KeplerSatellite3.
      return new KeplerSatellite3()
      {
        Signal = SatelliteStatus.Ephemeris,
        Id = glonassSatellite.Id,
        Week = glonassSatellite.Week,
        IsTracked = glonassSatellite.IsTracked,
        LastUpdateTime = glonassSatellite.LastUpdateTime,
        ClockDriftRate = glonassSatellite.ClockDriftRate,
        GroupDelay = 0.0,
        DataIssue = secondOfDay,
        ValidityRange = courseTimeRange,
        Position = state.Position,
        Velocity = state.Velocity,
      };
    }

    internal override GnssTime ComputeTime(in GnssTime dateTime, in int satIndex = 0)
    {
      // A missing entry, or one of another type, falls back to the requested time itself.
      if (GetAlmanac(satIndex) is not KeplerSatellite3 foundSatellite)
      {
        return dateTime;
      }
      return foundSatellite.LastUpdateTime;
    }

    /// <inheritdoc />
    private protected override Satellite InterpolateSatellite(in GnssTime dateTime, in GnssTime toe, Satellite satelliteData, LeapSeconds leapSeconds)
    {
      // Almanac records pass through without interpolation; the cast throws for any non-Kepler
      // record.
      return (KeplerSatellite3)satelliteData;
    }

    /// <inheritdoc />
    internal override void UpdateSatellite(in GnssTime dateTime, Satellite satData)
    {
    }

    /// <summary>
    /// Creates and returns a new glonass almanac from a given stream.
    /// </summary>
    /// <param name="stream">The stream containing the almanac.</param>
    internal static GlonassAlmanac ParseAlmanac(Stream stream)
    {
      // Slots are filled by index, so a slot with no complete block stays null.
      KeplerSatellite3[] satellites = new KeplerSatellite3[GlonassConstellation.SatelliteSlots];
      string raw;
      // leaveOpen keeps the stream usable for the second read below.
      using (TextReader textReader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 2048, leaveOpen: true))
      {
        int lineNumber = 0;
        KeplerSatellite3? satellite = null;
        while (textReader.ReadLine() is string text)
        {
          // Blank lines are skipped before the counter advances, so they do not shift the 15-line
          // block layout.
          if (text.Length == 0)
          {
            continue;
          }
          string[] source = text.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
          var line = lineNumber % 15;
          switch (line)
          {
            case 0:
            {
              // A new record starts at every block head and is stored only when its third line is
              // read.
              satellite = new KeplerSatellite3 { Signal = SatelliteStatus.Almanac };
              // A token that is missing or does not parse leaves 0.
              int.TryParse(source.ElementAtOrDefault(0), NumberStyles.Number, CultureInfo.InvariantCulture, out var day);
              int.TryParse(source.ElementAtOrDefault(1), NumberStyles.Number, CultureInfo.InvariantCulture, out var month);
              int.TryParse(source.ElementAtOrDefault(10), NumberStyles.Number, CultureInfo.InvariantCulture, out var year);
              int.TryParse(source.ElementAtOrDefault(15), NumberStyles.Number, CultureInfo.InvariantCulture, out var seconds);
              // A zero day, month or year from a failed parse makes the DateTime constructor throw
              // ArgumentOutOfRangeException, which ends the whole parse.
              DateTime dateTime = new DateTime(year, month, day) + TimeSpan.FromSeconds(seconds);
              satellite.LastUpdateTime = GnssTime.FromUtc(dateTime);
              break;
            }
            case 1:
              if (satellite != null)
              {
                int.TryParse(source.ElementAtOrDefault(0), NumberStyles.Number, CultureInfo.InvariantCulture, out var slot);
                int.TryParse(source.ElementAtOrDefault(1), NumberStyles.Number, CultureInfo.InvariantCulture, out var week);
                int.TryParse(source.ElementAtOrDefault(10), NumberStyles.Number, CultureInfo.InvariantCulture, out var tracked);
                int.TryParse(source.ElementAtOrDefault(15), NumberStyles.Number, CultureInfo.InvariantCulture, out var referenceDay);
                int.TryParse(source.ElementAtOrDefault(8), NumberStyles.Number, CultureInfo.InvariantCulture, out var referenceMonth);
                int.TryParse(source.ElementAtOrDefault(19), NumberStyles.Number, CultureInfo.InvariantCulture, out var referenceYear);
                double.TryParse(source.ElementAtOrDefault(16), NumberStyles.Any, CultureInfo.InvariantCulture, out var referenceSeconds);
                // Slot numbers above SatelliteSlots are marked -1.
                satellite.Id = slot <= GlonassConstellation.SatelliteSlots ? slot : -1;
                satellite.Week = week;
                satellite.IsTracked = tracked != 0;
                // The reference time is shifted back four hours before it is treated as UTC.
                var t = new DateTime(referenceYear, referenceMonth, referenceDay) + TimeSpan.FromSeconds(referenceSeconds) - TimeSpan.FromHours(4L);
                satellite.ReferenceTime = GnssTime.FromUtc(t);
                double.TryParse(source.ElementAtOrDefault(37), NumberStyles.Any, CultureInfo.InvariantCulture, out var clockBias);
                double.TryParse(source.ElementAtOrDefault(38), NumberStyles.Any, CultureInfo.InvariantCulture, out var clockDrift);
                double.TryParse(source.ElementAtOrDefault(18), NumberStyles.Any, CultureInfo.InvariantCulture, out var clockDriftRate);
                satellite.ClockBias = clockBias;
                satellite.ClockDrift = clockDrift;
                satellite.ClockDriftRate = clockDriftRate;
              }
              break;
            case 2:
              // A record whose Index is negative is never stored.
              if (satellite != null && satellite.Index >= 0)
              {
                double.TryParse(source.ElementAtOrDefault(0), NumberStyles.Any, CultureInfo.InvariantCulture, out var nodeLongitude);
                double.TryParse(source.ElementAtOrDefault(1), NumberStyles.Any, CultureInfo.InvariantCulture, out var argumentBase);
                double.TryParse(source.ElementAtOrDefault(10), NumberStyles.Any, CultureInfo.InvariantCulture, out var inclination);
                double.TryParse(source.ElementAtOrDefault(15), NumberStyles.Any, CultureInfo.InvariantCulture, out var eccentricity);
                double.TryParse(source.ElementAtOrDefault(8), NumberStyles.Any, CultureInfo.InvariantCulture, out var periodAdjustment);
                double.TryParse(source.ElementAtOrDefault(19), NumberStyles.Any, CultureInfo.InvariantCulture, out var periodRate);
                // The three angles are scaled by 1000, while the eccentricity and the period terms
                // are kept as read.
                satellite.NodeLongitude = nodeLongitude * 1000.0;
                satellite.ArgumentBase = argumentBase * 1000.0;
                satellite.Inclination = inclination * 1000.0;
                satellite.Eccentricity = eccentricity;
                satellite.PeriodAdjustment = periodAdjustment;
                satellite.PeriodRate = periodRate;
                // A later block with the same Index overwrites the earlier one.
                satellites[satellite.Index] = satellite;
              }
              break;
          }
          lineNumber++;
        }
        // Seek needs a seekable stream; the second reader captures the whole text, blank lines
        // included, as RawAlmanac.
        stream.Seek(0L, SeekOrigin.Begin);
        using TextReader textReader2 = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, 2048, leaveOpen: true);
        raw = textReader2.ReadToEnd();
      }
      // found is a lazy query, so the loop and Any each re-scan the array.
      var found = satellites.Where(s => s != null);
      foreach (KeplerSatellite3 item in found)
      {
        // Every stored record leaves with zero clock terms and group delay, replacing the values
        // read from its block's second line.
        item.ClockDrift = 0.0;
        item.ClockBias = 0.0;
        item.ClockDriftRate = 0.0;
        item.GroupDelay = 0.0;
      }
      if (found.Any())
      {
        // Each slot gets an Extended-status copy through WithSignal; empty slots stay null, so
        // both arrays keep the same slot positions.
        var satellitesExt = satellites.Select(s => s?.WithSignal(SatelliteStatus.Extended)).ToArray(satellites.Length);
        return new GlonassAlmanac
        {
          Satellites = satellites,
          SatellitesExt = satellitesExt,
          RawAlmanac = raw
        };
      }
      // With no stored satellite, the almanac is returned without the arrays or raw text set.
      return new GlonassAlmanac();
    }
  }
}
