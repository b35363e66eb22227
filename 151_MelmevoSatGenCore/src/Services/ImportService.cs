/*
 * Turns KML text, NMEA and VBOX files, CSV rows, a motion script and orbital parameters into lists
 * of ImportedRoutePosition, wrapped in an ImportedData that carries either that route (optionally
 * with its trajectory and parameters) or an error message. Every successful path passes its
 * positions through GetUpdatedRoutePositions, which splits the route into map segments by
 * attaching MarkerInfo at the first point, at each marker and at the last point. The NMEA, VBOX,
 * script and orbital paths sample an ECEF trajectory and convert each sample to geodetic, and the
 * script path first resamples the parsed samples through GetTrajectory. Most failures come back as
 * localised messages, but a KML text that neither parser can read rethrows the recorded exception.
 */
using Melmevo.Core.Filters;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using Melmevo.MapsLibrary.Model;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Melmevo.SatGen.Core.Services
{
  /// <summary>
  /// Declares no fields of its own, so each import works only from its arguments and returns a new
  /// ImportedData.
  /// </summary>
  public class ImportService : BaseService
  {
    #region Public methods

    /// <summary>
    /// Import the routepositions from a Google Earth KML file
    /// </summary>
    /// <param name="kml">The contents of the file to import</param>
    /// <param name="repeatCount">How many times to import the route if possible in the file</param>
    /// <param name="useHeightAsStopTime">The indicates whether to use the height as the stop time</param>
    /// <returns>The ImportedData with a route list if successful or an error message if unsuccessful</returns>
    public ImportedData ImportKML(string kml, int repeatCount, bool useHeightAsStopTime)
    {
      // Holds the exception from whichever KML parser threw most recently, and it is only thrown
      // when both parsers produced nothing.
      Exception error = null;

      string importedString = string.Empty;

      if (string.IsNullOrEmpty(importedString))
      {
        // The XML parse runs first and yields the coordinates text of the first Placemark that
        // contains a LineString.
        importedString = Import(kml, ref error);
      }

      if (string.IsNullOrEmpty(importedString))
      {
        // Fallback when the XML route gave nothing: plain text slicing between the first
        // coordinates tags. If this succeeds, any exception Import recorded is ignored.
        importedString = ImportOldNonKml(kml, ref error);
      }

      if (string.IsNullOrEmpty(importedString))
      {
        if (error != null)
        {
          // When both parsers threw, this is the exception from ImportOldNonKml, because it
          // overwrites the one Import stored.
          throw error;
        }

        return new ImportedData(ViewModelLocator.Localisation.GetString("Import_FileError"));
      }

      List<ImportedRoutePosition> route = new List<ImportedRoutePosition>();

      // Runs repeatCount + 1 passes, each appending the whole coordinate list again: 0 imports the
      // route once and 2 imports it three times back to back, while a negative count imports
      // nothing.
      for (int i = 0; i < repeatCount + 1; i = i + 1)
      {
        string[] pathLineSplit = importedString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int j = 0; j < pathLineSplit.Length; j = j + 1)
        {
          // Each line is read as longitude, latitude, height in that order. Lines with fewer than
          // three fields or any unparsable number are dropped without error, and fields after the
          // third are ignored.
          string[] pathElementSplit = pathLineSplit[j].Split(',', StringSplitOptions.RemoveEmptyEntries);
          if (pathElementSplit.Length > 2 && TryParse(pathElementSplit[0], out double lon) && TryParse(pathElementSplit[1], out double lat) && TryParse(pathElementSplit[2], out double height))
          {
            // Degrees become radians, and the latitude goes first in Geodetic even though the text
            // gives it second.
            ImportedRoutePosition importedRoutePosition = new ImportedRoutePosition(new Geodetic(lat.ToRadians(), lon.ToRadians(), height));

            // The height doubles as a stop time only when it is positive. For example, a height of
            // 30 gives Delay 30, altitude 0 and a marker, while a height of 0 or less keeps its
            // altitude and is not a marker.
            if (useHeightAsStopTime && importedRoutePosition.Position.Altitude > 0)
            {
              importedRoutePosition.Delay = importedRoutePosition.Position.Altitude;
              importedRoutePosition.Position = importedRoutePosition.Position.SetAltitude(0);
              importedRoutePosition.IsMarker = true;
            }

            route.Add(importedRoutePosition);
          }
        }
      }

      return new ImportedData(GetUpdatedRoutePositions(route));
    }

    /// <summary>
    /// Import the routepositions from an NMEA file
    /// </summary>
    public ImportedData ImportNMEA(
      string filePath,
      GnssTime startTime,
      GravitationalModel gravitationalModel,
      int nmeaSmoothingLevel,
      NmeaTrajectoryOptions options,
      TimeSpan? startDelay = null,
      TimeSpan? endDelay = null)
    {
      // Null delays become zero, and they are held in locals because the trajectory constructor
      // takes them by ref.
      TimeSpan startDelayValue = startDelay ?? TimeSpan.Zero;
      TimeSpan endDelayValue = endDelay ?? TimeSpan.Zero;
      var trajectory = new NmeaFileTrajectory(
        ref startTime,
        filePath,
        gravitationalModel,
        options,
        ref startDelayValue,
        ref endDelayValue);
      // A non-empty ErrorMessage from the trajectory ends the import with that text and no route.
      if (!String.IsNullOrEmpty(trajectory.ErrorMessage))
      {
        return new ImportedData(trajectory.ErrorMessage);
      }

      var range = trajectory.Interval;
      // Samples the trajectory over its whole Interval.
      var samples = trajectory.GetSamples(ref range);

      if (samples != null)
      {
        // A level of 0 turns smoothing off. Otherwise X and Y each get their own window filter,
        // whose state carries from sample to sample, while Z, velocity and time are kept
        // unchanged.
        if (nmeaSmoothingLevel != 0)
        {
          var filterX = new WindowsmoothFilter(nmeaSmoothingLevel);
          var filterY = new WindowsmoothFilter(nmeaSmoothingLevel);

          var filteredSamples = new List<Pvt>();
          foreach (var sample in samples)
          {
            var x = (double?)filterX.GetNextValue(sample.Ecef.Position.X);
            var y = (double?)filterY.GetNextValue(sample.Ecef.Position.Y);
            // If either filter gives no value, the raw sample is kept, so the output has as many
            // samples as the input.
            if (x.HasValue && y.HasValue)
            {
              var time = sample.Time;
              var position = new Vector3D(x.Value, y.Value, sample.Ecef.Position.Z);
              var velocity = sample.Ecef.Velocity;
              var ecef = new Ecef(ref position, ref velocity);
              filteredSamples.Add(new Pvt(ref time, ref ecef));
            }
            else
            {
              filteredSamples.Add(sample);
            }
          }

          samples = filteredSamples;
        }

        List<ImportedRoutePosition> route = samples.Select(x => new ImportedRoutePosition(x.Ecef.ToGeodetic())).ToList();

        return new ImportedData(
          GetUpdatedRoutePositions(route),
          trajectory);
      }

      // Reached only when the trajectory gave no sample list.
      return new ImportedData(ViewModelLocator.Localisation.GetString("NMEAInputCSV_NoSamplesError"));
    }

    /// <summary>
    /// Import the routepositions from VBOX file
    /// </summary>
    public ImportedData ImportVBOX(
      string filePath,
      GnssTime startTime,
      GravitationalModel gravitationalModel,
      TimeSpan? startDelay = null,
      TimeSpan? endDelay = null)
    {
      TimeSpan startDelayValue = startDelay ?? TimeSpan.Zero;
      TimeSpan endDelayValue = endDelay ?? TimeSpan.Zero;
      // Same flow as the NMEA import but with no smoothing step.
      var trajectory = new VboxFileTrajectory(
        ref startTime,
        filePath,
        gravitationalModel,
        ref startDelayValue,
        ref endDelayValue);
      if (!String.IsNullOrEmpty(trajectory.ErrorMessage))
      {
        return new ImportedData(trajectory.ErrorMessage);
      }

      var range = trajectory.Interval;
      var samples = trajectory.GetSamples(ref range);

      if (samples != null)
      {
        List<ImportedRoutePosition> route = samples.Select(x => new ImportedRoutePosition(x.Ecef.ToGeodetic())).ToList();

        return new ImportedData(
          GetUpdatedRoutePositions(route),
          trajectory);
      }

      return new ImportedData(ViewModelLocator.Localisation.GetString("NMEAInputCSV_NoSamplesError"));
    }

    /// <summary>
    /// Import the routepositions from a CSV file
    /// </summary>
    /// <param name="csv">The contents of the file to import</param>
    /// <param name="delimiter">The delimiter used in the CSV</param>
    /// <param name="radians">Whether the latitude and longitude are in radians</param>
    /// <returns>The ImportedData with a route list if successful or an error message if unsuccessful</returns>
    public ImportedData ImportCSV(string[] csv, char delimiter, bool radians)
    {
      // Header names are matched exactly and case-sensitively; Height and Stop are optional and
      // read as 0 when their column is missing.
      string[] expectedFields = { "Height", "Stop" };
      string[] requiredFields = { "Latitude", "Longitude" };
      List<string> csvFields = new List<string>();
      List<ImportedRoutePosition> route = new List<ImportedRoutePosition>();

      // Blank lines are skipped and never count as the header. i is the index in the array, so row
      // numbers in messages start at 0 and include skipped lines.
      for (int i = 0; i < csv.Length; i = i + 1)
      {
        string line = csv[i];

        if (!string.IsNullOrWhiteSpace(line))
        {
          List<string> pathElementSplit = line.Split(delimiter).ToList();

          // The first non-blank line becomes the header, and only the required columns are checked
          // for.
          if (csvFields.Count == 0)
          {
            // First row, check which fields exist
            csvFields = pathElementSplit;

            // Check that the required fields exist
            foreach (var field in requiredFields)
            {
              if (!csvFields.Any(x => string.Equals(x, field, StringComparison.InvariantCulture)))
              {
                return new ImportedData(string.Format(ViewModelLocator.Localisation.GetString("CSV_MissingRequiredFieldError"), field));
              }
            }
          }
          else
          {
            // Import the fields
            try
            {
              // Missing or unparsable latitude or longitude throws. The catch below turns that
              // into an error result, which abandons every row read so far.
              double latitude = GetDouble(requiredFields[0], i, true, pathElementSplit, csvFields);
              double longitude = GetDouble(requiredFields[1], i, true, pathElementSplit, csvFields);
              double height = GetDouble(expectedFields[0], i, false, pathElementSplit, csvFields);
              double stop = GetDouble("Stop", i, false, pathElementSplit, csvFields);

              if (!radians)
              {
                latitude = latitude.ToRadians();
                longitude = longitude.ToRadians();
              }

              ImportedRoutePosition importedRoutePosition = new ImportedRoutePosition(new Geodetic(latitude, longitude, height));

              // For example, header Latitude,Longitude,Stop and row 51.5,-0.1,10 give a point at
              // those degrees in radians with height 0, Delay 10 and marker set. Unlike KML, the
              // height is kept.
              if (stop > 0)
              {
                importedRoutePosition.Delay = stop;
                importedRoutePosition.IsMarker = true;
              }

              route.Add(importedRoutePosition);
            }
            catch (Exception e)
            {
              return new ImportedData(e.Message);
            }
          }
        }
      }

      return new ImportedData(GetUpdatedRoutePositions(route));
    }

    public ImportedData ImportScript(string script, GnssTime startTime, Melmevo.Kinematics.Dynamics dynamics, GravitationalModel gravitationalModel, int outputDataRate, out SatGenScriptParsedOutput parsedOutput)
    {
      // Parsed script samples are treated as arriving at this rate, and GetTrajectory divides it
      // by outputDataRate to choose a stride.
      const int InputDataRate = 50;
      var parserInputParameters = new SatGenScriptParserInputParameters(
        dynamics.LongitudinalAccelerationJerk,
        dynamics.VerticalJerk,
        dynamics.LateralJerk,
        dynamics.LongitudinalAcceleration,
        dynamics.LateralAcceleration,
        (double)Melmevo.Gnss.Rinex.Constants.MaximumRinexDataRateHz / InputDataRate);
      parsedOutput = SatGenScriptParser.ParseScript(script.Split(Environment.NewLine).ToList(), parserInputParameters);
      // A null parse result or any status other than OK falls through to the generic script error.
      if (parsedOutput?.Status == ScriptStatus.OK)
      {
        // Create the trajectory for each marker sample
        foreach (var marker in parsedOutput.Timeline)
        {
          if (marker.SampleIndex.HasValue)
          {
            // The range ..n takes only the samples before the marker's index, so the elapsed time
            // is the length of the partial trajectory. An index of 0 leaves no samples,
            // GetTrajectory returns null and the elapsed time becomes 0.
            var trajectory = GetTrajectory(parsedOutput.Samples.Take(..(int)marker.SampleIndex.Value), startTime, gravitationalModel, InputDataRate, outputDataRate, parsedOutput);
            marker.ElapsedTime = trajectory?.Interval.Width.Seconds ?? 0;
          }
        }

        // The full trajectory is built after the per-marker ones, and its samples become the
        // route.
        var fullTrajectory = GetTrajectory(parsedOutput.Samples, startTime, gravitationalModel, InputDataRate, outputDataRate, parsedOutput);
        IReadOnlyList<Pvt> samples = null;
        if (fullTrajectory != null)
        {
          var range = fullTrajectory.Interval;
          samples = fullTrajectory.GetSamples(ref range);
        }

        if (fullTrajectory != null && samples != null)
        {
          List<ImportedRoutePosition> route = samples.Select(x => new ImportedRoutePosition(x.Ecef.ToGeodetic())).ToList();

          return new ImportedData(GetUpdatedRoutePositions(route), fullTrajectory);
        }
      }

      return new ImportedData(ViewModelLocator.Localisation.GetString("SatGen_Script_Error"));
    }

    public ImportedData ImportOrbitalTrajectory(GnssTime startTime, GnssTimeSpan duration, OrbitalTrajectoryParameters parameters)
    {
      // The parameters produce the trajectory themselves, and a null trajectory or null samples
      // gives the orbital error message.
      OrbitalTrajectory trajectory = parameters.GetTrajectory(startTime, duration);
      IReadOnlyList<Pvt> samples = null;
      if (trajectory != null)
      {
        var range = trajectory.Interval;
        samples = trajectory.GetSamples(ref range);
      }

      if (trajectory != null && samples != null)
      {
        List<ImportedRoutePosition> route = samples.Select(x => new ImportedRoutePosition(x.Ecef.ToGeodetic())).ToList();

        // The parameters go along as AdditionalParameters so the caller gets back what produced
        // this route.
        return new ImportedData(GetUpdatedRoutePositions(route), trajectory, parameters);
      }

      return new ImportedData(ViewModelLocator.Localisation.GetString("SatGen_Error_OrbitalTrajectory"));
    }

    /// <summary>
    /// Updates the route positions to be set as segments with spacing between, required for the map
    /// </summary>
    /// <param name="route">The route positions</param>
    /// <returns>An updated list</returns>
    public List<ImportedRoutePosition> GetUpdatedRoutePositions(List<ImportedRoutePosition> route)
    {
      // A null route gives a new empty list, and an empty route is returned as it is.
      if (route == null || route.Count == 0)
      {
        return route ?? new List<ImportedRoutePosition>();
      }

      // Collects the positions since the last segment end, including the current point.
      List<Geodetic> routingPoints = new List<Geodetic>();
      for (int i = 0; i < route.Count; i++)
      {
        ImportedRoutePosition item = route[i];
        routingPoints.Add(item.Position);

        if (i == 0)
        {
          // The first point gets a routing-less MarkerInfo but stays in routingPoints, so the
          // first segment's point array begins with it. A single-point route gets only this.
          item.MarkerInfo = new MarkerInfo(item.Position, RoutingMode.None);
        }
        else if (item.IsMarker || i == route.Count - 1)
        {
          // For example, with five points and a marker at index 2, index 2 gets [p0,p1,p2] and
          // index 4 gets [p3,p4]. Later segments do not repeat the previous end point, and points
          // in between keep whatever MarkerInfo they already had.
          item.MarkerInfo = new MarkerInfo(route[i].Position, routingPoints.ToArray());
          routingPoints = new List<Geodetic>();
        }
      }

      return route;
    }

    #endregion #region Public methods

    #region Private methods

    private EcefTrajectory GetTrajectory(IEnumerable<SatGenScriptPosition> samples, GnssTime startTime, GravitationalModel gravitationalModel, int inputSampleRate, int outputSampleRate, SatGenScriptParsedOutput parsedOutput)
    {
      // Integer stride: 50 / 10 = 5 keeps every fifth sample, and a rate that does not divide
      // evenly rounds down, so 50 / 20 = 2.
      var sampleOffset = inputSampleRate / outputSampleRate;

      List<Ecef> outputSamples = new List<Ecef>(samples.Count());
      var startPosition = parsedOutput.StartingPosition;
      var startPositionEcef = startPosition.ToEcef(gravitationalModel);
      int sampleCounter = 0;

      foreach (var sample in samples)
      {
        // The first and last samples are always kept: with 12 samples and stride 5, indices 0, 5,
        // 10 and 11 are output.
        if (sampleCounter == 0 || sampleCounter % sampleOffset == 0 || sampleCounter == samples.Count() - 1)
        {
          // The sample's Y, X and negated Z go in that order into the local plane, which is then
          // placed relative to the parsed starting position.
          LocalTangentPlane ltp = new LocalTangentPlane(sample.Y, sample.X, -sample.Z);
          // The altitude from the plane conversion is replaced with sample.Z, so height comes
          // straight from the script value.
          Geodetic outputPosition = ltp.ToEcef(ref startPosition, ref startPositionEcef).ToGeodetic(gravitationalModel).SetAltitude(sample.Z);
          outputSamples.Add(outputPosition.ToEcef(gravitationalModel));
        }

        sampleCounter += 1;
      }

      // No samples gives null, which callers turn into an elapsed time of 0 or a script error.
      if (outputSamples.Count <= 0)
      {
        return null;
      }

      bool option = false;
      return new EcefTrajectory(ref startTime, ref outputSampleRate, outputSamples, ref option);
    }

    private bool TryParse(string s, out double result)
    {
      // Accepts only a sign and a decimal point in British formatting, so values with surrounding
      // whitespace, thousands separators or exponents fail to parse.
      return double.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, new CultureInfo("en-gb"), out result);
    }

    private static string Import(string kml, ref Exception error)
    {
      try
      {
        // Malformed XML or null input throws here and is recorded rather than propagated.
        var xDoc = XDocument.Parse(kml);

        if (xDoc?.Root == null)
        {
          return string.Empty;
        }

        // Uses the root's default namespace so namespaced KML elements match, and files with no
        // namespace match plain names.
        var ns = xDoc.Root.GetDefaultNamespace();

        var placemarks = xDoc.Descendants(ns + "Placemark");

        if (placemarks != null && placemarks.Any())
        {
          // Only the first Placemark with a LineString is used, and only the first coordinates
          // element within it.
          var parentPlacemark = placemarks.FirstOrDefault(x => x.Descendants(ns + "LineString").Any());

          var points = parentPlacemark?.Descendants(ns + "coordinates").FirstOrDefault()?.Value;

          if (points != null)
          {
            return points;
          }
        }
      }
      catch (Exception e)
      {
        error = e;
      }

      return string.Empty;
    }

    private static string ImportOldNonKml(string kml, ref Exception error)
    {
      try
      {
        // A missing closing tag gives endIndex -1, so the length becomes negative and Substring
        // throws; the exception is caught and recorded.
        int startIndex = kml.IndexOf("<coordinates>") + "<coordinates>".Length;
        int endIndex = kml.IndexOf("</coordinates>");
        string points = kml.Substring(startIndex, endIndex - startIndex).Trim();

        return points;
      }
      catch (Exception e)
      {
        error = e;
      }

      return string.Empty;
    }

    private double GetDouble(string field, int line, bool required, List<string> split, List<string> csvFields)
    {
      // Exact, case-sensitive header lookup, where the first matching column wins if names repeat.
      int fieldIndex = csvFields.FindIndex(x => string.Equals(x, field, StringComparison.InvariantCulture));
      // A row shorter than the header is treated as if the column were absent.
      if (fieldIndex >= 0 && split.Count > fieldIndex)
      {
        if (!TryParse(split[fieldIndex], out double result))
        {
          if (required)
          {
            // Present but unparsable: required fields fail with the field name and row index, and
            // optional ones read as 0.
            throw new ArgumentException(string.Format(ViewModelLocator.Localisation.GetString("CSV_EmptyNecessaryFieldError"), field, line));
          }
          else
          {
            result = 0;
          }
        }

        return result;
      }
      else if (required)
      {
        // The column is missing from the header or from this row.
        throw new ArgumentException(string.Format(ViewModelLocator.Localisation.GetString("CSV_MissingOrEmptyRequiredFieldError"), field));
      }
      else
      {
        return 0;
      }
    }

    #endregion #region Private methods

    #region Nested classes

    /// <summary>
    /// Either a route result with an empty ErrorMessage or an error result with an empty route, so
    /// callers can test ErrorMessage for emptiness. A default instance has a null route and a null
    /// message.
    /// </summary>
    public readonly struct ImportedData
    {
      private readonly IEnumerable<ImportedRoutePosition> route;
      private readonly FixedLengthTrajectory trajectory;
      private readonly object additionalParameters;
      private readonly string errorMessage;

      public ImportedData(IEnumerable<ImportedRoutePosition> route)
        : this(route, null, null)
      {
      }

      public ImportedData(IEnumerable<ImportedRoutePosition> route, FixedLengthTrajectory trajectory, object additionalParameters = null)
      {
        this.route = route;
        this.trajectory = trajectory;
        this.additionalParameters = additionalParameters;
        this.errorMessage = string.Empty;
      }

      /// <summary>
      /// Chains to the route constructor for the empty route and null trajectory, then replaces the
      /// empty message.
      /// </summary>
      public ImportedData(string errorMessage) : this(Array.Empty<ImportedRoutePosition>(), null, null)
      {
        this.errorMessage = errorMessage;
      }

      public IEnumerable<ImportedRoutePosition> Route => this.route;

      public FixedLengthTrajectory Trajectory => this.trajectory;

      public object AdditionalParameters => this.additionalParameters;

      public string ErrorMessage => this.errorMessage;
    }

    /// <summary>
    /// Setters are internal, so Delay, IsMarker and MarkerInfo are filled by the import code and
    /// not by other assemblies.
    /// </summary>
    public class ImportedRoutePosition
    {
      private Geodetic position;
      private bool isMarker;
      private double delay;
      private MarkerInfo markerInfo;

      /// <summary>
      /// New points start as non-markers with no MarkerInfo, and the delay defaults to 0.
      /// </summary>
      public ImportedRoutePosition(Geodetic position, double delay = 0)
      {
        Position = position;
        IsMarker = false;
        Delay = delay;
      }

      public Geodetic Position
      {
        get => position;
        internal set => position = value;
      }

      public bool IsMarker
      {
        get => isMarker;
        internal set => isMarker = value;
      }

      public double Delay
      {
        get => delay;
        internal set => delay = value;
      }

      public MarkerInfo MarkerInfo
      {
        get => markerInfo;
        internal set => markerInfo = value;
      }
    }

    #endregion Nested classes
  }
}
