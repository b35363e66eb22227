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
