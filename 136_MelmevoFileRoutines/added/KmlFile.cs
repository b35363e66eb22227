using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melmevo.Geodetics;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Loads the points of a Google Earth (KML) file.
    /// </summary>
    public static class KmlFile
    {
        /// <summary>The samples' time channel is the time of day; the session's times count the days too.</summary>
        private const double SecondsPerDay = 86400d;

        /// <summary>
        /// Reads every "longitude,latitude[,altitude]" tuple of the file's coordinates elements, in file order,
        /// and hands them to the callback; Points is null when the file cannot be read.
        /// </summary>
        public static void Load(string fileName, Action<LoadCompleteEventArgs> loadComplete = null)
        {
            List<Geodetic> points;
            try
            {
                points = XDocument.Load(fileName).Descendants().Where(e => e.Name.LocalName == "coordinates")
                    .SelectMany(e => e.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    .Select(ToGeodetic).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException || ex is FormatException)
            {
                points = null;
            }
            loadComplete?.Invoke(new LoadCompleteEventArgs(points, fileName));
        }

        /// <summary>
        /// Writes the track of the samples between the start and end time (all of them when a time
        /// is not given) as a KML document: one placemark named after the title, a line through
        /// the samples' positions ("longitude,latitude,height" in degrees and metres, the file's
        /// positions being in minutes).
        /// </summary>
        public static void Save(string fileName, IEnumerable<Sample> samples, string title, string description, DataSource.TimeSeconds? startTime, DataSource.TimeSeconds? endTime)
        {
            XNamespace kml = "http://www.opengis.net/kml/2.2";
            var coordinates = new List<string>();
            foreach (Sample sample in samples ?? Enumerable.Empty<Sample>())
            {
                var channels = sample.StandardChannels?.Channels;
                double? time = channels?.Find(c => c.StandardChannel == DataSource.VBoxChannel.Time)?.Value;
                if (time.HasValue && ((startTime.HasValue && time.Value < (double)startTime.Value % SecondsPerDay) || (endTime.HasValue && time.Value > (double)endTime.Value % SecondsPerDay)))
                {
                    continue;
                }
                double? latitude = channels?.Find(c => c.StandardChannel == DataSource.VBoxChannel.Latitude)?.Value;
                double? longitude = channels?.Find(c => c.StandardChannel == DataSource.VBoxChannel.Longitude)?.Value;
                if (!latitude.HasValue || !longitude.HasValue || (latitude.Value == 0 && longitude.Value == 0))
                {
                    continue;
                }
                double height = channels.Find(c => c.StandardChannel == DataSource.VBoxChannel.Height)?.Value ?? 0d;
                coordinates.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", longitude.Value / 60, latitude.Value / 60, height));
            }

            var placemark = new XElement(kml + "Placemark",
                new XElement(kml + "name", title ?? string.Empty),
                new XElement(kml + "LineString",
                    new XElement(kml + "tessellate", 1),
                    new XElement(kml + "coordinates", string.Join(" ", coordinates))));
            if (!string.IsNullOrEmpty(description))
            {
                placemark.Add(new XElement(kml + "description", description));
            }
            new XDocument(new XElement(kml + "kml", new XElement(kml + "Document", new XElement(kml + "name", title ?? string.Empty), placemark))).Save(fileName);
        }

        private static Geodetic ToGeodetic(string tuple)
        {
            double[] values = tuple.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (values.Length < 2)
            {
                throw new FormatException("KML coordinate without latitude: " + tuple);
            }
            return Geodetic.FromDegrees(values[1], values[0], values.Length > 2 ? values[2] : 0);
        }

        /// <summary>Event args for a KML load.</summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            public LoadCompleteEventArgs(List<Geodetic> points, string fileName)
            {
                Points = points;
                TheFile = string.IsNullOrEmpty(fileName) ? null : new FileInfo(fileName);
            }

            /// <summary>The file's points (radians, altitude in metres), or null when it could not be read.</summary>
            public List<Geodetic> Points { get; }

            public FileInfo TheFile { get; }
        }
    }
}
